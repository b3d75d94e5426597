using Avalonia.Threading;

namespace Lunacy.Threading;

/// <summary>
/// The program's dispatcher: work is queued on Avalonia's UI thread, also when asked from there.
/// </summary>
public sealed class AvaloniaDispatcher : IDispatcher
{
    public Task Run(Action action) => Dispatcher.UIThread.InvokeAsync(action).GetTask();

    public Task Run(Func<Task> action) => Dispatcher.UIThread.InvokeAsync(action);
}
