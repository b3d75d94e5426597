/*
 * Free-preview export data for a photo, plus static helpers. Content comes in two steps:
 * LoadDemoData fetches the photo's metadata through the cached API client and returns its
 * Preview1x entry, then GetDemoSource downloads that entry's URL. TryUpdateDemoData stores the
 * preview under the "Free Preview" key of the photo's URL map, which
 * MooseSize.CreateMooseSizeArray reads as the demo size. TryUpdateDemoSource downloads the stored
 * preview.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.DTO.Photos;
using Lunacy.Services;
using Lunacy.ViewModels;
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public sealed class PhotoExportDemoData : IExportDataWithModel<PhotoViewModel>, IExportData
{
	private readonly PhotoViewModel _photo;

	public PhotoViewModel Model => _photo;

	public PhotoExportDemoData(PhotoViewModel photo)
	{
		_photo = photo;
	}

	public string GetName()
	{
		return _photo.Model.Title ?? _photo.Model.Id ?? "photo";
	}

	public Task<object> GetContent(IExportInfo exportInfo, CancellationToken token)
	{
		return LoadDataAndSource(_photo.Id, token);
	}

	private static async Task<object> LoadDataAndSource(string? photoId, CancellationToken token)
	{
		return await GetDemoSource((await LoadDemoData(photoId, token))?.Url, token);
	}

	public static async Task<MoosePhotoAssetData?> LoadDemoData(string? photoId, CancellationToken token)
	{
		// An empty id returns null. GetContent then passes a null URL on, and GetDemoSource
		// returns a null stream.
		if (string.IsNullOrEmpty(photoId))
		{
			return null;
		}
		string dataUrl = "https://photos.velvotro.com/api/frontend/v1/images/" + photoId;
		System.Net.Http.HttpRequestMessage request = new HttpRequestMessageBuilder(System.Net.Http.HttpMethod.Get, dataUrl).Build();
		OuchData asset = await IoC.Get<ICommonApiClient>().GetCachedApiResponse("photos.categories", dataUrl, request, IconsJsonContext.Default.OuchData, token);
		return asset.Preview1x;
	}

	public static async Task<Stream?> GetDemoSource(string? url, CancellationToken token)
	{
		if (string.IsNullOrEmpty(url))
		{
			return null;
		}
		return await AssetFileDownload.GetAsync(url, token);
	}

	public static async Task TryUpdateDemoData(PhotoViewModel photo, CancellationToken token)
	{
		MoosePhotoAssetData demoData = await LoadDemoData(photo.Id, token);
		if (demoData != null)
		{
			// TryAdd keeps an existing "Free Preview" entry rather than replacing it. Nothing is
			// stored when Urls is null.
			photo.Model.Urls?.TryAdd("Free Preview", demoData);
		}
	}

	public static async Task TryUpdateDemoSource(PhotoViewModel photo, CancellationToken token)
	{
		if (photo.Model.Urls?.TryGetValue("Free Preview", out var demoData) ?? false)
		{
			await GetDemoSource(demoData?.Url, token);
		}
	}
}
