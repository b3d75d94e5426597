namespace Lunacy.Gdf.Abstract;

public interface IClipboardService
{
    void SetText(string text);

    /// <summary>
    /// The clipboard's text, or null when it holds none.
    /// </summary>
    Task<string> GetText();
}

public enum ClipboardDataType
{
    None,
    Text,
    Image,
    File,
    Embed,
    Lunacy
}
