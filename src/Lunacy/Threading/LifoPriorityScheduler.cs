using Lunacy.Logging;

namespace Lunacy.Threading;

/// <summary>
/// Runs the actions given to it one at a time on its own background thread of the given priority,
/// the most recently added first: what was asked for last, such as the icons just scrolled into
/// view, is done before older work. A failing action is logged and the next one runs.
/// </summary>
public sealed class LifoPriorityScheduler
{
    public static LifoPriorityScheduler BelowNormal { get; } = new(ThreadPriority.BelowNormal);

    private readonly Stack<Action> _actions = new();
    private readonly object _lock = new();

    public LifoPriorityScheduler(ThreadPriority priority)
    {
        new Thread(Work) { IsBackground = true, Priority = priority, Name = $"LifoPriorityScheduler {priority}" }.Start();
    }

    public void AddAction(Action action)
    {
        lock (_lock)
        {
            _actions.Push(action);
            Monitor.Pulse(_lock);
        }
    }

    private void Work()
    {
        while (true)
        {
            Action action;
            lock (_lock)
            {
                while (_actions.Count == 0)
                    Monitor.Wait(_lock);
                action = _actions.Pop();
            }

            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.Log(e, nameof(LifoPriorityScheduler));
            }
        }
    }
}
