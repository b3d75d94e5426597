/*
 * Parses and compares dotted version numbers. ParseArray splits a newline-separated response into
 * lines, and ParseInfo splits each line by spaces into a date and a levels field. Parse builds the
 * instance with an invariant-culture date, and ParseLevels turns text such as 2.10.3 into integer
 * levels. Failures are logged under Update; they become null, or the shared MinLevels array when
 * only the level text is bad.
 */
using Lunacy.Logging;
using System;
using System.Globalization;
using System.Linq;

#pragma warning disable VSTHRD100

namespace Elrevo.Common
{
    public class SoftwareVersion
    {
        /// <summary>
        /// Four zero levels, returned for empty or unparseable level strings; the same array
        /// instance is handed out every time.
        /// </summary>
        public static int[] MinLevels { get; } = new int[4];

        public int[] Levels { get; private set; }

        public DateTime Date { get; private set; }

        public static SoftwareVersion[] ParseArray(string responseStr)
        {
            var items = responseStr.Split('\n');

            // An empty string splits into one empty item, so empty input returns an empty array.
            // Otherwise lines that fail to parse are dropped; for example, a trailing newline
            // leaves an empty last line, which ParseInfo rejects.
            if (items.Length == 0 || items.Length == 1 && items[0].Length == 0)
            {
                return Array.Empty<SoftwareVersion>();
            }
            else
            {
                return items.Select(ParseInfo)
                    .Where(l => l is not null)
                    .ToArray();
            }
        }

        public static SoftwareVersion? Parse(string levelsStr, string? dateStr = null)
        {
            try
            {
                var entry = new SoftwareVersion
                {
                    Levels = ParseLevels(levelsStr),
                };

                // With no date string, Date stays at DateTime's default value.
                if (!string.IsNullOrEmpty(dateStr))
                {
                    entry.Date = DateTime.Parse(dateStr, CultureInfo.InvariantCulture);
                }

                return entry;
            }
            catch (Exception ex)
            {
                Logger.Log("Failure to parse software version from [" + levelsStr + "], [" + dateStr + "]",
                    LogStatus.Failure, "Update");
                Logger.Log(ex, "Update");
                return null;
            }
        }

        public static SoftwareVersion? ParseInfo(string softwareVersionStr)
        {
            // Needs at least two space-separated fields: the first is passed as the date and the
            // second as the levels, and any further fields are ignored.
            var elements = softwareVersionStr.Split(' ');
            if (elements.Length < 2)
            {
                return null;
            }

            return Parse(elements[1], elements[0]);
        }

        public static int[] ParseLevels(string levelsStr)
        {
            if (string.IsNullOrEmpty(levelsStr))
            {
                return MinLevels;
            }

            var parts = levelsStr.Split('.');
            try
            {
                // Any non-numeric part, as in 1.x, makes int.Parse throw, and the whole string
                // falls back to MinLevels.
                return parts
                    .Select(p => int.Parse(p))
                    .ToArray();
            }
            catch (Exception ex)
            {
                Logger.Log("Failure to parse levels array [" + levelsStr + "]", LogStatus.Failure, "Update");
                Logger.Log(ex, "Update");
                return MinLevels;
            }
        }

        /// <summary>
        /// Compares levels left to right, up to the shorter array's length and at most maxLevel
        /// positions, and the first differing level decides. For example, 1.2.9 against 1.3.0
        /// returns true at the second level. Equal compared prefixes return false, so 1.2 is not
        /// less than 1.2.5.
        /// </summary>
        public bool IsLessThan(SoftwareVersion softwareVersion, int maxLevel = 5)
        {
            for (var i = 0; i < Levels.Length && i < softwareVersion.Levels.Length && i < maxLevel; ++i)
            {
                if (Levels[i] > softwareVersion.Levels[i])
                {
                    return false;
                }
                else if ((Levels[i] != softwareVersion.Levels[i]) && Levels[i] < softwareVersion.Levels[i])
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            // Joins the levels with dots, e.g. {1, 2, 3} gives 1.2.3.
            return Levels.Select(x => x.ToString()).Aggregate((x, y) => x + "." + y);
        }
    }
}
