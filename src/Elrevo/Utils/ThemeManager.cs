/*
 * Switches the application between light and dark themes by replacing one merged resource
 * dictionary whose source ends with "Theme.xaml". The position of that dictionary is found once
 * and cached. DarkMode reads the current source to report the theme and writes a new source into
 * the same slot.
 */
using System;
using System.Linq;
using System.Windows;

namespace Elrevo.Utils
{
    public static class ThemeManager
    {
        private static int _themeIndex = -1;
        private static int ThemeIndex
        {
            get
            {
                // Looked up only on first use. First throws if no merged dictionary's source ends
                // with "Theme.xaml".
                if (_themeIndex == -1)
                {
                    var dict = MergedDictionaries.First(x => x.Source.OriginalString.EndsWith("Theme.xaml"));
                    _themeIndex = MergedDictionaries.IndexOf(dict);
                }
                return _themeIndex;
            }
        }

        public static bool DarkMode
        {
            get { return MergedDictionaries[ThemeIndex].Source.ToString().Contains("Dark"); }
            set
            {
                // The replacement keeps the same slot and name suffix, so the cached index stays
                // valid; true loads "/Resources/DarkTheme.xaml".
                MergedDictionaries[ThemeIndex] = new ResourceDictionary() { Source = new Uri($"/Resources/{(value ? "Dark" : "Light")}Theme.xaml", UriKind.Relative) };
            }
        }

        private static System.Collections.ObjectModel.Collection<ResourceDictionary> MergedDictionaries
        {
            get { return Application.Current.Resources.MergedDictionaries; }
        }

    }
}
