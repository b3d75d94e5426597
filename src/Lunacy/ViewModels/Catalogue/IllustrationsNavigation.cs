/*
 * Drives the illustrations list from a chosen style, category and search text, all kept in an
 * IllustrationsLoaderCreator. A navigator setter stores the change and calls Apply, which runs the
 * callback given at construction and raises Updated. Init loads styles and categories from the
 * catalogue API, then the subclass picks the defaults. GetLoader turns the current choice into an
 * IllustrationsLoader, whose URL carries only the parts that are set, and starts the subclass hook
 * without waiting for it.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization.Metadata;
using Lunacy.DTO;
using Lunacy.DTO.Illustrations;
using Lunacy.DTO.Photos;
using Lunacy.Logging;
using Lunacy.Mvvm;

namespace Lunacy.ViewModels;

/// <summary>
/// The illustrations list's choice: a style, a category and a search text, applied together.
/// </summary>
public abstract class IllustrationNavigationBaseViewModel : ViewModelBase, ILoaderNavigator
{
    protected IllustrationNavigationBaseViewModel()
    {
        // The creator gets only a callback, so whoever calls Apply raises this navigator's
        // Updated, and each change carries a fresh LoaderEventArgs.
        LoaderCreator = new IllustrationsLoaderCreator(() => OnUpdated(new LoaderEventArgs()));
    }

    public IllustrationsLoaderCreator LoaderCreator { get; }

    public ObservableCollection<IllustrationsStyleViewModel> Styles => LoaderCreator.StyleViewModels;

    public ObservableCollection<IllustrationsCategoryViewModel> Categories => LoaderCreator.CategoryViewModels;

    public IllustrationsStyleViewModel SelectedStyle
    {
        get => LoaderCreator.StyleViewModel;
        set
        {
            // Null and the current style are ignored, so picking the same style again neither
            // reloads the list nor raises a change.
            if (value == null || value == LoaderCreator.StyleViewModel)
                return;
            LoaderCreator.ChangeStyle(value);
            // The style is stored before Apply because Updated handlers call GetLoader, and Create
            // reads the stored choice.
            LoaderCreator.Apply();
            RaisePropertyChanged();
        }
    }

    public IllustrationsCategoryViewModel SelectedCategory
    {
        get => LoaderCreator.CategoryViewModel;
        set
        {
            if (value == null || value == LoaderCreator.CategoryViewModel)
                return;
            LoaderCreator.ChangeCategory(value);
            LoaderCreator.Apply();
            RaisePropertyChanged();
        }
    }

    public string SearchText
    {
        get => LoaderCreator.SearchText;
        set
        {
            // Compared by value, so the same text does not reload. Blank or null text is still
            // stored; for example "  " is trimmed to "" in Create and sends no term.
            if (LoaderCreator.SearchText == value)
                return;
            LoaderCreator.ChangeSearchText(value);
            LoaderCreator.Apply();
        }
    }

    public event EventHandler<LoaderEventArgs> Updated;

    /// <summary>
    /// Loads the styles and categories, then makes the default choice.
    /// </summary>
    public async Task<bool> Init()
    {
        // When OnInit fails, SelectByDefault is skipped, so no default is picked from lists that
        // may be empty.
        if (!await OnInit())
            return false;
        SelectByDefault();
        return true;
    }

    public ILoader GetLoader()
    {
        var loader = LoaderCreator.Create();
        // The hook runs unawaited so the loader comes back at once; LoaderCreated catches its
        // failures, so a faulted hook cannot go unseen.
        _ = LoaderCreated(loader);
        return loader;
    }

    public ILoaderElement GetLastSelectedElement() => null;

    /// <summary>
    /// By default the styles and categories come from the catalogue API.
    /// </summary>
    protected virtual Task<bool> OnInit() => LoaderCreator.Initialize();

    protected abstract void SelectByDefault();

    /// <summary>
    /// Runs when GetLoader made a loader; searchEnable tells a search.
    /// </summary>
    protected virtual Task OnLoaderCreated(ILoader loader, bool searchEnable) => Task.CompletedTask;

    private void OnUpdated(LoaderEventArgs args) => Updated?.Invoke(this, args);

    private async Task LoaderCreated(ILoader loader)
    {
        try
        {
            // searchEnable is false for whitespace-only text, which matches the loader sending no
            // term.
            await OnLoaderCreated(loader, !string.IsNullOrWhiteSpace(LoaderCreator.SearchText));
        }
        catch (Exception e)
        {
            Logger.Log($"Illustrations header: {e.Message}", LogStatus.Warning);
        }
    }
}

/// <summary>
/// The choices of the illustrations list; changes take effect on Apply.
/// </summary>
public sealed class IllustrationsLoaderCreator
{
    private readonly Action _applied;

    internal IllustrationsLoaderCreator(Action applied)
    {
        _applied = applied;
    }

    public ObservableCollection<IllustrationsStyleViewModel> StyleViewModels { get; } = [];

    public ObservableCollection<IllustrationsCategoryViewModel> CategoryViewModels { get; } = [];

    public IllustrationsStyleViewModel StyleViewModel { get; private set; }

    public IllustrationsCategoryViewModel CategoryViewModel { get; private set; }

    public string SearchText { get; private set; }

    /// <summary>
    /// Loads the styles and categories; false when they could not be loaded.
    /// </summary>
    public async Task<bool> Initialize()
    {
        try
        {
            // Both lists use the same response type. The two fetches run one after the other,
            // before either collection is touched.
            var styles = await CatalogueApi.Get(CatalogueApi.Illustrations + "styles", IconsJsonContext.Default.DocsResponseIllustrationsCategoryData, CancellationToken.None);
            var categories = await CatalogueApi.Get(CatalogueApi.Illustrations + "categories", IconsJsonContext.Default.DocsResponseIllustrationsCategoryData, CancellationToken.None);
            // The collections are cleared only after both fetches succeeded, so a failure keeps
            // the previous lists.
            StyleViewModels.Clear();
            StyleViewModels.AddRange(styles.Docs.Select(p => new IllustrationsStyleViewModel(p.Title, p.Code)));
            CategoryViewModels.Clear();
            CategoryViewModels.AddRange(categories.Docs.Select(p => new IllustrationsCategoryViewModel(p.Title, p.Code)));
            // At least one style is needed because Create returns null without one; an empty
            // category list is allowed, since the category is optional.
            return StyleViewModels.Count > 0;
        }
        catch (Exception e)
        {
            // Any failure, network or parse, is logged and reported as false.
            Logger.Log($"Illustration styles: {e.Message}", LogStatus.Error);
            return false;
        }
    }

    public void ChangeStyle(IllustrationsStyleViewModel style) => StyleViewModel = style;

    public void ChangeCategory(IllustrationsCategoryViewModel category) => CategoryViewModel = category;

    public void ChangeSearchText(string searchText) => SearchText = searchText;

    /// <summary>
    /// The Change methods only store a value, so several changes can be made and then applied with
    /// one reload.
    /// </summary>
    public void Apply() => _applied();

    /// <summary>
    /// Without a style there is nothing to load. A null category means all categories, and the
    /// search text is trimmed.
    /// </summary>
    public ILoader Create() => StyleViewModel == null
        ? null
        : new IllustrationsLoader(StyleViewModel.Code, CategoryViewModel?.Code, SearchText?.Trim());
}

public class IllustrationsStyleViewModel(string title, string code)
{
    public string Title => title;

    public string Code => code;
}

public class IllustrationsCategoryViewModel(string title, string code)
{
    public string Title => title;

    public string Code => code;
}

/// <summary>
/// The illustrations of a style and category (null: all) whose title holds the search text (null:
/// any), with their count.
/// </summary>
public sealed class IllustrationsLoader(string styleCode, string categoryCode, string searchText, int portion = IllustrationsLoader.DefaultPortion)
    : CatalogueLoader<IllustrationData>(portion)
{
    public const int DefaultPortion = 30;

    /// <summary>
    /// For example, a style and a search text with no category give
    /// illustrations?style=…&amp;term=…, each value passed through CatalogueApi.Q. The style is
    /// always sent.
    /// </summary>
    protected override string ListUrl =>
        $"{CatalogueApi.Illustrations}illustrations?style={CatalogueApi.Q(styleCode)}"
        + (categoryCode == null ? "" : $"&category={CatalogueApi.Q(categoryCode)}")
        + (string.IsNullOrEmpty(searchText) ? "" : $"&term={CatalogueApi.Q(searchText)}");

    protected override JsonTypeInfo<DocsResponse<IllustrationData>> TypeInfo => IconsJsonContext.Default.DocsResponseIllustrationData;

    /// <summary>
    /// Each doc becomes a new IllustrationViewModel, which checks its licence as it is constructed.
    /// </summary>
    protected override ILoaderElement[] ToElements(IllustrationData[] docs) => docs.Select(p => new IllustrationViewModel(p)).ToArray<ILoaderElement>();
}
