/*
 * Links the photo list to the shared detail, preview and export settings of the Photos asset. It
 * also turns each selected photo into the export item that matches the current export mode.
 */
using NewElrevo.Export;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class PhotosElementViewModel : ViewModelBase, IWorkspaceAssetPage<PhotosViewModel>
{
    private readonly PhotosDetailViewModel _detailViewModel;
    private readonly PhotoPreviewViewModel _previewViewModel;
    private readonly MooseExportInfo _exportInfo;

    public PhotosViewModel Model { get; } = new();

    public PhotosElementViewModel(PhotosDetailViewModel detailViewModel, PhotoPreviewViewModel previewViewModel, MooseExportInfo exportInfo)
    {
        _detailViewModel = detailViewModel;
        _previewViewModel = previewViewModel;
        _exportInfo = exportInfo;
    }

    public AssetDetailViewModelBase GetDetail()
    {
        // Getting the detail also points the exchange service at this page's export info, so every
        // caller that opens this page gets that side effect.
        IoC.Get<IExchangeService>().ExportInfo = _exportInfo;
        return _detailViewModel;
    }

    public AssetPreviewItemViewModel GetPreview() => _previewViewModel;

    public IExportData? CreateExportData(object? element)
    {
        // Non-photos give null, which WorkspaceSelectorViewModel.GetExportData filters out.
        if (element is not PhotoViewModel photo)
        {
            return null;
        }

        // Demo and Quality ignore the size. Any other mode exports at the selected size, or at
        // MooseSize.Default when no size is selected or it isn't a MooseSize.
        return _exportInfo.Mode switch
        {
            ExportMode.Demo => new PhotoExportDemoData(photo),
            ExportMode.Quality => new PhotoExportHighQualityData(photo),
            _ => new PhotoExportData(photo, _exportInfo.Size as MooseSize ?? MooseSize.Default)
        };
    }

    public ILoaderNavigator GetNavigation() => Model.Navigation;
}
