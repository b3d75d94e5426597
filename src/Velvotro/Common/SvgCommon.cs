/*
 * Replaces every percent-form rgb(r%,g%,b%) color in SVG text with the current color as #RRGGBB;
 * other color forms stay as they are.
 */
using System.Text.RegularExpressions;

namespace Velvotro.Common
{
    public static class SvgCommon
    {
        public static Regex RgbColorRegex { get; } = new Regex(@"rgb\([\d.]{1,10}%,[\d.]{1,10}%,[\d.]{1,10}%\)", RegexOptions.Compiled);

        public static string RecolorSVG(string svg)
        {
            return RgbColorRegex.Replace(svg, Static.CurrentColorHtml);
        }
    }
}
