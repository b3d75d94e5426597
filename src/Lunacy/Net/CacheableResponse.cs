using System.Text;

namespace Lunacy.Services;

/// <summary>
/// A downloaded body that may be kept in the cache: anything but an HTML page, which a server or
/// proxy sends in place of the file (an error or challenge page).
/// </summary>
public sealed record CacheableResponse(byte[] Data, string? MediaType)
{
    public bool IsCacheable => !LooksLikeHtml(MediaType, Data);

    public static bool LooksLikeHtml(string? mediaType, byte[] data)
    {
        if (string.Equals(mediaType, "text/html", StringComparison.OrdinalIgnoreCase))
            return true;
        var start = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 64)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
        return start.StartsWith("<!doctype html", StringComparison.OrdinalIgnoreCase) || start.StartsWith("<html", StringComparison.OrdinalIgnoreCase);
    }
}
