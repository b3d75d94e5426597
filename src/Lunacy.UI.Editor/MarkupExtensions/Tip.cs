namespace Lunacy.MarkupExtensions;

/// <summary>
/// A tooltip text given in place, <c>ToolTip.Tip="{Tip Microsoft}"</c>.
/// </summary>
public class Tip
{
    private readonly string _text;

    public Tip(string text)
    {
        _text = text;
    }

    public string ProvideValue(IServiceProvider serviceProvider) => _text;
}
