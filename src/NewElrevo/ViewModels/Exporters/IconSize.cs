/*
 * Square icon size with an "N px" text form that TryParse reads back. TryParse accepts a plain
 * integer or one ending in " px" and clamps it to 1 through 2048: "256 px" gives 256, "0" gives 1
 * and "5000" gives 2048. Blank or non-numeric text returns false with a zero size.
 */
using System;
using System.Collections.Generic;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.ViewModels.Exporters
{
    public sealed class IconSize : AssetSize
    {
        public const int MaxSize = 2048;

        public static IEnumerable<IconSize> DefaultIconSizes()
        {
            return new[] { new IconSize(64), new IconSize(128), new IconSize(256), new IconSize(512) };
        }

        public static IconSize Default => new(64);

        /// <summary>
        /// Hides the base Empty and builds a new zero-sized instance on every access, as Default
        /// does with 64.
        /// </summary>
        public new static IconSize Empty => new(0);

        public IconSize(int width) : base(width, width)
        {
        }

        public static bool TryParse(string value, out IconSize result)
        {
            if (string.IsNullOrWhiteSpace(value) || !int.TryParse((value.EndsWith(" px") ? value[..^3] : value), out var width))
            {
                result = Empty;
                return false;
            }

            width = Math.Min(Math.Max(1, width), MaxSize);
            result = new IconSize(width);
            return true;
        }

        public override string ToString()
        {
            return $"{Width} px";
        }
    }
}
