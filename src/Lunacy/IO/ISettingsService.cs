namespace Lunacy.IO;

public interface ISettingsService
{
    /// <summary>
    /// Raised with the setting's name after a value is set.
    /// </summary>
    SettingChangedEvent SettingChanged { get; }

    /// <summary>
    /// The kept value, or the setting's default when none is kept.
    /// </summary>
    T Get<T>(Setting<T> setting);

    void Set<T>(Setting<T> setting, T value);

    /// <summary>
    /// Sets the value that <paramref name="update"/> makes from the current one.
    /// </summary>
    void Update<T>(Setting<T> setting, Func<T, T> update);
}

public sealed class SettingChangedEvent
{
    private Action<string>[] _handlers = [];
    private readonly object _lock = new();

    /// <summary>
    /// The handler gets the name of every setting that changes.
    /// </summary>
    public void SubscribeGlobal(Action<string> handler)
    {
        lock (_lock)
            _handlers = [.. _handlers, handler];
    }

    public void UnsubscribeGlobal(Action<string> handler)
    {
        lock (_lock)
            _handlers = _handlers.Where(x => !x.Equals(handler)).ToArray();
    }

    internal void Raise(string name)
    {
        foreach (var handler in _handlers)
            handler(name);
    }
}
