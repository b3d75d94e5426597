namespace Lunacy.Mvvm;

/// <summary>
/// Hands a message to every handler registered for its type, in the order they were registered.
/// Messages are record classes or record structs.
/// </summary>
public sealed class Messenger
{
    public static Messenger Default { get; } = new();

    private readonly Dictionary<Type, List<(object Recipient, Delegate Handler)>> _handlers = new();
    private readonly object _lock = new();

    public void Register<T>(object recipient, Action<T> handler)
    {
        lock (_lock)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
                _handlers[typeof(T)] = list = [];
            list.Add((recipient, handler));
        }
    }

    public void Unregister<T>(object recipient, Action<T> handler)
    {
        lock (_lock)
            _handlers.GetValueOrDefault(typeof(T))?.RemoveAll(x => x.Recipient == recipient && x.Handler.Equals(handler));
    }

    public void Send<T>(T message)
    {
        // A handler may register or unregister while the message goes round.
        (object Recipient, Delegate Handler)[] handlers;
        lock (_lock)
            handlers = _handlers.GetValueOrDefault(typeof(T))?.ToArray() ?? [];
        foreach (var (_, handler) in handlers)
            ((Action<T>)handler)(message);
    }
}
