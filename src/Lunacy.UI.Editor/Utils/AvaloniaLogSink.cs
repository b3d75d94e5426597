using System.Text.RegularExpressions;
using Avalonia.Logging;
using Lunacy.Logging;

namespace Lunacy.Utils;

/// <summary>
/// Sends Avalonia's own warnings and errors (bindings, layout, platform) to the program's log.
/// </summary>
public sealed partial class AvaloniaLogSink : ILogSink
{
    public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning;

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate) =>
        Log(level, area, source, messageTemplate, []);

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
    {
        if (!IsEnabled(level, area))
            return;
        // The template names its values in braces, in the order they are given.
        var index = 0;
        var message = Placeholder().Replace(messageTemplate, m => index < propertyValues.Length ? $"{propertyValues[index++]}" : m.Value);
        Lunacy.Logging.Logger.Log($"[{area}] {message} ({source?.GetType().Name})",
            level >= LogEventLevel.Error ? LogStatus.Error : LogStatus.Warning, "Avalonia");
    }

    [GeneratedRegex(@"\{[^}]+\}")]
    private static partial Regex Placeholder();
}
