using Lunacy.Abstract;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.Imaging;
using Lunacy.Input;
using Lunacy.IO;
using Lunacy.License;
using Lunacy.MarkupExtensions;
using Lunacy.Notifications;
using Lunacy.Services;
using Lunacy.Settings;
using Lunacy.Storage;
using Lunacy.Threading;
using Lunacy.ViewModels;
using Lunacy.Views;
using NewElrevo.Export;
using NewElrevo.Services;
using NewElrevo.Settings;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.Utils;

/// <summary>
/// The program's services in the container. Each is made the first time it is asked for, once;
/// where the tree holds two implementations of a service the program's own (Elrevo*) one is taken.
/// </summary>
public static class ServiceLocator
{
    public static void MapCommonServices()
    {
        var ioc = IoC.Global;

        // Settings: the settings file, the settings service, and the earlier settings system the
        // account's token is kept through.
        ioc.Register<ILocalSettingsStorage, LocalSettingsStorage>();
        ioc.Register<ISettingsService, SettingsService>();
        ioc.Register<ISettingsStorage, SettingsStorage>();
        ioc.Register<IAppSettings, AppSettings>();

        // The platform: UI thread, environment, theme, clipboard, dialogs, launching, keys, toasts.
        ioc.Register<IDispatcher, AvaloniaDispatcher>();
        ioc.Register<IEnvironmentService, ElrevoEnvironmentService>();
        ioc.Register<IThemeService, ElrevoThemeService>();
        ioc.Register<IClipboardService, ElrevoClipboardService>();
        ioc.Register<IDialogService, DialogService>();
        ioc.Register<ILaunchService, LaunchService>();
        ioc.Register<ISandboxService, SandboxService>();
        ioc.Register<IShortcutsService, ShortcutsService>();
        ioc.Register<IToastService, ToastViewModel>();

        // Images.
        ioc.Register<IImageToolsService, AvaloniaImageToolsService>();
        ioc.Register<IExtendedImageToolsService, ExtendedImageToolsService>();

        // Network, updates, news, the catalogue's collections.
        ioc.Register<INetworkService, NetworkService>();
        ioc.Register<ICacheService, CacheService>();
        ioc.Register<ICommonApiClient, CommonApiClient>();
        ioc.Register<IAppUpdateService, ElrevoAppUpdateService>();
        ioc.Register<INewsService, ElrevoNewsService>();
        ioc.Register<IIConsCollectionsClient, IconsCollectionsClient>();

        // Account, licences, store, purchases.
        ioc.Register<IAuthSettingsService, AuthSettingsService>();
        ioc.Register<IAuthService, AuthService>();
        ioc.Register<ILicenseService, LicenseService>();
        ioc.Register<IStoreService, MsStoreService>();
        ioc.Register<IPurchaseClient, ElrevoPurchaseClient>();

        // The workspace: the selection, the navigation, the exchange of assets.
        ioc.Register<IWorkspaceSelector, WorkspaceSelectorViewModel>();
        ioc.Register<IWorkspaceNavigator, WorkspaceNavigatorViewModel>();
        ioc.Register<IExchangeService, ExchangeService>();
    }

    /// <summary>
    /// Starts what runs from the start: commands raise their changes on the UI thread, the toast
    /// view, the news, the watch for the machine waking up, and the account view model, which signs
    /// the kept account in again (its sign-in loads its subscriptions and reloads the collections).
    /// </summary>
    public static void ServicesInitialize()
    {
        OpDispatch.Dispatch = action => IoC.Get<IDispatcher>().Run(action);
        LazyView.Register(LazyViewType.Toast, () => new ToastView());
        IoC.Get<INewsService>().Initialize();
        PowerResumeWatcher.Start();
        _ = MainViewModel.Locator.AccountViewModel;
    }
}
