/*
 * Acts as the application-wide root view model, reached through the static Locator instance. Its
 * private constructor registers handlers for dialog, notification, popup and splash-screen
 * messages. Each handler places the message content in the matching presenter and raises a change.
 * The constructor also registers the shared view models with IoC and starts clearing several cache
 * files in the background without waiting. Theme and simplified-SVG flags are kept in settings,
 * defaulting to true when unset. Commands close the dialog, send app close or restore messages, or
 * open the About dialog and check for updates.
 */
using System;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.Mvvm;
using System.Windows.Input;
using Lunacy.Events;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.ViewModels;
using NewElrevo.Settings;
using NewElrevo.ViewModels.Account;
using NewElrevo.ViewModels.Assets;
using NewElrevo.ViewModels.SplashScreens;
using NewElrevo.ViewModels.Subscriptions;
using NewElrevo.ViewModels.Dialogs;

namespace NewElrevo.ViewModels;

public class MainViewModel : ViewModelBase
{
    public ContentPresenterViewModel<IDialog?> Dialog { get; } = new();
    public ContentPresenterViewModel<object?> Notification { get; } = new();
    public ContentPresenterViewModel<object?> Popup { get; } = new();
    public ContentPresenterViewModel<ISplashScreen?> SplashScreen { get; } = new();

    /// <summary>
    /// Created once by the static initializer, which runs the private constructor and with it all
    /// message and view model registrations.
    /// </summary>
    public static MainViewModel Locator { get; } = new MainViewModel();

    /// <summary>
    /// Each of these getters resolves through IoC on every access, so they depend on the
    /// registrations made in the constructor.
    /// </summary>
    public AccountViewModel AccountViewModel => IoC.Get<AccountViewModel>();
    public WorkspaceViewModel WorkspaceViewModel => IoC.Get<WorkspaceViewModel>();
    public AboutViewModel AboutViewModel => IoC.Get<AboutViewModel>();
    public ExportProgressViewModel ExportProgressViewModel => IoC.Get<ExportProgressViewModel>();
    public ToastViewModel ToastViewModel => IoC.Get<ToastViewModel>();

    public bool IsDarkMode
    {
        // A null stored value falls back to dark mode being on.
        get => IoC.Get<ISettingsService>().Get(ElrevoSettings.DarkMode) ?? true;
        set
        {
            IoC.Get<ISettingsService>().Set(ElrevoSettings.DarkMode, value);
            BasicAnalytics.Default.Custom(value ? "dark_mode_on" : "dark_mode_off");
            RaisePropertyChanged(nameof(IsDarkMode));
        }
    }

    public bool IsSimplifiesSVG
    {
        get => IoC.Get<ISettingsService>().Get(ElrevoSettings.SimplifiedSVG) ?? true;
        set
        {
            IoC.Get<ISettingsService>().Set(ElrevoSettings.SimplifiedSVG, value);
            BasicAnalytics.Default.Custom(value ? "simplified_svg_on" : "simplified_svg_off");
            RaisePropertyChanged(nameof(IsSimplifiesSVG));
        }
    }

    private ICommand? changeThemeCommand;
    /// <summary>
    /// The bool passed as the command parameter is fed through the IsDarkMode setter, so it is
    /// saved, recorded and raised.
    /// </summary>
    public ICommand ChangeThemeCommand => changeThemeCommand ??= Make<bool>(e => { IsDarkMode = e; });

    private ICommand? changeSimplifiedSVGCommand;
    public ICommand ChangeSimplifiedSVGCommand => changeSimplifiedSVGCommand ??= Make<bool>(e => { IsSimplifiesSVG = e; });

    private ICommand? closeDialogCommand;
    public ICommand CloseDialogCommand => closeDialogCommand ??= Make(OnCloseDialog);

    private ICommand? closeAppCommand;
    public ICommand CloseAppCommand => closeAppCommand ??= Make(() => { Messenger.Default.Send(new CloseAppMessage()); });

