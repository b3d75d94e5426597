/*
 * Maps the older string-format clipboard calls onto Avalonia's IAsyncDataTransfer. Each call
 * fetches the clipboard contents, reads what was asked for and disposes the transfer. A null
 * clipboard yields null or a completed task rather than an exception.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Input;
using Avalonia.Input.Platform;

namespace Lunacy.Services;

/// <summary>
/// Extensions to preserve the legacy IDataObject clipboard API over the Avalonia IAsyncDataTransfer API.
/// </summary>
internal static class ClipboardCompatExtensions
{
    public static async Task<string[]?> GetFormatsAsync(this IClipboard clipboard)
    {
        if (clipboard == null)
            return null;

        using var data = await clipboard.TryGetDataAsync();
        return data?.Formats.Select(x => x.Identifier).ToArray();
    }

    public static async Task<object?> GetDataAsync(this IClipboard clipboard, string format)
    {
        if (clipboard == null)
            return null;

        var data = await clipboard.TryGetDataAsync();
        try
        {
            if (data == null)
                return null;

            // "Text" and "Files" are read as the built-in text and file formats, not as platform
            // format identifiers.
            if (format == "Text")
                return await data.TryGetTextAsync();

            if (format == "Files")
                return await data.TryGetFilesAsync();

            // Try to get raw bytes first (for custom formats), then string.
            var bytes = await data.TryGetValueAsync<byte[]>(DataFormat.CreateBytesPlatformFormat(format));
            if (bytes != null)
                return bytes;

            return await data.TryGetValueAsync<string>(DataFormat.CreateStringPlatformFormat(format));
        }
        finally
        {
            // Disposal runs only after the awaited reads finish, because their results come from
            // this transfer object.
            data?.Dispose();
        }
    }

    public static Task SetDataObjectAsync(this IClipboard clipboard, IAsyncDataTransfer data)
    {
        return clipboard?.SetDataAsync(data) ?? Task.CompletedTask;
    }
}
