namespace Lunacy.IO;

/// <summary>
/// A file whose content is read when asked for.
/// </summary>
public interface IFileContentSource
{
    string Path { get; }

    Stream GetContentStream();
}

public sealed class GdfFileSource(string path) : IFileContentSource
{
    public string Path { get; } = path;

    public Stream GetContentStream() => File.OpenRead(Path);
}
