/*
 * Immutable width and height pair with a "W x H" text form, for example "64 x 64"; the protected
 * constructor leaves creation to subclasses and to the shared zero-sized Empty instance.
 */
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets
{
    public class AssetSize : IAssetSize
    {
        public static readonly AssetSize Empty = new(0, 0);

        public int Width { get; }
        public int Height { get; }

        protected AssetSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public override string ToString()
        {
            return $"{Width} x {Height}";
        }
    }
}
