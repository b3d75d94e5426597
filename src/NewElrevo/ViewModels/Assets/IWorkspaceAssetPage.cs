/*
 * Covariant in T, so a page over any derived loader model fits
 * IWorkspaceAssetPage<LoaderBaseViewModel>; it builds detail, preview, export data and navigation.
 */
using Lunacy.ViewModels;
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public interface IWorkspaceAssetPage<out T> where T : LoaderBaseViewModel
{
    T Model { get; }
    AssetDetailViewModelBase GetDetail();
    AssetPreviewItemViewModel GetPreview();
    IExportData CreateExportData(object element);

    ILoaderNavigator GetNavigation();
}
