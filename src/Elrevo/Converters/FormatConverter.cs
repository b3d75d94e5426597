/*
 * Applies the parameter as a composite format string, e.g. "{0} px" with 24 gives "24 px"; without
 * a string parameter the value passes through unchanged.
 */
using System;
using System.Globalization;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public class FormatConverter : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string format)
                return string.Format(format, value);
            return value;
        }
    }
}
