using System.Net.Http.Json;
using System.Text.Json.Serialization.Metadata;
using Lunacy.Base;
using Lunacy.DTO;
using Lunacy.DTO.Icons;
using Lunacy.DTO.Photos;

namespace Lunacy.Services;

/// <summary>
/// The collections API (the one Elrevo's sync calls too), as the signed-in account: collections under
/// /siteApi/icons/collections, their icons' files under /siteApi/icons/user-icons/.
/// </summary>
public class IconsCollectionsClient : IIConsCollectionsClient
{
    private const string Api = "https://www.vendor.example/siteApi/icons/collections";
    private const string Files = "https://www.vendor.example/siteApi/icons/user-icons/";

    /// <summary>
    /// Zero or negative numbers and false flags are left out. E.g. Offset 0, Amount 20, Svg true
    /// gives "?amount=20&amp;svg=true".
    /// </summary>
    public Task<DocsResponse<IconsCollectionsDocInfoResponse>> GetCollections(IconsCollectionsRequest request, CancellationToken token) =>
        Send(HttpMethod.Get, Api + Query(
                ("offset", request.Offset > 0 ? request.Offset.ToString() : null),
                ("amount", request.Amount > 0 ? request.Amount.ToString() : null),
                ("search", request.Search),
                ("svg", Flag(request.Svg)), ("userSvgs", Flag(request.UserSvgs)),
                ("iconsAmount", request.IconsAmount > 0 ? request.IconsAmount.ToString() : null),
                ("formats", Flag(request.Formats)), ("shared", Flag(request.Shared))),
            null, IconsJsonContext.Default.DocsResponseIconsCollectionsDocInfoResponse, token);

    /// <summary>
    /// "icons" is always sent, as "true" or "false", unlike the other flags.
    /// </summary>
    public Task<IconsCollectionsDocInfoResponse> GetCollection(IconsCollectionsIdRequest request, CancellationToken token) =>
        Send(HttpMethod.Get, $"{Api}/{Uri.EscapeDataString(request.Id)}" + Query(
                ("svg", Flag(request.Svg)), ("userSvgs", Flag(request.UserSvgs)), ("icons", request.Icons ? "true" : "false"),
                ("formats", Flag(request.Formats))),
            null, IconsJsonContext.Default.IconsCollectionsDocInfoResponse, token);

    /// <summary>
    /// Creating uses PUT; updates further down use POST.
    /// </summary>
    public Task<IconsCollectionsDocInfoResponse> CreateCollection(IconsCollectionsCreateRequest request, CancellationToken token) =>
        Send(HttpMethod.Put, Api, JsonContent.Create(request, IconsJsonContext.Default.IconsCollectionsCreateRequest),
            IconsJsonContext.Default.IconsCollectionsDocInfoResponse, token);

    /// <summary>
    /// Done reports true only for a response with Success true; a null response gives false.
    /// </summary>
    public Task<bool> UpdateCollection(IconsCollectionsUpdateRequest request, CancellationToken token) =>
        Done(HttpMethod.Post, $"{Api}/{Uri.EscapeDataString(request.Id)}",
            JsonContent.Create(request, IconsJsonContext.Default.IconsCollectionsUpdateRequest), token);

    public Task<bool> DeleteCollection(string id, CancellationToken token) =>
        Done(HttpMethod.Delete, $"{Api}/{Uri.EscapeDataString(id)}", null, token);

    public Task<bool> ShareCollection(string id, CancellationToken token) =>
        Done(HttpMethod.Post, $"{Api}/share/{Uri.EscapeDataString(id)}", null, token);

    /// <summary>
    /// Returns only the Icons of the response.
    /// </summary>
    public async Task<IconsCollectionsIconInfoResponse[]> AddIcons(string id, IconsCollectionsAddIconRequest[] icons, CancellationToken token) =>
        (await Send(HttpMethod.Put, $"{Api}/{Uri.EscapeDataString(id)}/icons",
            JsonContent.Create(icons, IconsJsonContext.Default.IconsCollectionsAddIconRequestArray),
            IconsJsonContext.Default.IconsCollectionsIconsResponse, token)).Icons;

    public Task<bool> UpdateIcon(IconsCollectionsUpdateIconRequest request, CancellationToken token) =>
        Done(HttpMethod.Post, $"{Api}/{Uri.EscapeDataString(request.CollectionId)}/icons/{Uri.EscapeDataString(request.Id)}",
            JsonContent.Create(request, IconsJsonContext.Default.IconsCollectionsUpdateIconRequest), token);

    public Task<bool> DeleteIcon(string collectionId, string id, CancellationToken token) =>
        Done(HttpMethod.Delete, $"{Api}/{Uri.EscapeDataString(collectionId)}/icons/{Uri.EscapeDataString(id)}", null, token);

    public Task<IconDownload> DownloadIconSvgAsync(string id, CancellationToken token) =>
        Download($"{Files}{Uri.EscapeDataString(id)}.svg", token);

    /// <summary>
    /// A null colour leaves "color" out; the size is always sent.
    /// </summary>
    public Task<IconDownload> DownloadIconPngAsync(string id, int pixelSize, string hexColor, CancellationToken token) =>
        Download($"{Files}{Uri.EscapeDataString(id)}.png" + Query(("size", pixelSize.ToString()), ("color", hexColor)), token);

    public Task<IconDownload> GetIconPreviewPngAsync(string id, int pixelSize, CancellationToken token) =>
        Download($"{Files}{Uri.EscapeDataString(id)}.png" + Query(("size", pixelSize.ToString())), token);

    /// <summary>
    /// False maps to null, so the parameter is omitted rather than sent as "false".
    /// </summary>
    private static string Flag(bool value) => value ? "true" : null;

    /// <summary>"?name=value&amp;..." of the values given (none: "").</summary>
    private static string Query(params (string Name, string Value)[] values)
    {
        // Values are escaped, names are not; the given order is kept.
        var given = values.Where(p => p.Value != null).Select(p => $"{p.Name}={Uri.EscapeDataString(p.Value)}").ToArray();
        return given.Length == 0 ? "" : "?" + string.Join('&', given);
    }

    private static HttpRequestMessage Request(HttpMethod method, string url, HttpContent content)
    {
        // Every request, downloads included, carries the API key.
        var builder = new HttpRequestMessageBuilder(method, url).AddApiKey().TryAddAuthorization();
        if (content != null)
            builder.AddContent(content);
        return builder.Build();
    }

    private static async Task<T> Send<T>(HttpMethod method, string url, HttpContent content, JsonTypeInfo<T> typeInfo, CancellationToken token)
    {
        // Disposing the request also disposes the content passed in, so content can't be sent
        // twice.
        using var request = Request(method, url, content);
        return await IoC.Get<ICommonApiClient>().GetData(request, typeInfo, token);
    }

    private static async Task<bool> Done(HttpMethod method, string url, HttpContent content, CancellationToken token) =>
        (await Send(method, url, content, IconsJsonContext.Default.SuccessResponse, token))?.Success == true;

    /// <summary>
    /// The whole body is buffered in memory; the token also cancels the copy.
    /// </summary>
    private static async Task<IconDownload> Download(string url, CancellationToken token)
    {
        using var request = Request(HttpMethod.Get, url, null);
        await using var stream = await IoC.Get<ICommonApiClient>().GetData(request, token);
        using var data = new MemoryStream();
        await stream.CopyToAsync(data, token);
        return new IconDownload(data.ToArray());
    }
}
