/*
 * Supplies the data for dragging the workspace selection out as files. GetDataObject first points
 * the selection's detail view model at a file target export. If TryShowDialog returns true, it
 * returns an empty transfer. Otherwise it creates the export files, wraps each path as a storage
 * file, adds them as File items and awaits Download before returning. TakePurchase forwards to the
 * same detail view model and is called after the drop has been accepted.
 */
using System.Diagnostics;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Lunacy.Base;
using Lunacy.Logging;
using NewElrevo.Export;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.Controls.Behaviors;

public class WorkspaceSelectorDoDrop : IDoDrop
{
    public static WorkspaceSelectorDoDrop Instance { get; } = new();
    private readonly ISourceExport _sourceExport = IoC.Get<IWorkspaceSelector>();
    private readonly FileDoDropTargetExport _targetExport = new();

    /// <summary>
    /// The detail view model is looked up on each access, so it always follows the current
    /// selection.
    /// </summary>
    private static AssetDetailViewModelBase DetailViewModel => IoC.Get<IWorkspaceSelector>().DetailViewModel;

    public async Task<DataTransfer> GetDataObject(IStorageProvider storageProvider)
    {
        if (storageProvider == null)
            throw new NullReferenceException("storageProvider");
        
        var dataObject = new DataTransfer();

        DetailViewModel.SetTargetExport(_targetExport);
        if (DetailViewModel.TryShowDialog())
            return dataObject;

        var files = await GetStorageFiles(storageProvider, _sourceExport, _targetExport);
        foreach (var file in files)
        {
            dataObject.Add(DataTransferItem.Create(DataFormat.File, file));
        }

        // Download is awaited after the files exist but before the transfer is returned, so the
        // drag starts only when it completes.
        await DetailViewModel.Download();

        return dataObject;
    }

    public Task TakePurchase() => DetailViewModel.TakePurchase();

    private async Task<IEnumerable<IStorageFile>> GetStorageFiles(IStorageProvider storageProvider, ISourceExport sourceExport,
                                                                  FileDoDropTargetExport targetExport)
    {
        var exportInfo = IoC.Get<IExchangeService>().ExportInfo;
        var fileNames = (await targetExport.CreateFiles(sourceExport, exportInfo)).ToArray();
        var files = new List<IStorageFile>(fileNames.Length);

        foreach (var fileName in fileNames)
        {
            // A path the provider cannot resolve is logged and left out, so the result may hold
            // fewer files than were created. When a debugger is attached, it also breaks.
            var storageFile = await storageProvider.TryGetFileFromPathAsync(fileName);
            if (storageFile == null)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                Logger.Log("Storage file is null: " + fileName);
            }
            else
                files.Add(storageFile);
        }

        return files;
    }
}
