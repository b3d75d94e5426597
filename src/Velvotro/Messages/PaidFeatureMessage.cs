/*
 * Carries a nullable format; ExportControl sends null when no format is selected.
 */
namespace Velvotro.Messages
{
    using Core.Enums;

    public class PaidFeatureMessage
    {
        public FormatType? FormatType { get; }

        public PaidFeatureMessage(FormatType? formatType)
        {
            FormatType = formatType;
        }
    }
}
