using System.Security.Cryptography;
using System.Text;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Services;

namespace Lunacy.Storage;

public interface ICacheService
{
    /// <summary>
    /// The blob kept in <paramref name="cacheName"/> under <paramref name="key"/> if it is younger
    /// than <paramref name="expiration"/>; else the one <paramref name="factory"/> downloads, kept
    /// when it is cacheable.
    /// </summary>
    Task<Stream> GetOrAddBlob(string cacheName, string key, Func<Task<CacheableResponse>> factory, TimeSpan expiration);
}

/// <summary>
/// Keeps each blob as a file in the cache folder: one folder per cache, the file named by the key's
/// hash, its age the file's.
/// </summary>
public sealed class CacheService : ICacheService
{
    private readonly string _directory;

    public CacheService() : this(PathsHelper.CacheDirectoryPath)
    {
    }

    internal CacheService(string directory) => _directory = directory;

    public async Task<Stream> GetOrAddBlob(string cacheName, string key, Func<Task<CacheableResponse>> factory, TimeSpan expiration)
    {
        var path = Path.Combine(_directory, cacheName, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))));
        if (File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) < expiration)
            return new MemoryStream(await File.ReadAllBytesAsync(path), false);

        var response = await factory();
        if (response.IsCacheable)
        {
            try
            {
                // Written aside and moved in, so that a reader never sees half a file.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                var temporary = path + "." + Guid.NewGuid().ToString("N");
                await File.WriteAllBytesAsync(temporary, response.Data);
                File.Move(temporary, path, true);
            }
            catch (IOException e)
            {
                Logger.Log(e, "Cache");
            }
        }

        return new MemoryStream(response.Data, false);
    }
}
