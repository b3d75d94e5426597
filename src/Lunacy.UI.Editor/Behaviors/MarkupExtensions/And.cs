using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Lunacy.Behaviors.MarkupExtensions;

/// <summary>
/// True while both bindings give true: <c>{And {Binding A}, {Binding B}}</c>. Either binding may
/// be another And or Or.
/// </summary>
public class And
{
    private static readonly IMultiValueConverter Converter =
        new FuncMultiValueConverter<object?, bool>(values => values.All(x => x is true));

    private readonly IBinding _first;
    private readonly IBinding _second;

    public And(IBinding first, IBinding second)
    {
        _first = first;
        _second = second;
    }

    public IBinding ProvideValue(IServiceProvider serviceProvider) =>
        new MultiBinding { Bindings = { _first, _second }, Converter = Converter };
}
