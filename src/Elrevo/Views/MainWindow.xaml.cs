/*
 * Code-behind for the main window: it restores the saved position and size, saves them after
 * changes, and handles input and tray menu actions. Every state, size, location or visibility
 * change calls SaveLocationSettings, which writes only after the Loaded handler has run Init and
 * only when no newer call arrives within 500 ms. Keyboard handling adds Ctrl+F to focus the search
 * box and Ctrl+1 to Ctrl+9 to add an icon to a collection by index. Several messages check the
 * settings button, which sends a settings message, and a color toggle is closed by clicks outside
 * it.
 */
using H.NotifyIcon;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Virtualizing;
using Lunacy.Base;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Controls;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using Elrevo.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Icons8Core = Velvotro.Core.Icons8Core;

namespace Elrevo.Views;

/// <summary>
/// Interaction logic for Main Window
/// </summary>
public partial class MainWindow
{
    readonly IMainSettings _settingsService;
    /// <summary>
    /// Token of the latest save request; a delayed save writes only if its token is still the
    /// current one.
    /// </summary>
    Guid _saveGuid;

    public RelayCommand SearchCommand { get; }
    /// <summary>
    /// The list index becomes the message index: Ctrl+1 sends 0 and Ctrl+9 sends 8.
    /// </summary>
    readonly List<Key> _numKeys = new() {
        Key.D1,
        Key.D2,
        Key.D3,
        Key.D4,
        Key.D5,
        Key.D6,
        Key.D7,
        Key.D8,
        Key.D9,
    };

    public MainWindow() {
        InitializeComponent();
        _settingsService = IoC.Get<IMainSettings>();
        SearchCommand = new RelayCommand(() => {
            SearchTextBox.Focus();
            SearchTextBox.SelectAll();
        });
        // Ctrl+F anywhere in the window focuses the search box and selects its text.
        InputBindings.Add(new KeyBinding(SearchCommand, Key.F, ModifierKeys.Control));

        // Until OnMainWindowLoaded sets IsFullyLoaded, the handlers below only adjust the column
        // width.
        Loaded += OnMainWindowLoaded;
        StateChanged += (s, e) => {
            SaveLocationSettings();
        };
        SizeChanged += (s, e) => {
            SaveLocationSettings();
        };
        LocationChanged += (s, e) => {
            SaveLocationSettings();
        };

        IsVisibleChanged += (s, e) => {
            SaveLocationSettings();
        };
    }

    protected override void OnSourceInitialized(EventArgs e) {
        // The native handle exists only from OnSourceInitialized on, so the store service is set
        // up here.
        var handle = new WindowInteropHelper(this).Handle;
        IoC.Get<IStoreService>().Initialize(handle);

        base.OnSourceInitialized(e);
    }

    async void SaveLocationSettings() {
        // This runs even before load: a width of 520 or less hides the first column, and wider
        // gives 140.
        FirstCol.Width = new GridLength(Width <= 520 ? 0 : 140);
        if (!IsFullyLoaded) {
            return;
        }

        // Position is clamped to 0 or more and size to the minimums; e.g. a maximized window at
        // Left -8 is saved with Left 0.
        var location = new LocationSettings() {
            Left = Math.Max(0, (int)Left),
            Top = Math.Max(0, (int)Top),
            Width = Math.Max((int)MinWidth, (int)ActualWidth),
            Height = Math.Max((int)MinHeight, (int)ActualHeight),
            IsInitialized = true
        };

        // Each call replaces the token, so for three moves 100 ms apart only the last one writes,
        // 500 ms after it.
        var currGuid = _saveGuid = Guid.NewGuid();

        await Task.Delay(500); //ждем сколько не двигают окно. Не сохраняем каждый миллесекунду
        if (currGuid != _saveGuid) return;

        // The file write runs on the thread pool, off the UI thread.
        await Task.Run(() => {
            location.Save();
        });
    }

    public bool IsFullyLoaded { get; private set; }

    void OnMainWindowLoaded(object sender, RoutedEventArgs e) {
        Init();
        // Set after Init, so change events raised by Init placing the window only update the
        // column width and save nothing.
        IsFullyLoaded = true;
    }

    protected override void OnClosed(EventArgs e) {
        base.OnClosed(e);
        // Hiding the tray icon on close keeps it from staying in the notification area.
        TaskbarIcon.Visibility = Visibility.Collapsed;
    }

