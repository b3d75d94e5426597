/*
 * Exposes a fixed list of file paths as an export source: the paths are copied at construction,
 * CanExport is false when there are none, and each path becomes file-content export data.
 */
namespace NewElrevo.Export;

public class FileSourceExport : ISourceExport
{
    private readonly IReadOnlyList<string> _fileNames;

    public IReadOnlyList<string> FileNames => _fileNames;

    public FileSourceExport(IEnumerable<string> fileNames)
    {
        _fileNames = fileNames.ToArray();
    }

    public Task<IEnumerable<IExportData>?> GetExportData(IExportInfo exportInfo)
    {
        return Task.FromResult<IEnumerable<IExportData>?>(_fileNames.Select(p =>
            new FileContentSourceExportData(new Lunacy.IO.GdfFileSource(p))
        ));
    }

    public bool CanExport()
    {
        return _fileNames.Any();
    }
}
