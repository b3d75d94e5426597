/*
 * Reports platform and app state to the rest of the program. The variant and debug flags are
 * fixed, and the OS name comes from runtime checks. Window and activation flags raise LunacyEvent
 * notifications for all tabs when they are set. At startup it writes launch lines to the log and
 * sends an analytics event. Linux session type and Flatpak detection are read from environment
 * variables once and then cached. The constructor stores the lowercased variant name in the API
 * configuration, so that value is set as soon as the service exists.
 */
using System.Runtime.InteropServices;
using Lunacy.Gdf.Abstract;
using Lunacy.Base;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.RenderBase;
using Lunacy.API.Client;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Rendering;
using System.Diagnostics;
using Lunacy.Events;

namespace Lunacy.Services;
public class ElrevoEnvironmentService : IEnvironmentService
{
    public AppVariantType AppVariant => AppVariantType.Elrevo;

    public bool IsDebug => false;
    /// <summary>
    /// With IsDebug fixed at false and AppVariant fixed at Elrevo, this always evaluates to false
    /// here.
    /// </summary>
    public bool IsBetaOrDebug => AppVariant == AppVariantType.Beta || IsDebug;
    /// <summary>
    /// Checks run in a fixed order and the first match wins; any platform not listed yields
    /// "Unknown". The result also feeds analytics paths and launch log lines.
    /// </summary>
    public string OsName
    {
        get
        {
            if (OperatingSystem.IsLinux()) return "Linux";
            if (OperatingSystem.IsWindows()) return "Windows";
            if (OperatingSystem.IsMacOS()) return "OSX";
            if (OperatingSystem.IsFreeBSD()) return "FreeBSD";
            if (OperatingSystem.IsIOS()) return "IOS";
            if (OperatingSystem.IsAndroid()) return "Android";
            if (OperatingSystem.IsBrowser()) return "Browser";
            return "Unknown";
        }
    }

    public bool IsCacheClearScheduled { get; private set; }
    public bool IsColorPickerOpen { get; set; }

    private bool _activated = true;
    /// <summary>
    /// Unlike the fullscreen and minimized flags, every assignment raises IsAppActivatedChanged,
    /// even when the value does not change.
    /// </summary>
    public bool IsAppActivated
    {
        get => _activated;
        set
        {
            _activated = value;
            IsAppActivatedChanged.InvokeForAllTabs();
        }
    }

    private bool _isFullscreen = false;
    public bool IsAppFullScreen
    {
        get => _isFullscreen;
        set
        {
            // Assigning the current value returns here, so MainWindowStateChanged fires only on a
            // real change; IsAppMinimized follows the same rule.
            if (_isFullscreen == value)
            {
                return;
            }

            _isFullscreen = value;
            MainWindowStateChanged.InvokeForAllTabs();
        }
    }

    private bool _isMinimized = false;

    public bool IsAppMinimized
    {
        get => _isMinimized;
        set
        {
            if (_isMinimized == value)
            {
                return;
            }

            _isMinimized = value;
            MainWindowStateChanged.InvokeForAllTabs();
        }
    }

    private bool _isShowFpsOverlay;

    public bool IsShowFpsOverlay
    {
        get => _isShowFpsOverlay;
        set
        {
            // Without a classic desktop lifetime and a main window the setter returns early, so
            // the stored flag keeps its old value and the getter reflects only overlays that were
            // actually applied.
            if (Application.Current?.ApplicationLifetime is not ClassicDesktopStyleApplicationLifetime lifetime)
            {
                return;
            }

            if (lifetime.MainWindow is not { } mainWindow)
            {
                return;
            }

            mainWindow.RendererDiagnostics.DebugOverlays =
                value
                    ? RendererDebugOverlays.Fps | RendererDebugOverlays.DirtyRects | RendererDebugOverlays.LayoutTimeGraph | RendererDebugOverlays.RenderTimeGraph
                    : RendererDebugOverlays.None;
            _isShowFpsOverlay = value;
        }
    }

    public bool RequestMicrophoneAccess()
    {
        return true;
    }

    public void RaiseMicrophoneAccessGranted()
    {
        MicrophoneAccessGranted.InvokeForAllTabs();
    }

    public void RaiseMainWindowClosing()
    {
        MainWindowClosing.InvokeForAllTabs();
    }

    public LunacyEvent MainWindowStateChanged { get; } = new();
    public LunacyEvent IsAppActivatedChanged { get; } = new();
    public LunacyEvent MicrophoneAccessGranted { get; } = new();
    public LunacyEvent MainWindowClosing { get; } = new();

