using System.Threading.Tasks;
using Lunacy.Settings;

namespace NewElrevo.Settings;

/// <summary>
/// The earlier settings of the program, keyed by <see cref="SettingKey"/>; the program keeps its
/// settings through ISettingsService and <see cref="ElrevoSettings"/>.
/// </summary>
public interface IAppSettings
{
    bool DarkMode { get; }

    AppUpdateSettings AppUpdate { get; }

    Task<T> Get<T>(SettingKey settingKey, T value = default);

    Task Set<T>(SettingKey settingKey, T value);
}
