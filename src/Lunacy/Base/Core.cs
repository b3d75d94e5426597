using System.Diagnostics;

namespace Lunacy.Base;

public static class Core
{
    /// <summary>
    /// When this process started, in UTC.
    /// </summary>
    public static DateTime LaunchTime { get; } = Process.GetCurrentProcess().StartTime.ToUniversalTime();
}
