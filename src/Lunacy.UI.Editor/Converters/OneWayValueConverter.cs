using System.Globalization;
using Avalonia.Data.Converters;

namespace Lunacy.Converters;

/// <summary>
/// ConvertBack throws, so a TwoWay binding using a derived converter fails on write-back.
/// </summary>
public abstract class OneWayValueConverter : IValueConverter
{
    public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
