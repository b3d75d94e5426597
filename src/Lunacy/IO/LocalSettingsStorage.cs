using System.Text.Json;
using System.Text.Json.Nodes;
using Lunacy.Logging;

namespace Lunacy.IO;

/// <summary>
/// Keeps setting values on this machine.
/// </summary>
public interface ILocalSettingsStorage
{
    bool TryGet<T>(Setting<T> setting, out T value);

    void Set<T>(Setting<T> setting, T value);
}

/// <summary>
/// Keeps the values in memory as one JSON object, read from the settings file of the data folder
/// when made and written back by <see cref="Flush"/>. A file that cannot be read gives no values.
/// </summary>
public sealed class LocalSettingsStorage : ILocalSettingsStorage
{
    private readonly string _filePath;
    private readonly JsonObject _values;
    private readonly object _lock = new();
    private bool _changed;

    public LocalSettingsStorage() : this(Path.Combine(PathsHelper.AppDataDirectoryPath, "settings.json"))
    {
    }

    internal LocalSettingsStorage(string filePath)
    {
        _filePath = filePath;
        _values = Load(filePath);
    }

    public bool TryGet<T>(Setting<T> setting, out T value)
    {
        lock (_lock)
        {
            // A value kept as JSON null reads as not kept.
            if (_values[setting.Name] is { } node)
            {
                value = node.Deserialize(setting.JsonTypeInfo)!;
                return true;
            }
        }

        value = default!;
        return false;
    }

    public void Set<T>(Setting<T> setting, T value)
    {
        var node = JsonSerializer.SerializeToNode(value, setting.JsonTypeInfo);
        lock (_lock)
        {
            _values[setting.Name] = node;
            _changed = true;
        }
    }

    /// <summary>
    /// Writes the values to the file if any was set since the last write.
    /// </summary>
    public void Flush()
    {
        lock (_lock)
        {
            if (!_changed)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath, _values.ToJsonString());
            _changed = false;
        }
    }

    private static JsonObject Load(string filePath)
    {
        if (!File.Exists(filePath))
            return new JsonObject();
        try
        {
            return JsonNode.Parse(File.ReadAllText(filePath)) as JsonObject ?? new JsonObject();
        }
        catch (Exception e)
        {
            Logger.Log(e, "Settings");
            return new JsonObject();
        }
    }
}
