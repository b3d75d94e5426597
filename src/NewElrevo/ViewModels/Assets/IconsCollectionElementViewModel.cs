/*
 * Provides the collections page of the icons asset: it wraps an IconsCollectionsViewModel built on
 * the given navigator, plus a menu of the navigator's collections. The detail, preview and export
 * objects are shared with the browser page and are only handed out. GetDetail also points the
 * exchange service at this page's export info before returning the detail view.
 */
using NewElrevo.Export;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using System.Windows.Input;
using NewElrevo.ViewModels.Exporters;
using NewElrevo.ViewModels.Icons;

namespace NewElrevo.ViewModels.Assets;

public class IconsCollectionElementViewModel : ViewModelBase, IWorkspaceAssetPage<IconsCollectionsViewModel>
{
    private readonly IconsDetailViewModel _detailViewModel;
    
    private readonly IconPreviewViewModel _previewViewModel;
    
    private readonly IconsExportInfo _exportInfo;
    
    public IconsCollectionsViewModel Model { get; }

    public IconsCollectionMenuItemsViewModel IconsCollectionMenuViewModel { get; }

    /// <summary>
    /// Built on first access; the reload message carries whether the user is signed in at the time
    /// of the click.
    /// </summary>
    public ICommand ReloadCommand => field ??= Make(() =>
    {
        Messenger.Default.Send(new IconsCollectionsReloadMessage(IoC.Get<IAuthService>().IsLoggedIn));
    });

    public IconsCollectionElementViewModel(IconsDetailViewModel detailViewModel, IconPreviewViewModel previewViewModel, IconsCollectionsNavigatorViewModel iconsCollectionsNavigatorViewModel, IconsExportInfo exportInfo)
    {
        _detailViewModel = detailViewModel;
        _previewViewModel = previewViewModel;
        _exportInfo = exportInfo;
        Model = new IconsCollectionsViewModel(iconsCollectionsNavigatorViewModel);
        IconsCollectionMenuViewModel = new IconsCollectionMenuItemsViewModel(iconsCollectionsNavigatorViewModel.IconsCollectionsViewModels);
    }

    public AssetDetailViewModelBase GetDetail()
    {
        // Makes later exports use this page's settings, so it depends on GetDetail being called
        // when the page shows its detail.
        IoC.Get<IExchangeService>().ExportInfo = _exportInfo;
        return _detailViewModel;
    }

    public AssetPreviewItemViewModel GetPreview()
    {
        return _previewViewModel;
    }

    public IExportData? CreateExportData(object element)
    {
        if (element is not IIconSvg icon)
        {
            return null;
        }
        // Elements that are not IIconSvg give null; the flag is true only while the chosen
        // generator is the SVG one.
        return new IconExportData(icon, _exportInfo.FileExportGenerator is SvgExportGenerator);
    }

    public ILoaderNavigator GetNavigation()
    {
        return Model.Navigation;
    }
}
