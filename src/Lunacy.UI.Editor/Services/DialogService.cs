using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Lunacy.Gdf.Abstract;

namespace Lunacy.Services;

/// <summary>
/// The file dialogs of the main window's storage provider. Extensions are given as ".svg".
/// </summary>
public sealed class DialogService : IDialogService
{
    /// <summary>
    /// Throws InvalidOperationException without a classic desktop lifetime or a main window.
    /// </summary>
    private static IStorageProvider StorageProvider =>
        ((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow
         ?? throw new InvalidOperationException("No main window to show a dialog on")).StorageProvider;

    /// <summary>
    /// Dialogs run on the UI thread, so any thread may call. The first extension is appended to the
    /// name, e.g. "icon" and ".svg" give "icon.svg". With no extensions the name stays as given.
    /// </summary>
    public Task<DialogPath?> SaveAsync(string fileName, string[] extensions) => Dispatcher.UIThread.InvokeAsync(async () =>
    {
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = fileName + extensions.FirstOrDefault(),
            DefaultExtension = extensions.FirstOrDefault(),
            FileTypeChoices = FileTypes(extensions),
            ShowOverwritePrompt = true
        });
        // A cancelled dialog gives null.
        return ToPath(file);
    });

    public Task<DialogPath?> SelectFolderAsync() => Dispatcher.UIThread.InvokeAsync(async () =>
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions());
        return ToPath(folders.FirstOrDefault());
    });

    public Task<DialogPath[]?> OpenFilesAsync(string[] extensions) => Dispatcher.UIThread.InvokeAsync(async () =>
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = true,
            FileTypeFilter = FileTypes(extensions)
        });
        // Null on cancel, not an empty array. Items without a local path are dropped, so the array
        // can be shorter than the selection.
        return files.Count == 0 ? null : files.Select(ToPath).OfType<DialogPath>().ToArray();
    });

    /// <summary>
    /// ".svg" becomes the type "SVG" with pattern "*.svg".
    /// </summary>
    private static FilePickerFileType[] FileTypes(string[] extensions) =>
        extensions.Select(x => new FilePickerFileType(x.TrimStart('.').ToUpperInvariant()) { Patterns = ["*" + x] }).ToArray();

    /// <summary>
    /// Null for no item or one with no local path.
    /// </summary>
    private static DialogPath? ToPath(IStorageItem? item) => item?.TryGetLocalPath() is { } path ? new DialogPath(path) : null;
}
