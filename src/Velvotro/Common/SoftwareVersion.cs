/*
 * Parses version text into numeric level arrays with optional dates, and compares them. ParseArray
 * splits a server response into lines. ParseInfo splits each line into a date and a dotted level
 * string, Parse builds the object and ParseLevels builds the integers. Lines that fail are dropped
 * as null, while bad level text falls back to MinLevels.
 */
using System;
using System.Linq;
using Velvotro.Core;

namespace Velvotro.Common
{
    public class SoftwareVersion
    {
        /// <summary>
        /// Минимальная версия
        /// </summary>
        public static int[] MinLevels { get; } = new [] {0, 0, 0, 0};
        public int[] Levels { get; private set; }
        public DateTime Date { get; private set; }

        /// <summary>
        /// Конвертировать ответ сервера в массив версий
        /// </summary>
        public static SoftwareVersion[] ParseArray(string responseStr)
        {
            var stringParts = responseStr.Split(new[] { '\n' });
            // An empty response gives one empty part here, and an empty array is returned.
            if (stringParts.Length == 0 || stringParts.Length == 1 && stringParts[0].Length == 0)
            {
                return new SoftwareVersion[0];
            }
            return stringParts.Select(ParseInfo).Where(l => l != null).ToArray();
        }

        /// <summary>
        /// Конвертировать строку в структуру
        /// </summary>
        public static SoftwareVersion Parse(string levelsStr, string dateStr = null)
        {
            try
            {
                var softwareVersion = new SoftwareVersion { Levels = ParseLevels(levelsStr) };
                if (!string.IsNullOrEmpty(dateStr))
                {
                    // An unparseable date makes Parse log and return null; without a date, Date
                    // keeps its default value.
                    softwareVersion.Date = DateTime.Parse(dateStr, System.Globalization.CultureInfo.InvariantCulture);
                }
                return softwareVersion;
            }
            catch (Exception e)
            {
                AppCore.Log.Error(e, $"Failure to parse software version from [{levelsStr}], [{dateStr}]");
                return null;
            }
        }

        /// <summary>
        /// Конвертировать строку с версией и датой в структуру
        /// </summary>
        public static SoftwareVersion ParseInfo(string softwareVersionStr)
        {
            // The date comes first, then the levels, separated by a single space; a line with
            // fewer than two parts is skipped.
            var parts = softwareVersionStr.Split(new[] {' '});
            if (parts.Length < 2)
            {
                return null;
            }
            return Parse(parts[1], parts[0]);
        }

        /// <summary>
        /// Конвертировать строку с уровнями в массив версий
        /// </summary>
        public static int[] ParseLevels(string levelsStr)
        {
            // Returns the shared MinLevels array itself, not a copy.
            if (string.IsNullOrEmpty(levelsStr))
            {
                return MinLevels;
            }
            var levelsStrs = levelsStr.Split(new[] { '.' });
            try
            {
                // For example, 1.10.2 gives {1, 10, 2}; any non-integer part, as in 1.x, makes the
                // whole string fall back to MinLevels.
                return levelsStrs.Select(p => int.Parse(p)).ToArray();
            }
            catch (Exception e)
            {
                AppCore.Log.Error(e, $"Failure to parse levels array [{levelsStr}]");
                return MinLevels;
            }
        }

        /// <summary>
        /// Метод, определяющий, старее ли эта версия той,
        /// которая передана, с учётом первых maxLevel уровней
        /// </summary>
        public bool IsLessThan(SoftwareVersion softwareVersion, int maxLevel = 5)
        {
            // Compares level by level up to the shorter array or maxLevel. 1.2.3 against 1.3.0
            // returns true at the second level; 1.2 against 1.2.1 returns false, since only the
            // shared prefix is compared.
            for (int i = 0; i < Levels.Length && i < softwareVersion.Levels.Length && i < maxLevel; i++)
            {
                if (Levels[i] > softwareVersion.Levels[i])
                {
                    return false;
                }
                if (Levels[i] != softwareVersion.Levels[i] && Levels[i] < softwareVersion.Levels[i])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
