/*
 * Saves the main window's bounds and state: they are loaded from the settings service after the
 * window opens and written back when it starts closing. In between, position and size events
 * update fields that hold the last bounds seen in the Normal state, so a window closed while
 * maximized still saves the bounds it returns to. Outside Linux, the position is stored relative
 * to the working area of a screen, identified by that area's text, and loading falls back to the
 * primary screen and recenters bounds that are off-screen. On Linux, absolute coordinates are used
 * and the loaded state is applied at the first position change.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using Lunacy.Base;
using Lunacy.Behaviors;
using Lunacy.Gdf;
using Lunacy.IO;
using Lunacy.Logging;
using NewElrevo.Controls.CustomWindow;
using NewElrevo.Settings;

namespace NewElrevo.Controls.Behaviors
{
    public class MainWindowSettingsBehavior : Behavior<CustomWindow.CustomWindow>
    {
        /// <summary>
        /// Resolved once, when the behavior is constructed.
        /// </summary>
        private readonly ISettingsService _settingsSettings = IoC.Get<ISettingsService>();

        /// <summary>
        /// Last position recorded while Normal (or while maximized on macOS); this is what gets
        /// saved.
        /// </summary>
        private PixelPoint _position;
        /// <summary>
        /// Last size recorded while Normal; default means nothing has been recorded yet, which the
        /// save methods check.
        /// </summary>
        private Size _size;
        private Size _previousSize;
        /// <summary>
        /// Linux only: the state loaded from settings, held until the first position change applies
        /// it.
        /// </summary>
        private WindowState _windowState;
        /// <summary>
        /// Linux only: true until the first Normal-state position change has been handled.
        /// </summary>
        private bool _isFirst = true;

        protected override void OnAttached()
        {
            if (AssociatedObject == null)
                return;

            if (OperatingSystem.IsLinux())
            {
                AssociatedObject.Opened += (_, _) =>
                {
                    LinuxLoadWindowSettings();
                    // The handlers are attached after loading, so tracking starts from the loaded
                    // values.
                    AssociatedObject.PositionChanged += LinuxAssociatedObjectOnPositionChanged;
                    AssociatedObject.PropertyChanged += AssociatedObjectOnPropertyChanged;
                };
                AssociatedObject.Closing += (_, _) => LinuxSaveWindowSettings();
            }
            else
            {
                AssociatedObject.Opened += async (_, _) =>
                {
                    // Loading is deferred to a later turn, after the Opened handlers have
                    // returned.
                    await Task.Yield();

                    LoadWindowSettings();
                    AssociatedObject.PositionChanged += AssociatedObjectOnPositionChanged;
                    AssociatedObject.PropertyChanged += AssociatedObjectOnPropertyChanged;
                };
                AssociatedObject.Closing += (_, _) => SaveWindowSettings();
            }
        }

        private void AssociatedObjectOnPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            // Only width and height changes are tracked; all other property changes are ignored.
            if (AssociatedObject == null || 
                ((e.Property != Layoutable.WidthProperty) && (e.Property != Layoutable.HeightProperty)))
                return;

            // At Background priority the window is read when the post runs, so a size is kept only
            // if the window is still Normal at that moment.
            Dispatcher.UIThread.Post(() =>
            {
                if (AssociatedObject?.WindowState == WindowState.Normal)
                    _size = new Size(AssociatedObject.Width, AssociatedObject.Height);

                if (_previousSize == default)
                    _previousSize = _size;
            }, DispatcherPriority.Background);
        }


        private void AssociatedObjectOnPositionChanged(object sender, PixelPointEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // On macOS, moves of a maximized window are also recorded.
                if (AssociatedObject?.WindowState == WindowState.Normal ||
                    (AssociatedObject?.WindowState == WindowState.Maximized && OperatingSystem.IsMacOS()))
                    _position = e.Point;
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// PixelRect.Parse throws on text it cannot read, including missing text; any such failure
        /// gives false and a default rectangle.
        /// </summary>
        private bool TryParse(string str, out PixelRect result)
        {
            try
            {
                result = PixelRect.Parse(str);
                return true;
            }
            catch
            {
                result = default;
                return false;
            }
        }

        private void LoadWindowSettings()
        {
            if (AssociatedObject == null)
                return;

            var model = _settingsSettings.Get(ElrevoSettings.MainWindow);
            // Fullscreen is restored as Maximized; every other stored state is restored as Normal.
            var windowState = model.State is WindowStates.Maximized or WindowStates.Fullscreen
                ? WindowState.Maximized
                : WindowState.Normal;

            // If any saved bound is NaN or infinite, the platform's placement is kept and only the
            // state is applied. When that state is Normal, the current bounds become the tracked
            // values so that closing saves them.
            if (!double.IsFinite(model.Left) || !double.IsFinite(model.Top) ||
                !double.IsFinite(model.Width) || !double.IsFinite(model.Height))
            {
                if (windowState == WindowState.Normal)
                {
                    _position = AssociatedObject.Position;
                    _size = new Size(AssociatedObject.Width, AssociatedObject.Height);
                }

                AssociatedObject.WindowState = windowState;
                return;
            }

            var screens = AssociatedObject.Screens;
            // The screen is matched by its exact working-area rectangle, so after a monitor layout
            // change there is no match and the primary screen is used.
            var screen = TryParse(model.MonitorName, out var rect)
                ? screens.All.FirstOrDefault(x => x.WorkingArea == rect)
                : null;

            screen ??= screens.Primary;
            if (screen == null)
            {
                Logger.Log("Window load failed: no screen", LogStatus.Warning, "Settings   ");
                return;
            }
            // Saved Left and Top are offsets within the working area, cut to int: Left 100 on a
            // working area at X 1920 gives X 2020.
            var position = new PixelPoint((int)model.Left + screen.WorkingArea.X,
                (int)model.Top + screen.WorkingArea.Y);
            // The saved size is in logical units and is turned into pixels with the screen's
            // scaling: 800 by 600 at scaling 1.5 becomes 1200 by 900.
            var size = PixelSize.FromSize(new Size(model.Width, model.Height), screen.Scaling);

            // The bounds are kept if they are reachable on any screen, not only on the matched
            // one.
            var reachable = screens.All.Any(p => IsReachable(p.WorkingArea, new PixelRect(position, size)));
            if (!reachable)
            {
                Logger.Log("Window load: the saved position is off-screen, the window is centered",
                    LogStatus.Info, "Settings   ");
                var area = screen.WorkingArea;
                // The window is centered on the chosen screen, and Math.Max keeps its corner
                // inside the area when the window is larger. For example, 1200 by 900 in a 1920 by
                // 1040 area at the origin lands at (360, 70).
                position = new PixelPoint(
                    area.X + Math.Max(0, (area.Width - size.Width) / 2),
                    area.Y + Math.Max(0, (area.Height - size.Height) / 2));
            }

            // Keeps the top edge from sitting above the working area.
            if (position.Y < screen.WorkingArea.Y) 
                position = position.WithY(screen.WorkingArea.Y);

            // The tracked size is read back from the window after the saved width and height are
            // assigned.
            AssociatedObject.Position = _position = position;
            AssociatedObject.Width = model.Width;
            AssociatedObject.Height = model.Height;
            _size = new Size(AssociatedObject.Width, AssociatedObject.Height);
            // When the window will be maximized, layout runs with the restored bounds before the
            // state changes.
            if (windowState == WindowState.Maximized)
                AssociatedObject.UpdateLayout();
            AssociatedObject.WindowState = windowState;
        }

        /// <summary>
        /// Whether a large enough part of the window rectangle falls onto the working area of the screen.
        /// </summary>
        private static bool IsReachable(PixelRect workingArea, PixelRect window)
        { 
            var visible = workingArea.Intersect(window);
            // At least 100 by 40 pixels must be visible: a window with only 80 pixels of width
            // showing on a screen does not count as reachable there.
            return visible.Width >= 100 && visible.Height >= 40;
        }

        private void SaveWindowSettings()
        {
            if (AssociatedObject == null)
                return;
            // Uses the screen that Avalonia reports for the window, or the primary screen if there
            // is none.
            var screen = AssociatedObject.Screens.ScreenFromVisual(AssociatedObject) ?? AssociatedObject.Screens.Primary;
            var windowState = AssociatedObject.WindowState;
            // With no tracked size and a window that is not Normal, only the default settings with
            // the current state and screen are stored. A Normal window instead takes its current
            // bounds.
            if (_size == default)
            {
                if (windowState != WindowState.Normal)
                {
                    _settingsSettings.Set(ElrevoSettings.MainWindow,
                        MainWindowSettings.Default with { State = (WindowStates)windowState, MonitorName = screen.WorkingArea.ToString() });
                    return;
                }

                _size = new Size(AssociatedObject.Width, AssociatedObject.Height);
                _position = AssociatedObject.Position;
            }

            // The position is stored relative to the working area, matching the load: a position
            // of (2020, 50) on an area at (1920, 0) is saved as 100, 50.
            _settingsSettings.Set(ElrevoSettings.MainWindow, new MainWindowSettings(
                _position.X - screen.WorkingArea.X,
                _position.Y - screen.WorkingArea.Y,
                _size.Width,
                _size.Height,
                (WindowStates)(int)windowState,
                screen.WorkingArea.ToString()));
        }

        /// <summary>
        /// On Linux, the first Normal-state position change after opening puts back the loaded
        /// position and applies the loaded state instead of being recorded; later changes are
        /// recorded.
        /// </summary>
        private void LinuxAssociatedObjectOnPositionChanged(object sender, PixelPointEventArgs e)
        {
            if (AssociatedObject == null)
                return;

            if (AssociatedObject.WindowState == WindowState.Normal)
            {
                if (_isFirst)
                {
                    _isFirst = false;
                    AssociatedObject.Position = _position;
                    // If the loaded state is Maximized, the window maximizes here.
                    AssociatedObject.WindowState = _windowState;
                }
                else
                {
                    _position = e.Point;
                }
            }
        }

        private void LinuxLoadWindowSettings()
        {
            if (AssociatedObject == null)
                return;

            var model = _settingsSettings.Get(ElrevoSettings.MainWindow);

            // If the position is not finite, the current position is kept.
            if (double.IsFinite(model.Left) && double.IsFinite(model.Top))
                AssociatedObject.Position = _position = new PixelPoint((int)model.Left, (int)model.Top);
            else
                _position = AssociatedObject.Position;

            // The size is applied only when both dimensions are finite; otherwise the window keeps
            // its own size and _size stays default.
            if (!double.IsNaN(model.Width) && !double.IsInfinity(model.Width) &&
                !double.IsNaN(model.Height) && !double.IsInfinity(model.Height))
            {
                AssociatedObject.Width = model.Width;
                AssociatedObject.Height = model.Height;
                _size = new Size(AssociatedObject.Width, AssociatedObject.Height);
            }

            // Only Maximized is restored; a stored Fullscreen state opens as Normal on Linux.
            _windowState = model.State == WindowStates.Maximized ? WindowState.Maximized : WindowState.Normal;
        }

        private void LinuxSaveWindowSettings()
        {
            if (AssociatedObject == null)
                return;

            var screen = AssociatedObject.Screens.ScreenFromVisual(AssociatedObject) ?? AssociatedObject.Screens.Primary;
            // No size was stored nor recorded (a first start with no resize): the window's own size
            // is saved, as on the other systems.
            if (_size == default)
                _size = new Size(AssociatedObject.Width, AssociatedObject.Height);

            // Linux saves absolute coordinates; the screen text is stored as well, but the Linux
            // load never reads it.
            _settingsSettings.Set(ElrevoSettings.MainWindow, new MainWindowSettings(
                _position.X,
                _position.Y,
                _size.Width,
                _size.Height,
                (WindowStates)(int)AssociatedObject.WindowState,
                screen.WorkingArea.ToString()));
        }
    }
}
