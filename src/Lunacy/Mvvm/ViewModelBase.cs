using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lunacy.Threading;

namespace Lunacy.Mvvm;

/// <summary>
/// Base of the view models: property change notification and command factories. App sets the
/// statics at start; a change raised off <see cref="MainThread"/> is logged and sent through
/// <see cref="Dispatcher"/>, because the views may only be touched from their own thread.
/// </summary>
public abstract class ViewModelBase : INotifyPropertyChanged
{
    public static IDispatcher Dispatcher { get; set; }

    public static Thread MainThread { get; set; }

    public static Action<string> LogError { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// True while something, such as a binding, listens for changes.
    /// </summary>
    protected bool HasPropertyChangedSubscriptions => PropertyChanged is not null;

    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        if (MainThread is null || Dispatcher is null || Thread.CurrentThread == MainThread)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return;
        }

        LogError?.Invoke($"{GetType().Name}.{propertyName} changed off the main thread");
        Dispatcher.Run(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }

    protected void RaisePropertyChanged(params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
            RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// Stores the value and raises the change for the calling property; an equal value changes
    /// nothing and raises nothing.
    /// </summary>
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    public static IRelayCommand Make(Action execute, Func<bool>? canExecute = null) => new RelayCommand(execute, canExecute);

    public static IRelayCommand Make(Func<Task> execute, Func<bool>? canExecute = null) => new RelayCommand(execute, canExecute);

    public static IRelayCommand Make<T>(Action<T> execute) => new RelayCommand<T>(execute);

    /// <summary>
    /// Releases the subscriptions a view model took; overridden where there are some.
    /// </summary>
    public virtual void CleanUp()
    {
    }
}
