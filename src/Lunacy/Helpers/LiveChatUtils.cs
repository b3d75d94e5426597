using Lunacy.Logging;

namespace Lunacy.Helpers;

public static class LiveChatUtils
{
    /// <summary>
    /// The log file a support chat may be pointed at; App sets it at start.
    /// </summary>
    public static FileLogTarget LogTarget { get; set; }
}
