using System.Collections.ObjectModel;
using System.Windows.Input;
using Lunacy.Common.Messages;
using Lunacy.DTO;
using Lunacy.DTO.Icons;
using Lunacy.DTO.Photos;
using Lunacy.Logging;
using Lunacy.Mvvm;

namespace Lunacy.ViewModels;

/// <summary>
/// The icons list's choice: a style (platform), a category of it and a search text. A search lists
/// the style's icons whose title holds it; category "custom_all" lists every category of the style;
/// another category lists its icons by subcategory.
/// </summary>
public abstract class IconNavigationBaseViewModel : ViewModelBase, ILoaderNavigator
{
    protected IconNavigationBaseViewModel()
    {
        LoaderCreator = new IconsLoaderCreator(Navigate);
        Messenger.Default.Register<IconsNavigationMessage>(this, OnIconsNavigationMessage);
    }

    public IconsLoaderCreator LoaderCreator { get; }

    public ObservableCollection<IconPlatformViewModel> Platforms => LoaderCreator.Platforms;

    public ObservableCollection<IconCategoryViewModel> Categories { get; } = [];

    public IconPlatformViewModel SelectedPlatform => LoaderCreator.Platform;

    public IconCategoryViewModel SelectedCategory => LoaderCreator.Category;

    public IconScrollState ScrollState { get; } = new();

    public string SearchText
    {
        get => LoaderCreator.SearchText;
        set
        {
            if (LoaderCreator.SearchText == value)
                return;
            LoaderCreator.ChangeSearchText(value);
            RaisePropertyChanged();
            OnUpdated(new LoaderEventArgs());
        }
    }

    public event EventHandler<LoaderEventArgs> Updated;

    public Task<bool> Init() => OnInit();

    public ILoader GetLoader()
    {
        var loader = LoaderCreator.Create();
        _ = LoaderCreated(loader);
        return loader;
    }

    public ILoaderElement GetLastSelectedElement() => null;

    protected virtual Task<bool> OnInit() => LoaderCreator.Initialize(IconPlatformViewModel.IgnoredPlatformCodes);

    protected virtual void OnCategoriesUpdated(IEnumerable<IconCategoryViewModel> categories)
    {
        Categories.Clear();
        Categories.AddRange(categories);
    }

    protected virtual void OnUpdated(LoaderEventArgs args) => Updated?.Invoke(this, args);

    /// <summary>
    /// Runs when GetLoader made a loader (null when there is nothing to list).
    /// </summary>
    protected virtual Task OnLoaderCreated(ILoader loader) => Task.CompletedTask;

    private void OnIconsNavigationMessage(IconsNavigationMessage message) =>
        _ = Navigate(message.PlatformCode, message.CategoryCode, message.SearchText);

