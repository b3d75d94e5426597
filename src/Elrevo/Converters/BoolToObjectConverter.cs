/*
 * Returns TrueValue or FalseValue, both set in XAML, for a bound bool; the value must be a bool,
 * because the cast throws for null or any other type.
 */
using System;
using System.Globalization;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public class BoolToObjectConverter : OneWayValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool) value ? TrueValue : FalseValue;
        }
    }
}
