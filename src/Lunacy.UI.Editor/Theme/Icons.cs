using System.Globalization;
using Avalonia.Media;

namespace Lunacy.Theme;

/// <summary>
/// Shared icon geometries, drawn filled (a button shows them through a Path or an IconButton).
/// </summary>
public static class Icons
{
    /// <summary>A 16×16 cross.</summary>
    public static readonly Geometry Button_Close = Cross(16);

    /// <summary>A 10×10 cross.</summary>
    public static readonly Geometry CloseSmall = Cross(10);

    /// <summary>A 12×12 cross.</summary>
    public static readonly Geometry Popup_Close = Cross(12);

    /// <summary>Two strokes 1.5 wide from corner to corner of a square of the given side.</summary>
    private static Geometry Cross(double side)
    {
        const double d = 1.06; // half the stroke width along each axis
        var c = side / 2;
        FormattableString path = $"M{d},0 L{c},{c - d} L{side - d},0 L{side},{d} L{c + d},{c} L{side},{side - d} L{side - d},{side} L{c},{c + d} L{d},{side} L0,{side - d} L{c - d},{c} L0,{d} Z";
        return Geometry.Parse(path.ToString(CultureInfo.InvariantCulture));
    }
}
