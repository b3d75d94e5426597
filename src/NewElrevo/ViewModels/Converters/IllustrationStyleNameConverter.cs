/*
 * Binding converter that labels an illustration with the first entry of its model's style list,
 * returning null for anything that is not an illustration.
 */
using System;
using System.Globalization;
using System.Linq;
using Lunacy.Converters;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Converters
{
    public class IllustrationStyleNameConverter : OneWayValueConverter
    {
        public static IllustrationStyleNameConverter Instance { get; } = new IllustrationStyleNameConverter();

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is not IllustrationViewModel illustration ? null : GetStyleName(illustration);
        }

        public string GetStyleName(IllustrationViewModel illustration)
        {
            if (illustration == null)
            {
                return null;
            }
            // A missing style list and an empty one both give null, the empty case through
            // FirstOrDefault.
            var styles = illustration.Model.Styles;
            return styles == null ? null : styles.FirstOrDefault();
        }
    }
}
