/*
 * Toggle-button counterpart of VectorButton with the same four dependency properties, Data,
 * HoverBrush, PressBrush and InnerMargin, each backed by a plain CLR wrapper that styles and
 * templates can bind against. Check state comes from the ToggleButton base, and the class adds no
 * logic of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Elrevo.Controls;

public class VectorToggleButton : ToggleButton
{
    public static readonly DependencyProperty DataProperty = DependencyProperty.Register(nameof(Data), typeof(Geometry),
        typeof(ToggleButton),
        new FrameworkPropertyMetadata(null));

    /// <summary>
    /// default(PropertyChangedCallback) selects the callback overload of PropertyMetadata, which
    /// gives a null default and no change callback. PressBrush is registered the same way.
    /// </summary>
    public static readonly DependencyProperty HoverBrushProperty = DependencyProperty.Register(
        nameof(HoverBrush), typeof(Brush), typeof(ToggleButton), new PropertyMetadata(default(PropertyChangedCallback)));

    public static readonly DependencyProperty PressBrushProperty =
        DependencyProperty.Register(nameof(PressBrush), typeof(Brush), typeof(ToggleButton),
            new PropertyMetadata(default(PropertyChangedCallback)));

    /// <summary>
    /// InnerMargin starts as a zero Thickness unless a style or a local value sets it.
    /// </summary>
    public static readonly DependencyProperty InnerMarginProperty =
        DependencyProperty.Register(nameof(InnerMargin), typeof(Thickness), typeof(ToggleButton),
            new FrameworkPropertyMetadata(default(Thickness)));

    public Geometry Data
    {
        get => (Geometry)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    [Bindable(true)]
    [Category("Parameter")]
    [Localizability(LocalizationCategory.NeverLocalize)]
    public Brush HoverBrush
    {
        get => (Brush)GetValue(HoverBrushProperty);
        set => SetValue(HoverBrushProperty, value);
    }

    [Bindable(true)]
    [Category("Parameter")]
    [Localizability(LocalizationCategory.NeverLocalize)]
    public Brush PressBrush
    {
        get => (Brush)GetValue(PressBrushProperty);
        set => SetValue(PressBrushProperty, value);
    }

    public Thickness InnerMargin
    {
        get => (Thickness)GetValue(InnerMarginProperty);
        set => SetValue(InnerMarginProperty, value);
    }
}
