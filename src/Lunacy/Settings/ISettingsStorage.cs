using Lunacy.Gdf;

namespace Lunacy.Settings;

/// <summary>
/// The earlier settings store, keyed by <see cref="SettingKey"/>. The program keeps its settings
/// through <see cref="Lunacy.IO.ISettingsService"/>; this one stays for the classes written against it.
/// </summary>
public interface ISettingsStorage
{
    Task<T> Get<T>(SettingKey settingKey, T defaultValue);

    Task Set<T>(SettingKey settingKey, T value);

    event EventHandler<SettingKey> OnSettingChanged;
}

public enum SettingKey
{
    DeviceId,
    AccountEmail,
    DarkMode,
    SimplifiedSVG,
    MainWindow,
    Workspace,
    Panels,
    Editor,
    Pages,
    Export,
    AppUpdate,
    Auth
}

public static class DefaultSettingValues
{
    public static WindowStates LastWindowState => WindowStates.Normal;
}
