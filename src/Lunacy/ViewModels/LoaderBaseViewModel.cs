using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Velvotro.Tools;

namespace Lunacy.ViewModels;

/// <summary>
/// A workspace list: its navigator's choice gives the loader (CurrentLoader), whose portions fill
/// Collection as the view scrolls (LoadMoreCommand). Status tells an empty result, an offline or a
/// server error; RetryNow tries again. When the licences change the purchases are restored
/// (OnLicenseServiceUpdated), and whether the elements are purchased is read again then and when the
/// subscriptions change.
/// </summary>
public abstract class LoaderBaseViewModel : ViewModelBase
{
    private readonly ILoaderNavigator _navigator;
    private CancellationTokenSource _load = new();
    private Task<bool> _init;
    private ILoader _currentLoader;
    private AssetStatus _status;
    private bool _isResetLoading;
    private bool _isActivated;

    protected LoaderBaseViewModel(ILoaderNavigator navigator, SubscriptionsBaseViewModel subscriptions, bool canSelectAll)
    {
        _navigator = navigator;
        CanSelectAll = canSelectAll;
        navigator.Updated += NavigatorOnUpdated;
        subscriptions.Updated += (_, _) => VerifyLicenses();
        IoC.Get<ILicenseService>().Updated.SubscribeGlobal(OnLicensesUpdated);
    }

    public ObservableCollection<ILoaderElement> Collection { get; } = [];

    public ILoader CurrentLoader
    {
        get => _currentLoader;
        set => Set(ref _currentLoader, value);
    }

    public AssetStatus Status
    {
        get => _status;
        protected set => Set(ref _status, value);
    }

    public Blocker Loading { get; } = new();

    /// <summary>
    /// True while the list is being loaded anew.
    /// </summary>
    public bool IsResetLoading
    {
        get => _isResetLoading;
        private set => Set(ref _isResetLoading, value);
    }

    /// <summary>
    /// Whether the navigator's choices were loaded at the last activation; the window shows the
    /// section's bars only then.
    /// </summary>
    public bool IsActivated
    {
        get => _isActivated;
        private set => Set(ref _isActivated, value);
    }

    /// <summary>
    /// Whether the whole list may be selected at once.
    /// </summary>
    public bool CanSelectAll { get; }

    public ICommand LoadMoreCommand => field ??= Make(LoadMore);

    /// <summary>
    /// On first activation the navigator loads its choices; OnActivate is then told whether it could.
    /// </summary>
    public async void Activate()
    {
        if (_init == null)
            await Initialize();
    }

    /// <summary>
    /// Loads the navigator's choices again.
    /// </summary>
    public async void ActivateForce() => await Initialize();

    /// <summary>
    /// After a failure: initialises again when that failed, else loads the list anew with a new loader
    /// of the navigator's choice (which tells its header again).
    /// </summary>
    public async void RetryNow()
    {
        if (_init is { IsCompletedSuccessfully: true, Result: true })
            NavigatorOnUpdated(_navigator, new LoaderEventArgs());
        else
            await Initialize();
    }

    /// <summary>
    /// A notice of the list's own that comes before the one of its Status, or null.
    /// </summary>
    public virtual object TryGetNotification() => null;

    /// <summary>
    /// Empties the list and loads CurrentLoader's first portion, then more while loadMoreWhile holds.
    /// </summary>
    public async Task ResetAsync(Func<bool> loadMoreWhile = null)
    {
        // Cancelled at once: a reset that waited here could start after a later one and load its list twice.
        _load.Cancel();
        var load = _load = new CancellationTokenSource();
        Collection.Clear();
        Status = AssetStatus.Loaded;
        if (CurrentLoader == null)
        {
            Status = AssetStatus.Nothing;
            return;
        }

        IsResetLoading = true;
        try
        {
            do
                await LoadNext(load.Token);
            while (!load.IsCancellationRequested && Status == AssetStatus.Loaded && !CurrentLoader.IsLoadComplete && loadMoreWhile?.Invoke() == true);
        }
        finally
        {
            if (_load == load)
                IsResetLoading = false;
        }
    }

    protected virtual void OnActivate(bool isActivated)
    {
    }

    protected virtual Task OnLicenseServiceUpdated() => Task.CompletedTask;

