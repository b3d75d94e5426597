/*
 * Exports one illustration at a chosen size as PNG. The size's name picks a URL from the
 * illustration's Urls, and the file is fetched through a blob cache. PngContent then re-encodes it
 * unless it is already PNG.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.Storage;
using NewElrevo.Export;
using Lunacy.ViewModels;
using Lunacy.DTO.Illustrations;
using Lunacy.DTO.Photos;
using Lunacy.Services;

namespace NewElrevo.ViewModels.Assets;

public class IllustrationExportData : IExportDataWithModel<IllustrationViewModel>
{
    private readonly IllustrationViewModel _illustrationViewModel;
    private readonly MooseSize _mooseSize;
    public IllustrationViewModel Model => _illustrationViewModel;

    public IllustrationExportData(IllustrationViewModel illustrationViewModel, MooseSize mooseSize)
    {
        _illustrationViewModel = illustrationViewModel;
        _mooseSize = mooseSize;
    }

    public string GetName()
    {
        // ?? binds looser than +, so the title wins when present. Without a title, Id "42" and
        // size name "large" give "42_large".
        return _illustrationViewModel.Model.Title ?? _illustrationViewModel.Model.Id + "_" + _mooseSize.Name;
    }

    public async Task<object> GetContent(IExportInfo exportInfo, CancellationToken token)
    {
        return await PngContent.EnsurePng(
            await GetSource(_illustrationViewModel.Model.Urls?[_mooseSize.Name]?.Url, token), token);
    }

    public static async Task<Stream> GetSource(string url, CancellationToken token)
    {
        // A null Urls or an entry without a Url arrives here as null and throws instead of
        // downloading.
        if(string.IsNullOrEmpty(url))
            throw new System.NullReferenceException(nameof(url));

        var request = new HttpRequestMessageBuilder(HttpMethod.Get, url)
            .AddApiKey()
            .TryAddAuthorization()
            .Build();
        
        // The blob is cached in the "illustrations" area, keyed by URL, with a seven-day span. The
        // download itself runs inside the factory passed in.
        return await IoC.Get<ICacheService>().GetOrAddBlob("illustrations", url,
            () => IoC.Get<ICommonApiClient>().GetCacheableData(request, token),
            System.TimeSpan.FromDays(7));
    }
}
