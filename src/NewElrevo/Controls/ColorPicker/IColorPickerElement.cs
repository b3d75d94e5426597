/*
 * Gives a color picker element read-only access to its ColorPicker.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace NewElrevo.Controls.ColorPicker;

public interface IColorPickerElement
{
    public ColorPicker ColorPicker { get; }
}
