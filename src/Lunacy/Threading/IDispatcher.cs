namespace Lunacy.Threading;

/// <summary>
/// Runs work on the UI thread; the task completes when the work has run there.
/// </summary>
public interface IDispatcher
{
    Task Run(Action action);

    Task Run(Func<Task> action);
}
