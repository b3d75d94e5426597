/*
 * Mirror of the equal-to-visibility converter: Collapsed when the value's string form exactly
 * equals the parameter's, Visible otherwise, including for a null value.
 */
using System;
using System.Globalization;
using System.Windows;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public class NotEqualToVisibilityConverter : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value != null && value.ToString().Equals(parameter?.ToString() ?? "")) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
