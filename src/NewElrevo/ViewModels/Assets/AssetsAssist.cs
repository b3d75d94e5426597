using Lunacy.ViewModels;
using SkiaSharp;

namespace NewElrevo.ViewModels.Assets;

public static class AssetsAssist
{
    /// <summary>
    /// Draws each element in the colour.
    /// </summary>
    public static void ColorElementsRefresh(this IEnumerable<IColorElement> colorElements, SKColor color)
    {
        foreach (var colorElement in colorElements)
            colorElement.UpdateColor(color);
    }
}
