/*
 * Defines log entries, the target contract and a static logger that stamps each message with the
 * local time, echoes it to the debug output and passes it to every target in the order they were
 * added. AddTarget swaps in a new array under the lock, so a write loops over the array it read
 * even if a target is added meanwhile.
 */
namespace Lunacy.Logging;

public enum LogStatus
{
    None,
    Info,
    Ok,
    Success,
    Completed,
    Starting,
    Checkpoint,
    Warn,
    Warning,
    Error,
    Fail,
    Failure
}

public enum LogLevel
{
    Info,
    Error
}

public sealed record LogEntry(DateTime Time, string Message, LogStatus Status, string? Tag, LogLevel Level, Exception? Exception);

public interface ILogTarget
{
    void Write(LogEntry entry);
}

/// <summary>
/// Hands every entry to the added targets. A target that throws does not stop the others.
/// </summary>
public static class Logger
{
    private static ILogTarget[] _targets = [];
    private static readonly object Lock = new();

    public static void AddTarget(ILogTarget target)
    {
        lock (Lock)
            _targets = [.. _targets, target];
    }

    public static void Log(string message, LogStatus status = LogStatus.None, string? tag = null, LogLevel level = LogLevel.Info)
        => Write(new LogEntry(DateTime.Now, message, status, tag, level, null));

    /// <summary>
    /// Status is always Error here, and the message is the exception's full ToString text; the
    /// category becomes the entry's tag.
    /// </summary>
    public static void Log(Exception exception, string? category = null, LogLevel level = LogLevel.Error)
        => Write(new LogEntry(DateTime.Now, exception.ToString(), LogStatus.Error, category, level, exception));

    private static void Write(LogEntry entry)
    {
        System.Diagnostics.Debug.WriteLine(entry.Message);
        foreach (var target in _targets)
        {
            try
            {
                target.Write(entry);
            }
            catch
            {
                // A failing target must not break the caller.
            }
        }
    }
}
