namespace Lunacy.Base;

/// <summary>
/// The program-wide container. App replaces <see cref="Global"/> at start.
/// </summary>
public static class IoC
{
    public static PicoContainer Global { get; set; } = new(new ReflectionTypeFactory());

    public static T Get<T>() => (T)(Global.TryGet(typeof(T)) ?? throw new IoCException(typeof(T).Name + " is not registered"));
}
