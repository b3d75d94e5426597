using System.Diagnostics;

namespace Lunacy.Base;

/// <summary>
/// Hands URLs, files and folders to the system's shell, which opens each with its default program
/// (on Linux through xdg-open).
/// </summary>
public sealed class LaunchService : ILaunchService
{
    public Task OpenUrlAsync(string url) => OpenFileAsync(url);

    public Task OpenFileAsync(string path, string? arguments = null, bool? useShellExecute = null)
    {
        var info = new ProcessStartInfo(path) { UseShellExecute = useShellExecute ?? true };
        if (arguments is not null)
            info.Arguments = arguments;
        return Task.Run(() => Process.Start(info)?.Dispose());
    }

    public Task OpenFolderAsync(string path) => OpenFileAsync(path);
}
