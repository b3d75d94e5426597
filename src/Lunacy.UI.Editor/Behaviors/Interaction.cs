using Avalonia;

namespace Lunacy.Behaviors;

/// <summary>
/// The attached Behaviors collection, set in XAML as <c>Interaction.Behaviors</c> directly or from a
/// style setter through a <see cref="BehaviorCollectionTemplate"/>. It is the Avalonia.Xaml.Behaviors
/// property, so that package attaches and detaches the behaviours.
/// </summary>
public static class Interaction
{
    public static readonly AttachedProperty<Avalonia.Xaml.Interactivity.BehaviorCollection?> BehaviorsProperty =
        Avalonia.Xaml.Interactivity.Interaction.BehaviorsProperty;

    public static Avalonia.Xaml.Interactivity.BehaviorCollection GetBehaviors(AvaloniaObject obj) =>
        Avalonia.Xaml.Interactivity.Interaction.GetBehaviors(obj);

    public static void SetBehaviors(AvaloniaObject obj, Avalonia.Xaml.Interactivity.BehaviorCollection? value) =>
        Avalonia.Xaml.Interactivity.Interaction.SetBehaviors(obj, value);
}
