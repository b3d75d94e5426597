/*
 * Export data for a photo at a chosen size. The name is the photo title, or the id joined with the
 * size's text when there is no title. The content is the stream for the URL stored under the
 * size's name. GetSource builds a GET request, adds the API key, tries to add authorization, and
 * fetches through the blob cache under "photos" for seven days.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.Services;
using Lunacy.Storage;
using Lunacy.ViewModels;
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public class PhotoExportData : IExportDataWithModel<PhotoViewModel>, IExportData
{
	private readonly PhotoViewModel _photoViewModel;

	private readonly MooseSize _mooseSize;

	public PhotoViewModel Model => _photoViewModel;

	public PhotoExportData(PhotoViewModel photoViewModel, MooseSize mooseSize)
	{
		_photoViewModel = photoViewModel;
		_mooseSize = mooseSize;
	}

	public string GetName()
	{
		return _photoViewModel.Model.Title ?? $"{_photoViewModel.Model.Id}_{_mooseSize}";
	}

	public async Task<object> GetContent(IExportInfo exportInfo, CancellationToken token)
	{
		return await GetSource(_photoViewModel.Model.Urls?[_mooseSize.Name]?.Url, token);
	}

	public static async Task<Stream> GetSource(string? url, CancellationToken token)
	{
		if (string.IsNullOrEmpty(url))
		{
			throw new NullReferenceException("url");
		}
		System.Net.Http.HttpRequestMessage request = new HttpRequestMessageBuilder(System.Net.Http.HttpMethod.Get, url).AddApiKey().TryAddAuthorization().Build();
		return await IoC.Get<ICacheService>().GetOrAddBlob("photos", url, () => IoC.Get<ICommonApiClient>().GetCacheableData(request, token), TimeSpan.FromDays(7.0));
	}
}
