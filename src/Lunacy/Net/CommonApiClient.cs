/*
 * Sends API requests and turns the answers into JSON objects, byte bodies or streams. Every call
 * except GetResponse checks the status first, so an error answer throws before any body is read.
 * GetCachedApiResponse hands GetCacheableData to the cache service as its factory, so the request
 * goes out only when the cache has no fresh entry, and the kept or downloaded bytes are then
 * deserialized.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Lunacy.API.Client;
using Lunacy.Storage;

namespace Lunacy.Services;

/// <summary>
/// Sends the framework's API requests. Except <see cref="ICommonApiClient.GetResponse"/>, a call
/// throws <see cref="HttpRequestException"/> with the status when the server answers with an error.
/// </summary>
public interface ICommonApiClient
{
    Task<HttpResponseMessage> GetResponse(HttpRequestMessage request, CancellationToken token);

    Task<Stream> GetData(HttpRequestMessage request, CancellationToken token);

    Task<T?> GetData<T>(HttpRequestMessage request, JsonTypeInfo<T> typeInfo, CancellationToken token);

    Task<CacheableResponse> GetCacheableData(HttpRequestMessage request, CancellationToken token);

    /// <summary>
    /// The JSON answer kept in <paramref name="cacheName"/> under <paramref name="key"/> for a day;
    /// the request is sent only when none is kept.
    /// </summary>
    Task<T?> GetCachedApiResponse<T>(string cacheName, string key, HttpRequestMessage request, JsonTypeInfo<T> typeInfo, CancellationToken token);
}

public sealed class CommonApiClient(ICacheService cacheService) : ICommonApiClient
{
    /// <summary>
    /// The cache compares this with the entry file's age, so an answer written 25 hours ago is
    /// fetched again.
    /// </summary>
    private static readonly TimeSpan ApiResponseExpiration = TimeSpan.FromDays(1);

    public Task<HttpResponseMessage> GetResponse(HttpRequestMessage request, CancellationToken token) => ApiHttp.SendAsync(request, token);

    /// <summary>
    /// GetCacheableData reads the whole body into memory and disposes the response, so the
    /// read-only stream stays readable after that.
    /// </summary>
    public async Task<Stream> GetData(HttpRequestMessage request, CancellationToken token)
        => new MemoryStream((await GetCacheableData(request, token)).Data, false);

    public async Task<T?> GetData<T>(HttpRequestMessage request, JsonTypeInfo<T> typeInfo, CancellationToken token)
    {
        using var response = await GetResponse(request, token);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync(typeInfo, token);
    }

    public async Task<CacheableResponse> GetCacheableData(HttpRequestMessage request, CancellationToken token)
    {
        using var response = await GetResponse(request, token);
        response.EnsureSuccessStatusCode();
        return new CacheableResponse(await response.Content.ReadAsByteArrayAsync(token), response.Content.Headers.ContentType?.MediaType);
    }

    public async Task<T?> GetCachedApiResponse<T>(string cacheName, string key, HttpRequestMessage request, JsonTypeInfo<T> typeInfo, CancellationToken token)
    {
        // The entry is found by cache name and key alone, so two different requests under the same
        // key share one answer; on a hit the request is never sent.
        await using var stream = await cacheService.GetOrAddBlob(cacheName, key, () => GetCacheableData(request, token), ApiResponseExpiration);
        return await JsonSerializer.DeserializeAsync(stream, typeInfo, token);
    }
}
