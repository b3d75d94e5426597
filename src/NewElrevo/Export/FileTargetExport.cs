/*
 * Writes exported items to disk after asking where: one item to a file from a save dialog, several
 * into a chosen folder. Each item may be replaced through TakePurchase and passed to TryUpdate
 * with the shared settings, then its content is fetched, turned into a stream by the generator and
 * saved. Several items are downloaded in concurrent batches but written one at a time, and a final
 * toast offers the folder or reports a failed download.
 */
using System.Threading;
using System.Threading.Tasks;
using NewElrevo.ViewModels.Assets;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Notifications;
using NewElrevo.ViewModels.Exporters;

namespace NewElrevo.Export;

public class FileTargetExport : ITargetExport
{
    private readonly IDialogService _dialogService = IoC.Get<IDialogService>();

    public async Task ExportSingle(IExportData exportData, IExportInfo exportInfo, Action? progress,
        CancellationToken token)
    {
        // An item with a generator of its own is named and typed by it, as it is written.
        ExportAssist.TryUpdate(exportInfo, exportData);
        var destinationPath = await _dialogService.SaveAsync(exportData.GetName(),
            [exportInfo.FileExportGenerator.FileExtension]);

        // A cancelled save dialog returns null and nothing is written.
        if (destinationPath is { })
        {
            // The item may be swapped for the one TakePurchase returns, so the settings are
            // updated again for it.
            exportData = await ExportAssist.TakePurchase(exportData, exportInfo);
            ExportAssist.TryUpdate(exportInfo, exportData);

            var source = await exportData.GetContent(exportInfo, token);
            if (source is null)
                throw new InvalidDataException("Unable to download the export source.");
            await using var fileStream = exportInfo.FileExportGenerator.Generate(source, exportInfo);
            await ExportAssist.SaveToFile(fileStream, destinationPath.Path);
            progress?.Invoke();

            TryShowToast(Path.GetDirectoryName(destinationPath.Path));
        }
    }

    /// <summary>
    /// Exports all given items to a designated folder, choosing the location.
    /// </summary>
    public async Task ExportMany(IExportData[] exportDataArray, IExportInfo exportInfo, Action? progress,
        CancellationToken token)
    {
        var writeDestinationFolder = await _dialogService.SelectFolderAsync();

        if (writeDestinationFolder is not null)
        {
            var offset = 0;
            var failed = false;

            while (offset < exportDataArray.Length)
            {
                // Portion sets the batch size, at least 1: 10 items with Portion 4 give batches of
                // 4, 4 and 2; Portion 0 or less gives batches of one.
                var portion = exportDataArray
                    .Skip(offset).Take(Math.Max(1, exportInfo.Portion)).ToArray();

                var downloads = new Task<(IExportInfo Info, string Name, object? Source)>[portion.Length];
                for (var index = 0; index < portion.Length; index++)
                {
                    // TakePurchase runs one item at a time; only the downloads run concurrently.
                    var exportData = await ExportAssist.TakePurchase(portion[index], exportInfo);

                    ExportAssist.TryUpdate(exportInfo, exportData);

                    // Each download gets a copy of the icon settings as they stand after this
                    // item's update, so changes to the shared object for the next item do not
                    // reach it.
                    var info = SnapshotIconInfo(exportInfo);

                    downloads[index] = DownloadSourceAsync(exportData, info, token);
                }

                var nameSourceTupleArray = await Task.WhenAll(downloads);
                offset += nameSourceTupleArray.Length;

                try
                {
                    // write sequentially so only one stream is open at a time
                    foreach (var (info, name, sourceData) in nameSourceTupleArray)
                    {
                        // An item with no content is skipped; the rest continue, and the final
                        // toast reports failure instead of success.
                        if (sourceData is null)
                        {
                            failed = true;
                            continue;
                        }

                        var fileStream = await Task.Run(() => info.FileExportGenerator.Generate(sourceData, info), token);
                        try
                        {
                            var fileName = ExportAssist.GetFileName(writeDestinationFolder.Path, name,
                                info.FileExportGenerator.FileExtension, true);
                            await ExportAssist.SaveToFile(fileStream, fileName);
                            progress?.Invoke();
                        }
                        finally
                        {
                            await fileStream.DisposeAsync();
                        }
                    }
                }
                finally
                {
                    // Disposable sources are disposed after the batch, whether or not writing
                    // succeeded.
                    foreach (var t in nameSourceTupleArray)
                        (t.Source as IDisposable)?.Dispose();
                }
            }

            if (failed)
            {
                IoC.Get<IToastService>().Show(new Toast(ToastIconType.Error, "Download failed. Please try again"));
            }
            else
            {
                TryShowToast(writeDestinationFolder.Path);
            }
        }
    }

    private static async Task<(IExportInfo Info, string Name, object? Source)> DownloadSourceAsync(
        IExportData exportData,
        IExportInfo info,
        CancellationToken token)
    {
        // The returned tuple carries the settings copy given here, so each write uses the settings
        // of its own download.
        var (_, name, source) = await ExportAssist.GetNameSourceTuple(exportData, info, token);
        return (info, name, source);
    }

    private static IExportInfo SnapshotIconInfo(IExportInfo info)
    {
        // Other settings are shared as they are, not copied.
        if (info is not IconsExportInfo iconInfo)
            return info;

        return new IconsExportInfo
        {
            Color = iconInfo.Color,
            IsMulticolor = iconInfo.IsMulticolor,
            FileExportGenerator = iconInfo.FileExportGenerator,
            Size = iconInfo.Size,
            Portion = iconInfo.Portion,
            Mode = iconInfo.Mode,
            TargetExport = iconInfo.TargetExport
        };
    }

    private static void TryShowToast(string folderPath)
    {
        // A null or empty folder, as for a root path, shows no toast.
        if (string.IsNullOrEmpty(folderPath)) return;
        IoC.Get<IToastService>().Show(new ActionToast(ToastIconType.Success, "Export Completed!",
            "Open file location", () => { IoC.Get<ILaunchService>().OpenFolderAsync(folderPath); })
        {
            IsContinuable = false
        });
    }
}
