/*
 * Sizes the grid column beside the attached GridSplitter and saves its width across sessions.
 * Shortly after attach it applies MinWidth and MaxWidth (default 245 and 400) to the column. It
 * then restores the width from the WidthLayersPanel value of the Panels settings. After every
 * completed splitter drag, it writes the column's current width back to those settings. The
 * settings service is shared by every instance.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Lunacy.Behaviors;
using Lunacy.Base;
using Lunacy.IO;
using NewElrevo.Settings;

namespace NewElrevo.Controls.Behaviors;

public class GridSplitterDragBehavior : Behavior<GridSplitter>
{
    private static readonly ISettingsService SettingsService = IoC.Get<ISettingsService>();

    public static readonly StyledProperty<double> MinWidthProperty =
        AvaloniaProperty.Register<GridSplitterDragBehavior, double>(nameof(MinWidth), 245);

    public static readonly StyledProperty<double> MaxWidthProperty =
        AvaloniaProperty.Register<GridSplitterDragBehavior, double>(nameof(MaxWidth), 400);
    
    public static readonly StyledProperty<ColumnVariableType> ColumnVariableProperty =
        AvaloniaProperty.Register<GridSplitterDragBehavior, ColumnVariableType>(nameof(ColumnVariableType), ColumnVariableType.Left);

    public double MinWidth
    {
        get => GetValue(MinWidthProperty);
        set => SetValue(MinWidthProperty, value);
    }

    public double MaxWidth
    {
        get => GetValue(MaxWidthProperty);
        set => SetValue(MaxWidthProperty, value);
    }

    public ColumnVariableType ColumnVariableType
    {
        get => GetValue(ColumnVariableProperty);
        set => SetValue(ColumnVariableProperty, value);
    }
    
    /// <summary>
    /// The column index is the splitter's column minus the integer value of ColumnVariableType. For
    /// example, a splitter in column 2 with a value of 1 targets column 1. A parent that is not a
    /// Grid throws here.
    /// </summary>
    public ColumnDefinition Column =>
        (AssociatedObject.Parent as Grid)?.ColumnDefinitions[Grid.GetColumn(AssociatedObject) - (int) ColumnVariableType] ??
        throw new NullReferenceException("ColumnDefinition");

    protected override async void OnAttached()
    {
        base.OnAttached();
        // The await lets OnAttached return first, so Initialize runs later rather than inside the
        // attach call.
        await Task.Delay(1);
        Initialize();
    }

    private void Initialize()
    {
        Column.MinWidth = MinWidth;
        Column.MaxWidth = MaxWidth;

        var panelsSettings = SettingsService.Get(ElrevoSettings.Panels);
        Column.Width = new GridLength(panelsSettings.WidthLayersPanel);

        // Removing before adding keeps exactly one subscription if Initialize runs more than once.
        AssociatedObject.DragCompleted -= LeftPanelGridSplitterOnDragCompleted;
        AssociatedObject.DragCompleted += LeftPanelGridSplitterOnDragCompleted;
    }

    private void LeftPanelGridSplitterOnDragCompleted(object? sender, VectorEventArgs e)
    {
        // The `with` copy replaces only WidthLayersPanel and keeps the other panel settings as
        // they were.
        SettingsService.Update(ElrevoSettings.Panels, x => x with { WidthLayersPanel = Column.Width.Value });
    }
}
