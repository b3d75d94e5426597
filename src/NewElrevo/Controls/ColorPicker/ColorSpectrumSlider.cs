using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace NewElrevo.Controls.ColorPicker;

/// <summary>
/// The hue slider of the picker: moving it changes the hue of the picker's colour.
/// </summary>
public class ColorSpectrumSlider : ColorSlider, IColorPickerValue
{
    private bool _templateApplied;
    /// <summary>
    /// Set while Update copies the picker's colour in, so the ColorChanged handler does not send it
    /// back to the picker.
    /// </summary>
    private bool _updating;

    protected override Type StyleKeyOverride => typeof(ColorSlider);

    /// <summary>
    /// This is looked up on each access and is null while the slider is not under a ColorPicker.
    /// </summary>
    public ColorPicker ColorPicker => this.FindAncestorOfType<ColorPicker>();

    public ColorSpectrumSlider()
    {
        ColorModel = ColorModel.Hsva;
        // Component1 of the HSVA model is the hue.
        ColorComponent = ColorComponent.Component1;
        ColorChanged += (_, _) =>
        {
            if (!_updating)
                ColorPicker?.SetColor(HsvColor);
        };
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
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
