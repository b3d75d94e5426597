/*
 * Exports an illustration's free preview. The id is looked up through the apps API with the
 * response cached, the Preview1x record supplies a URL, and the file is downloaded and converted
 * to PNG by PngContent. TryUpdateDemoData reuses the same lookup to add that record to the
 * illustration's Urls under "Free Preview".
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using NewElrevo.Export;
using Lunacy.ViewModels;
using Lunacy.DTO.Illustrations;
using Lunacy.DTO.Photos;
using Lunacy.Services;

namespace NewElrevo.ViewModels.Assets;

/// <summary>
/// Exports the illustration's Free Preview (Preview1x) as PNG. Ignores size/simplified.
/// </summary>
public class IllustrationExportDemoData : IExportDataWithModel<IllustrationViewModel>
{
    private readonly IllustrationViewModel _illustration;

    public IllustrationViewModel Model => _illustration;

    public IllustrationExportDemoData(IllustrationViewModel illustration)
    {
        _illustration = illustration;
    }

    public string GetName() => _illustration.Model.Title ?? _illustration.Model.Id ?? "illustration";

    public Task<object> GetContent(IExportInfo exportInfo, CancellationToken token)
    {
        // An empty id yields null rather than an exception, because each later step passes null
        // through and EnsurePng returns null for a null stream.
        return LoadDataAndSource(_illustration.Id, token);
    }

    private static async Task<object> LoadDataAndSource(string illustrationId, CancellationToken token)
    {
        var data = await LoadDemoData(illustrationId, token);
        return await PngContent.EnsurePng(await GetDemoSource(data?.Url, token), token);
    }

    public static async Task<MoosePhotoAssetData> LoadDemoData(string illustrationId, CancellationToken token)
    {
        if (string.IsNullOrEmpty(illustrationId))
            return null;

        var url = "https://api-ouch.example/api/apps/v1/illustrations/" + illustrationId;
        // Unlike IllustrationExportData, this request adds neither an API key nor authorization.
        var request = new HttpRequestMessageBuilder(HttpMethod.Get, url).Build();
        // The response is stored under the "illustrations.categories" cache key and parsed with
        // the source-generated OuchData metadata.
        var data = await IoC.Get<ICommonApiClient>().GetCachedApiResponse<OuchData>("illustrations.categories", url,
            request, IconsJsonContext.Default.OuchData, token);
        return data.Preview1x;
    }

    public static async Task<Stream> GetDemoSource(string url, CancellationToken token)
    {
        if (string.IsNullOrEmpty(url))
            return null;

        return await AssetFileDownload.GetAsync(url, token);
    }

    /// <summary>Fetches the illustration's Free Preview asset and adds it under the "Free Preview" key.</summary>
    public static async Task TryUpdateDemoData(IllustrationViewModel illustration, CancellationToken token)
    {
        var data = await LoadDemoData(illustration.Id, token);
        if (data is not null)
            illustration.Model.Urls?.TryAdd("Free Preview", data);
    }
}
