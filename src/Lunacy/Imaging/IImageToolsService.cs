namespace Lunacy.Imaging;

/// <summary>
/// Turns an encoded image into the bitmap type the UI toolkit shows (given by the program).
/// </summary>
public interface IImageToolsService
{
    object BitmapImageFromStream(Stream stream);
}
