/*
 * Defines the icon styles as byte values, plus extension methods that map a style to its display
 * name, export sizes, render size, grid size, strict render size, sort order and multicolor flag,
 * and map a code string back to a style. Each method is a single lookup into a static read-only
 * dictionary that is built once, when the class is first used. The tables share no state, so the
 * methods can be called in any order. Aliases have the same value as their target, so every lookup
 * treats User exactly like My. The dictionary indexer throws KeyNotFoundException for a key with
 * no entry, so no method falls back to a default.
 */
using System.Collections.Generic;

namespace Velvotro.Icons.Common.Enums
{
    /// <summary>
    /// Backed by byte, so values range from 0 to 255. The numbering skips 16–19, 25, 26 and 43–99,
    /// so a cast such as (IconStyleType)16 yields a value that no table below has an entry for, and
    /// every lookup on it throws.
    /// </summary>
    public enum IconStyleType : byte
    {
        /// <summary>
        /// As the zero value, Any is what an unset IconStyleType field or property reads as.
        /// </summary>
        Any = 0,

        Windows10 = 1,
        Windows = 2,
        Ios7 = 3,
        Android_L = 4,
        Android = 5,
        Color = 6,
        Office_S = 7,
        Ultraviolet = 8,
        Nolan = 9,
        Iem = 10,
        DottyDots = 11,
        Dusk = 12,
        Wired = 13,
        Cotton = 14,
        Glyphs = 15,
        Clouds = 20,
        Bubbles = 21,
        Plasticine = 22,
        CarbonCopy = 23,
        Doodle = 24,
        FlatRound = 27,
        MaterialOutlined = 28,
        MaterialRounded = 29,
        MaterialTwoTone = 30,
        MaterialSharp = 31,
        Cool = 32,
        PastelGlyph = 33,
        Emoji = 34,
        IosFilled = 35,
        Office_XS = 36,
        Office_M = 37,
        Office_L = 38,
        Fluent = 39,
        FluentSystemsRegular = 40,
        FluentSystemsFilled = 41,
        Plumpy = 42,

        /// <summary>
        /// Kept far above the numbered styles; the tables give it its own name, sizes and order,
        /// like Any.
        /// </summary>
        My = 100,

        /// <summary>
        /// Names the programs use for values above: All, Default, Free and PlatformArIco mean every
        /// style; User, FreeCustom, Sample and PurchasedVelvotro are the user's own icons.
        /// </summary>
        All = Any, Default = Any, Free = Any, PlatformArIco = Any, iOS = Ios7,
        /// <summary>
        /// Aliases are equal values, so ToString or Enum.GetName on My may return any of its names;
        /// GetName below returns the table text instead.
        /// </summary>
        User = My, FreeCustom = My, Sample = My,
        PurchasedVelvotro = My
    }

    public static class IconStyleTypeExtensions
    {
        /// <summary>
        /// Has one entry per named value, Any and My included, so GetName throws only for unnamed
        /// byte values.
        /// </summary>
        private static readonly Dictionary<IconStyleType, string> PlatformNames = new Dictionary<IconStyleType, string>
        {
            {IconStyleType.Any, "All" },

            {IconStyleType.Windows10, "Windows 10" },
            {IconStyleType.Windows, "Windows Metro" },
            {IconStyleType.Ios7, "iOS 7" },
            {IconStyleType.Android_L, "Material Filled" },
            {IconStyleType.Android, "Ice Cream" },
            {IconStyleType.Color, "Color" },
            {IconStyleType.Office_S, "Office S" },
            {IconStyleType.Ultraviolet, "Blue UI" },
            {IconStyleType.Nolan, "Gradient Line" },
            {IconStyleType.Iem, "Simple Small" },
            {IconStyleType.DottyDots, "Dotted" },
            {IconStyleType.Dusk, "Cute Color" },
            {IconStyleType.Wired, "Cute Outline" },
            {IconStyleType.Cotton, "Pastel" },
            {IconStyleType.Glyphs, "iOS Glyph" },
            {IconStyleType.Clouds, "Cloud" },
            {IconStyleType.Bubbles, "Circle Bubbles" },
            {IconStyleType.Plasticine, "Color Hand Drawn" },
            {IconStyleType.CarbonCopy, "Hand Drawn" },
            {IconStyleType.Doodle, "Doodle" },
            {IconStyleType.FlatRound, "Infographic" },
            {IconStyleType.MaterialOutlined, "Material Outlined" },
            {IconStyleType.MaterialRounded, "Material Rounded" },
            {IconStyleType.MaterialTwoTone, "Material Two Tone" },
            {IconStyleType.MaterialSharp, "Material Sharp" },
            {IconStyleType.Cool, "Cute Clipart" },
            {IconStyleType.PastelGlyph, "Pastel Glyph" },
            {IconStyleType.Emoji, "Emoji" },
            {IconStyleType.IosFilled, "iOS Filled" },
            {IconStyleType.Office_XS, "Office XS" },
            {IconStyleType.Office_M, "Office M" },
            {IconStyleType.Office_L, "Office L" },
            {IconStyleType.Fluent, "Fluent" },
            {IconStyleType.FluentSystemsRegular, "Fluent Systems Regular" },
            {IconStyleType.FluentSystemsFilled, "Fluent Systems Filled" },

            {IconStyleType.Plumpy, "Plumpy" },
            {IconStyleType.My, "Personal" }
        };

