using SkiaSharp;

namespace Lunacy.Gdf.Abstract;

/// <summary>
/// The colours of the current theme, for code that draws or recolours outside the views.
/// </summary>
public interface IThemeService
{
    SKColor BlackColor { get; }

    SKColor WhiteColor { get; }

    /// <summary>
    /// Reads the colours again after the theme changed.
    /// </summary>
    void UpdateColors();
}
