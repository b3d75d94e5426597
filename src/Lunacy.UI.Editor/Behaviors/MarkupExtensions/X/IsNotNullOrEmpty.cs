using System.Globalization;
using Lunacy.Converters;

namespace Lunacy.Behaviors.MarkupExtensions.X;

/// <summary>
/// Converter markup, <c>Converter={IsNotNullOrEmpty}</c>: true when the value is neither null nor
/// an empty string.
/// </summary>
public class IsNotNullOrEmpty : OneWayValueConverter
{
    public IsNotNullOrEmpty ProvideValue(IServiceProvider serviceProvider) => this;

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is string text ? text.Length > 0 : value != null;
}