        /// <summary>
        /// Example: IconStyleType.iOS equals Ios7, so it returns "iOS 7"; User and Sample both
        /// return "Personal"; All returns "All".
        /// </summary>
        public static string GetName(this IconStyleType type)
        {
            return PlatformNames[type];
        }

        /// <summary>
        /// Uses the default string comparer, so keys are case-sensitive. There is no entry for Any
        /// or My. Most codes use underscores, but the two fluent-systems codes use hyphens.
        /// </summary>
        private static readonly Dictionary<string, IconStyleType> PlatformCodes = new Dictionary<string, IconStyleType>
        {
            {"windows10", IconStyleType.Windows10 },
            {"windows", IconStyleType.Windows },
            {"ios", IconStyleType.Ios7 },
            {"android_l", IconStyleType.Android_L },
            {"android", IconStyleType.Android },
            {"color", IconStyleType.Color },
            {"office30", IconStyleType.Office_S },
            {"ultraviolet", IconStyleType.Ultraviolet },
            {"nolan", IconStyleType.Nolan },
            {"1em", IconStyleType.Iem },
            {"dotty", IconStyleType.DottyDots },
            {"dusk", IconStyleType.Dusk },
            {"wired", IconStyleType.Wired },
            {"cotton", IconStyleType.Cotton },
            {"ios_glyphs", IconStyleType.Glyphs },
            {"clouds", IconStyleType.Clouds },
            {"bubbles", IconStyleType.Bubbles },
            {"plasticine", IconStyleType.Plasticine },
            {"carbon_copy", IconStyleType.CarbonCopy },
            {"doodle", IconStyleType.Doodle },
            {"flat_round", IconStyleType.FlatRound },
            {"m_outlined", IconStyleType.MaterialOutlined },
            {"m_rounded", IconStyleType.MaterialRounded },
            {"m_two_tone", IconStyleType.MaterialTwoTone },
            {"m_sharp", IconStyleType.MaterialSharp },
            {"cool", IconStyleType.Cool },
            {"pastel_glyph", IconStyleType.PastelGlyph },
            {"ios_filled", IconStyleType.IosFilled },
            {"office16", IconStyleType.Office_XS },
            {"office40", IconStyleType.Office_M },
            {"office80", IconStyleType.Office_L },
            {"emoji", IconStyleType.Emoji },
            {"fluent", IconStyleType.Fluent},
            {"fluent-systems-filled", IconStyleType.FluentSystemsFilled},
            {"fluent-systems-regular", IconStyleType.FluentSystemsRegular},
            {"plumpy", IconStyleType.Plumpy}
        };

        /// <summary>
        /// Example: "ios" gives Ios7, but "iOS", "fluent_systems_filled" and "" throw
        /// KeyNotFoundException, and null throws ArgumentNullException. This is not the inverse of
        /// GetName: "ios" → Ios7 → "iOS 7".
        /// </summary>
        public static IconStyleType ParsePlatformCode(this string platform)
        {
            return PlatformCodes[platform];
        }

