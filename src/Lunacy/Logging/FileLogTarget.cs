using System.Text;

namespace Lunacy.Logging;

/// <summary>
/// Collects log lines and writes them to a file named after the day, in the given folder, on
/// <see cref="Flush"/> or once enough lines are waiting.
/// </summary>
public sealed class FileLogTarget : ILogTarget
{
    private const int FlushThreshold = 50;
    private readonly StringBuilder _pending = new();
    private readonly object _lock = new();
    private int _pendingLines;

    public FileLogTarget(string directory)
    {
        Directory.CreateDirectory(directory);
        FilePath = Path.Combine(directory, $"log_{DateTime.Now:yyyy-MM-dd}.txt");
    }

    public string FilePath { get; }

    public void Write(LogEntry entry)
    {
        lock (_lock)
        {
            _pending.Append($"{entry.Time:HH:mm:ss.fff} [{entry.Level}] [{entry.Status}]");
            if (!string.IsNullOrWhiteSpace(entry.Tag))
                _pending.Append($" [{entry.Tag.Trim()}]");
            _pending.Append(' ').AppendLine(entry.Message);
            if (++_pendingLines >= FlushThreshold)
                Flush();
        }
    }

    public void Flush()
    {
        lock (_lock)
        {
            if (_pending.Length == 0)
                return;
            File.AppendAllText(FilePath, _pending.ToString());
            _pending.Clear();
            _pendingLines = 0;
        }
    }
}