    /// <summary>
    /// Chooses a style, a category and a search text (null: the current one). A new style loads its
    /// categories, where the category of the same code stays chosen, else the first.
    /// </summary>
    private async Task Navigate(string platformCode, string categoryCode, string searchText)
    {
        try
        {
            var platform = LoaderCreator.TryGetPlatform(platformCode) ?? SelectedPlatform ?? Platforms.FirstOrDefault();
            if (platform == null)
                return;
            if (platform != SelectedPlatform || Categories.Count == 0)
                OnCategoriesUpdated(await LoaderCreator.LoadCategories(platform));
            var category = Categories.FirstOrDefault(p => p.Code == (categoryCode ?? SelectedCategory?.Code)) ?? Categories.FirstOrDefault();
            LoaderCreator.Change(platform, category, searchText ?? SearchText);
            RaisePropertyChanged(nameof(SelectedPlatform), nameof(SelectedCategory), nameof(SearchText));
            OnUpdated(new LoaderEventArgs());
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    private async Task LoaderCreated(ILoader loader)
    {
        try
        {
            await OnLoaderCreated(loader);
        }
        catch (Exception e)
        {
            Logger.Log($"Icons header: {e.Message}", LogStatus.Warning);
        }
    }
}

/// <summary>
/// The choices of the icons list and the loader of the chosen one.
/// </summary>
public sealed class IconsLoaderCreator
{
    /// <summary>
    /// The category that lists every category of the style.
    /// </summary>
    public const string AllCategoriesCode = "custom_all";

    private readonly Func<string, string, string, Task> _navigate;

    internal IconsLoaderCreator(Func<string, string, string, Task> navigate)
    {
        _navigate = navigate;
    }

    public ObservableCollection<IconPlatformViewModel> Platforms { get; } = [];

    public IconPlatformViewModel Platform { get; private set; }

    public IconCategoryViewModel Category { get; private set; }

    public string SearchText { get; private set; }

    public string PlatformCode => Platform?.Code;

    /// <summary>
    /// Loads the styles, less the ignored ones; false when they could not be loaded.
    /// </summary>
    public async Task<bool> Initialize(string[] ignoredPlatformCodes)
    {
        try
        {
            var platforms = await CatalogueApi.Get(CatalogueApi.Icons + "platforms", IconsJsonContext.Default.DocsResponseIconPlatformData, CancellationToken.None);
            Platforms.Clear();
            Platforms.AddRange(platforms.Docs.Where(p => !ignoredPlatformCodes.Contains(p.Code)).Select(p => new IconPlatformViewModel(p, this)));
            return Platforms.Count > 0;
        }
        catch (Exception e)
        {
            Logger.Log($"Icon styles: {e.Message}", LogStatus.Error);
            return false;
        }
    }

    public IconPlatformViewModel TryGetPlatform(string code) => Platforms.FirstOrDefault(p => p.Code == code);

    public async Task<IconCategoryViewModel[]> LoadCategories(IconPlatformViewModel platform)
    {
        var categories = await CatalogueApi.Get($"{CatalogueApi.Icons}categories?platform={CatalogueApi.Q(platform.Code)}",
            IconsJsonContext.Default.DocsResponseIconCategoryData, CancellationToken.None);
        return categories.Docs.Select(p => new IconCategoryViewModel(p.Title, p.Code, this)).ToArray();
    }

    public void Change(IconPlatformViewModel platform, IconCategoryViewModel category, string searchText) =>
        (Platform, Category, SearchText) = (platform, category, searchText);

    public void ChangeSearchText(string searchText) => SearchText = searchText;

    public Task Navigate(string platformCode, string categoryCode) => _navigate(platformCode, categoryCode, null);

    /// <summary>
    /// The loader of the current choice; null before a style and a category are chosen.
    /// </summary>
    public ILoader Create() =>
        Platform == null ? null
        : !string.IsNullOrWhiteSpace(SearchText) ? new IconsSearchLoader(Platform.Code, SearchText.Trim())
        : Category == null ? null
        : Category.Code == AllCategoriesCode ? new IconsSubcategoriesLoader(Platform.Code)
        : new IconsLoader(Platform.Code, Category.Code);
}

/// <summary>
/// An icon style; clicking it chooses it.
/// </summary>
public class IconPlatformViewModel(IconPlatformData data, IconsLoaderCreator creator)
{
    /// <summary>
    /// Style codes the app leaves out: the first, "all", is no style of its own (it is listed, as every
    /// style's icons together), the others are retired styles.
    /// </summary>
    public static string[] IgnoredPlatformCodes { get; } = ["all", "android", "windows"];

    public string Code => data.Code;

    public string Title => data.Title;

    public int[] ExportSizes => data.ExportSizes;

    public ICommand ClickCommand => field ??= ViewModelBase.Make(() => creator.Navigate(Code, null));
}

/// <summary>
/// A category of the chosen style; clicking it chooses it.
/// </summary>
public class IconCategoryViewModel(string title, string code, IconsLoaderCreator creator)
{
    public string Title => title;

    public string Code => code;

    public ICommand ClickCommand => field ??= ViewModelBase.Make(() => creator.Navigate(null, Code));
}

/// <summary>
/// A titled group of icons in the list (a subcategory, or a category of "custom_all").
/// </summary>
public class IconSubcategoryViewModel(string title) : ViewModelBase, ILoaderElement, IColorElement
{
    public string Title => title;

    public ObservableCollection<IconViewModel> Collection { get; } = [];

    public Task UpdateContent(CancellationToken token) => Task.WhenAll(Collection.Select(p => p.UpdateContent(token)));

    public void UpdateColor(SkiaSharp.SKColor color)
    {
        foreach (var icon in Collection)
            icon.UpdateColor(color);
    }
}

/// <summary>
/// Where the icons list was scrolled to, to come back there when the same list is loaded anew.
/// </summary>
public class IconScrollState
{
    private string _list;
    private double _verticalOffset;

    public void Update(ILoader loader, double verticalOffset, int count) =>
        (_list, _verticalOffset) = (loader?.ToString(), count > 0 ? verticalOffset : 0);

    public double GetVerticalOffset(ILoader loader) => loader != null && loader.ToString() == _list ? _verticalOffset : 0;
}

/// <summary>
/// The icons of a category of a style, grouped by subcategory; a subcategory that a portion ends in
/// goes on in an untitled group.
/// </summary>
public sealed class IconsLoader(string platformCode, string categoryCode, int portion = IconsLoader.DefaultPortion)
    : CatalogueLoader<IconData>(portion)
{
    public const int DefaultPortion = 60;

    private string _lastSubcategory;

    protected override string ListUrl =>
        $"{CatalogueApi.Icons}icons?platform={CatalogueApi.Q(platformCode)}&category={CatalogueApi.Q(categoryCode)}";

    protected override System.Text.Json.Serialization.Metadata.JsonTypeInfo<DocsResponse<IconData>> TypeInfo =>
        IconsJsonContext.Default.DocsResponseIconData;

    protected override ILoaderElement[] ToElements(IconData[] docs)
    {
        var groups = new List<IconSubcategoryViewModel>();
        foreach (var icon in docs)
        {
            if (groups.Count == 0 || icon.Subcategory != _lastSubcategory)
                groups.Add(new IconSubcategoryViewModel(groups.Count == 0 && icon.Subcategory == _lastSubcategory ? null : icon.Subcategory));
            groups[^1].Collection.Add(new IconViewModel(icon));
            _lastSubcategory = icon.Subcategory;
        }
        return groups.ToArray<ILoaderElement>();
    }
}

/// <summary>
/// Every category of a style, each a group of its first icons.
/// </summary>
public sealed class IconsSubcategoriesLoader(string platformCode, int portion = IconsSubcategoriesLoader.DefaultPortion)
    : CatalogueLoader<IconCategoryData>(portion)
{
    public const int DefaultPortion = 5;

    private const int IconsPerCategory = 16;

    protected override string ListUrl => $"{CatalogueApi.Icons}categories?platform={CatalogueApi.Q(platformCode)}&icons={IconsPerCategory}";

    protected override System.Text.Json.Serialization.Metadata.JsonTypeInfo<DocsResponse<IconCategoryData>> TypeInfo =>
        IconsJsonContext.Default.DocsResponseIconCategoryData;

    protected override ILoaderElement[] ToElements(IconCategoryData[] docs) =>
        docs.Select(category =>
        {
            var group = new IconSubcategoryViewModel(category.Title);
            group.Collection.AddRange(category.Icons.Select(p => new IconViewModel(p)));
            return (ILoaderElement)group;
        }).ToArray();
}

/// <summary>
/// The icons of a style whose title holds the search text, with their count. Offline, a search made
/// before in this run is answered from what it found then (IsOfflineResult).
/// </summary>
public sealed class IconsSearchLoader(string platformCode, string searchText, int portion = IconsSearchLoader.DefaultPortion)
    : CatalogueLoader<IconData>(portion)
{
    public const int DefaultPortion = 60;

    private static readonly Dictionary<string, DocsResponse<IconData>> Saved = new();

    private int? _countAll;

    public bool IsOfflineResult { get; private set; }

    /// <summary>
    /// Raised with the new count when a portion reports another count than the one fetched first.
    /// </summary>
    public event Action<int> CountAllChanged;

    protected override string ListUrl => $"{CatalogueApi.Icons}icons?platform={CatalogueApi.Q(platformCode)}&term={CatalogueApi.Q(searchText)}";

    protected override System.Text.Json.Serialization.Metadata.JsonTypeInfo<DocsResponse<IconData>> TypeInfo =>
        IconsJsonContext.Default.DocsResponseIconData;

    protected override async Task<DocsResponse<IconData>> FetchPage(int offset, int amount, CancellationToken token)
    {
        var url = $"{ListUrl}&offset={offset}&amount={amount}";
        try
        {
            var page = await base.FetchPage(offset, amount, token);
            lock (Saved)
                Saved[url] = page;
            IsOfflineResult = false;
            return page;
        }
        catch (HttpRequestException e) when (e.StatusCode == null)
        {
            lock (Saved)
                if (!Saved.TryGetValue(url, out var saved))
                    throw;
                else
                {
                    IsOfflineResult = true;
                    return saved;
                }
        }
    }

    protected override async Task<int> FetchCountAll() => (_countAll = await base.FetchCountAll()).Value;

    protected override void OnTotal(int total)
    {
        if (_countAll is { } count && count != total)
        {
            _countAll = total;
            CountAllChanged?.Invoke(total);
        }
    }

    protected override ILoaderElement[] ToElements(IconData[] docs) => docs.Select(p => new IconViewModel(p)).ToArray<ILoaderElement>();
}
