/*
 * Turns an IconStyleType into the text returned by its GetName extension; null, or a value of any
 * other type, yields an empty string.
 */
using System;
using System.Globalization;
using Velvotro.Icons.Common.Enums;
using Elrevo.Converters.Base;

namespace Elrevo.Converters
{
    public sealed class IconToolTipPlatformToTextConverter : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IconStyleType style))
                return "";
            
            return style.GetName();
        }
    }
}