        /// <summary>
        /// Each style's sizes are listed in ascending order, two to five per style (Clouds has
        /// {100, 500}, Plumpy has five); Any has {1, 2, 4, 8}.
        /// </summary>
        private static readonly Dictionary<IconStyleType, int[]> PlatformExportSizes = new Dictionary<IconStyleType, int[]>
        {
            {IconStyleType.Any, new []{1, 2, 4, 8} },

            {IconStyleType.Windows10, new []{32, 64, 96, 512} },
            {IconStyleType.Windows, new []{26, 52, 104, 208} },
            {IconStyleType.Ios7, new []{50, 100, 500} },
            {IconStyleType.Android_L, new []{24, 48, 96, 480} },
            {IconStyleType.Android, new []{24, 48, 96, 480} },
            {IconStyleType.Color, new []{48, 96, 480} },
            {IconStyleType.Office_S, new []{30, 60, 90, 360} },
            {IconStyleType.Ultraviolet, new []{40, 80, 120, 480} },
            {IconStyleType.Nolan, new []{64, 96, 512} },
            {IconStyleType.Iem, new []{16, 32, 64, 96, 512} },
            {IconStyleType.DottyDots, new []{80, 240, 480} },
            {IconStyleType.Dusk, new []{64, 128, 512} },
            {IconStyleType.Wired, new []{64, 128, 512} },
            {IconStyleType.Cotton, new []{64, 128, 512} },
            {IconStyleType.Glyphs, new []{30, 60, 90, 480} },
            {IconStyleType.Clouds, new []{100, 500} },
            {IconStyleType.Bubbles, new []{50, 100, 500} },
            {IconStyleType.Plasticine, new []{100, 200, 400} },
            {IconStyleType.CarbonCopy, new []{100, 200, 400} },
            {IconStyleType.Doodle, new []{48, 96, 480} },
            {IconStyleType.FlatRound, new []{64, 512} },
            {IconStyleType.MaterialOutlined, new []{24, 48, 96} },
            {IconStyleType.MaterialRounded, new []{24, 48, 96} },
            {IconStyleType.MaterialTwoTone, new []{24, 48, 96} },
            {IconStyleType.MaterialSharp, new []{24, 48, 96} },
            {IconStyleType.Cool, new []{64, 128, 512} },
            {IconStyleType.PastelGlyph, new []{64, 128, 512} },
            {IconStyleType.Emoji, new []{48, 96, 144, 192, 256} },
            {IconStyleType.IosFilled, new []{50, 100, 500} },
            {IconStyleType.Office_XS, new []{16, 32, 64, 96, 512} },
            {IconStyleType.Office_M, new []{40, 80, 120, 480} },
            {IconStyleType.Office_L, new []{80, 160, 320} },
            {IconStyleType.Fluent, new []{48, 96, 144, 240} },
            {IconStyleType.FluentSystemsRegular, new []{24, 48, 96, 144} },
            {IconStyleType.FluentSystemsFilled, new []{24, 48, 96, 144} },
            {IconStyleType.Plumpy, new []{24, 48, 96, 192, 384} },
            {IconStyleType.My, new []{50, 100, 500} }
        };

        /// <summary>
        /// Returns the array stored in the table, not a copy, so a caller that changes an element
        /// changes the result for every later caller.
        /// </summary>
        public static int[] GetExportSizes(this IconStyleType type)
        {
            return PlatformExportSizes[type];
        }

        /// <summary>
        /// Most styles use 24, 32 or 50; Any and My both use 28.
        /// </summary>
        private static readonly Dictionary<IconStyleType, int> PlatformRenderSizes = new Dictionary<IconStyleType, int>
        {
            {IconStyleType.Any, 28},

            {IconStyleType.Windows10, 32},
            {IconStyleType.Windows, 26},
            {IconStyleType.Ios7, 25},
            {IconStyleType.Android_L, 24 },
            {IconStyleType.Android, 24},
            {IconStyleType.Color, 24},
            {IconStyleType.Office_S, 30},
            {IconStyleType.Ultraviolet, 40},
            {IconStyleType.Nolan, 32},
            {IconStyleType.Iem, 16},
            {IconStyleType.DottyDots, 40},
            {IconStyleType.Dusk, 32},
            {IconStyleType.Wired, 32},
            {IconStyleType.Cotton, 32},
            {IconStyleType.Glyphs, 30},
            {IconStyleType.Clouds, 50},
            {IconStyleType.Bubbles, 50},
            {IconStyleType.Plasticine, 50},
            {IconStyleType.CarbonCopy, 50},
            {IconStyleType.Doodle, 48},
            {IconStyleType.FlatRound, 32},
            {IconStyleType.MaterialOutlined, 24},
            {IconStyleType.MaterialRounded, 24},
            {IconStyleType.MaterialTwoTone, 24},
            {IconStyleType.MaterialSharp, 24},
            {IconStyleType.Cool, 32},
            {IconStyleType.PastelGlyph, 32},
            {IconStyleType.Emoji, 48},
            {IconStyleType.IosFilled, 25},

            {IconStyleType.Office_XS, 16},
            {IconStyleType.Office_M, 40},
            {IconStyleType.Office_L, 40},
            {IconStyleType.Fluent, 24},
            {IconStyleType.FluentSystemsRegular, 24},
            {IconStyleType.FluentSystemsFilled, 24},
            {IconStyleType.Plumpy, 24},
            {IconStyleType.My, 28}
        };

