/*
 * Base drag-and-drop handler that turns two overridable checks into Avalonia drag effects. Enter
 * and Over ask Validate, and Drop asks Execute. A false result sets the effects to None, a true
 * one adds Copy, Move and Link, and the event is marked handled either way. Leave forwards to
 * Cancel. Because the base Validate and Execute return false, a subclass accepts only the drops it
 * overrides them for.
 */
using Avalonia.Input;
using Avalonia.Xaml.Interactions.DragAndDrop;

namespace NewElrevo.Controls.Behaviors
{
    public abstract class DropHandler : IDropHandler
    {
        public void Enter(object sender, DragEventArgs e, object sourceContext, object targetContext)
        {
            if (!this.Validate(sender, e, sourceContext, targetContext, null))
            {
                e.DragEffects = DragDropEffects.None;
                e.Handled = true;
            }
            else
            {
                // The flags are OR-ed in rather than assigned, so effects already set on the event
                // by earlier handlers are kept.
                e.DragEffects |= DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
                e.Handled = true;
            }
        }
        public void Over(object sender, DragEventArgs e, object sourceContext, object targetContext)
        {
            if (!this.Validate(sender, e, sourceContext, targetContext, null))
            {
                e.DragEffects = DragDropEffects.None;
                e.Handled = true;
            }
            else
            {
                e.DragEffects |= DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
                e.Handled = true;
            }
        }
        
        public void Drop(object sender, DragEventArgs e, object sourceContext, object targetContext)
        {
            if (!this.Execute(sender, e, sourceContext, targetContext, null))
            {
                e.DragEffects = DragDropEffects.None;
                e.Handled = true;
            }
            else
            {
                e.DragEffects |= DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
                e.Handled = true;
            }
        }
        
        public void Leave(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Leave has no drag data, so only the routed event reaches Cancel, which does nothing
            // unless overridden.
            Cancel(sender, e);
        }

        public virtual bool Validate(object sender, DragEventArgs e, object sourceContext, object targetContext, object state)
        {
            return false;
        }

        public virtual bool Execute(object sender, DragEventArgs e, object sourceContext, object targetContext, object state)
        {
            return false;
        }

        public virtual void Cancel(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
        }

    }
}
