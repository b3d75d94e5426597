/*
 * Maps the older SettingKey-keyed store onto the local settings: each key becomes a setting named
 * by its enum member's name, Get falls back to the given default when none is stored, and Set
 * writes before raising OnSettingChanged.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Lunacy.IO;

namespace Lunacy.Settings;

/// <summary>
/// Keeps the earlier settings in the program's local settings, each under its key's name.
/// </summary>
public sealed class SettingsStorage(ILocalSettingsStorage local) : ISettingsStorage
{
    public event EventHandler<SettingKey>? OnSettingChanged;

    public Task<T> Get<T>(SettingKey settingKey, T defaultValue)
        => Task.FromResult(local.TryGet(Setting(settingKey, defaultValue), out var value) ? value : defaultValue);

    public Task Set<T>(SettingKey settingKey, T value)
    {
        local.Set(Setting(settingKey, value), value);
        OnSettingChanged?.Invoke(this, settingKey);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The default value also serves as the setting's default, and the type info comes from the
    /// default JSON options for T.
    /// </summary>
    private static Setting<T> Setting<T>(SettingKey key, T defaultValue)
        => new(key.ToString(), false, defaultValue, (JsonTypeInfo<T>)JsonSerializerOptions.Default.GetTypeInfo(typeof(T)));
}
