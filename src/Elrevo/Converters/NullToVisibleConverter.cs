/*
 * Visible for a null value and Collapsed for anything else, including empty strings and zero.
 */
using System;
using System.Globalization;
using System.Windows;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public class NullToVisibleConverter : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
