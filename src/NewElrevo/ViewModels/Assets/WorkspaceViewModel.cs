/*
 * Holds the icons, photos and illustrations assets, keeps one of them selected, and ties that
 * asset's loader model to the shared selector, the navigator and the notification message.
 * Selecting an asset closes the previous one, switches to its loader model, saves its title to
 * settings and opens it. Any asset can later swap its loader model through LoaderModelChanged,
 * which takes the same SelectLoaderModel path. While a model is selected, its Status changes
 * become a notification message. CleanUp removes the event handlers attached in the constructor
 * and cleans up the selector and navigator.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lunacy.Base;
using Lunacy.Input;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.Settings;
using NewElrevo.ViewModels.Subscriptions;

namespace NewElrevo.ViewModels.Assets;

public class WorkspaceViewModel : ViewModelBase
{
    private IWorkspaceAsset _selectedAsset;

    /// <summary>
    /// This is the only model whose PropertyChanged is subscribed here, so it must be unsubscribed
    /// before it is replaced.
    /// </summary>
    private LoaderBaseViewModel _selectedModel;

    /// <summary>
    /// Each of these services is resolved from the container on every read.
    /// </summary>
    public ElrevoSubscriptionsViewModel SubscriptionsViewModel =>
        IoC.Get<ElrevoSubscriptionsViewModel>();

    public IWorkspaceSelector WorkspaceSelector => IoC.Get<IWorkspaceSelector>();

    public IWorkspaceNavigator WorkspaceNavigator => IoC.Get<IWorkspaceNavigator>();

    public IShortcutsService ShortcutsService => IoC.Get<IShortcutsService>();

    public ISettingsService SettingsService => IoC.Get<ISettingsService>();

    public IWorkspaceAsset SelectedAsset
    {
        get => _selectedAsset;
        // There is no equality check, so assigning the current asset closes and reopens it.
        set => SelectAsset(value);
    }

    public ObservableCollection<IWorkspaceAsset> AssetsCollection { get; } =
        new ObservableCollection<IWorkspaceAsset>();

    public IconsAsset IconsAsset { get; } = new IconsAsset();

    public PhotosAsset PhotosAsset { get; } = new PhotosAsset();

    public IllustrationsAsset IllustrationsAsset { get; } = new IllustrationsAsset();

    public WorkspaceViewModel()
    {
        AssetsCollection.Add(IconsAsset);
        AssetsCollection.Add(PhotosAsset);
        AssetsCollection.Add(IllustrationsAsset);

        foreach (var assets in AssetsCollection)
        {
            // The handler is attached to all three assets, so a loader model change in an asset
            // that is not selected is also passed to SelectLoaderModel.
            assets.LoaderModelChanged += IconsAssetOnLoaderModelChanged;
        }

        ShortcutsService.Bind(CommandType.Export, Commands.Commands.Export);
        ShortcutsService.Bind(CommandType.Rename, Commands.Commands.Rename);
        ShortcutsService.Bind(CommandType.Delete, Commands.Commands.Delete);
        ShortcutsService.Bind(CommandType.Find, Commands.Commands.Find);
        ShortcutsService.Bind(CommandType.Copy, Commands.Commands.Copy);
        ShortcutsService.Bind(CommandType.Paste, Commands.Commands.Paste);
        ShortcutsService.Bind(CommandType.SelectAll, Commands.Commands.SelectAll);

        SubscriptionsViewModel.Updated += SubscriptionsViewModelOnUpdated;
        WorkspaceNavigator.LoaderElementChanged += WorkspaceNavigatorOnLoaderElementChanged;

        // GetFromSettings returns null when no asset title matches the saved page, for example
        // when nothing has been saved yet. In that case the icons asset is used.
        SelectedAsset = GetFromSettings() ?? IconsAsset;
    }

    private void SubscriptionsViewModelOnUpdated(object sender, System.EventArgs e)
    {
        WorkspaceSelector.Refresh();
    }

    private void WorkspaceNavigatorOnLoaderElementChanged(object sender, ILoaderElement e)
    {
        // A navigator element change clears the selector's collection.
        WorkspaceSelector.Collection.Clear();
    }

    private void IconsAssetOnLoaderModelChanged(object sender, LoaderBaseViewModel e)
    {
        SelectLoaderModel(e);
    }

    public override void CleanUp()
    {
        WorkspaceSelector.CleanUp();
        WorkspaceNavigator.CleanUp();

        foreach (var assets in AssetsCollection)
        {
            assets.LoaderModelChanged -= IconsAssetOnLoaderModelChanged;
        }

        if (_selectedModel is not null)
        {
            _selectedModel.PropertyChanged -= OnPropertyChanged;
        }

        SubscriptionsViewModel.Updated -= SubscriptionsViewModelOnUpdated;
        WorkspaceNavigator.LoaderElementChanged -= WorkspaceNavigatorOnLoaderElementChanged;
    }

    private void SelectAsset(IWorkspaceAsset asset)
    {
        // The previous asset is closed before being replaced. On the first call the field is null
        // and this is skipped.
        _selectedAsset?.Close();

        _selectedAsset = asset;
        Dispatcher.Run(() => RaisePropertyChanged(nameof(SelectedAsset)));

        // A null asset, or an asset whose LoaderModel is null, leaves the previous model selected,
        // because SelectLoaderModel returns early.
        SelectLoaderModel(_selectedAsset?.LoaderModel);

        // A null asset saves a null page title.
        SetToSettings(asset);

        _selectedAsset?.Open();
    }

    /// <summary>
    /// The order is: unsubscribe the old model, subscribe the new one, activate it, refresh the
    /// notification, then move the selector and navigator to the page of the selected asset and
    /// clear the selector's collection.
    /// </summary>
    private void SelectLoaderModel(LoaderBaseViewModel assetModel)
    {
        if (assetModel is null)
        {
            return;
        }

        if (_selectedModel is not null)
        {
            _selectedModel.PropertyChanged -= OnPropertyChanged;
        }

        _selectedModel = assetModel;
        _selectedModel.PropertyChanged += OnPropertyChanged;
        _selectedModel.Activate();

        UpdateNotification();

        // The page comes from the selected asset, not from the asset that raised
        // LoaderModelChanged.
        WorkspaceSelector.ChangePage(_selectedAsset?.Page);
        WorkspaceNavigator.ChangeNavigator(_selectedAsset?.Page?.GetNavigation());
        WorkspaceSelector.Collection.Clear();
    }

    private void UpdateNotification()
    {
        // The current notification is cleared first, so when the lookup below yields null the
        // second send leaves no notification.
        Messenger.Default.Send(new NotificationMessage(null));

        if (_selectedModel is null)
        {
            return;
        }

        // The model's own notification takes precedence over the status mapping.
        // NoDownloadPermission and ServerError both map to the server error message, and any
        // unlisted status maps to null. For example, EmptySearchResults with a title of "Icons"
        // and search text "cat" produces "No icons found for", a line break, then "'cat'".
        var msg = _selectedModel.TryGetNotification()
            ?? _selectedModel.Status switch
            {
                AssetStatus.OfflineNoItemsCache => new ServerOfflineNotificationMessage(),
                AssetStatus.NoDownloadPermission
                    or AssetStatus.ServerError
                    => new ServerErrorNotificationMessage(),
                AssetStatus.EmptySearchResults
                    => new ContentNotFoundNotificationMessage(
                        $"No {SelectedAsset.Title.ToLower()} found for{System.Environment.NewLine}'{WorkspaceNavigator.SearchText}'"
                    ),
                AssetStatus.EmptyResults
                    => new ContentNotFoundNotificationMessage(
                        $"No {SelectedAsset.Title.ToLower()} found"
                    ),
                _ => (object)null,
            };

        Messenger.Default.Send(new NotificationMessage(msg));
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // nameof yields "Status", so changes to every other property are ignored.
        if (_selectedModel is null || e.PropertyName != nameof(_selectedModel.Status))
        {
            return;
        }

        UpdateNotification();
    }

    /// <summary>
    /// The settings are read again for each asset compared. The first asset whose title equals the
    /// saved page wins.
    /// </summary>
    private IWorkspaceAsset GetFromSettings() =>
        AssetsCollection.FirstOrDefault(p =>
            p.Title == SettingsService.Get(ElrevoSettings.Pages).Page
        );

    private void SetToSettings(IWorkspaceAsset workspaceAsset)
    {
        // The static Equals accepts nulls on either side. Settings are written only when the title
        // actually changes. The with expression copies the stored record with the new Page.
        if (!Equals(SettingsService.Get(ElrevoSettings.Pages).Page, workspaceAsset?.Title))
        {
            SettingsService.Update(
                ElrevoSettings.Pages,
                x =>
                    x with
                    {
                        Page = workspaceAsset?.Title,
                    }
            );
        }
    }
}
