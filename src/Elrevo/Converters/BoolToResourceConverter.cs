/*
 * Works like the bool-to-object converter, but TrueValue and FalseValue are resource keys looked
 * up in the application resources at conversion time. A missing key yields null, and the value
 * must be a bool.
 */
using System;
using System.Globalization;
using System.Windows;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public class BoolToResourceConverter : OneWayValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value) ? Application.Current.Resources[TrueValue] : Application.Current.Resources[FalseValue];
        }
    }
}
