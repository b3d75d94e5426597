using Avalonia;

namespace Lunacy.Behaviors;

/// <summary>
/// Base of the framework's and the program's behaviours: the Avalonia.Xaml.Behaviors one, with a
/// typed AssociatedObject and the OnAttached/OnDetaching hooks.
/// </summary>
public abstract class Behavior<T> : Avalonia.Xaml.Interactivity.Behavior<T> where T : AvaloniaObject
{
}
