namespace Lunacy.Base;

/// <summary>
/// Holds one instance per registered type. A registered type is made by the factory the first time
/// it is asked for; an unregistered type gives null.
/// </summary>
public sealed class PicoContainer(ITypeFactory factory)
{
    private readonly Dictionary<Type, Type> _implementations = new();
    private readonly Dictionary<Type, object> _instances = new();
    private readonly object _lock = new();

    public void Register<T>() where T : class => Register<T, T>();

    public void Register<TService, TImplementation>() where TImplementation : class, TService
    {
        lock (_lock)
            _implementations[typeof(TService)] = typeof(TImplementation);
    }

    public void Register<T>(T instance) where T : class
    {
        lock (_lock)
            _instances[typeof(T)] = instance;
    }

    public object? TryGet(Type type)
    {
        lock (_lock)
        {
            if (_instances.TryGetValue(type, out var instance))
                return instance;
            if (!_implementations.TryGetValue(type, out var implementation))
                return null;
            // One instance serves every service type that maps to the same implementation.
            instance = _instances.GetValueOrDefault(implementation) ?? factory.Make(this, implementation);
            _instances[implementation] = instance;
            _instances[type] = instance;
            return instance;
        }
    }
}
