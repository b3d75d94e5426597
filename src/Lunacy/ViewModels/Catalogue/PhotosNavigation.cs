/*
 * Drives the photos list from a chosen type, order and search text, kept as plain settable state
 * in a PhotosLoaderCreator. Each navigator setter writes the creator directly, then Changed raises
 * PropertyChanged for all three choices and Updated. Init relies on the subclass to fill the types
 * and orders only while no types exist, then picks defaults. GetLoader builds a PhotosLoader from
 * the current choice and starts the subclass hook without waiting for it.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization.Metadata;
using Lunacy.DTO;
using Lunacy.DTO.Photos;
using Lunacy.Logging;
using Lunacy.Mvvm;

namespace Lunacy.ViewModels;

/// <summary>
/// The photos list's choice: a type, an order and a search text.
/// </summary>
public abstract class PhotosNavigationBaseViewModel : ViewModelBase, ILoaderNavigator
{
    /// <summary>
    /// The creator raises no events of its own, so only this class's setters lead to a reload.
    /// </summary>
    public PhotosLoaderCreator LoaderCreator { get; } = new();

    public ObservableCollection<PhotoTypeViewModel> Types => LoaderCreator.PhotoTypeViewModels;

    public ObservableCollection<PhotoOrderViewModel> Orders => LoaderCreator.PhotoOrderViewModels;

    public PhotoTypeViewModel SelectedType
    {
        get => LoaderCreator.PhotoTypeViewModel;
        set
        {
            // Null and the current type are ignored, so no reload happens.
            if (value == null || value == LoaderCreator.PhotoTypeViewModel)
                return;
            LoaderCreator.PhotoTypeViewModel = value;
            Changed();
        }
    }

    public PhotoOrderViewModel SelectedOrder
    {
        get => LoaderCreator.PhotoOrderViewModel;
        set
        {
            if (value == null || value == LoaderCreator.PhotoOrderViewModel)
                return;
            LoaderCreator.PhotoOrderViewModel = value;
            Changed();
        }
    }

    public string SearchText
    {
        get => LoaderCreator.SearchText;
        set
        {
            // A blank or null text is accepted; Create trims it, and the loader then drops the
            // term.
            if (LoaderCreator.SearchText == value)
                return;
            LoaderCreator.SearchText = value;
            Changed();
        }
    }

    public event EventHandler<LoaderEventArgs> Updated;

    /// <summary>
    /// Lists the types and orders, then makes the default choice (the first order unless another).
    /// </summary>
    public Task<bool> Init()
    {
        // OnInit runs only while Types is empty, so a later Init keeps the lists and only selects
        // again. A false from OnInit ends Init with false.
        if (Types.Count == 0 && !OnInit())
            return Task.FromResult(false);
        // ??= keeps an order chosen earlier. With no orders it stays null and the URL has no
        // order.
        LoaderCreator.PhotoOrderViewModel ??= Orders.FirstOrDefault();
        SelectByDefault();
        // Everything here is synchronous, so the result is wrapped in a completed task.
        return Task.FromResult(true);
    }

    public ILoader GetLoader()
    {
        var loader = LoaderCreator.Create();
        // The hook is not awaited; LoaderCreated logs its failures as warnings.
        _ = LoaderCreated(loader);
        return loader;
    }

    public ILoaderElement GetLastSelectedElement() => null;

    protected abstract bool OnInit();

    protected abstract void SelectByDefault();

    /// <summary>
    /// Runs when GetLoader made a loader; searchEnable tells a search.
    /// </summary>
    protected virtual Task OnLoaderCreated(ILoader loader, bool searchEnable) => Task.CompletedTask;

    private void Changed()
    {
        // All three names are raised because Changed is shared by every setter.
        RaisePropertyChanged(nameof(SelectedType), nameof(SelectedOrder), nameof(SearchText));
        // Each change raises one Updated with a new LoaderEventArgs, and its handlers run before
        // the setter returns.
        Updated?.Invoke(this, new LoaderEventArgs());
    }

    private async Task LoaderCreated(ILoader loader)
    {
        try
        {
            await OnLoaderCreated(loader, !string.IsNullOrWhiteSpace(LoaderCreator.SearchText));
        }
        catch (Exception e)
        {
            Logger.Log($"Photos header: {e.Message}", LogStatus.Warning);
        }
    }
}

/// <summary>
/// The choices of the photos list and the loader of the chosen one.
/// </summary>
public sealed class PhotosLoaderCreator
{
    public ObservableCollection<PhotoTypeViewModel> PhotoTypeViewModels { get; } = [];

    public ObservableCollection<PhotoOrderViewModel> PhotoOrderViewModels { get; } = [];

    /// <summary>
    /// Setting these directly skips Changed, so the list is not reloaded.
    /// </summary>
    public PhotoTypeViewModel PhotoTypeViewModel { get; set; }

    public PhotoOrderViewModel PhotoOrderViewModel { get; set; }

    public string SearchText { get; set; }

    /// <summary>
    /// Without a type the result is null. A null order is left out, and the search text is trimmed.
    /// </summary>
    public ILoader Create() => PhotoTypeViewModel == null
        ? null
        : new PhotosLoader(PhotoTypeViewModel.Code, PhotoOrderViewModel?.Code, SearchText?.Trim());
}

public class PhotoTypeViewModel(string title, string code)
{
    public string Title => title;

    public string Code => code;
}

public class PhotoOrderViewModel(string title, string code)
{
    public string Title => title;

    public string Code => code;
}

/// <summary>
/// The photos of a type in an order ("latest", "oldest") whose title holds the search text (null:
/// any), with their count.
/// </summary>
public sealed class PhotosLoader(string typeCode, string orderCode, string searchText, int portion = PhotosLoader.DefaultPortion)
    : CatalogueLoader<PhotoData>(portion)
{
    public const int DefaultPortion = 30;

    /// <summary>
    /// For example, a type, the order "latest" and the search " sea " (trimmed to "sea" in Create)
    /// give images?type=…&amp;order=…&amp;term=…, each value passed through CatalogueApi.Q.
    /// </summary>
    protected override string ListUrl =>
        $"{CatalogueApi.Photos}images?type={CatalogueApi.Q(typeCode)}"
        + (orderCode == null ? "" : $"&order={CatalogueApi.Q(orderCode)}")
        + (string.IsNullOrEmpty(searchText) ? "" : $"&term={CatalogueApi.Q(searchText)}");

    protected override JsonTypeInfo<DocsResponse<PhotoData>> TypeInfo => IconsJsonContext.Default.DocsResponsePhotoData;

    /// <summary>
    /// Each doc becomes a new PhotoViewModel, which checks its licence as it is constructed.
    /// </summary>
    protected override ILoaderElement[] ToElements(PhotoData[] docs) => docs.Select(p => new PhotoViewModel(p)).ToArray<ILoaderElement>();
}
