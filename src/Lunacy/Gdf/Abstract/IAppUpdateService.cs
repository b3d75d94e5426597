namespace Lunacy.Gdf.Abstract;

/// <summary>
/// Checks for a newer version of the program, downloads and installs it.
/// </summary>
public interface IAppUpdateService
{
    ApplicationUpdateStatus Status { get; }

    event EventHandler<ApplicationUpdateStatus> StatusChanged;

    /// <summary>
    /// The download's progress as text, e.g. "42%".
    /// </summary>
    string DownloadProgress { get; }

    event EventHandler<string> DownloadProgressChanged;

    string AppVersion { get; }

    string ShortAppVersion { get; }

    string NewAppVersion { get; }

    void CheckForUpdates(bool manual = true);

    void DownloadUpdate(bool manual);

    void InstallUpdate();
}

public enum ApplicationUpdateStatus
{
    None,
    IsChecking,
    IsActual,
    IsAvailable,
    IsDownloading,
    IsDownloaded,
    IsDownloadFailed
}
