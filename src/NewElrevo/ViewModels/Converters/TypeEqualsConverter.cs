/*
 * Returns true when the value's full runtime type name, namespace included, equals the text of the
 * converter parameter, and false for a null value.
 */
using System;
using System.Globalization;
using Lunacy.Converters;

namespace NewElrevo.ViewModels.Converters
{
    public class TypeEqualsConverter : OneWayValueConverter
    {
        public static TypeEqualsConverter Instance { get; } = new TypeEqualsConverter();

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.GetType().ToString() == parameter.ToString();
        }
    }
}
