/*
 * Boots the desktop application. The constructor builds the global service container and maps
 * services. It then hooks exception handling, sets up logging and analytics, and wires view-model
 * threading helpers. It also subscribes to close and restore messages and picks the starting theme
 * from settings. Initialize loads the XAML and subscribes to setting changes.
 * OnFrameworkInitializationCompleted initializes services, creates the main window and flushes
 * local settings on exit.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Lunacy.Base;
using Lunacy.Events;
using Lunacy.Gdf.Abstract;
using Lunacy.Helpers;
using Lunacy.IO;
using Lunacy.License;
using Lunacy.Logging;
using NewElrevo.Settings;
using Lunacy.Mvvm;
using NewElrevo.Utils;
using NewElrevo.ViewModels;
using NewElrevo.Views;
using Lunacy.Threading;
using System;

namespace NewElrevo
{
    /// <summary>
    /// Main app class
    /// </summary>
    public partial class App : Application
    {
        private FileLogTarget _logFileTarget = null!;

        public App()
        {
            // Every IoC.Get call after this line resolves through this container, so it must be
            // assigned first.
            IoC.Global = new PicoContainer(new ReflectionTypeFactory());
            ServiceLocator.MapCommonServices();
            ElrevoExceptionHandler.Subscribe();
            
            // InitLogger resolves settings, environment, update, auth and license services, so it
            // must follow MapCommonServices; its file target is shared with live chat and the
            // exception handler.
            InitLogger();
            
            // View models get the UI dispatcher and the thread running this constructor, which is
            // treated as the main thread.
            ViewModelBase.Dispatcher = IoC.Get<IDispatcher>();
            ViewModelBase.MainThread = Thread.CurrentThread;
            ViewModelBase.LogError = (s) => Logger.Log(s, LogStatus.Error);

            ActualThemeVariantChanged += OnActualThemeVariantChanged;
            Messenger.Default.Register<CloseAppMessage>(this, OnCloseAppMessage);
            Messenger.Default.Register<RestoreAppMessage>(this, OnRestoreAppMessage);

            // ?? binds tighter than the conditional, so an unset value counts as true: null or
            // true gives Dark, false gives Light.
            RequestedThemeVariant = IoC.Get<ISettingsService>().Get(ElrevoSettings.DarkMode) ?? true ? ThemeVariant.Dark : ThemeVariant.Light;
        }
        
        private void OnRestoreAppMessage(RestoreAppMessage obj)
        {
            // Window members must be used on the UI thread, so the restore is posted rather than
            // run inline.
            Avalonia.Threading.Dispatcher.UIThread.Post(RestoreWindow);
        }

        private void RestoreWindow()
        {
            var lifetime = (Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime);
            var mainWindow = lifetime.MainWindow;
            // Show comes before resetting WindowState, so a hidden or minimized window returns at
            // normal size and is then focused.
            mainWindow.Show();
            mainWindow.WindowState = WindowState.Normal;
            mainWindow.BringIntoView();
            mainWindow.Focus();
        }

        private void OnCloseAppMessage(CloseAppMessage obj)
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
            {
                lifetime.MainWindow?.Close();
            }
        }

        private void OnActualThemeVariantChanged(object? sender, EventArgs e)
        {
            IoC.Get<IThemeService>().UpdateColors();
        }

        public override void Initialize()
        {
            Name = "Elrevo";
            AvaloniaXamlLoader.Load(this);

            try
            {
                IoC.Get<IThemeService>().UpdateColors();
                // Failures here go to the init crash handler instead of propagating out of
                // Initialize.
                IoC.Get<ISettingsService>().SettingChanged.SubscribeGlobal(OnSettingChanged);
            }
            catch (Exception ex)
            {
                ElrevoExceptionHandler.HandleInitCrash(ex);
            }
        }

        private void OnSettingChanged(string arg)
        {
            if (arg == ElrevoSettings.DarkMode.Name)
            {
                // Changing RequestedThemeVariant can raise ActualThemeVariantChanged, which
                // refreshes theme colors through OnActualThemeVariantChanged.
                RequestedThemeVariant = IoC.Get<ISettingsService>().Get(ElrevoSettings.DarkMode) ?? true ? ThemeVariant.Dark : ThemeVariant.Light;
            }
        }
        
        public override void OnFrameworkInitializationCompleted()
        {
            // Services are initialized before the main window is created.
            ServiceLocator.ServicesInitialize();

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new MainWindow();
                // Only a LocalSettingsStorage instance is flushed on exit; the as-cast skips any
                // other implementation.
                desktop.Exit += (_, _) => (IoC.Get<ILocalSettingsStorage>() as LocalSettingsStorage)?.Flush();
                // Called without await, so startup continues while the short delay runs.
                ActivateOnDelayAsync(desktop.MainWindow);
            }

            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// There's a weird issue on Fedora with XWayland where the window isn't focusable after shwing it.
        /// Delaying activation mitigates the issue.
        /// </summary>
        private static async void ActivateOnDelayAsync(Window window)
        {
            await Task.Delay(10);
            window.Activate();
            window.Focus();
        }

        private void InitLogger()
        {
            Avalonia.Logging.Logger.Sink = new Lunacy.Utils.AvaloniaLogSink();
            _logFileTarget = new FileLogTarget(Lunacy.IO.PathsHelper.LogsDirectoryPath);
            LiveChatUtils.LogTarget = _logFileTarget;
            ElrevoExceptionHandler.LogTarget = _logFileTarget;

            // The callback fills each view with the signed-in user id and whether either license
            // is active.
            BasicAnalytics.Default = new BasicAnalytics("https://analytics.example/", ShortGuid.ToShortGuid(IoC.Get<ISettingsService>().Get(ElrevoSettings.DeviceId)),
                IoC.Get<IEnvironmentService>().AppVariant.ToString(), IoC.Get<IAppUpdateService>().ShortAppVersion,
                IoC.Get<IEnvironmentService>().OsName, IoC.Get<IEnvironmentService>().IsDebug, view =>
                {
                    view.UserId = IoC.Get<IAuthService>().Auth?.Id;
                    view.HasLicense = IoC.Get<ILicenseService>().AssetsLicense.Active || IoC.Get<ILicenseService>().PersonalCloudLicense.Active;
                });
            
            Logger.AddTarget(_logFileTarget);
            // Must follow the BasicAnalytics.Default assignment above, which it uses; failures
            // there are only logged.
            ReportOsVersion();
        }

        private void ReportOsVersion()
        {
            try
            {
                BasicAnalytics.Default.Launch("Elrevo", $"launch/{IoC.Get<IEnvironmentService>().AppVariant}/{IoC.Get<IEnvironmentService>().OsName}/{RuntimeInformation.OSArchitecture}".ToLower());
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }
    }
}
