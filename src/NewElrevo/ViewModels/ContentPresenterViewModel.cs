/*
 * Wraps one value of any type so a view can bind to it and be told when it is replaced. The setter
 * raises a change every time, even when the new value is the same as the old one.
 */
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels;

public class ContentPresenterViewModel<T> : ViewModelBase
{
    private T? content;

    public T? Content
    {
        get => content;
        set
        {
            content = value;
            RaisePropertyChanged(nameof(Content));
        }
    }

    public ContentPresenterViewModel(T? content)
    {
        Content = content;
    }

    /// <summary>
    /// Starts with the type's default, which is null for reference types.
    /// </summary>
    public ContentPresenterViewModel() : this(default) { }
}
