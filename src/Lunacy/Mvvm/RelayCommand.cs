using System.Windows.Input;
using Lunacy.Threading;

namespace Lunacy.Mvvm;

public interface IRelayCommand : ICommand
{
    /// <summary>
    /// Raises CanExecuteChanged when the answer of CanExecute differs from the last one given.
    /// </summary>
    void TryRaiseCanExecuteChanged();

    /// <summary>
    /// As <see cref="TryRaiseCanExecuteChanged"/>, raised through the view models' dispatcher.
    /// </summary>
    void TryDispatchCanExecuteChanged();
}

/// <summary>
/// Runs an action, or an asynchronous function whose failure goes to <see cref="TaskPipe"/>.
/// Without a condition it can always execute.
/// </summary>
public class RelayCommand : IRelayCommand
{
    private readonly Action? _execute;
    private readonly Func<Task>? _executeAsync;
    private readonly Func<bool>? _canExecute;
    private bool _lastCanExecute = true;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public RelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
    {
        _executeAsync = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _lastCanExecute = _canExecute?.Invoke() ?? true;

    public void Execute(object? parameter)
    {
        if (_executeAsync is not null)
            TaskPipe.Run(_executeAsync);
        else
            _execute!();
    }

    public void TryRaiseCanExecuteChanged()
    {
        if (_lastCanExecute != (_canExecute?.Invoke() ?? true))
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public void TryDispatchCanExecuteChanged()
    {
        if (ViewModelBase.Dispatcher is null)
            TryRaiseCanExecuteChanged();
        else
            ViewModelBase.Dispatcher.Run(TryRaiseCanExecuteChanged);
    }
}

/// <summary>
/// Runs an action with the command parameter; a parameter of another type is passed as default(T).
/// </summary>
public class RelayCommand<T>(Action<T> execute) : IRelayCommand
{
    // It can always execute, so the answer never changes.
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute(parameter is T value ? value : default!);

    public void TryRaiseCanExecuteChanged()
    {
    }

    public void TryDispatchCanExecuteChanged()
    {
    }
}
