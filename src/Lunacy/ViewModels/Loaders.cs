using SkiaSharp;

namespace Lunacy.ViewModels;

/// <summary>
/// Fetches a list portion by portion: each Fetch returns the next portion and moves Offset past it.
/// </summary>
public interface ILoader
{
    int Offset { get; }

    int Portion { get; }

    bool IsLoadComplete { get; }

    Task<ILoaderElement[]> Fetch(CancellationToken token);
}

/// <summary>
/// An element of a loaded list; UpdateContent loads what it shows (its preview).
/// </summary>
public interface ILoaderElement
{
    Task UpdateContent(CancellationToken token);
}

/// <summary>
/// An asset that may be paid for.
/// </summary>
public interface IPurchasedElement
{
    string Id { get; }

    bool IsPurchased { get; }
}

/// <summary>
/// A paid asset whose LicenseVerification reads again whether it is purchased.
/// </summary>
public interface ILicenseElement : IPurchasedElement
{
    void LicenseVerification();
}

/// <summary>
/// An element drawn in the workspace's colour.
/// </summary>
public interface IColorElement
{
    void UpdateColor(SKColor color);
}

/// <summary>
/// What a list is made of (style, category, search text...): Init loads the choices, Updated is raised
/// when the choice changes, and GetLoader makes the loader of the current choice (null: nothing to load).
/// </summary>
public interface ILoaderNavigator
{
    string SearchText { get; set; }

    event EventHandler<LoaderEventArgs> Updated;

    Task<bool> Init();

    ILoader GetLoader();

    /// <summary>
    /// The element whose content the list shows (e.g. the open collection), or null.
    /// </summary>
    ILoaderElement GetLastSelectedElement();
}

/// <summary>
/// A change of a navigator's choice; ResetCompletedTask completes once the list was loaded anew for it
/// (or a later change took its place).
/// </summary>
public class LoaderEventArgs : EventArgs
{
    private readonly TaskCompletionSource _reset = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task ResetCompletedTask => _reset.Task;

    public void ResetCompleted() => _reset.TrySetResult();
}

/// <summary>
/// The state of a loaded list that the workspace tells the user about.
/// </summary>
public enum AssetStatus
{
    /// <summary>Elements are shown, or are being loaded.</summary>
    Loaded,
    /// <summary>An editable list (a collection) holds nothing, or there is nothing to list.</summary>
    Nothing,
    EmptyResults,
    EmptySearchResults,
    NoDownloadPermission,
    OfflineNoItemsCache,
    ServerError
}

// The earlier form of a navigator's loader arguments, which IconsCollectionsLoaderArgs still implements.

public interface ILoaderArgs
{
    string SearchText { get; }

    ILoader CreateLoader();

    event EventHandler<LoaderEventArgs> ArgsChanged;
}

public interface IPurchasedArgs
{
    List<string> PurchasedObjectIdList { get; }
}

public class IconLoaderArgs : IPurchasedArgs
{
    public string SearchText { get; private set; }

    public List<string> PurchasedObjectIdList { get; } = [];

    public void ChangeSearch(string searchText) => SearchText = searchText;
}
