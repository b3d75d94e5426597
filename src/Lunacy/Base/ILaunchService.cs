namespace Lunacy.Base;

/// <summary>
/// Hands a URL, file or folder to the operating system.
/// </summary>
public interface ILaunchService
{
    Task OpenUrlAsync(string url);

    Task OpenFileAsync(string path, string? arguments = null, bool? useShellExecute = null);

    Task OpenFolderAsync(string path);
}
