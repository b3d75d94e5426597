namespace Lunacy.Threading;

/// <summary>
/// Runs work that nobody awaits; its failure is raised as <see cref="UnhandledException"/>, which
/// the crash handler reports.
/// </summary>
public static class TaskPipe
{
    public static event EventHandler<Exception>? UnhandledException;

    public static async void Run(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception e)
        {
            UnhandledException?.Invoke(null, e);
        }
    }
}
