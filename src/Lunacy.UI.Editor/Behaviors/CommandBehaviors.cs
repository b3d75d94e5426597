using System.Windows.Input;
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Lunacy.Behaviors;

/// <summary>
/// Runs Command with CommandParameter, when it can execute, on one routed event of the control;
/// Routing chooses the routes the handler listens on (direct and bubble by default).
/// </summary>
public abstract class CommandOnEventBehavior : Behavior<Interactive>
{
    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<CommandOnEventBehavior, ICommand?>(nameof(Command));

    public static readonly StyledProperty<object?> CommandParameterProperty =
        AvaloniaProperty.Register<CommandOnEventBehavior, object?>(nameof(CommandParameter));

    public static readonly StyledProperty<RoutingStrategies> RoutingProperty =
        AvaloniaProperty.Register<CommandOnEventBehavior, RoutingStrategies>(nameof(Routing),
            RoutingStrategies.Direct | RoutingStrategies.Bubble);

    public ICommand? Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public RoutingStrategies Routing
    {
        get => GetValue(RoutingProperty);
        set => SetValue(RoutingProperty, value);
    }

    protected abstract RoutedEvent Event { get; }

    /// <summary>
    /// Pointer presses are seen even when a control (a list or tab item selecting itself) has
    /// already handled them; taps are not.
    /// </summary>
    protected virtual bool HandledEventsToo => false;

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject?.AddHandler(Event, (EventHandler<RoutedEventArgs>)OnEvent, Routing, HandledEventsToo);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject?.RemoveHandler(Event, (EventHandler<RoutedEventArgs>)OnEvent);
    }

    protected virtual bool Accepts(RoutedEventArgs e) => true;

    private void OnEvent(object? sender, RoutedEventArgs e)
    {
        if (!Accepts(e) || Command?.CanExecute(CommandParameter) != true)
            return;

        Command.Execute(CommandParameter);
        // A tap that ran a command is used up, so an enclosing element with the same behaviour
        // (a nested tree item) does not run it again; a press goes on to select and focus.
        if (!HandledEventsToo)
            e.Handled = true;
    }
}

/// <summary>Runs the command on a tap.</summary>
public class OnTapped : CommandOnEventBehavior
{
    protected override RoutedEvent Event => Gestures.TappedEvent;
}

/// <summary>Runs the command on a double tap.</summary>
public class OnDoubleTapped : CommandOnEventBehavior
{
    protected override RoutedEvent Event => Gestures.DoubleTappedEvent;
}

/// <summary>Runs the command when any pointer button is pressed.</summary>
public class OnPressed : CommandOnEventBehavior
{
    protected override RoutedEvent Event => InputElement.PointerPressedEvent;

    protected override bool HandledEventsToo => true;
}

/// <summary>Runs the command when the left pointer button is pressed.</summary>
public class OnLeftPressed : OnPressed
{
    protected override bool Accepts(RoutedEventArgs e) =>
        ((PointerPressedEventArgs)e).GetCurrentPoint(AssociatedObject).Properties.IsLeftButtonPressed;
}
