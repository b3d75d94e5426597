/*
 * Accepts drops onto icon collections. Validate resolves the target collection from the sender's
 * DataContext, which can be the collection itself, the selected collection of a collections view,
 * or that selection when the workspace's selected asset loads collections. It also resolves the
 * source from the transfer. Execute validates again, keeps only SVG files, reports any skipped
 * files in a toast and passes source and target to the exchange service for export. The two fields
 * carry state from Validate to Execute. They belong to the single shared Instance, so they always
 * hold the most recent drag's values, and Leave clears the target.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Lunacy.Base;
using NewElrevo.Export;
using NewElrevo.ViewModels.Assets;
using Lunacy.Notifications;

namespace NewElrevo.Controls.Behaviors;

public sealed class IconsCollectionsElrevoDropHandler : ElrevoDropHandler
{
    public static IconsCollectionsElrevoDropHandler Instance { get; } = new();

    private ISourceExport? _sourceExport;
    private IconsCollectionViewModel? _iconsCollectionViewModel;

    public override bool Validate(object sender, DragEventArgs e, object sourceContext, object targetContext, object state)
    {
        var dataContext = (sender as Control)?.DataContext;
        _iconsCollectionViewModel = dataContext switch
        {
            IconsCollectionViewModel iconsCollection => iconsCollection,
            IconsCollectionsViewModel icons => icons.Navigation.SelectedIconsCollection,
            WorkspaceViewModel {SelectedAsset.LoaderModel: IconsCollectionsViewModel icons} => icons.Navigation.SelectedIconsCollection,
            _ => null
        };
        
        if (_iconsCollectionViewModel == null)
            return false;
        
        _sourceExport = GetSourceExport(e.DataTransfer);

        // On the workspace itself, only dropped files are accepted; a drag of the in-app workspace
        // selection is refused.
        if (dataContext is WorkspaceViewModel && _sourceExport is not FileSourceExport)
        {
            return false;
        }

        return _sourceExport != null;
    }

    public override Task<bool> Execute(object sender, DragEventArgs e, object sourceContext, object targetContext, object state)
    {
        // Validate runs again so the fields reflect this drop's event rather than the last Over.
        if (!Validate(sender, e, sourceContext, targetContext, state) || _iconsCollectionViewModel == null)
            return Task.FromResult(false);
        
        // The null-forgiving operator is backed by Validate, which returns true only when
        // _sourceExport is set.
        ISourceExport sourceExport = _sourceExport!;
        if (sourceExport is FileSourceExport fileSourceExport)
        {
            // The extension check ignores case. For ["a.svg", "b.PNG", "c.SVG"], the files a.svg
            // and c.SVG are exported, and b.PNG is reported as skipped.
            var svgPaths = fileSourceExport.FileNames.Where(IsSvg).ToArray();
            var skippedPaths = fileSourceExport.FileNames.Where(p => !IsSvg(p)).ToArray();
            ReportSkippedFiles(skippedPaths);

            // When every file is skipped, the toast has already been shown and the drop ends with
            // None.
            if (svgPaths.Length == 0)
                return Task.FromResult(false);

            sourceExport = new FileSourceExport(svgPaths);
        }

        var targetExport = new IconsCollectionsTargetExport(_iconsCollectionViewModel);
        
        var exchangeService = IoC.Get<IExchangeService>();
        exchangeService.Export(sourceExport, targetExport);
        
        return Task.FromResult(true);
    }

    private static bool IsSvg(string path) => Path.GetExtension(path).Equals(".svg", StringComparison.OrdinalIgnoreCase);

    private static void ReportSkippedFiles(string[] skippedFiles)
    {
        if (skippedFiles.Length == 0)
            return;

        // Trimming the trailing separator makes a dropped folder path such as ".../icons/" show as
        // "icons" rather than an empty name. With several skipped files the message shows a count,
        // for example "3 files".
        string? name = skippedFiles.Length == 1
                       ? Path.GetFileName(Path.TrimEndingDirectorySeparator(skippedFiles[0]))
                       : $"{skippedFiles.Length} files";

        IoC.Get<IToastService>().Show(new(
                                          ToastIconType.Warning,
                                          $"{name} not added: collections take SVG files only")
        {
            IsContinuable = false,
        });
    }

    public override void Leave(object sender, RoutedEventArgs e)
    {
        _iconsCollectionViewModel = null;
        base.Leave(sender, e);
    }

    /// <summary>
    /// A transfer that is a DataTransfer object is treated as an in-app drag, and its source is the
    /// current workspace selection rather than its items. Any other transfer is read as files by
    /// local path, and it yields null when it holds none.
    /// </summary>
    private static ISourceExport? GetSourceExport(IDataTransfer data)
    {
        if (data is not DataTransfer)
        {
            var files = data.TryGetFiles();
            return files is {Length: > 0}
                            ? new FileSourceExport(files.Select(p => p.Path.LocalPath))
                            : null;
        }

        ISourceExport sourceExport = IoC.Get<IWorkspaceSelector>();
        return sourceExport;
    }
}
