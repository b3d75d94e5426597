using SkiaSharp;

namespace Lunacy.Services;

/// <summary>
/// The decoded PNG preview of an icon, which the icon control draws in the icon's colour.
/// </summary>
public sealed class IconPngPreview
{
    private IconPngPreview(SKBitmap bitmap)
    {
        Bitmap = bitmap;
    }

    public SKBitmap Bitmap { get; }

    /// <summary>
    /// The longer side, in pixels.
    /// </summary>
    public int PixelSize => Math.Max(Bitmap.Width, Bitmap.Height);

    public static IconPngPreview Decode(Stream stream) =>
        new(SKBitmap.Decode(stream) ?? throw new InvalidDataException("The icon preview is not an image"));

    /// <summary>
    /// The PNG with every pixel's opacity scaled by alpha/255; fully opaque returns it as it is.
    /// </summary>
    public static byte[] ApplyAlpha(byte[] png, byte alpha)
    {
        if (alpha == byte.MaxValue)
            return png;

        using var bitmap = SKBitmap.Decode(png) ?? throw new InvalidDataException("The icon is not an image");
        using var surface = SKSurface.Create(new SKImageInfo(bitmap.Width, bitmap.Height));
        surface.Canvas.Clear(SKColors.Transparent);
        using var paint = new SKPaint { Color = SKColors.Black.WithAlpha(alpha) };
        surface.Canvas.DrawBitmap(bitmap, 0, 0, paint);
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
