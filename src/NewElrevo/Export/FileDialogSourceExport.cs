/*
 * Supplies files the user picks at export time: a picker limited to the constructor's filters
 * opens, and each chosen file becomes file-content export data. A cancelled dialog yields null
 * rather than an empty sequence.
 */
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;

namespace NewElrevo.Export;

public class FileDialogSourceExport : ISourceExport
{
    private readonly string[] _fileTypeFilters;
    private readonly IDialogService _dialogService = IoC.Get<IDialogService>();

    public FileDialogSourceExport(params string[] fileTypeFilters)
    {
        _fileTypeFilters = fileTypeFilters;
    }

    public async Task<IEnumerable<IExportData>?> GetExportData(IExportInfo exportInfo)
    {
        var files = await _dialogService.OpenFilesAsync(_fileTypeFilters);
        return files?.Select(p => new FileContentSourceExportData(new GdfFileSource(p.Path)));
    }

    public bool CanExport()
    {
        return true;
    }
}
