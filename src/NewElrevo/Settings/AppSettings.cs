/*
 * Exposes each application setting as a typed property backed by an injected settings storage.
 * Every getter asks the storage for its key, passes a fallback value, and blocks on the returned
 * task to hand back a plain value. Setters write the new value to the storage under the same key.
 * Change notifications from the storage are re-raised as SettingChanged, with this object as
 * sender.
 */
using System;
using System.Threading.Tasks;
using Lunacy.Settings;
using NewElrevo.ViewModels;

namespace NewElrevo.Settings;

public class AppSettings : IAppSettings
{
    /// <summary>
    /// Colour list passed into the fallback WorkspaceSettings when the Workspace getter builds one.
    /// </summary>
    private readonly string[] _palette =
    {
        "#FF3B30", "#FF9500", "#FFCC00", "#28CD41", "#00C7BE", "#59ADC4", "#55BEF0", "#007AFF", "#AF52DE", "#FF2D55",
        "#A2845E", "#D70015", "#C93400", "#A05A00", "#007D1B", "#0C817B", "#008299", "#0071A4", "#0040DD", "#3634A3",
        "#AD44AB", "#D30F45", "#7F6545", "#000000", "#606060", "#BFBFBF", "#FFFFFF"
    };

    private readonly ISettingsStorage _local;

    /// <summary>
    /// Creates the device identifier on first use: a read that gets Guid.Empty generates a new Guid
    /// and writes it back. The lock makes the check-and-create step run for one caller at a time
    /// within this instance.
    /// </summary>
    public Guid DeviceId
    {
        get
        {
            lock (this)
            {
                var deviceId = Get(SettingKey.DeviceId, Guid.Empty).Result;
                if (deviceId == Guid.Empty)
                {
                    deviceId = Guid.NewGuid();
                    Set(SettingKey.DeviceId, deviceId);
                }

                return deviceId;
            }
        }
        set => Set(SettingKey.DeviceId, value);
    }

    public string? AccountEmail
    {
        get => Get<string>(SettingKey.AccountEmail, null).Result;
        set => Set(SettingKey.AccountEmail, value);
    }

    public bool DarkMode
    {
        get => Get(SettingKey.DarkMode, false).Result;
        set => Set(SettingKey.DarkMode, value);
    }

    public bool SimplifiedSVG
    {
        get => Get(SettingKey.SimplifiedSVG, true).Result;
        set => Set(SettingKey.SimplifiedSVG, value);
    }

    /// <summary>
    /// The fallback window settings carry NaN for the four numeric values and an empty string, next
    /// to the default window state.
    /// </summary>
    public MainWindowSettings? MainWindow
    {
        get => Get(SettingKey.MainWindow, new MainWindowSettings(
            double.NaN,
            double.NaN,
            double.NaN,
            double.NaN,
            DefaultSettingValues.LastWindowState,
            string.Empty)).Result;
        set => Set(SettingKey.MainWindow, value);
    }

    public WorkspaceSettings Workspace
    {
        get => Get(SettingKey.Workspace, new WorkspaceSettings(string.Empty, string.Empty, _palette)).Result;
        set => Set(SettingKey.Workspace, value);
    }

    public PanelsSettings Panels
    {
        get => Get(SettingKey.Panels, new PanelsSettings(245)).Result;
        set => _local.Set(SettingKey.Panels, value);
    }

    public EditorSettings Editor
    {
        get => Get(SettingKey.Editor, new EditorSettings(Array.Empty<int>())).Result;
        set => _local.Set(SettingKey.Editor, value);
    }

    public PagesSettings Pages
    {
        get => Get(SettingKey.Pages, new PagesSettings(string.Empty, null)).Result;
        set => _local.Set(SettingKey.Pages, value);
    }

    public ExportSettings Export
    {
        get => Get(SettingKey.Export, new ExportSettings(null, null, null, null, null)).Result;
        set => _local.Set(SettingKey.Export, value);
    }

    public AppUpdateSettings AppUpdate
    {
        get => Get(SettingKey.AppUpdate, new AppUpdateSettings(null, null, false)).Result;
        set => _local.Set(SettingKey.AppUpdate, value);
    }

    /// <summary>
    /// The handler passes the storage's key argument through unchanged, so subscribers get the same
    /// SettingKey the storage reported.
    /// </summary>
    public AppSettings(ISettingsStorage settingsStorage)
    {
        _local = settingsStorage;
        _local.OnSettingChanged += (_, e) => { SettingChanged?.Invoke(this, e); };
    }

    /// <summary>
    /// Every property getter above funnels through here, passing its own fallback as value.
    /// </summary>
    public Task<T> Get<T>(SettingKey settingKey, T value)
    {
        return _local.Get(settingKey, value);
    }

    public Task Set<T>(SettingKey settingKey, T value)
    {
        return _local.Set(settingKey, value);
    }

    /// <summary>
    /// Raised from the storage's OnSettingChanged handler wired in the constructor.
    /// </summary>
    public event EventHandler<SettingKey> SettingChanged;
}
