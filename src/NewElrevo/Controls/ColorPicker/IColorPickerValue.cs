/*
 * Adds a template validity check and an Update call to the color picker element contract.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace NewElrevo.Controls.ColorPicker;

public interface IColorPickerValue : IColorPickerElement
{
    public bool IsTemplateValid();

    public void Update();
}
