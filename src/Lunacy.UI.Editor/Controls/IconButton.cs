using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Lunacy.Controls;

/// <summary>
/// A button drawn as its Icon geometry alone, filled with the foreground colour (theme in
/// Themes.axaml).
/// </summary>
public class IconButton : Button
{
    public static readonly StyledProperty<Geometry?> IconProperty =
        AvaloniaProperty.Register<IconButton, Geometry?>(nameof(Icon));

    public Geometry? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
