using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace NewElrevo.Controls.ColorPicker;

/// <summary>
/// The saturation (across) and value (down) square of the picker's hue; picking in it sets the
/// picker's colour.
/// </summary>
public class ColorCanvas : ColorSpectrum, IColorPickerValue
{
    private bool _templateApplied;
    /// <summary>
    /// Set while Update copies the picker's colour in, so the ColorChanged handler does not send
    /// the same colour back to the picker.
    /// </summary>
    private bool _updating;

    protected override Type StyleKeyOverride => typeof(ColorSpectrum);

    /// <summary>
    /// This is looked up on each access and is null while the control is not under a ColorPicker.
    /// </summary>
    public ColorPicker ColorPicker => this.FindAncestorOfType<ColorPicker>();

    public ColorCanvas()
    {
        Components = ColorSpectrumComponents.SaturationValue;
        Shape = ColorSpectrumShape.Box;
        Height = 160;
        ColorChanged += (_, _) =>
        {
            if (!_updating)
                ColorPicker?.SetColor(HsvColor);
        };
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        // Set before Update so that IsTemplateValid is already true during it.
        _templateApplied = true;
        if (ColorPicker != null)
            Update();
    }

    public bool IsTemplateValid() => _templateApplied;

    /// <summary>
    /// Requires ColorPicker to be non-null, because it is dereferenced without a check.
    /// </summary>
    public void Update()
    {
        _updating = true;
        HsvColor = ColorPicker.HsvColor;
        _updating = false;
    }
}
