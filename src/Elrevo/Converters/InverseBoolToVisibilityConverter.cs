/*
 * Bool-to-Visibility converter with the usual mapping reversed: false shows and true hides. Unlike
 * the one-way converters it implements ConvertBack, and both directions require exact types and
 * throw ArgumentException otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Elrevo.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        private const string INVALID_MESSAGE = "Invalid argument/return type. Expected argument: bool and return type: Visibility";

        public Object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && targetType == typeof(Visibility))
            {
                // False gives Visible. For true, a Visibility parameter picks the hidden state, so
                // Hidden keeps the layout space; anything else gives Collapsed.
                if (!(bool)value)
                    return Visibility.Visible;
                else
                    return parameter is Visibility ? parameter : Visibility.Collapsed;
            }

            throw new ArgumentException(INVALID_MESSAGE);
        }

        public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility && targetType == typeof(bool))
                return (Visibility)value != Visibility.Visible;
            throw new ArgumentException(INVALID_MESSAGE);
        }
    }
}
