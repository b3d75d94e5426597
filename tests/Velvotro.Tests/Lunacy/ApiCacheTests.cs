/*
 * Checks that CacheService.GetOrAddBlob calls its fetch delegate only when no unexpired blob
 * exists for the key and serves the stored bytes otherwise.
 */
using System.Text.Json;
using Lunacy.DTO;
using Lunacy.Services;
using Lunacy.Storage;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Lunacy;

[Collection(StubServerCollection.Name)]
public class ApiCacheTests
{
    [Fact]
    public async Task ResponseIsServedFromTheCacheUntilItExpires()
    {
        const string url = "https://news-api.example/news/get";
        var cache = new CacheService(Directory.CreateTempSubdirectory().FullName);
        var api = new CommonApiClient(cache);
        var fetched = 0;

        // Counts each real fetch. The second call within the hour reuses the cached blob, while
        // TimeSpan.Zero treats the stored entry as expired and forces fetch 2. That fetch returns
        // the same news, so all three deserialized results compare equal.
        async Task<NewsData?> Get(TimeSpan expiration)
        {
            await using var stream = await cache.GetOrAddBlob("news", url, () =>
            {
                fetched++;
                return api.GetCacheableData(new HttpRequestMessageBuilder(HttpMethod.Get, url).Build(), CancellationToken.None);
            }, expiration);
            return JsonSerializer.Deserialize<NewsData>(stream, JsonSerializerOptions.Web);
        }

        var first = await Get(TimeSpan.FromHours(1));
        var second = await Get(TimeSpan.FromHours(1));
        Assert.Equal(1, fetched);
        var expired = await Get(TimeSpan.Zero);

        Assert.Equal(2, fetched);
        Assert.Equal("Collections, now in the cloud", first!.Header);
        Assert.Equal(first, second);
        Assert.Equal(first, expired);
    }
}
