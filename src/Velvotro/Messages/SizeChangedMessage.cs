/*
 * Carries the chosen size, fixed at construction, plus a settable IsCustom flag.
 */
namespace Velvotro.Messages
{
    public class SizeChangedMessage
    {
        public int Size { get; }
        public bool IsCustom { get; set; }

        public SizeChangedMessage(int size)
        {
            Size = size;
        }
    }
}
