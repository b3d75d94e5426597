/*
 * Immutable message carrying a WPF Color fixed at construction.
 */
namespace Velvotro.Messages
{
    using System.Windows.Media;

    public class ColorChangedMessage
    {
        public Color Color { get; }

        public ColorChangedMessage(Color color)
        {
            Color = color;
        }
    }
}
