/*
 * Base drop handler that turns the Validate and Execute hooks into drag effects. Enter and Over
 * ask Validate, and Drop asks Execute and reads its result. On false the effects become None. On
 * true, Link, Copy and Move are added to the effects already present. The event is marked handled
 * in both cases. The defaults reject everything, so a subclass has to override both Validate and
 * Execute to accept anything.
 */
using Avalonia.Input;
using Avalonia.Interactivity;
using Lunacy.Behaviors;

namespace NewElrevo.Controls.Behaviors;

public abstract class ElrevoDropHandler : IDropHandler
{
    public void Enter(object sender, DragEventArgs e, object sourceContext, object targetContext)
    {
        if (!Validate(sender, e, sourceContext, targetContext, null))
        {
            e.DragEffects = DragDropEffects.None;
            e.Handled = true;
            return;
        }

        // The |= keeps any effect bits the event already carries and adds the three effects to
        // them.
        e.DragEffects |= DragDropEffects.Link | DragDropEffects.Copy | DragDropEffects.Move;
        e.Handled = true;
    }

    public void Over(object sender, DragEventArgs e, object sourceContext, object targetContext)
    {
        if (!Validate(sender, e, sourceContext, targetContext, null))
        {
            e.DragEffects = DragDropEffects.None;
            e.Handled = true;
            return;
        }

        e.DragEffects |= DragDropEffects.Link | DragDropEffects.Copy | DragDropEffects.Move;
        e.Handled = true;
    }

    public void Drop(object sender, DragEventArgs e, object sourceContext, object targetContext)
    {
        // The state argument is always null. Drop does not call Validate itself, so Execute has to
        // do any checks it needs.
        if (!Execute(sender, e, sourceContext, targetContext, null).Result)
        {
            e.DragEffects = DragDropEffects.None;
            e.Handled = true;
            return;
        }

        e.DragEffects |= DragDropEffects.Link | DragDropEffects.Copy | DragDropEffects.Move;
        e.Handled = true;
    }

    public virtual void Leave(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Because this returns false, a subclass that overrides only Execute still shows None while
    /// the drag is over the target.
    /// </summary>
    public virtual bool Validate(object sender, DragEventArgs e, object sourceContext, object targetContext, object state)
        => false;

    public virtual Task<bool> Execute(object sender, DragEventArgs e, object sourceContext, object targetContext, object state)
        => Task.FromResult(false);
}
