using System;
using System.Linq;
using System.Reflection;

namespace Lunacy.Base;

/// <summary>
/// Makes a class by trying to auto find the public constructor with the most parameters that can all
/// be satisfied using a single instance of any type or previously registered instance.
/// </summary>
public sealed class ReflectionTypeFactory : ITypeFactory
{
    public object Make(PicoContainer container, Type type)
    {
        // Picks the public constructor with the most parameters. A type with no public constructor
        // gives null here and falls through to the parameterless Activator call.
        var maxLength = type.GetTypeInfo().DeclaredConstructors.Where(c => c.IsPublic).MaxBy(x => x.GetParameters().Length);
        // Every parameter type must resolve from the container, otherwise IoCException is thrown
        // naming that type.
        var parameters = maxLength?.GetParameters().Select(x => x.ParameterType).Select(t => container.TryGet(t) ?? throw new IoCException(t.Name + " Type Build Failed")).ToArray();
        // A zero-parameter constructor uses the parameterless overload of
        // Activator.CreateInstance.
        return parameters is { Length: > 0 } ? Activator.CreateInstance(type, parameters) : Activator.CreateInstance(type);
    }
}
