namespace Lunacy.Behaviors;

/// <summary>
/// A collection of behaviours for <see cref="Interaction"/>.Behaviors.
/// </summary>
public class BehaviorCollection : Avalonia.Xaml.Interactivity.BehaviorCollection
{
}

/// <summary>
/// Builds a new <see cref="BehaviorCollection"/> for each control a style setter applies to, so that
/// every control gets its own behaviour instances.
/// </summary>
public class BehaviorCollectionTemplate : Avalonia.Xaml.Interactivity.BehaviorCollectionTemplate
{
}
