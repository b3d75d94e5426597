namespace Lunacy.Mvvm;

/// <summary>
/// Runs work on the UI thread: <see cref="Run"/> inline when already there, otherwise queued;
/// the tasks complete when the work has run.
/// </summary>
public interface IDispatcherHelper
{
    void Run(Action action);

    Task RunAsync(Action action);

    Task RunAsync(Func<Task> action);
}