    void Init() {
        var s = SettingsBase.Load<LocationSettings>();
        var work = SystemParameters.WorkArea;
        // The saved bounds are used only when initialized and fully inside the work area;
        // otherwise the window goes near the bottom-right, e.g. work area right 1920 with
        // ActualWidth 400 gives Left 1526.
        if (!s.IsInitialized ||
            s.Left < work.Left ||
            s.Top < work.Top ||
            s.Left + s.Width > work.Right ||
            s.Top + s.Height > work.Bottom) {
            Left = Math.Max(0, work.Right - ActualWidth) + 6;
            Top = Math.Max(0, work.Bottom - ActualHeight) + 6;
        }
        else {
            Left = s.Left;
            Top = s.Top;
            Width = Math.Max(MinWidth, s.Width);
            Height = Math.Max(MinHeight, s.Height);
        }

        ShowInTaskbar = _settingsService.ShowInTaskbar;
        Topmost = _settingsService.TopMost;
        // These four messages check SettingsButton, which runs SettingsButton_OnChecked.
        Messenger.Default.Register<NeedToShowLogin>(this, s => SettingsButton.IsChecked = true);
        Messenger.Default.Register<NeedToShowRegister>(this, s => SettingsButton.IsChecked = true);
        Messenger.Default.Register<NeedToShowAuthentification>(this, s => SettingsButton.IsChecked = true);
        Messenger.Default.Register<NeedToShowAccount>(this, s => SettingsButton.IsChecked = true);
        // A second start of the program and a finished browser sign-in bring the window forward.
        Messenger.Default.Register<BringMainWindowToForegroundMessage>(this, _ => Dispatcher.InvokeAsync(ShowApplication));

        // An update check is requested at startup without ShowNoUpdates.
        Messenger.Default.Send(new CheckForUpdatesMessage());
        Logger.Log("Main window initialized");
    }

    void OnMainWindowMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        // Dragging starts only on a left press whose sender is not a Thumb, and not inside the
        // color picker while it is visible.
        if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && (sender as Thumb) == null) {
            if (ColorPicker.IsVisible) {
                var p = System.Windows.Input.Mouse.GetPosition(ColorPicker);
                var r = new Rect(ColorPicker.RenderSize);
                if (r.Contains(p)) {
                    return; //пропускаем, чтобы не мешало работать с color picker
                }
            }

            DragMove();
        }
    }

    void OnShowApplicationClick(object sender, RoutedEventArgs e) => ShowApplication();

    void ShowApplication() {
        try {
            // A minimized window is restored first so that Show and Activate bring it up at its
            // normal size.
            if (WindowState == WindowState.Minimized) {
                WindowState = WindowState.Normal;
            }

            Show();
            Activate();
            Focus();
        }
        catch {
            // If bringing the window up fails, the application shuts down.
            System.Windows.Application.Current.Shutdown();
        }
    }

    void OnExitApplicationClick(object sender, RoutedEventArgs e) => Exit();

    void Exit() {
        Logger.Log("App is going to exit");
        System.Windows.Application.Current.Shutdown();
    }

    void SettingsButton_OnChecked(object sender, RoutedEventArgs e) {
        Messenger.Default.Send(new UIMessage("SettingsButton_Click"));
        // Opening settings also closes the color picker toggle.
        ColorToggle.IsChecked = false;
    }

    void ColorToggle_OnChecked(object sender, RoutedEventArgs e) {
        Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
    }

    void OnContentGridPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        Messenger.Default.Send(new UIMessage("ContentGrid_PreviewMouseDown"));
    }

    void OnSettingsTrayClick(object sender, RoutedEventArgs e) {
        SettingsButton.IsChecked = true;
    }

    void OnCheckForUpdatesTrayClick(object sender, RoutedEventArgs e) {
        ShowApplication();
        // ShowNoUpdates is set for the tray action, unlike the check sent from Init.
        Messenger.Default.Send(new CheckForUpdatesMessage() { ShowNoUpdates = true });
    }

    void GoToIcons8TrayClick(object sender, RoutedEventArgs e) {
        Icons8Core.NavigatePath(Icons8Core.Urls.Icons8Website + Icons8Core.Urls.GetQuery(AnalyticsEventType.TrayGoToIcons8Website));
    }

    void UpgradeTrayClick(object sender, RoutedEventArgs e) {
        // Under UWP the store purchase needs sign-in, so unauthenticated users get the login
        // request; otherwise the pricing page always opens and the login request follows if
        // needed.
        if (Icons8Core.IsUWP) {
            if (Icons8Core.IsAuthentificated) {
                Logger.Log("purchase pressed", LogStatus.Success, "Unknown", LogLevel.Info);
                IoC.Get<IStoreService>().PurchaseUnlock(); //we need auth for this in UWP
            }
            else {
                ShowApplication();
                Messenger.Default.Send(new NeedToShowLogin());
            }
        }
        else {
            Logger.Log("see pricing pressed", LogStatus.Success, "Unknown", LogLevel.Info);
            Icons8Core.NavigatePath(Icons8Core.Urls.PaidLicense + Icons8Core.Urls.GetQuery(AnalyticsEventType.AppUpgradeTrayClick));
            if (!Icons8Core.IsAuthentificated) {
                ShowApplication();
                Messenger.Default.Send(new NeedToShowLogin());
            }
        }
    }

    void OnSearchFieldMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        SearchTextBox.Focus();
    }

    protected override void OnKeyDown(KeyEventArgs e) {
        // Modifiers must be exactly Control, so Ctrl+Shift+1 adds nothing.
        if (Keyboard.Modifiers == ModifierKeys.Control) {
            if (_numKeys.Contains(e.Key)) {
                Messenger.Default.Send(new AddIconToCollectionMessage(_numKeys.IndexOf(e.Key)));
            }
        }

        base.OnKeyDown(e);
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
        // As a preview handler it runs before child controls, so any press outside the toggle and
        // the picker closes the picker.
        if (ColorToggle.IsChecked == true && !ColorToggle.IsMouseOver && !ColorPicker.IsMouseOver) {
            ColorToggle.IsChecked = false;
        }

        base.OnPreviewMouseDown(e);
    }
}