        /// <summary>
        /// Throws KeyNotFoundException for a value missing from PlatformRenderSizes.
        /// </summary>
        public static int GetRenderSize(this IconStyleType type)
        {
            return PlatformRenderSizes[type];
        }

        public static int GetGridSize(this IconStyleType type)
        {
            // Any is special-cased to 56 instead of its render size plus 16 (28 + 16 = 44). Other
            // styles add 16 to the render size: Windows10 gives 32 + 16 = 48, Emoji gives 48 + 16
            // = 64, and My gives 28 + 16 = 44.
            return type == IconStyleType.Any ? 56 : type.GetRenderSize() + 16;
        }

        /// <summary>
        /// Mostly 32, differing from PlatformRenderSizes for many styles: Android_L is 32 here
        /// versus 24, Clouds 32 versus 50, Emoji 30 versus 48, Iem 32 versus 16; Office_XS is 16 in
        /// both.
        /// </summary>
        private static readonly Dictionary<IconStyleType, int> PlatformStrictRenderSizes = new Dictionary<IconStyleType, int>
        {
            {IconStyleType.Any, 28},

            {IconStyleType.Windows10, 32},
            {IconStyleType.Windows, 26},
            {IconStyleType.Ios7, 25},
            {IconStyleType.Android_L, 32},
            {IconStyleType.Android, 32},
            {IconStyleType.Color, 32},
            {IconStyleType.Office_S, 30},
            {IconStyleType.Ultraviolet, 32},
            {IconStyleType.Nolan, 32},
            {IconStyleType.Iem, 32},
            {IconStyleType.DottyDots, 32},
            {IconStyleType.Dusk, 32},
            {IconStyleType.Wired, 32},
            {IconStyleType.Cotton, 32},
            {IconStyleType.Glyphs, 30},
            {IconStyleType.Clouds, 32},
            {IconStyleType.Bubbles, 32},
            {IconStyleType.Plasticine, 32},
            {IconStyleType.CarbonCopy, 32},
            {IconStyleType.Doodle, 32},
            {IconStyleType.FlatRound, 32},
            {IconStyleType.MaterialOutlined, 32},
            {IconStyleType.MaterialRounded, 32},
            {IconStyleType.MaterialTwoTone, 32},
            {IconStyleType.MaterialSharp, 32},
            {IconStyleType.Cool, 32},
            {IconStyleType.PastelGlyph, 32},
            {IconStyleType.Emoji, 30},
            {IconStyleType.IosFilled, 25},

            {IconStyleType.Office_XS, 16},
            {IconStyleType.Office_M, 32},
            {IconStyleType.Office_L, 32},
            {IconStyleType.Fluent, 32},
            {IconStyleType.FluentSystemsRegular, 32},
            {IconStyleType.FluentSystemsFilled, 32},
            {IconStyleType.Plumpy, 32},
            {IconStyleType.My, 28}
        };

        /// <summary>
        /// Throws KeyNotFoundException for a value missing from PlatformStrictRenderSizes.
        /// </summary>
        public static int GetStrictRenderSize(this IconStyleType type)
        {
            return PlatformStrictRenderSizes[type];
        }

