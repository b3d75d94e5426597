/*
 * Immutable export messages: a chosen format, one export size with abstract and custom flags, and
 * an index for switching the office size. Each property is read-only and set only by its
 * constructor.
 */
namespace Velvotro.Messages
{
    using Core.Enums;

    public class FormatChangedMessage
    {
        public FormatType Format { get; }

        public FormatChangedMessage(FormatType format)
        {
            Format = format;
        }
    }

    public class ExportSize
    {
        public bool IsAbstract { get; }
        public int Size { get; }
        public bool IsCustom { get; }

        public ExportSize(int size, bool isAbstract, bool isCustom)
        {
            Size = size;
            IsAbstract = isAbstract;
            IsCustom = isCustom;
        }
    }

    public class NeedToSwitchOfficeSize
    {
        public int SizeIndex { get; }

        public NeedToSwitchOfficeSize(int sizeIndex)
        {
            SizeIndex = sizeIndex;
        }
    }
}
