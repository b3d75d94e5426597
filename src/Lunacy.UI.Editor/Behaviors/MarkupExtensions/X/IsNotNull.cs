using System.Globalization;
using Lunacy.Converters;

namespace Lunacy.Behaviors.MarkupExtensions.X;

/// <summary>
/// Converter markup, <c>Converter={IsNotNull}</c>: true when the value is not null.
/// </summary>
public class IsNotNull : OneWayValueConverter
{
    public IsNotNull ProvideValue(IServiceProvider serviceProvider) => this;

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value != null;
}
