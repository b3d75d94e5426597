/*
 * Selector over an observable object collection with detail and preview view models, switched
 * between asset pages by ChangePage, and also bound by the ISourceExport and IDeletable contracts.
 */
using System.Collections.ObjectModel;
using Lunacy.ViewModels;
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public interface IWorkspaceSelector : ISourceExport, IDeletable
{
    ObservableCollection<object> Collection { get; }
    AssetDetailViewModelBase DetailViewModel { get; }
    AssetPreviewViewModel PreviewViewModel { get; }
    void ChangePage(IWorkspaceAssetPage<LoaderBaseViewModel> page);
    void Refresh();
    void CleanUp();
}
