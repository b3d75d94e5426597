/*
 * Holds the selected assets and the active asset page, and keeps the detail and preview panels in
 * step with them. Every change to Collection schedules Refresh on the dispatcher, which updates
 * the detail and shows the preview. ChangePage clears the selection and installs the new page's
 * detail and preview. Export data and deletion both work on the current Collection.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using NewElrevo.Export;
using Lunacy.Mvvm;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class WorkspaceSelectorViewModel : ViewModelBase, IWorkspaceSelector, ISourceExport, IDeletable
{
    private IWorkspaceAssetPage<LoaderBaseViewModel>? _page;

    public AssetDetailViewModelBase DetailViewModel { get; private set; } = null!;
    public ObservableCollection<object> Collection { get; } = [];
    public AssetPreviewViewModel PreviewViewModel { get; } = new();

    public WorkspaceSelectorViewModel()
    {
        Collection.CollectionChanged += SelectedAssetsOnCollectionChanged;
    }

    public override void CleanUp()
    {
        Collection.CollectionChanged -= SelectedAssetsOnCollectionChanged;
        PreviewViewModel.CleanUp();
    }

    private void SelectedAssetsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Dispatcher.Run(Refresh);
    }

    public void ChangePage(IWorkspaceAssetPage<LoaderBaseViewModel> page)
    {
        if (_page == page)
            return;

        _page = page;
        // Clearing raises CollectionChanged, so a Refresh is queued for the new page.
        Collection.Clear();

        // A null page throws, but only after _page is set and the selection is cleared.
        DetailViewModel = _page?.GetDetail() ?? throw new NullReferenceException();
        DetailViewModel!.Update();

        RaisePropertyChanged(nameof(DetailViewModel));

        PreviewViewModel.Hide();
        PreviewViewModel.Preview = _page.GetPreview();
    }

    public Task<IEnumerable<IExportData>?> GetExportData(IExportInfo exportInfo)
    {
        return Task.FromResult<IEnumerable<IExportData>?>(
            _page != null
                ? Collection.Select(p => _page.CreateExportData(p)).Where(p => p is not null)!
                : null);
    }

    public bool CanExport()
    {
        return Collection.Any();
    }

    public void Refresh()
    {
        DetailViewModel?.Update();
        PreviewViewModel.Show();
    }

    public bool CanDelete() => Collection.Count > 0 && Collection.All(p => p is IDeletable);

    public Task Delete()
    {
        // Iterating a copy lets each element be removed from Collection inside the loop. Every
        // removal queues a Refresh, and one more runs directly after the loop.
        foreach (var element in Collection.ToList())
        {
            if (element is IDeletable d)
                d.Delete();

            Collection.Remove(element);
        }

        Refresh();
        return Task.CompletedTask;
    }
}
