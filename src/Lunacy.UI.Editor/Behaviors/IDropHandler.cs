using Avalonia.Input;
using Avalonia.Interactivity;

namespace Lunacy.Behaviors;

/// <summary>
/// Handles the drag-and-drop events that a <see cref="DropBehavior"/> receives on its control.
/// </summary>
public interface IDropHandler
{
    void Enter(object sender, DragEventArgs e, object sourceContext, object targetContext);

    void Over(object sender, DragEventArgs e, object sourceContext, object targetContext);

    void Drop(object sender, DragEventArgs e, object sourceContext, object targetContext);

    void Leave(object sender, RoutedEventArgs e);

    bool Validate(object sender, DragEventArgs e, object sourceContext, object targetContext, object state);

    Task<bool> Execute(object sender, DragEventArgs e, object sourceContext, object targetContext, object state);
}
