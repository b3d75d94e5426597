/*
 * Base for multi-value converters used only in one-way bindings: subclasses supply Convert, and
 * ConvertBack always throws NotSupportedException, so a binding that pushes a value back fails.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Elrevo.Converters.Base
{
    public abstract class OneWayMultiConverter : IMultiValueConverter
    {
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
