using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Lunacy.Converters;
using SkiaSharp;

namespace Lunacy.Resources;

/// <summary>
/// Shared converters, used as <c>Converter={x:Static Converters.IsEqual}</c>.
/// </summary>
public static class Converters
{
    /// <summary>True when the value is the enum value given as the parameter.</summary>
    public static readonly IValueConverter IsEnumEqual = new EqualsConverter(true, false);

    /// <summary>True when the value is not the enum value given as the parameter.</summary>
    public static readonly IValueConverter IsEnumNotEqual = new EqualsConverter(false, false);

    /// <summary>
    /// True when the value equals the parameter, or, for a type parameter, when the value is of
    /// exactly that type.
    /// </summary>
    public static readonly IValueConverter IsEqual = new EqualsConverter(true, true);

    /// <summary>A solid brush of an SKColor; anything else gives no brush.</summary>
    public static readonly IValueConverter SKColorToBrush = new SKColorToBrushConverter();

    private sealed class EqualsConverter(bool equal, bool byType) : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var same = Equals(value, parameter) || byType && parameter is Type type && value?.GetType() == type;
            return same == equal;
        }
    }

    private sealed class SKColorToBrushConverter : OneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is SKColor color ? new SolidColorBrush(new Color(color.Alpha, color.Red, color.Green, color.Blue)) : null;
    }
}
