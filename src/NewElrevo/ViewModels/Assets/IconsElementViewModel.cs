/*
 * Ties an icons page's detail, preview and export info together for the workspace; GetDetail
 * publishes the export info to the exchange service before handing out the detail view model.
 */
using NewElrevo.Export;
using Lunacy;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.ViewModels.Exporters;
using NewElrevo.ViewModels.Icons;

namespace NewElrevo.ViewModels.Assets;

public class IconsElementViewModel(
    IconsDetailViewModel detailViewModel,
    IconPreviewViewModel previewViewModel,
    IconsExportInfo exportInfo) : ViewModelBase, IWorkspaceAssetPage<IconsViewModel>
{
    public IconsViewModel Model { get; } = new();

    public AssetDetailViewModelBase GetDetail()
    {
        IoC.Get<IExchangeService>().ExportInfo = exportInfo;
        return detailViewModel;
    }

    public AssetPreviewItemViewModel GetPreview() => previewViewModel;

    public NewElrevo.Export.IExportData CreateExportData(object element) =>
        element is IIconSvg model 
            ? new IconExportData(model, exportInfo.FileExportGenerator is SvgExportGenerator) 
            : null;

    public ILoaderNavigator GetNavigation() => Model.Navigation;
}
