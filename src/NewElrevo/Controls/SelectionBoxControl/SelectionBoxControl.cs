/*
 * Turns a tree view into a wrapping grid of selectable leaf items with rubber-band selection. A
 * press is classified by what lies under the pointer, a move either starts dragging items or draws
 * a rectangle, and a release settles the selection, with _selectionMode carrying the state between
 * them. The rectangle is a SelectionRegion adorner that hit-tests leaf items on each move and
 * raises SelectionUpdated, which the control turns into SelectedItems. During a rectangle drag the
 * scroll viewer follows the pointer past the edges, and the anchor shifts to stay on its content.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using Lunacy.Input;

namespace NewElrevo.Controls.SelectionBoxControl;

public class SelectionBoxControl : TreeView
{
    private static readonly ITemplate<Panel> DefaultPanel =
        new FuncTemplate<Panel>(() => new WrapPanel());

    public static readonly StyledProperty<IBrush?> SelectionRegionBrushProperty =
        AvaloniaProperty.Register<SelectionBoxControl, IBrush?>(nameof(SelectionRegionBrush));

    /// <summary>
    /// Holds a brush, not a pen: the change handler wraps it in a new Pen for the rectangle's
    /// outline.
    /// </summary>
    public static readonly StyledProperty<IBrush?> SelectionRegionPenProperty =
        AvaloniaProperty.Register<SelectionBoxControl, IBrush?>(nameof(SelectionRegionPen));

    static SelectionBoxControl()
    {
        ItemsPanelProperty.OverrideDefaultValue<SelectionBoxControl>(DefaultPanel);
        AutoScrollToSelectedItemProperty.OverrideDefaultValue<SelectionBoxControl>(false);
        // These handlers are class-wide, registered once; they act only on the instance whose
        // property changed.
        SelectionRegionBrushProperty.Changed.AddClassHandler<SelectionBoxControl>(
            (o, e) => { o._selectionRegion.Brush = e.NewValue as IBrush; });
        SelectionRegionPenProperty.Changed.AddClassHandler<SelectionBoxControl>(
            (o, e) => { o._selectionRegion.Pen = new Pen(e.NewValue as IBrush); });
    }


    public SelectionBoxControl()
    {
        _selectionRegion = new SelectionRegion(this);
    }

    public IBrush? SelectionRegionBrush
    {
        get => GetValue(SelectionRegionBrushProperty);
        set => SetValue(SelectionRegionBrushProperty, value);
    }

    public IBrush? SelectionRegionPen
    {
        get => GetValue(SelectionRegionPenProperty);
        set => SetValue(SelectionRegionPenProperty, value);
    }

    private readonly SelectionRegion _selectionRegion;
    private ScrollViewer? _scrollViewer;
    /// <summary>
    /// A press sets Miss, Object or SelectedObject (None outside the control); a move turns Miss
    /// into SelectionRegion and either object mode into Object; a release acts on the mode and
    /// resets it to None.
    /// </summary>
    private SelectionPointerMode _selectionMode = SelectionPointerMode.None;

    /// <summary>
    /// Pointer events on a group item (one with children), and a press on an already selected leaf,
    /// return false and leave the selection alone; the latter keeps a multi-selection intact for
    /// dragging, and OnPointerReleased settles it if no move happened.
    /// </summary>
    public bool UpdateSelectionFromEvent(Control container, RoutedEventArgs eventArgs)
    {
        if (eventArgs is PointerEventArgs)
        {
            if (container is TreeViewItem { ItemCount: > 0 } ||
                eventArgs is PointerPressedEventArgs && GetPointerMode(eventArgs.Source as Visual) ==
                SelectionPointerMode.SelectedObject)
            {
                return false;
            }
        }

        return UpdateSelectionFromEventSource(eventArgs.Source);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        _selectionMode = GetPointerMode(e.Source as Visual);

        if (_selectionMode == SelectionPointerMode.Object)
        {
            // Only a press on an unselected leaf selects at once; a press on a selected leaf or on
            // empty space waits for the move or release.
            base.OnPointerPressed(e);
            e.Handled = false; //break propagation to allow drag'n'drop
        }
        else
        {
            e.Handled = false;
        }
    }
    

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        switch (_selectionMode)
        {
            case SelectionPointerMode.Miss:
                // A press on empty space released without moving clears the selection.
                SelectedItems.Clear();
                break;
            case SelectionPointerMode.SelectedObject:
                // A press on a selected leaf released without moving is applied now: clicking one
                // of three selected items leaves only that one, unless a modifier is held.
                UpdateSelectionByPinterReleased(e);
                break;
            case SelectionPointerMode.SelectionRegion:
                _selectionRegion.DrawComplete();
                break;
        }

        _selectionMode = SelectionPointerMode.None;

        e.Handled = false; //break propagation to allow drag'n'drop
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        switch (_selectionMode)
        {
            case SelectionPointerMode.None:
                return;
            case SelectionPointerMode.Miss:
                // The first move after a press on empty space only anchors the rectangle here; it
                // is drawn from the next move on.
                _selectionRegion.PointTopLeft = e.GetPosition(this);
                _selectionMode = SelectionPointerMode.SelectionRegion;
                break;
            case SelectionPointerMode.Object or SelectionPointerMode.SelectedObject:
                // Any move after pressing on a leaf counts as a drag, so the release will not
                // change the selection.
                _selectionMode = SelectionPointerMode.Object;
                break;
            case SelectionPointerMode.SelectionRegion:
                _selectionRegion.PointBottomRight = e.GetPosition(this);
                _selectionRegion.DrawRefresh();
                ScrollOffsetChange(_selectionRegion.PointBottomRight.Y);
                e.Handled = true;
                return;
        }

        e.Handled = false;
    }

    /// <summary>
    /// Select all is left to the window's shortcut, which selects the icons; the tree's own would
    /// select their groups too.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Without an application or platform settings the chain yields null, which is not true, so
        // the tree handles the key as usual.
        if (Application.Current?.PlatformSettings?.HotkeyConfiguration.SelectAll.Any(p => p.Matches(e)) != true)
            base.OnKeyDown(e);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        _scrollViewer = e.NameScope.Find<ScrollViewer>("PART_ScrollViewer");

        if (_scrollViewer is not null)
        {
            _scrollViewer.ScrollChanged += ScrollViewerOnScrollChanged;
        }

        SetAdornerElement();
    }

    /// <summary>
    /// Scrolls by how far the pointer lies outside the viewport vertically: with a viewport 400
    /// high, Y 430 scrolls down 30, Y -12 scrolls up 12, and Y from 0 to 400 scrolls 0. It runs
    /// only on moves, so a still pointer stops scrolling.
    /// </summary>
    private void ScrollOffsetChange(double pointerPosY)
    {
        var offsetY = 0.0;
        if (pointerPosY > _scrollViewer!.Viewport.Height)
        {
            offsetY = pointerPosY - _scrollViewer.Viewport.Height;
        }
        else if (pointerPosY < 0)
        {
            offsetY = pointerPosY;
        }

        _scrollViewer.Offset += new Vector(0, offsetY);
    }

    private void ScrollViewerOnScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        if (_selectionMode == SelectionPointerMode.SelectionRegion)
        {
            // Scrolling down 30 moves the anchor up 30, so it stays on the content it was set on
            // and the rectangle grows over what scrolled in.
            _selectionRegion.PointTopLeft -= e.OffsetDelta;
        }
    }
    

    private void SetAdornerElement()
    {
        // Without an adorner layer the region is never attached or subscribed, so rectangle drags
        // draw nothing and select nothing.
        var adornerLayer = AdornerLayer.GetAdornerLayer(this);

        if (adornerLayer is not null)
        {
            _selectionRegion.SelectionUpdated += AdornedElementOnSelectionUpdated;
            adornerLayer.Children.Add(_selectionRegion);
            AdornerLayer.SetAdornedElement(_selectionRegion, this);
        }
    }

    private void AdornedElementOnSelectionUpdated(object? sender, Control[] selectionBoxItems)
    {
        // The covered leaves replace the whole selection, so shrinking the rectangle deselects
        // what it leaves, and an empty array clears it; data contexts are stored, not containers.
        SelectedItems.Clear();
        foreach (var item in selectionBoxItems)
        {
            if (item is TreeViewItem { ItemCount: 0 })
                SelectedItems.Add(item.DataContext);
        }
    }
    
    private static SelectionPointerMode GetPointerMode(Visual? element)
    {
        // The nearest leaf at or above the hit visual decides; group items are passed over, so a
        // press on a group header with no leaf above it counts as empty space.
        var childListBoxItem = element?.GetSelfAndVisualAncestors().OfType<TreeViewItem>()
            .FirstOrDefault(p => p.ItemCount == 0);
        if (childListBoxItem is not null)
        {
            return childListBoxItem.IsSelected ? SelectionPointerMode.SelectedObject : SelectionPointerMode.Object;
        }

        return element?.GetSelfAndVisualAncestors().OfType<SelectionBoxControl>().FirstOrDefault() is not null
            ? SelectionPointerMode.Miss
            : SelectionPointerMode.None;
    }
    
    private void UpdateSelectionByPinterReleased(PointerEventArgs e)
    {
        if(e.Source is not Visual visual)
            return;
        
        var p = e.GetCurrentPoint(visual);
        var pointerUpdateKind = p.Properties.PointerUpdateKind;
        
        if (pointerUpdateKind == PointerUpdateKind.LeftButtonReleased || pointerUpdateKind == PointerUpdateKind.RightButtonReleased)
        {
            // Shift extends a range; the toggle modifier is Meta when Shortcut.CommandKey is
            // KeyModifier.Win and Control otherwise; the last flag marks a right-button release.
            e.Handled = UpdateSelectionFromEventSource(e.Source, true, e.KeyModifiers.HasFlag(KeyModifiers.Shift),
                e.KeyModifiers.HasFlag(Shortcut.CommandKey == KeyModifier.Win ? KeyModifiers.Meta : KeyModifiers.Control), 
                pointerUpdateKind == PointerUpdateKind.RightButtonReleased);
        }
    }
}

internal sealed class SelectionRegion : Control
{
    private readonly SelectionBoxControl _parent;
    private Rect _rect;
    private Control[]? _selection;

    public Pen Pen { get; set; } = new Pen(Brushes.Azure);

    public IBrush Brush { get; set; } = Brushes.Blue;

    /// <summary>
    /// The two points are the drag's anchor and its current end and may lie in any order;
    /// CreateBounds sorts them.
    /// </summary>
    public Point PointTopLeft { get; set; } = new Point(0, 0);

    public Point PointBottomRight { get; set; } = new Point(0, 0);

    public event EventHandler<Control[]>? SelectionUpdated;

    public SelectionRegion(SelectionBoxControl adornerElement)
    {
        _parent = adornerElement;
    }

    public void DrawRefresh()
    {
        _rect = CreateBounds(PointTopLeft, PointBottomRight);
        InvalidateVisual();
        SelectionUpdate();
    }

    public void DrawComplete()
    {
        PointTopLeft = PointBottomRight = new Point(0, 0);
        // Cleared so the next drag reports even when it covers the same items as the last one
        // did.
        _selection = null;
        InvalidateVisual();
    }

    public override void Render(DrawingContext context)
    {
        // DrawRefresh saves the bounds before SelectionUpdate tests for hits; they are taken again
        // here, so the drawing also follows a scroll and DrawComplete's reset.
        _rect = CreateBounds(PointTopLeft, PointBottomRight);
        context.DrawRectangle(Brush, Pen, _rect);

        base.Render(context); 
    }

    /// <summary>
    /// Orders the corners so the rectangle starts at the smaller X and Y: anchor (100, 50) and
    /// pointer (40, 120) take the third branch and give (40, 50) to (100, 120).
    /// </summary>
    private Rect CreateBounds(Point topLeft, Point bottomRight)
    {
        Point pTopLeft, pBottomRight;

        if (topLeft.Y > bottomRight.Y && topLeft.X <= bottomRight.X) // left to bottom
        {
            (pTopLeft, pBottomRight) = (new Point(topLeft.X, bottomRight.Y), new Point(bottomRight.X, topLeft.Y));
        }
        else if (topLeft.Y > bottomRight.Y && topLeft.X > bottomRight.X) // bottom to left
        {
            (pTopLeft, pBottomRight) = (bottomRight, topLeft);
        }
        else if (topLeft.Y <= bottomRight.Y && topLeft.X > bottomRight.X) // top to left
        {
            (pTopLeft, pBottomRight) = (new Point(bottomRight.X, topLeft.Y), new Point(topLeft.X, bottomRight.Y));
        }
        else
        {
            (pTopLeft, pBottomRight) = (topLeft, bottomRight);
        }

        return new Rect(pTopLeft, pBottomRight);
    }

    private void SelectionUpdate()
    {
        // Tests each visible leaf among the parent's visual descendants against _rect in the
        // parent's coordinates; SequenceEqual below compares the arrays in this visual-tree order.
        var treeViewItems = _parent.GetVisualDescendants().OfType<TreeViewItem>()
            .Where(p => p is { ItemCount: 0, IsEffectivelyVisible: true })
            .Where(p => GetElementBounds(p).Intersects(_rect)).ToArray();

        // Listeners are told only when the covered items change.
        if (_selection?.SequenceEqual(treeViewItems) != true)
        {
            _selection = treeViewItems;
            SelectionUpdated?.Invoke(this, treeViewItems);
        }
    }

    private Rect GetElementBounds(Visual element)
    {
        // With no common visual root the transform is null and the item gets an empty rectangle at
        // the origin.
        var t = element.TransformToVisual(_parent);
        if (t is null)
            return default;

        return new Rect(element.Bounds.Size).TransformToAABB(t!.Value);
    }
}
