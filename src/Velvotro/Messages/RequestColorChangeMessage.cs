/*
 * Immutable message carrying a requested Color, fixed when the message is constructed.
 */
namespace Velvotro.Messages
{
    using System.Windows.Media;

    public class RequestColorChangeMessage
    {
        public Color Color { get; }

        public RequestColorChangeMessage(Color color)
        {
            Color = color;
        }
    }
}
