/*
 * Turns an extension string into an upper-case label by dropping its first character, so ".png"
 * becomes "PNG"; values that are not strings pass through unchanged.
 */
using System;
using System.Globalization;
using Lunacy.Converters;

namespace NewElrevo.ViewModels.Converters
{
    public class FileExtensionConverter : OneWayValueConverter
    {
        public static FileExtensionConverter Instance { get; } = new FileExtensionConverter();

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var extension = value as string;
            return extension == null ? value : extension[1..].ToUpper();
        }
    }
}
