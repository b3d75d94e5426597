/*
 * Points an Icon's Svg at the variant for size slot 0–3. When that variant is null it falls back
 * through the others, and finally keeps the current Svg.
 */
using Velvotro.Core.Model;

namespace Velvotro.Common
{
    public static class IconExtensions
    {
        public static void SwitchSize(this Icon icon)
        {
            SwitchSize(icon, icon.SizeIndex);
        }

        public static void SwitchSize(this Icon icon, int sizeIndex)
        {
            // An out-of-range index leaves both Svg and SizeIndex unchanged.
            if (sizeIndex < 0 || sizeIndex > 3) return;
            // For example, index 2 with SvgR40 null but SvgR80 set picks SvgR80.
            if (sizeIndex == 0)
                icon.Svg = icon.SvgR16 ?? icon.SvgR30 ?? icon.SvgR40 ?? icon.SvgR80 ?? icon.Svg;
            else if (sizeIndex == 1)
                icon.Svg = icon.SvgR30 ?? icon.SvgR40 ?? icon.SvgR80 ?? icon.SvgR16 ?? icon.Svg;
            else if (sizeIndex == 2)
                icon.Svg = icon.SvgR40 ?? icon.SvgR80 ?? icon.SvgR30 ?? icon.SvgR16 ?? icon.Svg;
            else if (sizeIndex == 3)
                icon.Svg = icon.SvgR80 ?? icon.SvgR40 ?? icon.SvgR30 ?? icon.SvgR16 ?? icon.Svg;
            icon.SizeIndex = sizeIndex;
        }
    }
}