    public ElrevoEnvironmentService()
    {
        // The variant's enum name is stored lowercased, so the API configuration holds it from
        // construction onward.
        ApiConfig.AppVariant = AppVariant.ToString().ToLower();
    }

    public void LaunchEvent()
    {
        // Example path: "launch/elrevo/windows/x64", with the whole path lowercased.
        BasicAnalytics.Default.Launch("Lunacy", $"launch/{AppVariant}/{OsName}/{RuntimeInformation.OSArchitecture}".ToLower());
    }

    public async void Report()
    {
        try
        {
            // Browser builds skip the launch report entirely.
            if (OperatingSystem.IsBrowser())
            {
                return;
            }

            var args = Environment.GetCommandLineArgs();
            
            // The first element of GetCommandLineArgs is the program itself and is skipped; for
            // app, -x, file this gives "with args (-x, file) ", and with no extra arguments the
            // text is empty.
            var additionalArgs = args.Length < 2 ? "" : "with args (" + string.Join(", ", args.Skip(1)) + ") ";
            
            // The scale is shown as a rounded percentage, e.g. an AppScaleFactor of 1.25 prints
            // 125%.
            Logger.Log($"Launched {IoC.Get<IAppUpdateService>().ShortAppVersion} {AppVariant} at {MathF.Round(RenderConfig.AppScaleFactor * 100)}% scale " +
                       additionalArgs +
                       $"on {OsName} {RuntimeInformation.OSArchitecture} " +
                       $"with {Environment.ProcessorCount} cores and {RenderConfig.TotalRamOnPcGb}GB RAM. " +
                       "DeviceId: " + ShortGuid.ToShortGuid(IoC.Get<ISettingsService>().Get<Guid>(BaseSetting.DeviceId)), LogStatus.Info, "Launcher   ");

            if (AppVariant == AppVariantType.Debug)
            {
                var branchName = await Task.Run(GetBranchName);
                Logger.Log((branchName == null ? "" : "Branch: " + branchName + ", ")
                           + $"Device: {Environment.MachineName}/{Environment.UserName}, {RuntimeInformation.OSDescription}", LogStatus.Info, "Launcher   ");
            }
        }
        catch (Exception e)
        {
            // Any failure while building or writing the report is logged, since an async void
            // method has no caller to receive the exception.
            Logger.Log(e);
        }
    }

    private static string? GetBranchName()
    {
        try
        {
            // Runs git to read the current branch and returns the first line of its output; if git
            // cannot start or anything throws, null comes back and the caller leaves out the
            // Branch prefix.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo("git")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    Arguments = "rev-parse --abbrev-ref HEAD"
                }
            };
            process.Start();
            return process.StandardOutput.ReadLine();
        }
        catch
        {
            return null;
        }
    }

    private LinuxSessionType? _linuxSessionType;
    /// <summary>
    /// Computed on first read and cached in the nullable field.
    /// </summary>
    public LinuxSessionType LinuxSessionType => _linuxSessionType ??= GetLinuxSessionType();

    private LinuxSessionType GetLinuxSessionType()
    {
        var xdgType = Environment.GetEnvironmentVariable("XDG_SESSION_TYPE");
        // XDG_SESSION_TYPE is compared case-insensitively and decides first; only when it names
        // neither wayland nor x11 do the display variables decide, with WAYLAND_DISPLAY checked
        // before DISPLAY so a session setting both counts as Wayland.
        if (string.Equals(xdgType, "wayland", StringComparison.OrdinalIgnoreCase))
            return LinuxSessionType.Wayland;
        if (string.Equals(xdgType, "x11", StringComparison.OrdinalIgnoreCase))
            return LinuxSessionType.X11;

        var wayland = Environment.GetEnvironmentVariable("WAYLAND_DISPLAY");
        var display = Environment.GetEnvironmentVariable("DISPLAY");
        if (!string.IsNullOrEmpty(wayland)) return LinuxSessionType.Wayland;
        if (!string.IsNullOrEmpty(display)) return LinuxSessionType.X11;

        return LinuxSessionType.Unknown;
    }

    private bool? _isFlatpak;
    public bool IsFlatpak => _isFlatpak ??= GetIsFlatpak();

    private bool GetIsFlatpak()
    {
        // Outside Linux this is false without reading the environment; on Linux a non-empty
        // FLATPAK_ID makes it true. The result is cached the same way as LinuxSessionType.
        if (!OperatingSystem.IsLinux())
            return false;
        
        var flatpakId = Environment.GetEnvironmentVariable("FLATPAK_ID");
        return !string.IsNullOrEmpty(flatpakId);
    }

    public void ScheduleCacheClear()
    {
        // Only records the request; this class takes no further action on it.
        IsCacheClearScheduled = true;
    }
}
