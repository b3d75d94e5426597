/*
 * Holds the data for one menu entry: a header, a tag, and an optional command with its parameter.
 * The separator subclass marks itself only through a header of "-".
 */
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels;

public class MenuItemViewModel : ViewModelBase
{
    private string header;
    private object? tag;

    public string? Header
    {
        get => header;
        set => Set(ref header, value!);
    }

    public object? Tag
    {
        get => tag;
        set => Set(ref tag, value!);
    }

    public System.Windows.Input.ICommand? Command { get; set; }
    public object? CommandParameter { get; set; }

    public override string ToString()
    {
        // An unset header shows as "Empty".
        return Header ?? "Empty";
    }
}

public sealed class MenuSeparatorViewModel : MenuItemViewModel
{
    public MenuSeparatorViewModel()
    {
        // A separator is told apart from an ordinary item only by this header text.
        Header = "-";
    }
}
