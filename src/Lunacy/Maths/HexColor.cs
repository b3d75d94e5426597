using SkiaSharp;

namespace Lunacy.Maths;

public static class HexColor
{
    /// <summary>
    /// "#RRGGBB" by default, e.g. "#FF8000"; with alpha "#AARRGGBB", the order SKColor.TryParse reads
    /// back.
    /// </summary>
    public static string ToHex(SKColor color, bool withAlpha = false, bool withHash = true, bool upperCase = true)
    {
        var hex = withAlpha
            ? $"{color.Alpha:X2}{color.Red:X2}{color.Green:X2}{color.Blue:X2}"
            : $"{color.Red:X2}{color.Green:X2}{color.Blue:X2}";
        return (withHash ? "#" : "") + (upperCase ? hex : hex.ToLowerInvariant());
    }
}
