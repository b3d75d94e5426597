using Avalonia.Platform.Storage;

namespace Lunacy.IO;

/// <summary>
/// Keeps access to files the user handed over (on macOS a sandboxed app may open them again only
/// through a bookmark).
/// </summary>
public interface ISandboxService
{
    Task SaveBookmark(IStorageItem item);
}

/// <summary>
/// Saves a bookmark through the storage item where the platform makes them; elsewhere there is
/// nothing to keep.
/// </summary>
public sealed class SandboxService : ISandboxService
{
    public async Task SaveBookmark(IStorageItem item)
    {
        if (item.CanBookmark)
            await item.SaveBookmarkAsync();
    }
}
