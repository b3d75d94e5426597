/*
 * Immutable message pairing the chosen export format with its array of ExportSize entries.
 */
namespace Velvotro.Messages
{
    using Core.Enums;

    public class ExportChangedMessage
    {
        public FormatType Format { get; }
        public ExportSize[] Sizes { get; }

        public ExportChangedMessage(FormatType format, ExportSize[] sizes)
        {
            Format = format;
            Sizes = sizes;
        }
    }
}