        /// <summary>
        /// Values are not unique: Ios7 and IosFilled are both 1, all four Office styles are 15,
        /// Color and CarbonCopy are 14, DottyDots and Dusk are 16, and Android and Cotton are 18.
        /// Equal values set no order between those styles on their own. Any and My share 999, the
        /// largest value in the table.
        /// </summary>
        private static readonly Dictionary<IconStyleType, int> PlatformOrder = new Dictionary<IconStyleType, int>
        {
            {IconStyleType.Any, 999},

            {IconStyleType.Windows10, 12},
            {IconStyleType.Windows, 13},
            {IconStyleType.Ios7, 1},
            {IconStyleType.Android_L, 3},
            {IconStyleType.Android, 18},
            {IconStyleType.Color, 14},
            {IconStyleType.Office_S, 15},
            {IconStyleType.Ultraviolet, 19},
            {IconStyleType.Nolan, 20},
            {IconStyleType.Iem, 11},
            {IconStyleType.DottyDots, 16},
            {IconStyleType.Dusk, 16},
            {IconStyleType.Wired, 26},
            {IconStyleType.Cotton, 18},
            {IconStyleType.Glyphs, 2},
            {IconStyleType.Clouds, 23},
            {IconStyleType.Bubbles, 24},
            {IconStyleType.Plasticine, 25},
            {IconStyleType.CarbonCopy, 14},
            {IconStyleType.Doodle, 21},
            {IconStyleType.FlatRound, 22},
            {IconStyleType.MaterialOutlined, 4},
            {IconStyleType.MaterialRounded, 5},
            {IconStyleType.MaterialTwoTone, 6},
            {IconStyleType.MaterialSharp, 7},
            {IconStyleType.Cool, 28},
            {IconStyleType.PastelGlyph, 27},
            {IconStyleType.Emoji, 29},
            {IconStyleType.IosFilled, 1},

            {IconStyleType.Office_XS, 15},
            {IconStyleType.Office_M, 15},
            {IconStyleType.Office_L, 15},
            {IconStyleType.Fluent, 8},
            {IconStyleType.FluentSystemsFilled, 9},
            {IconStyleType.FluentSystemsRegular, 10},
            {IconStyleType.Plumpy, 12},
            {IconStyleType.My, 999}
        };

        /// <summary>
        /// Returns the raw table value; the caller decides the sort direction and how ties are
        /// broken.
        /// </summary>
        public static int GetPlatformOrder(this IconStyleType type)
        {
            return PlatformOrder[type];
        }

        /// <summary>
        /// Every style has a fixed true or false; only Any and My map to null, which means the
        /// style gives no answer.
        /// </summary>
        private static readonly Dictionary<IconStyleType, bool?> PlatformMulticolor = new Dictionary<IconStyleType, bool?>
        {
            {IconStyleType.Any, null},

            {IconStyleType.Windows10, false},
            {IconStyleType.Windows, false},
            {IconStyleType.Ios7, false},
            {IconStyleType.Android_L, false},
            {IconStyleType.Android, false},
            {IconStyleType.Color, true},
            {IconStyleType.Office_S, true},
            {IconStyleType.Ultraviolet, true},
            {IconStyleType.Nolan, true},
            {IconStyleType.Iem, false},
            {IconStyleType.DottyDots, false},
            {IconStyleType.Dusk, true},
            {IconStyleType.Wired, false},
            {IconStyleType.Cotton, true},
            {IconStyleType.Glyphs, false},
            {IconStyleType.Clouds, true},
            {IconStyleType.Bubbles, true},
            {IconStyleType.Plasticine, true},
            {IconStyleType.CarbonCopy, false},
            {IconStyleType.Doodle, true},
            {IconStyleType.FlatRound, true},
            {IconStyleType.MaterialOutlined, false},
            {IconStyleType.MaterialRounded, false},
            {IconStyleType.MaterialTwoTone, false},
            {IconStyleType.MaterialSharp, false},
            {IconStyleType.Cool, true},
            {IconStyleType.PastelGlyph, false},
            {IconStyleType.Emoji, true},
            {IconStyleType.IosFilled, false},

            {IconStyleType.Office_XS, true},
            {IconStyleType.Office_M, true},
            {IconStyleType.Office_L, true},
            {IconStyleType.Fluent, true},
            {IconStyleType.FluentSystemsRegular, false},
            {IconStyleType.FluentSystemsFilled, false},
            {IconStyleType.Plumpy, false},
            {IconStyleType.My, null}
        };

        /// <summary>
        /// Icon.IsMulticolor uses this first and falls back to scanning the SVG text only when it
        /// returns null.
        /// </summary>
        public static bool? GetIsMultiColor(this IconStyleType type)
        {
            return PlatformMulticolor[type];
        }
    }
}
