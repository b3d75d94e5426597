/*
 * Supplies the SVG and PNG-HD exports of an illustration. TryLoadAsync asks the apps API which of
 * the two formats an illustration offers, caches that answer per id in shared static state, and
 * adds HighQualityAssetData records to the illustration's Urls, which ContainSvgData later reads
 * back. At export time, GetContent maps the generator's file extension to a format, asks the API
 * for a download URL with the user's authorization, and returns the downloaded file. Calls to
 * TryLoadAsync are serialized by one lock, and a 429 answer pauses every further lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Logging;
using NewElrevo.Export;
using Lunacy.ViewModels;
using Lunacy.DTO.Photos;
using Lunacy.Services;


namespace NewElrevo.ViewModels.Assets;

/// <summary>
/// Exports the illustration's downloadable high-quality assets (SVG and PNG-HD), fetched on demand via the apps API.
/// </summary>
public class IllustrationExportHighQualityData : IExportDataWithModel<IllustrationViewModel>
{
    /// <summary>
    /// The order matters: GetMediaFormat indexes this array by position, and ReadQualityFormats
    /// returns formats in this order.
    /// </summary>
    private static readonly string[] MediaFormats = ["svg", "png-hd"];
    /// <summary>
    /// A single permit means TryLoadAsync runs for one caller at a time, and the writes to Answers
    /// and _pausedUntil all happen inside it.
    /// </summary>
    private static readonly SemaphoreSlim LoadLock = new(1, 1);
    /// <summary>
    /// Holds final answers per illustration id, including empty arrays, so an id the server offers
    /// no formats for is not asked again. Failed lookups are never stored here.
    /// </summary>
    private static readonly Dictionary<string, HighQualityAssetData[]> Answers = new();
    private static readonly TimeSpan RateLimitPause = TimeSpan.FromMinutes(1);
    private const string AppsApiUrl = "https://api-illustrations.example/api/apps/v1/illustrations/";
    
    private readonly IllustrationViewModel _illustration;
    /// <summary>
    /// Until this UTC moment, TryLoadAsync makes no new requests. It is set from a 429 response.
    /// </summary>
    private static DateTime _pausedUntil;

    public IllustrationViewModel Model => _illustration;

    public IllustrationExportHighQualityData(IllustrationViewModel illustration)
    {
        _illustration = illustration;
    }

    public string GetName() => _illustration.Model.Title ?? _illustration.Model.Id ?? "illustration";

    public async Task<object> GetContent(IExportInfo exportInfo, CancellationToken token)
    {
        // Returns null when there is nothing to download: either no id, or no URL from the API.
        if (string.IsNullOrEmpty(_illustration.Id))
            return null;

        // Throws ExportRefusedException for a 401 or 403 answer, and throws an exception for any
        // extension other than .svg or .png.
        var url = await GetDownloadUrlAsync(_illustration.Id, GetMediaFormat(exportInfo.FileExportGenerator), token);
        if (string.IsNullOrEmpty(url))
            return null;

        // The file is returned as downloaded; no PNG check runs here.
        return await AssetFileDownload.GetAsync(url, token);
    }

    private static async Task<string> GetDownloadUrlAsync(string illustrationId, string format, CancellationToken token)
    {
        var url = $"{AppsApiUrl}{Uri.EscapeDataString(illustrationId)}/download-url?media_format={format}";
        using var request = new HttpRequestMessageBuilder(HttpMethod.Get, url).TryAddAuthorization().Build();

        using var response = await IoC.Get<ICommonApiClient>().GetResponse(request, token);
        switch (response.StatusCode)
        {
            case HttpStatusCode.Unauthorized:
                throw new ExportRefusedException("Please log in again to download this format");
            
            case HttpStatusCode.Forbidden:
                throw new ExportRefusedException("This format is not included in your plan");
        }

        // Any other failure status throws HttpRequestException.
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(token);
        var data = await JsonSerializer.DeserializeAsync(stream, IconsJsonContext.Default.MoosePhotoAssetData, token);

        // Null when the body is JSON null or has no Url.
        return data?.Url;
    }

    public static string GetMediaFormat(IFileExportGenerator fileExportGenerator)
    {
        // For example, ".png" gives "png-hd", while any other extension, ".jpg" included, throws.
        return fileExportGenerator.FileExtension switch
        {
            ".svg" => MediaFormats[0],
            ".png" => MediaFormats[1],
            _ => throw new System.Exception("Invalid format.")
        };
    }

    /// <summary>True when the illustration's assets include the SVG format.</summary>
    public static bool ContainSvgData(IllustrationViewModel illustration)
    {
        var urls = illustration.Model.Urls;
        if (urls == null)
            return false;

        // Only the values are checked, not the keys: it looks for a HighQualityAssetData whose
        // MediaFormat is "svg".
        return urls.Any(p => p.Value is HighQualityAssetData data && data.MediaFormat == MediaFormats[0]);
    }

    /// <summary>Fetches the illustration's downloadable formats, taking their sizes from its PNG record.</summary>
    /// <returns>Whether any format was added.</returns>
    public static async Task<bool> TryLoadAsync(IReadOnlyList<IllustrationViewModel> illustrations,
        bool hasSubscription, CancellationToken token)
    {
        // Checked before the lock, so a logged-out user gets false without waiting.
        if (IoC.Get<IAuthService>().IsLoggedIn == false)
            return false;

        await LoadLock.WaitAsync(token);
        try
        {
            var updated = false;
            foreach (var illustration in illustrations)
            {
                if (string.IsNullOrEmpty(illustration.Id))
                    continue;

                var urls = illustration.Model.Urls;
                if (urls == null)
                    continue;

                // Only for a paid user, a free illustration or a purchased one.
                if(hasSubscription == false && illustration.IsFree == false && illustration.IsPurchased == false)
                    continue;

                // Skips only when both "svg" and "png-hd" keys are present. With only "svg"
                // present, the cached or fetched formats still run, and TryAdd below adds just
                // "png-hd".
                if (MediaFormats.All(urls.ContainsKey))
                    continue;

                if (Answers.TryGetValue(illustration.Id, out var data) == false)
                {
                    // The server is throttling: back off for a while instead of spamming requests.
                    if (DateTime.UtcNow < _pausedUntil)
                        return updated;

                    token.ThrowIfCancellationRequested();

                    var (formats, success) = await GetQualityData(illustration.Id, token);
                    if (success == false)
                        return updated;

                    Answers[illustration.Id] = data = formats;
                }        

                foreach (var format in data)
                {
                    // updated becomes true once any TryAdd succeeds and stays true.
                    updated |= urls.TryAdd(format.MediaFormat, format);
                }
            }

            return updated;
        }
        finally
        {
            // Runs on every exit inside try, including early returns and exceptions. A cancelled
            // wait throws before try and therefore holds no permit to release.
            LoadLock.Release();
        }
    }

    /// <summary>
    /// Success means the answer is final and may be cached, not that formats were found. A 429, a
    /// 5xx or a transport error is not final. Other failure statuses and unreadable JSON are final,
    /// with no formats.
    /// </summary>
    private static async Task<(HighQualityAssetData[] Formats, bool Success)> GetQualityData(string illustrationId,
        CancellationToken token)
    {
        // This lookup sends no authorization.
        using var request = new HttpRequestMessageBuilder(HttpMethod.Get,
            AppsApiUrl + Uri.EscapeDataString(illustrationId)).Build();

        try
        {
            using var response = await IoC.Get<ICommonApiClient>().GetResponse(request, token);
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                // A Retry-After given as a delay sets the pause. One given as a date, or a missing
                // header, falls back to one minute. For example, "Retry-After: 30" pauses for 30
                // seconds.
                _pausedUntil = DateTime.UtcNow + (response.Headers.RetryAfter?.Delta ?? RateLimitPause);
                Logger.Log("HQ data: too many requests, paused");
                return (Array.Empty<HighQualityAssetData>(), false);
            }

            if (response.StatusCode >= HttpStatusCode.InternalServerError)
            {
                Logger.Log($"HQ data: server error ({(int)response.StatusCode})");
                return (Array.Empty<HighQualityAssetData>(), false);
            }

            if (response.IsSuccessStatusCode == false)
            {
                Logger.Log($"HQ data is not available ({(int)response.StatusCode})");
                // A 404, for example, counts as final, so the illustration is cached as having no
                // formats.
                return (Array.Empty<HighQualityAssetData>(), true);
            }

            await using var stream = await response.Content.ReadAsStreamAsync(token);
            using var document = await JsonDocument.ParseAsync(stream, cancellationToken: token);
            return (ReadQualityFormats(document.RootElement), true);
        }
        catch (Exception e) when (e is HttpRequestException || (e is OperationCanceledException && token.IsCancellationRequested == false))
        {
            // Cancellation through the caller's token is not caught and propagates. Any other
            // OperationCanceledException, such as an HttpClient timeout, counts as a transient
            // failure.
            Logger.Log("HQ data: " + e.Message);
            return (Array.Empty<HighQualityAssetData>(), false);
        }
        catch (JsonException e)
        {
            Logger.Log("HQ data is not available: " + e.Message);
            return (Array.Empty<HighQualityAssetData>(), true);
        }
    }

    /// <summary>
    /// The downloadable formats of an apps API record: every "available" one, sized by the illustration's PNG record.
    /// </summary>
    public static HighQualityAssetData[] ReadQualityFormats(JsonElement illustration)
    {
        // A missing piece, a non-array list, or a width or height that is not a positive number
        // gives no formats.
        if (!illustration.TryGetProperty("downloadableResources", out var resources) ||
            !resources.TryGetProperty("available", out var available) ||
            available.ValueKind != JsonValueKind.Array ||
            !illustration.TryGetProperty("png", out var png) ||
            png.ValueKind != JsonValueKind.Object ||
            !png.TryGetProperty("width", out var widthElement) ||
            !widthElement.TryGetDouble(out var width) ||
            !png.TryGetProperty("height", out var heightElement) ||
            !heightElement.TryGetDouble(out var height) ||
            width <= 0 || height <= 0)
        {
            return Array.Empty<HighQualityAssetData>();
        }

        var offered = available
            .EnumerateArray()
            .Select(p => p.GetString())
            .ToHashSet();

        // For example, available ["png-hd", "svg", "eps"] with a png of 800 by 600 gives svg then
        // png-hd, both 800 by 600. "eps" is dropped.
        return MediaFormats
            .Where(offered.Contains)
            .Select(p => new HighQualityAssetData { MediaFormat = p, Width = width, Height = height })
            .ToArray();
    }
}
