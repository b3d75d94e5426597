/*
 * Passes the already downloaded PNG stream through unchanged as the export file; any source that
 * isn't a stream throws InvalidCastException.
 */
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public class PhotoPngExportGenerator : IFileExportGenerator
{
    public string FileExtension => ".png";

    public Stream Generate(object? source, IExportInfo exportInfo)
    {
        return source as Stream ?? throw new InvalidCastException(nameof(source));
    }
}
