namespace Lunacy.Gdf.Abstract;

/// <summary>
/// The system's file dialogs. Each gives null when the user cancels.
/// </summary>
public interface IDialogService
{
    /// <summary>
    /// Asks where to save a file, suggesting <paramref name="fileName"/> with one of the extensions.
    /// </summary>
    Task<DialogPath?> SaveAsync(string fileName, string[] extensions);

    Task<DialogPath?> SelectFolderAsync();

    Task<DialogPath[]?> OpenFilesAsync(string[] extensions);
}

/// <summary>
/// A file or folder chosen in a dialog.
/// </summary>
public sealed record DialogPath(string Path);
