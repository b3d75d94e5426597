using Lunacy.Threading;

namespace Lunacy.Mvvm;

/// <summary>
/// The statics through which view models raise their changes, as a program built on
/// <see cref="IDispatcherHelper"/> sets them: each one sets the same value of
/// <see cref="ViewModelBase"/>, so changes raised off <see cref="MainThread"/> go through this
/// dispatcher.
/// </summary>
public static class ObservableObject
{
    private static IDispatcherHelper _dispatcher;

    public static IDispatcherHelper Dispatcher
    {
        get => _dispatcher;
        set
        {
            _dispatcher = value;
            ViewModelBase.Dispatcher = value is null ? null : new HelperDispatcher(value);
        }
    }

    public static Thread MainThread
    {
        get => ViewModelBase.MainThread;
        set => ViewModelBase.MainThread = value;
    }

    public static Action<string> LogError
    {
        get => ViewModelBase.LogError;
        set => ViewModelBase.LogError = value;
    }

    private sealed class HelperDispatcher(IDispatcherHelper helper) : IDispatcher
    {
        public Task Run(Action action) => helper.RunAsync(action);

        public Task Run(Func<Task> action) => helper.RunAsync(action);
    }
}
