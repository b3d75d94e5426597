/*
 * Creates a named empty temporary file for each item before any content exists, then fills them.
 * CreateFiles must run first: it stores the prepared files in a field that ExportSingle and
 * ExportMany read.
 */
using System.IO;
using System.Threading;
using Lunacy.IO;

namespace NewElrevo.Export;

public class FileDoDropTargetExport : ITargetExport
{
    private readonly string _pathTemp = PathsHelper.LunacyTempDataFolderPath;
    private FileDropData[] _fileDropDataArray = Array.Empty<FileDropData>();

    public async Task<IEnumerable<string>> CreateFiles(ISourceExport sourceExport, IExportInfo exportInfo)
    {
        var exportDataArray = await sourceExport.GetExportData(exportInfo);
        // A null result gives no files; ToArray creates every empty file now, before the names are
        // returned.
        _fileDropDataArray = exportDataArray?.Select(p => CreateFileData(p, exportInfo)).ToArray()
            ?? Array.Empty<FileDropData>();
        return _fileDropDataArray.Select(p => p.FileName);
    }

    public async Task ExportSingle(IExportData exportData, IExportInfo exportInfo, Action? progress,
        CancellationToken token)
    {
        // Fills the first file CreateFiles prepared; with none prepared, indexing throws.
        await _fileDropDataArray[0].LoadContent();
        progress?.Invoke();
    }

    public async Task ExportMany(IExportData[] exportDataArray, IExportInfo exportInfo, Action? progress,
        CancellationToken token)
    {
        // Files are filled one at a time, in the order CreateFiles made them.
        foreach (var fileDropData in _fileDropDataArray)
        {
            await fileDropData.LoadContent();
            progress?.Invoke();
        }
    }

    private FileDropData CreateFileData(IExportData exportData, IExportInfo exportInfo)
    {
        Directory.CreateDirectory(_pathTemp);

        var fileDrop = new FileDropData(exportData, exportInfo);
        fileDrop.CreateEmptyFile(_pathTemp);

        return fileDrop;
    }
}
