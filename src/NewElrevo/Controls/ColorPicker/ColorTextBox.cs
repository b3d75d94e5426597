using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using SkiaSharp;

namespace NewElrevo.Controls.ColorPicker;

/// <summary>
/// The picker's colour as six hex digits (RRGGBB). A typed colour, with or without '#', is taken
/// on Enter or when the box loses the focus; text that is no colour is put back.
/// </summary>
public class ColorTextBox : TextBox, IColorPickerValue
{
    private bool _templateApplied;

    protected override Type StyleKeyOverride => typeof(TextBox);

    public ColorPicker ColorPicker => this.FindAncestorOfType<ColorPicker>();

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        _templateApplied = true;
        if (ColorPicker != null)
            Update();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Enter)
            Apply();
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        Apply();
    }

    private void Apply()
    {
        if (ColorPicker == null)
            return;

        if (SKColor.TryParse(Text?.Trim(), out var color))
            ColorPicker.SetCurrentValue(ColorPicker.ColorProperty, color);
        Update();
    }

    public bool IsTemplateValid() => _templateApplied;

    public void Update()
    {
        var color = ColorPicker.Color;
        Text = $"{color.Red:X2}{color.Green:X2}{color.Blue:X2}";
    }
}
