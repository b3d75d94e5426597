using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.VisualTree;
using SkiaSharp;

namespace NewElrevo.Controls.ColorPicker;

/// <summary>
/// Swatches of the colours in ItemsSource (SKColor), drawn by the ItemTemplate and laid out in
/// rows; tapping one makes it the picker's colour.
/// </summary>
public class ColorPalette : ItemsControl, IColorPickerElement
{
    private const double SwatchSize = 20;

    static ColorPalette()
    {
        ItemsPanelProperty.OverrideDefaultValue<ColorPalette>(new FuncTemplate<Panel?>(() => new WrapPanel()));
    }

    protected override Type StyleKeyOverride => typeof(ItemsControl);

    public ColorPicker ColorPicker => this.FindAncestorOfType<ColorPicker>();

    public ColorPalette()
    {
        AddHandler(Gestures.TappedEvent, (_, e) =>
        {
            if ((e.Source as StyledElement)?.DataContext is SKColor color && ColorPicker != null)
                ColorPicker.SetCurrentValue(ColorPicker.ColorProperty, color);
        });
    }

    protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
    {
        base.PrepareContainerForItemOverride(container, item, index);
        container.Width = container.Height = SwatchSize;
        container.Margin = new Thickness(2);
        container.Cursor = new Cursor(StandardCursorType.Hand);
    }
}
