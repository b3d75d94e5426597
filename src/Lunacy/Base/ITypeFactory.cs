namespace Lunacy.Base;

public interface ITypeFactory
{
    /// <summary>
    /// Gets the container and the requested type and returns the object to hand out.
    /// </summary>
    object Make(PicoContainer container, Type type);
}
