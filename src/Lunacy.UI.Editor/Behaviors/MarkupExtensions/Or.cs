using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Lunacy.Behaviors.MarkupExtensions;

/// <summary>
/// True while either binding gives true: <c>{Or {Binding A}, {Binding B}}</c>. Either binding may
/// be another And or Or.
/// </summary>
public class Or
{
    private static readonly IMultiValueConverter Converter =
        new FuncMultiValueConverter<object?, bool>(values => values.Any(x => x is true));

    private readonly IBinding _first;
    private readonly IBinding _second;

    public Or(IBinding first, IBinding second)
    {
        _first = first;
        _second = second;
    }

    public IBinding ProvideValue(IServiceProvider serviceProvider) =>
        new MultiBinding { Bindings = { _first, _second }, Converter = Converter };
}
