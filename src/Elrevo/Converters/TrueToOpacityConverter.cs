/*
 * Maps true to opacity 1 and anything else to an opacity parsed from the string parameter, which
 * defaults to 0.
 */
using System;
using System.Globalization;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public class TrueToOpacityConverter : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var invisibleOpacity = 0d;
            if (parameter != null && parameter is string)
            {
                // Parsed with the invariant culture and only a decimal point allowed, so "0.4"
                // gives 0.4, while "-0.4" or " 0.4" fail and leave 0.
                double.TryParse((string)parameter, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out invisibleOpacity);
            }

            return value is bool && (bool)value ? 1 : invisibleOpacity;
        }
    }
}
