/*
 * Starts an outgoing drag from the attached control. The drag begins when the left button is
 * pressed over a control whose DataContext is an ILicenseElement and the pointer then moves more
 * than 30 units on either axis. The press handler stores the press arguments and start point, and
 * the release handler clears them. The move handler clears the stored press, holds the blocker,
 * awaits Data for the transfer and runs the drag. If the drop is accepted, it awaits
 * Data.TakePurchase. Exceptions from this sequence are logged instead of being raised.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Lunacy.Behaviors;
using Lunacy.Logging;
using Lunacy.ViewModels;
using Lunacy.Threading;
using Velvotro.Tools;

namespace NewElrevo.Controls.Behaviors;

public class DoDropBehavior : Behavior<Control>
{
    public static readonly AvaloniaProperty<IDoDrop?> DataProperty =
        AvaloniaProperty.Register<DoDropBehavior, IDoDrop?>(nameof(Data));

    public IDoDrop? Data
    {
        get => (IDoDrop?)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject?.AddHandler(InputElement.PointerMovedEvent, PointerMovedHandler, RoutingStrategies.Bubble | RoutingStrategies.Direct);
        // Passing true means press and release also arrive when another handler has already marked
        // them handled, so the stored press is always recorded or cleared.
        AssociatedObject?.AddHandler(InputElement.PointerPressedEvent, PointerPressedHandler, RoutingStrategies.Bubble, true);
        AssociatedObject?.AddHandler(InputElement.PointerReleasedEvent, PointerReleasedHandler, RoutingStrategies.Bubble, true);
    }

    /// <summary>
    /// The drag sequence holds this through Block() and the move handler checks IsBlocked, so move
    /// events that arrive during the awaits cannot start a second drag.
    /// </summary>
    private readonly Blocker _blocker = new();

    private PointerPressedEventArgs? _pressedEventArgs;
    private Vector _startPoint = Vector.Zero;
    /// <summary>
    /// The comparison is strict and per axis. A press at (10,10) and a move to (35,45) gives
    /// differences of 25 and 35, so the drag starts. A difference of exactly 30 on both axes does
    /// not start it.
    /// </summary>
    private readonly double _minimumDragDistance = 30;

    private async void PointerMovedHandler(object? sender, PointerEventArgs e)
    {
        var properties = e.GetCurrentPoint(AssociatedObject).Properties;
        if (!properties.IsLeftButtonPressed || _pressedEventArgs == null || e.Source is not Control {DataContext: ILicenseElement} || Data == null || _blocker.IsBlocked)
            return;
        
        try
        {
            // The field is copied first because DoDragDropAsync needs the original press arguments
            // and the field is cleared next.
            var pressedEventArgs = _pressedEventArgs;
            var position = e.GetPosition(AssociatedObject);
            if (Math.Abs(position.X - _startPoint.X) > _minimumDragDistance || Math.Abs(position.Y - _startPoint.Y) > _minimumDragDistance)
            {
                // After this, one press starts at most one drag. A new press is needed before the
                // next drag.
                _pressedEventArgs = null;
                using var blockDisposable =  _blocker.Block();
                
                var storageProvider = TopLevel.GetTopLevel(AssociatedObject)!.StorageProvider;
                
                var dataTransfer = await Data.GetDataObject(storageProvider);
                var result = await DragDrop.DoDragDropAsync(pressedEventArgs, dataTransfer, DragDropEffects.Copy | DragDropEffects.Move);
                // None means the target refused the drop or the drag was cancelled, so nothing is
                // taken.
                if (result != DragDropEffects.None)
                {
                    await Data.TakePurchase();
                }
                
                e.Handled = true;
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ex);
        }
    }

    private void PointerPressedHandler(object? sender, PointerPressedEventArgs e)
    {
        // A press with another button, or over a control without an ILicenseElement context,
        // cancels any pending drag.
        if (!e.GetCurrentPoint(AssociatedObject).Properties.IsLeftButtonPressed || e.Source is not Control {DataContext: ILicenseElement})
        {
            _pressedEventArgs = null;
            return;
        }

        _startPoint = e.GetPosition(AssociatedObject);
        _pressedEventArgs = e;
    }

    private void PointerReleasedHandler(object? sender, PointerReleasedEventArgs e)
    {
        _pressedEventArgs = null;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject?.RemoveHandler(InputElement.PointerMovedEvent, PointerMovedHandler);
        AssociatedObject?.RemoveHandler(InputElement.PointerPressedEvent, PointerPressedHandler);
        AssociatedObject?.RemoveHandler(InputElement.PointerReleasedEvent, PointerReleasedHandler);

    }
}
