/*
 * Sends GET requests carrying the program's key to the catalogue APIs and returns each answer as a
 * typed JSON object, a byte array or a read-only stream. No account token is added, and each
 * request is disposed once its answer has been read.
 */
using System.Text.Json.Serialization.Metadata;
using Lunacy.Base;
using Lunacy.Services;

namespace Lunacy.ViewModels;

/// <summary>
/// The catalogue APIs the loaders and asset view models read: lists are {docs, total} pages taking
/// "offset" and "amount" (0: the total alone).
/// </summary>
internal static class CatalogueApi
{
    public const string Icons = "https://api-icons.velvotro.com/api/apps/v1/";
    public const string Illustrations = "https://api-illustrations.example/api/apps/v1/";
    public const string Photos = "https://photos.velvotro.com/api/frontend/v1/";

    public static async Task<T> Get<T>(string url, JsonTypeInfo<T> typeInfo, CancellationToken token)
    {
        using var request = new HttpRequestMessageBuilder(HttpMethod.Get, url).AddApiKey().Build();
        return await IoC.Get<ICommonApiClient>().GetData(request, typeInfo, token);
    }

    public static async Task<byte[]> GetBytes(string url, CancellationToken token)
    {
        using var request = new HttpRequestMessageBuilder(HttpMethod.Get, url).AddApiKey().Build();
        // GetData has already buffered the whole body and thrown on an error status; copying it
        // gives an array that stays valid after the stream is disposed.
        await using var stream = await IoC.Get<ICommonApiClient>().GetData(request, token);
        using var data = new MemoryStream();
        await stream.CopyToAsync(data, token);
        return data.ToArray();
    }

    public static async Task<Stream> GetStream(string url, CancellationToken token) => new MemoryStream(await GetBytes(url, token), false);

    /// <summary>A query value, escaped.</summary>
    public static string Q(string value) => Uri.EscapeDataString(value ?? "");
}
