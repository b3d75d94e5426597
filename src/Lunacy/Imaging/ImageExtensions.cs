using SkiaSharp;

namespace Lunacy.Imaging;

public static class ImageExtensions
{
    /// <summary>
    /// The image encoded as PNG, or null when it cannot be encoded.
    /// </summary>
    public static byte[]? ToPngBytes(this SKImage image)
    {
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data?.ToArray();
    }
}