    private ICommand? restoreAppCommand;
    public ICommand RestoreAppCommand => restoreAppCommand ??= Make(() => { Messenger.Default.Send(new RestoreAppMessage()); });

    private ICommand? checkUpdateCommand;
    public ICommand CheckUpdateCommand => checkUpdateCommand ??= Make(OnCheckUpdate);

    private MainViewModel()
    {
        Messenger.Default.Register<DialogMessage>(this, OnDialogMessage);
        Messenger.Default.Register<NotificationMessage>(this, OnNotificationMessage);
        Messenger.Default.Register<PopupMessage>(this, OnPopupMessage);
        Messenger.Default.Register<SplashScreenMessage>(this, OnSplashScreenMessage);

        RegisterCommonViewModels();

        // The returned task is not awaited, so construction carries on while the files are deleted
        // on a worker thread.
        CleanCachesAsync();
    }

    // Registers singleton instances of common view models
    private static void RegisterCommonViewModels()
    {
        IoC.Global.Register<AccountViewModel>();
        IoC.Global.Register<WorkspaceViewModel>();
        IoC.Global.Register<AboutViewModel>();
        IoC.Global.Register<ElrevoSubscriptionsViewModel>();
        IoC.Global.Register<ExportProgressViewModel>();
        IoC.Global.Register<PayWallUnlockViewModel>();
        IoC.Global.Register<PayWallLimitOverViewModel>();
        IoC.Global.Register<ToastViewModel>();
        IoC.Global.Register<NewsViewModel>();
    }

    // Shows a view as a dialog
    private void OnDialogMessage(DialogMessage message)
    {
        Dialog.Content = message.Content;
        // OpenDialog runs after Content is set, and is skipped when the message carries null.
        Dialog.Content?.OpenDialog();
        RaisePropertyChanged(nameof(Dialog));
    }

    // Shows a view as a notification
    private void OnNotificationMessage(NotificationMessage message)
    {
        Notification.Content = message.Content;
        RaisePropertyChanged(nameof(Notification));
    }

    // Shows a view as a popup
    private void OnPopupMessage(PopupMessage message)
    {
        Popup.Content = message.Content;
        RaisePropertyChanged(nameof(Popup));
    }

    // Shows a view as a splash screen
    private void OnSplashScreenMessage(SplashScreenMessage message)
    {
        SplashScreen.Content = message.Content;
        RaisePropertyChanged(nameof(SplashScreen));
    }

    // Closes the dialog
    private void OnCloseDialog()
    {
        // Clearing the content does not call anything on the dialog that was shown.
        Dialog.Content = null;
        RaisePropertyChanged(nameof(Dialog));
    }

    private void OnCheckUpdate()
    {
        // The window is restored and the About dialog shown before the check starts, so the dialog
        // can show the status changes as they arrive.
        Messenger.Default.Send(new RestoreAppMessage());
        Messenger.Default.Send(new DialogMessage(AboutViewModel));
        if (!OperatingSystem.IsMacOS())
        {
            IoC.Get<IAppUpdateService>().CheckForUpdates(true);
        }
    }

    private static async Task CleanCachesAsync()
    {
        // The deletions run on the thread pool, one after another.
        await Task.Run(() =>
        {
            DeleteFileIfExists("illustrations.png-hd.data");
            DeleteFileIfExists("illustrations.png-hd.index");
            DeleteFileIfExists("illustrations.svg.data");
            DeleteFileIfExists("illustrations.svg.index");
            DeleteFileIfExists("photos.png-hd.data");
            DeleteFileIfExists("photos.png-hd.index");
        });
    }

    internal static void DeleteFileIfExists(string name)
    {
        try
        {
            // Names are resolved against the cache directory.
            var path = System.IO.Path.Combine(PathsHelper.CacheDirectoryPath, name);
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
        catch (System.Exception ex)
        {
            // The exception is logged and swallowed. Because each file has its own try block, one
            // failed delete does not stop the others.
            Logger.Log(ex);
        }
    }
}
