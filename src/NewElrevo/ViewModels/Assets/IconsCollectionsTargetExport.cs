/*
 * Adds exported icons to a single collection. File-content data is read as string content and
 * turned into add-icon requests. Workspace icon data is built straight from the icon model. After
 * either path, the collection is updated.
 */
using NewElrevo.Export;
using Lunacy.DTO.Icons;
using NewElrevo.ViewModels.Exporters;

namespace NewElrevo.ViewModels.Assets;

public class IconsCollectionsTargetExport : ITargetExport
{
    private readonly IconsCollectionViewModel _iconsCollection;

    public IconsCollectionsTargetExport(IconsCollectionViewModel iconsCollection)
    {
        _iconsCollection = iconsCollection;
    }

    /// <summary>
    /// Number of file exports whose content is fetched at once and sent in one AddIcons call.
    /// </summary>
    private const int BatchSize = 12;

    public async Task ExportSingle(IExportData exportData, IExportInfo exportInfo, Action progress, CancellationToken token = default)
    {
        switch (exportData)
        {
            // Data of any other type adds nothing, but the collection is still updated.
            case FileContentSourceExportData:
                await FromFileExportSingle(exportData, exportInfo, token);
                break;
            case IconExportData iconExportData:
                await FromWorkspaceExportSingle(iconExportData);
                break;
        }

        await _iconsCollection.Update();
    }

    public async Task ExportMany(IExportData[] exportDataArray, IExportInfo exportInfo, Action progress, CancellationToken token = default)
    {
        // The first element decides the path for the whole array; an empty array throws
        // IndexOutOfRangeException.
        switch (exportDataArray[0])
        {
            case FileContentSourceExportData:
                await FromFileExportMany(exportDataArray, exportInfo, token);
                break;
            case IconExportData:
                // Elements that are not IconExportData are dropped.
                await FromWorkspaceExportMany(exportDataArray.OfType<IconExportData>().ToArray());
                break;
        }

        await _iconsCollection.Update();
    }

    private async Task FromFileExportSingle(IExportData exportData, IExportInfo exportInfo, CancellationToken token)
    {
        // Null content throws NullReferenceException, and content that is not a string throws
        // InvalidCastException.
        var source = await exportData.GetContent(exportInfo, token) ?? throw new NullReferenceException("source");
        if (source is not string fileContent)
        {
            throw new InvalidCastException("source");
        }
        var request = IconsCollectionViewModel.CreateAddIconRequest(exportData.GetName(), fileContent);
        await _iconsCollection.AddIcon(request);
    }

    private async Task FromFileExportMany(IExportData[] exportDataArray, IExportInfo exportInfo, CancellationToken token)
    {
        var offset = 0;
        // Batches run one after another; for example, 30 items go as 12, 12 and 6. Within a batch,
        // contents load in parallel.
        while (offset < exportDataArray.Length)
        {
            var batch = exportDataArray.Skip(offset).Take(BatchSize).ToArray();
            var tasks = batch.Select(p => GetUserIconData(p, exportInfo, token));
            // OfType drops the null results, so items whose content is not a string are skipped
            // silently.
            var nameAndFileContentQueue = (await Task.WhenAll(tasks)).OfType<(string, string, bool)>();
            var addIconRequests = nameAndFileContentQueue.Select(p => IconsCollectionViewModel.CreateAddIconRequest(p.Item1, p.Item2)).ToArray();
            // A batch with nothing usable makes no AddIcons call.
            if (addIconRequests.Length != 0)
            {
                await _iconsCollection.AddIcons(addIconRequests);
            }
            offset += batch.Length;
        }
    }
    
    /// <summary>
    /// Returns null for non-string content; the bool is true in every non-null result.
    /// </summary>
    private async Task<(string name, string fileContent, bool isFile)?> GetUserIconData(IExportData exportData, IExportInfo exportInfo, CancellationToken token)
    {
        var (_, name, source) = await ExportAssist.GetNameSourceTuple(exportData, exportInfo, token);
        if (source is string fileContent)
        {
            return (name, fileContent, true);
        }
        return null;
    }

    private Task FromWorkspaceExportSingle(IconExportData iconExportData)
    {
        var request = IconsCollectionViewModel.CreateAddIconRequest(iconExportData.Model);
        return _iconsCollection.AddIcon(request);
    }

    private Task FromWorkspaceExportMany(IconExportData[] iconExportDataArray)
    {
        var requests = iconExportDataArray.Select(p => IconsCollectionViewModel.CreateAddIconRequest(p.Model)).ToArray();
        return _iconsCollection.AddIcons(requests);
    }
}
