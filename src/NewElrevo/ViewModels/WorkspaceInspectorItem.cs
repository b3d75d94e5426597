/*
 * Base for named inspector values that report every assignment through an optional callback and
 * then raise a change notification. The value given to the constructor is stored without calling
 * the callback.
 */
using System;
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels;

public class WorkspaceInspectorItem<T> : ViewModelBase
{
    private T _value;
    private readonly Action<T>? _valueChangedAction;

    public T Value
    {
        get => _value;
        set
        {
            // There is no equality check: assigning the same value still runs the callback and the
            // notification, with the callback first.
            _value = value;
            _valueChangedAction?.Invoke(value);
            RaisePropertyChanged(nameof(Value));
        }
    }
    public string Name { get; }

    protected WorkspaceInspectorItem(string name, T value, Action<T>? valueChangedAction)
    {
        Name = name;
        _value = value;
        _valueChangedAction = valueChangedAction;
    }
}