    /// <summary>
    /// Runs after a portion was added to the list.
    /// </summary>
    protected virtual Task PostLoad(ILoaderElement[] elements, CancellationToken token) => Task.CompletedTask;

    /// <summary>
    /// The status of a list that loaded nothing.
    /// </summary>
    protected virtual AssetStatus EmptyStatus =>
        string.IsNullOrWhiteSpace(_navigator.SearchText) ? AssetStatus.EmptyResults : AssetStatus.EmptySearchResults;

    private async Task Initialize()
    {
        var init = _init = InitNavigator();
        IsActivated = await init;
        OnActivate(IsActivated);
    }

    private async Task<bool> InitNavigator()
    {
        using (Loading.Block())
        {
            try
            {
                if (await _navigator.Init())
                    return true;
                Status = AssetStatus.ServerError;
            }
            catch (Exception e)
            {
                Status = StatusOf(e);
                Logger.Log(e);
            }
            return false;
        }
    }

    private async void NavigatorOnUpdated(object sender, LoaderEventArgs args)
    {
        try
        {
            CurrentLoader = _navigator.GetLoader();
            await ResetAsync();
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
        finally
        {
            args.ResetCompleted();
        }
    }

    private async Task LoadMore()
    {
        if (CurrentLoader is { IsLoadComplete: false } && !IsResetLoading && !Loading.IsBlocked && Status == AssetStatus.Loaded)
            await LoadNext(_load.Token);
    }

    private async Task LoadNext(CancellationToken token)
    {
        var loader = CurrentLoader;
        ILoaderElement[] elements;
        using (Loading.Block())
        {
            try
            {
                elements = await loader.Fetch(token);
            }
            catch (Exception e) when (!token.IsCancellationRequested)
            {
                Logger.Log(e);
                var status = StatusOf(e);
                if (status != AssetStatus.OfflineNoItemsCache || Collection.Count == 0)
                    Status = status;
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        if (token.IsCancellationRequested || loader != CurrentLoader)
            return;
        Collection.AddRange(elements);
        Status = Collection.Count > 0 ? AssetStatus.Loaded : EmptyStatus;
        try
        {
            await PostLoad(elements, token);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Logger.Log(e);
        }
        foreach (var element in elements)
            _ = UpdateContent(element, token);
    }

    private static async Task UpdateContent(ILoaderElement element, CancellationToken token)
    {
        try
        {
            await element.UpdateContent(token);
        }
        catch (Exception e) when (!token.IsCancellationRequested)
        {
            Logger.Log($"Load content: {e.Message}", LogStatus.Warning);
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async void OnLicensesUpdated()
    {
        try
        {
            await OnLicenseServiceUpdated();
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
        VerifyLicenses();
    }

    private void VerifyLicenses()
    {
        foreach (var element in Collection.SelectMany(p => p is IconSubcategoryViewModel s ? s.Collection : (IEnumerable<ILoaderElement>)[p]).OfType<ILicenseElement>().ToArray())
            element.LicenseVerification();
    }

    private static AssetStatus StatusOf(Exception e) => e switch
    {
        HttpRequestException { StatusCode: HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden } => AssetStatus.NoDownloadPermission,
        HttpRequestException { StatusCode: null } or TaskCanceledException => AssetStatus.OfflineNoItemsCache,
        _ => AssetStatus.ServerError
    };
}

/// <summary>
/// A list the user edits (a collection): elements are added and removed in place, and an empty one
/// has the status Nothing.
/// </summary>
public abstract class EditableLoaderViewModel(ILoaderNavigator navigator, SubscriptionsBaseViewModel subscriptions, bool canSelectAll)
    : LoaderBaseViewModel(navigator, subscriptions, canSelectAll)
{
    protected override AssetStatus EmptyStatus => AssetStatus.Nothing;

    /// <summary>
    /// Puts the element first and loads its content.
    /// </summary>
    public async Task AddElement(ILoaderElement element)
    {
        Collection.Insert(0, element);
        Status = AssetStatus.Loaded;
        await element.UpdateContent(CancellationToken.None);
    }

    public void RemoveElement(ILoaderElement element)
    {
        Collection.Remove(element);
        (element as ViewModelBase)?.CleanUp();
        if (Collection.Count == 0)
            Status = AssetStatus.Nothing;
    }
}
