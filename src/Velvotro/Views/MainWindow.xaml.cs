/*
 * Runs the main window. On Loaded it restores or computes the window position, applies the taskbar
 * and topmost settings, routes several messages to the settings button, loads icons in the
 * background and starts idle tracking. Moves and resizes after loading are saved. A Win32 hook
 * announces when a user drag or resize ends. Tray handlers show the window, check for updates,
 * open links or shut the application down.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using CommonServiceLocator;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Hardcodet.Wpf.TaskbarNotification;
using Velvotro.Controls;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Messages;
using Elrevo.Properties;
using Velvotro.Settings;
using Velvotro.Utils;
using Velvotro.ViewModels;

namespace Velvotro.Views
{
    public partial class MainWindow
    {
        private readonly IIconsService _iconsService;
        private readonly ILicenseService _licenseService;
        private readonly ISettingsService _settingsService;

        private Timer _updateTimer;
        private Timer _sessionIdleTimer;
        /// <summary>
        /// The UI thread writes this on input and the idle timer callback writes it from a
        /// thread-pool thread, hence volatile.
        /// </summary>
        private volatile bool _sessionStarted;

        /// <summary>
        /// True between the enter and exit size-move messages that Hook sees.
        /// </summary>
        public static bool IsResizing;

        public MainWindow()
        {
            InitializeComponent();
            _iconsService = SimpleIoc.Default.GetInstance<IIconsService>();
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            this.SearchCommand = new RelayCommand(() => SearchTextBox.Focus(), false);
            Loaded += OnMainWindowLoaded;
            SizeChanged += MainWindow_SizeChanged;
            this.LocationChanged += MainWindow_LocationChanged;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The presentation source exists from this point. M11 is the horizontal device scale,
            // for example 1.5 at 144 DPI.
            AppCore.ScaleFactor = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice.M11;
            base.OnSourceInitialized(e);
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            SaveLocationSettings();
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SaveLocationSettings();
        }

        private void SaveLocationSettings()
        {
            // Init sets Left, Top, Width and Height, which raises LocationChanged and SizeChanged.
            // IsFullyLoaded becomes true only after Init, so restoring the window does not
            // overwrite the saved values.
            if (!this.IsFullyLoaded)
                return;
            // A window at Left -8 is saved at 0, and a width below MinWidth is saved as MinWidth.
            LocationSettings settings = new LocationSettings()
            {
                Left = Math.Max(0, (int)Application.Current.MainWindow.Left),
                Top = Math.Max(0, (int)Application.Current.MainWindow.Top),
                Width = Math.Max((int)this.MinWidth, (int)this.ActualWidth),
                Height = Math.Max((int)this.MinHeight, (int)this.ActualHeight),
                IsInitialized = true
            };
            settings.Save();
        }

        public bool IsFullyLoaded { get; private set; }

        public RelayCommand SearchCommand { get; }

        private void OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            Init();
            this.IsFullyLoaded = true;
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(Hook);
        }

        public static event EventHandler ResizeEnded;

        private IntPtr Hook(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            const int WM_ENTERSIZEMOVE = 0x0231;
            const int WM_EXITSIZEMOVE = 0x0232;

            // These two messages bracket a user drag or resize, so ResizeEnded fires once per drag
            // rather than on every size change.
            if (msg == WM_ENTERSIZEMOVE)
            {
                IsResizing = true;
            }
            if (msg == WM_EXITSIZEMOVE)
            {
                IsResizing = false;
                ResizeEnded?.Invoke(this, null);
            }
            return IntPtr.Zero;
        }

        private void Init()
        {
            LocationSettings settings = SettingsBase.Load<LocationSettings>();

            // With no saved location, or one far off-screen, the window goes to the bottom-right
            // of the work area. A 1920x1040 work area and a 400x300 window give Left 1526 and Top
            // 746.
            if (!settings.IsInitialized || settings.Left < -2000 || settings.Top <= -2000)
            {
                var wa = SystemParameters.WorkArea;
                Left = Math.Max(0, wa.Right - this.ActualWidth) + 6;
                Top = Math.Max(0, wa.Bottom - this.ActualHeight) + 6;
            }
            else
            {
                Left = Math.Max(0, settings.Left);
                Top = Math.Max(0, settings.Top);
                Width = Math.Max(this.MinWidth, settings.Width);
                Height = Math.Max(this.MinHeight, settings.Height);
            }

            this.ShowInTaskbar = _settingsService.ShowInTaskbar;
            Topmost = _settingsService.TopMost;
            // Each of these messages only checks SettingsButton, which in turn runs
            // SettingsButton_OnChecked.
            Messenger.Default.Register<NeedToShowLogin>(this, (s) => { SettingsButton.IsChecked = true; });
            Messenger.Default.Register<NeedToShowRegister>(this, (s) => { SettingsButton.IsChecked = true; });
            Messenger.Default.Register<NeedToShowAuthentification>(this, (s) => { SettingsButton.IsChecked = true; });
            Messenger.Default.Register<NeedToShowAccount>(this, (s) => { SettingsButton.IsChecked = true; });

            InitializeIcons();

            // The callback runs on a thread-pool thread, first after five minutes and then every
            // minute.
            _sessionIdleTimer = new Timer((state) => { SendSessionEndedEvent(); }, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(1));
            SendSessionStartedEvent();

            Messenger.Default.Send(new CheckForUpdatesMessage());

            AppCore.Log.Debug($"Main window initialized");
        }

        /// <summary>
        /// Not awaited by Init. Because of ConfigureAwait(false), SystemIconsLoadedMessage is sent
        /// from a thread-pool thread, after both App.IndexLoadTask and the service have finished.
        /// </summary>
        private async void InitializeIcons()
        {
            await App.IndexLoadTask.ConfigureAwait(false);
            await _iconsService.Initialize().ConfigureAwait(false);
            Messenger.Default.Send(new SystemIconsLoadedMessage());
        }

        private void OnMainWindowMouseMove(object sender, MouseEventArgs e)
        {
            SendSessionStartedEvent();
        }

        private void OnMainWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void OnMainWindowKeyDown(object sender, KeyEventArgs e)
        {
            SendSessionStartedEvent();
        }

        private DateTime _lastActivityTime = DateTime.Now;
        /// <summary>
        /// Each input refreshes the activity time. The method only updates these two fields.
        /// </summary>
        private void SendSessionStartedEvent()
        {
            _lastActivityTime = DateTime.Now;
            if (_sessionStarted)
                return;
            _sessionStarted = true;
        }

        private void SendSessionEndedEvent()
        {
            if (!_sessionStarted)
                return;
            // Clearing needs more than five minutes without input. With a one-minute period, the
            // flag clears between five and about six minutes after the last activity.
            if (DateTime.Now - _lastActivityTime <= TimeSpan.FromMinutes(5))
                return;
            _sessionStarted = false;
        }

        private void OnShowApplicationClick(object sender, RoutedEventArgs e)
        {
            ShowApplication();
        }

        /// <summary>
        /// Any exception while showing or activating the window shuts the application down.
        /// </summary>
        private void ShowApplication()
        {
            try
            {
                Show();
                Activate();
                Focus();
            }
            catch (Exception exc)
            {
                Application.Current.Shutdown();
            }
        }

        private void OnExitApplicationClick(object sender, RoutedEventArgs e)
        {
            Exit();
        }

        private void Exit()
        {
            // application is exiting
            AppCore.Log.Debug("App is going to exit");
            // The null checks let Exit run more than once without disposing a timer twice.
            if (_updateTimer != null)
            {
                _updateTimer.Dispose();
                _updateTimer = null;
            }
            if (_sessionIdleTimer != null)
            {
                _sessionIdleTimer.Dispose();
                _sessionIdleTimer = null;
            }
            Application.Current.Shutdown();
        }

        private void SettingsButton_OnChecked(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UIMessage("SettingsButton_Click"));
            // Opening settings unchecks the color toggle.
            ColorToggle.IsChecked = false;
        }

        private void ColorToggle_OnChecked(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
        }

        private void OnContentGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Messenger.Default.Send(new UIMessage("ContentGrid_PreviewMouseDown"));
        }

        private void OnSettingsTrayClick(object sender, RoutedEventArgs e)
        {
            SettingsButton.IsChecked = true;
        }

        private void OnCheckForUpdatesTrayClick(object sender, RoutedEventArgs e)
        {
            ShowApplication();
            Messenger.Default.Send(new CheckForUpdatesMessage(){ShowNoUpdates = true});
        }

        private void GoToIcons8TrayClick(object sender, RoutedEventArgs e)
        {
            // The AnalyticsQueryString app setting is a format string, and its placeholder
            // receives the tray event type.
            AppCore.NavigatePath($"https://velvotro.com/{string.Format(System.Configuration.ConfigurationManager.AppSettings["AnalyticsQueryString"], AnalyticsEventType.tray)}");
        }

        private void UpgradeTrayClick(object sender, RoutedEventArgs e)
        {
            AppCore.NavigatePath(AppCore.Urls.PaidLicense);
        }

        /// <summary>
        /// The element is visible only while the license is free. This is evaluated once, when the
        /// element loads.
        /// </summary>
        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Visibility = AppCore.LicenseIsFree? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
