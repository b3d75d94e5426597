using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Lunacy.IO;

/// <summary>
/// A stored preference: the name it is kept under, its value when none is kept, and the JSON
/// metadata it is written with.
/// </summary>
public class Setting<T>
{
    /// <param name="isRoaming">whether the value would follow the account to other machines;
    /// every setting of this program passes false and is kept on this machine.</param>
    public Setting(string name, bool isRoaming, T defaultValue, JsonTypeInfo<T> jsonTypeInfo)
    {
        Name = name;
        DefaultValue = defaultValue;
        JsonTypeInfo = jsonTypeInfo;
    }

    public string Name { get; }

    public T DefaultValue { get; }

    public JsonTypeInfo<T> JsonTypeInfo { get; }
}

/// <summary>
/// The settings the framework itself reads. A program that declares a setting of the same name
/// reads the same value.
/// </summary>
public static class BaseSetting
{
    /// <summary>
    /// Made by <see cref="SettingsService"/> on the first start and kept; empty until then.
    /// </summary>
    public static readonly Setting<Guid> DeviceId = new("DeviceId", false, Guid.Empty, BaseSettingJsonContext.Default.Guid);
}

[JsonSerializable(typeof(Guid))]
internal sealed partial class BaseSettingJsonContext : JsonSerializerContext;
