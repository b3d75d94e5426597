namespace Lunacy.Services;

/// <summary>
/// A downloaded icon file (SVG or PNG).
/// </summary>
public sealed class IconDownload(byte[] data)
{
    public byte[] Data { get; } = data;

    public Stream OpenStream() => new MemoryStream(Data, false);
}
