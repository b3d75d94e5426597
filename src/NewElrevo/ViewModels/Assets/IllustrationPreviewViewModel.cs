/*
 * Supplies the preview tile for the illustrations page. OnPreLoad takes the first selected
 * workspace item, if it is an illustration, loads its free-preview metadata, and shows the title,
 * the existing preview and the preview's size. OnLoad then downloads that preview and decodes it
 * into a bitmap.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.DTO.Photos;
using Lunacy.Imaging;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class IllustrationPreviewViewModel : AssetPreviewItemViewModel
{
	private MoosePhotoAssetData? _previewData;

	protected override async Task OnPreLoad(CancellationToken token)
	{
		IllustrationViewModel illustration = IoC.Get<IWorkspaceSelector>().Collection.FirstOrDefault() as IllustrationViewModel;
		if (!(illustration is null))
		{
			_previewData = await IllustrationExportDemoData.LoadDemoData(illustration.Id, token);
			Title = illustration.Title;
			Data = illustration.Preview;
			base.Width = _previewData?.Width;
			base.Height = _previewData?.Height;
		}
	}

	protected override async Task OnLoad(CancellationToken token)
	{
		// Uses the _previewData stored by OnPreLoad. A null stream sets Data to null, replacing
		// the preview set there.
		await using (Stream stream = await IllustrationExportDemoData.GetDemoSource(_previewData?.Url, token))
		{
			Data = ((stream is null) ? null : IoC.Get<IImageToolsService>().BitmapImageFromStream(stream));
		}
	}
}
