/*
 * Measuring and arranging share one placing pass. Measure runs Place with no callback, so each
 * child is measured at the column width. Arrange runs it again and hands each child its rectangle
 * without measuring again, so it uses the DesiredSize heights from the measure pass.
 */
using Avalonia;
using Avalonia.Controls;

namespace Lunacy.Controls;

/// <summary>
/// Lays its children out in as many columns of about <see cref="DesiredColumnWidth"/> as fit, each
/// child at the column's width and its own height, in the column that is shortest so far.
/// </summary>
public class StaggeredPanel : Panel
{
    public static readonly StyledProperty<double> DesiredColumnWidthProperty =
        AvaloniaProperty.Register<StaggeredPanel, double>(nameof(DesiredColumnWidth), 240);

    public static readonly StyledProperty<double> SpacingProperty =
        AvaloniaProperty.Register<StaggeredPanel, double>(nameof(Spacing), 8);

    static StaggeredPanel()
    {
        // A change to either property measures the panel again, as both change the column count
        // and width.
        AffectsMeasure<StaggeredPanel>(DesiredColumnWidthProperty, SpacingProperty);
    }

    public double DesiredColumnWidth
    {
        get => GetValue(DesiredColumnWidthProperty);
        set => SetValue(DesiredColumnWidthProperty, value);
    }

    public double Spacing
    {
        get => GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var (_, columnWidth, heights) = Place(availableSize.Width, null);
        // With unbounded width the panel asks for one column's width. An empty panel has all
        // heights zero, so it asks for zero height.
        return new Size(double.IsInfinity(availableSize.Width) ? columnWidth : availableSize.Width, heights.Max());
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        Place(finalSize.Width, (child, rect) => child.Arrange(rect));
        return finalSize;
    }

    /// <summary>Measures the children into columns; <paramref name="arrange"/> gets each child's place.</summary>
    private (int Count, double Width, double[] Heights) Place(double width, Action<Control, Rect>? arrange)
    {
        var spacing = Spacing;
        // For example, width 500, spacing 8 and desired width 240 give (508)/(248) = 2.04, so 2
        // columns; at least one column is always kept.
        var count = double.IsInfinity(width) ? 1 : Math.Max(1, (int)((width + spacing) / (DesiredColumnWidth + spacing)));
        // The spacing gaps are taken out before dividing, so the 2 columns above are each (500 −
        // 8)/2 = 246 wide.
        var columnWidth = double.IsInfinity(width) ? DesiredColumnWidth : Math.Max(0, (width - spacing * (count - 1)) / count);
        var heights = new double[count];
        foreach (var child in Children)
        {
            if (arrange == null)
                child.Measure(new Size(columnWidth, double.PositiveInfinity));
            // IndexOf returns the first shortest column, so ties go to the leftmost one.
            var column = Array.IndexOf(heights, heights.Min());
            arrange?.Invoke(child, new Rect(column * (columnWidth + spacing), heights[column], columnWidth, child.DesiredSize.Height));
            // Each height takes a spacing after its child, so the measured height includes one
            // trailing spacing.
            heights[column] += child.DesiredSize.Height + spacing;
        }

        return (count, columnWidth, heights);
    }
}
