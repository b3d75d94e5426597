/*
 * Writes one exported item to a file in two steps: CreateEmptyFile picks a name under a folder and
 * creates a zero-length file, and LoadContent later fetches the content, runs it through the
 * export generator and writes it there. CreateEmptyFile must come first, as LoadContent writes to
 * FileName.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.Export;

public class FileDropData
{
    private readonly IExportData _exportData;
    private readonly IExportInfo _exportInfo;

    public string FileName { get; private set; } = string.Empty;

    public FileDropData(IExportData exportData, IExportInfo exportInfo)
    {
        _exportData = exportData;
        _exportInfo = exportInfo;
    }

    public void CreateEmptyFile(string path)
    {
        var extension = _exportInfo.FileExportGenerator.FileExtension;
        FileName = ExportAssist.GetFileName(path, _exportData.GetName(), extension, true);

        using var _ = File.Create(FileName);
    }

    public async Task LoadContent()
    {
        try
        {
            var source = await _exportData.GetContent(_exportInfo, CancellationToken.None);
            if (source is null)
                throw new InvalidDataException("Unable to download the export source.");

            await using var sourceStream = _exportInfo.FileExportGenerator.Generate(source, _exportInfo);
            await ExportAssist.SaveToFile(sourceStream, FileName);
        }
        catch
        {
            // Any failure, missing content included, removes the placeholder so no empty or
            // partial file remains, then rethrows.
            if (File.Exists(FileName))
                File.Delete(FileName);
            throw;
        }
    }
}
