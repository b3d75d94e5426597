/*
 * Visible when the value's string form exactly and case-sensitively equals the parameter's, e.g.
 * enum Png with parameter "Png"; a null value is always Collapsed, and a null parameter compares
 * as "".
 */
using System;
using System.Globalization;
using System.Windows;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public class EqualToVisibilityConverter : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value != null && value.ToString().Equals(parameter?.ToString() ?? "")) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
