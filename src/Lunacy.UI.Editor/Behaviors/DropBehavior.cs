using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Lunacy.Behaviors;

/// <summary>
/// Makes the control a drop target and hands its drag events to Handler, with the control as the
/// sender and its DataContext as the target context. There is no in-app source context: the
/// handler reads the dragged data from the event.
/// </summary>
public class DropBehavior : Behavior<Control>
{
    public static readonly StyledProperty<IDropHandler?> HandlerProperty =
        AvaloniaProperty.Register<DropBehavior, IDropHandler?>(nameof(Handler));

    public IDropHandler? Handler
    {
        get => GetValue(HandlerProperty);
        set => SetValue(HandlerProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        DragDrop.SetAllowDrop(AssociatedObject, true);
        AssociatedObject.AddHandler(DragDrop.DragEnterEvent, OnDragEnter);
        AssociatedObject.AddHandler(DragDrop.DragOverEvent, OnDragOver);
        AssociatedObject.AddHandler(DragDrop.DragLeaveEvent, OnDragLeave);
        AssociatedObject.AddHandler(DragDrop.DropEvent, OnDrop);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        DragDrop.SetAllowDrop(AssociatedObject, false);
        AssociatedObject.RemoveHandler(DragDrop.DragEnterEvent, OnDragEnter);
        AssociatedObject.RemoveHandler(DragDrop.DragOverEvent, OnDragOver);
        AssociatedObject.RemoveHandler(DragDrop.DragLeaveEvent, OnDragLeave);
        AssociatedObject.RemoveHandler(DragDrop.DropEvent, OnDrop);
    }

    private void OnDragEnter(object? sender, DragEventArgs e) =>
        Handler?.Enter(AssociatedObject, e, null, AssociatedObject.DataContext);

    private void OnDragOver(object? sender, DragEventArgs e) =>
        Handler?.Over(AssociatedObject, e, null, AssociatedObject.DataContext);

    private void OnDragLeave(object? sender, RoutedEventArgs e) =>
        Handler?.Leave(AssociatedObject, e);

    private void OnDrop(object? sender, DragEventArgs e) =>
        Handler?.Drop(AssociatedObject, e, null, AssociatedObject.DataContext);
}
