/*
 * Copies the wrapped content chunk by chunk into the target stream. The length it reports comes
 * from the wrapped content's header, and disposing it disposes the wrapped content too.
 */
namespace Lunacy.API.Client;

/// <summary>
/// Reads another content through, telling <c>progress</c> the percent read so far whenever it
/// grows; with no known length it tells nothing.
/// </summary>
public sealed class HttpContentWithProgressNotification(HttpContent content, Action<int> progress, int bufferSize = 81920) : HttpContent
{
    protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext? context)
    {
        var length = content.Headers.ContentLength ?? 0;
        await using var source = await content.ReadAsStreamAsync();
        var buffer = new byte[bufferSize];
        long done = 0;
        // Starting at −1 makes the first whole percent be reported, even 0.
        var percent = -1;
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            await stream.WriteAsync(buffer.AsMemory(0, read));
            done += read;
            // For example, with a length of 1000, 250 bytes read reports 25; a later chunk that
            // still gives 25 reports nothing.
            if (length > 0 && (int)(done * 100 / length) is var now && now != percent)
                progress(percent = now);
        }
    }

    protected override bool TryComputeLength(out long length)
    {
        // When no Content-Length is set this returns false, so no length is claimed for this
        // content.
        length = content.Headers.ContentLength ?? -1;
        return length >= 0;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            content.Dispose();
        base.Dispose(disposing);
    }
}
