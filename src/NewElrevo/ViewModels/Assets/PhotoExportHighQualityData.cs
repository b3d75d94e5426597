/*
 * Gets the high-resolution PNG for a photo in two steps. TryUpdatePngHqData asks the hi-res
 * endpoint for the photo's large image address and, if one comes back, stores it in the photo
 * model's Urls under the "png-hd" key. GetContent later finds that key through GetMediaFormat and
 * downloads the bytes. The two steps share only the photo model's Urls dictionary, so GetContent
 * returns null unless that entry exists.
 */
using System.Net.Http;
using Lunacy.License;
using NewElrevo.Export;
using Lunacy.Base;
using Lunacy.DTO.Photos;
using Lunacy.Logging;
using Lunacy.Services;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class PhotoExportHighQualityData : IExportDataWithModel<PhotoViewModel>
{
    private readonly PhotoViewModel _photo;

    public PhotoExportHighQualityData(PhotoViewModel photo)
    {
        _photo = photo;
    }

    public PhotoViewModel Model => _photo;

    public string GetName()
    {
        // The fallback from title to id to the literal name happens only on null, so an empty
        // title is still used.
        return _photo.Model.Title ?? _photo.Model.Id ?? "photo";
    }

    public async Task<object?> GetContent(IExportInfo exportInfo, CancellationToken token)
    {
        if (string.IsNullOrEmpty(_photo.Id))
            return null;

        // Any generator whose extension isn't .png throws; for .png the key looked up is "png-hd".
        var mediaFormat = GetMediaFormat(exportInfo.FileExportGenerator);
        var src = _photo.Model.Urls?.GetValueOrDefault(mediaFormat)?.Url;

        if (string.IsNullOrEmpty(src))
            return null;

        var request = new HttpRequestMessageBuilder(HttpMethod.Get, src)
            .Build();

        return await IoC.Get<ICommonApiClient>().GetData(request, token);
    }

    private static async Task<HighQualityAssetData?> GetData(string photoId, CancellationToken token)
    {
        var authService = IoC.Get<IAuthService>();
        var token2 = authService.Token;

        // The auth token goes into the query string, and the builder below also adds the API key
        // and tries to add authorization.
        var url = $"https://api-photos.photos.example/api/v2/images/{photoId}/hi-res?token={token2}";

        var request = new HttpRequestMessageBuilder(HttpMethod.Get, url)
            .AddApiKey()
            .TryAddAuthorization()
            .Build();

        MoosePhotoAssetData? responseData;
        try
        {
            responseData = await IoC.Get<ICommonApiClient>().GetData<MoosePhotoAssetData>(request, IconsJsonContext.Default.MoosePhotoAssetData, token);
        }
        catch (HttpRequestException e) when (e.StatusCode != null)
        {
            Logger.Log($"HQ data is not available: {e.Message}");
            return null;
        }

        // A response without a URL yields null, so nothing is added to the photo's Urls.
        if (string.IsNullOrEmpty(responseData?.Url))
            return null;

        return new HighQualityAssetData
        {
            MediaFormat = MediaFormats[0],
            Width = responseData.Width,
            Height = responseData.Height,
            Url = responseData.Url
        };
    }

    private static readonly string[] MediaFormats = ["png-hd"];

    public static string GetMediaFormat(IFileExportGenerator fileExportGenerator)
    {
        return fileExportGenerator.FileExtension switch
        {
            ".png" => MediaFormats[0],
            _ => throw new Exception("Invalid format.")
        };
    }

    public static async Task TryUpdatePngHqData(PhotoViewModel photo, CancellationToken token)
    {
        var data = await GetData(photo.Id, token);

        if (data != null)
        {
            // TryAdd keeps an existing "png-hd" entry rather than replacing it; when Urls is null
            // nothing is stored.
            photo.Model.Urls?.TryAdd(data.MediaFormat, data);
        }
    }
}
