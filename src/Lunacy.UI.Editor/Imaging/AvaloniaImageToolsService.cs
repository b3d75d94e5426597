using Avalonia.Media.Imaging;

namespace Lunacy.Imaging;

/// <summary>Decodes images into Avalonia bitmaps, the type the views show.</summary>
public sealed class AvaloniaImageToolsService : IImageToolsService
{
    public object BitmapImageFromStream(Stream stream) => new Bitmap(stream);
}
