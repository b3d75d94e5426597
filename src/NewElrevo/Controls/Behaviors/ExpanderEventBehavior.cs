/*
 * Runs Command, with a null parameter, when the attached Expander opens. Event chooses the routed
 * event: Expanding fires before the expander opens and is the default, while Expanded fires after.
 * The handler is chosen from the value of Event at attach time, and OnDetaching removes the
 * handler that matches Event's value at detach time. For that reason Event must keep the same
 * value while the behavior is attached. Any Event value other than the two handled cases throws,
 * both on attach and on detach.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Lunacy.Behaviors;

namespace NewElrevo.Controls.Behaviors;

public class ExpanderEventBehavior : Behavior<Expander>
{
    public static readonly StyledProperty<ExpanderEventType> EventProperty =
        AvaloniaProperty.Register<ExpanderEventBehavior, ExpanderEventType>(nameof(Event), ExpanderEventType.Expanding);

    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<ExpanderEventBehavior, ICommand?>(nameof(Command));

    public ExpanderEventType Event
    {
        get => GetValue(EventProperty);
        set => SetValue(EventProperty, value);
    }

    public ICommand? Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }
    
    protected override void OnAttached()
    {
        switch (Event)
        {
            case ExpanderEventType.Expanding:
                AssociatedObject?.AddHandler(Expander.ExpandingEvent, OnExpanding);
                break;
            case ExpanderEventType.Expanded:
                AssociatedObject?.AddHandler(Expander.ExpandedEvent, OnExpanded);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void OnExpanded(object? sender, RoutedEventArgs e)
    {
        // Unlike the Expanding path, this runs without checking IsExpanded. Execute is called
        // directly, without consulting CanExecute.
        Command?.Execute(null);
    }

    /// <summary>
    /// The command runs before expansion, and the cancel argument is never set, so the command
    /// cannot stop the expansion. An expander that is open already (its template confirms
    /// IsExpanded when a view is built again) is not expanding.
    /// </summary>
    private void OnExpanding(object? sender, CancelRoutedEventArgs e)
    {
        // The check is a strict comparison with true, so a null AssociatedObject also lets the
        // command run.
        if (AssociatedObject?.IsExpanded != true)
            Command?.Execute(null);
    }

    protected override void OnDetaching()
    {
        switch (Event)
        {
            case ExpanderEventType.Expanding:
                AssociatedObject?.RemoveHandler(Expander.ExpandingEvent, OnExpanding);
                break;
            case ExpanderEventType.Expanded:
                AssociatedObject?.RemoveHandler(Expander.ExpandedEvent, OnExpanded);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
