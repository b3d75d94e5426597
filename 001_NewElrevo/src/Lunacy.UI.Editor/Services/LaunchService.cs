using System.Diagnostics;
using Lunacy.Base;
using Lunacy.Logging;

namespace Lunacy.Services;

/// <summary>
/// Hands URLs, files and folders to the system's opener: the shell on Windows, <c>open</c> on macOS,
/// <c>xdg-open</c> elsewhere. A file with arguments, or an executable file, is started itself.
/// </summary>
public sealed class LaunchService : ILaunchService
{
    public Task OpenUrlAsync(string url) => Open(url);

    public Task OpenFileAsync(string path, string? arguments = null, bool? useShellExecute = null)
    {
        if (OperatingSystem.IsWindows() || arguments != null || useShellExecute == false || IsExecutable(path))
            return Start(new ProcessStartInfo(path, arguments ?? "") { UseShellExecute = useShellExecute ?? OperatingSystem.IsWindows() });
        return Open(path);
    }

    public Task OpenFolderAsync(string path) => Open(path);

    private static Task Open(string target)
    {
        var info = OperatingSystem.IsWindows() ? new ProcessStartInfo(target) { UseShellExecute = true }
            : new ProcessStartInfo(OperatingSystem.IsMacOS() ? "open" : "xdg-open") { ArgumentList = { target } };
        return Start(info);
    }

    private static Task Start(ProcessStartInfo info)
    {
        try
        {
            Process.Start(info)?.Dispose();
        }
        catch (Exception e)
        {
            Logger.Log(e, "Launch");
        }

        return Task.CompletedTask;
    }

    private static bool IsExecutable(string path) =>
        !OperatingSystem.IsWindows() && File.Exists(path) && (File.GetUnixFileMode(path) & UnixFileMode.UserExecute) != 0;
}
