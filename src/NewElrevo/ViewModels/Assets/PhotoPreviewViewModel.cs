/*
 * Shows a larger preview of the first selected photo in two phases. OnPreLoad fetches the demo
 * metadata, shows the list thumbnail at once and sets the size. OnLoad then downloads the demo
 * image from the URL kept in _previewData and replaces the thumbnail with it, so it relies on
 * OnPreLoad having run first.
 */
using Lunacy.Auth;
using NewElrevo.ViewModels.Subscriptions;
using Lunacy.Base;
using Lunacy.Imaging;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class PhotoPreviewViewModel : AssetPreviewItemViewModel
{
    private Lunacy.DTO.Photos.MoosePhotoAssetData? _previewData;

    protected override async Task OnPreLoad(CancellationToken token)
    {
        var selector = IoC.Get<IWorkspaceSelector>();
        if (selector.Collection.FirstOrDefault() is not PhotoViewModel photo)
            return;

        _previewData = await PhotoExportDemoData.LoadDemoData(photo.Id, token);

        Title = photo.Title;
        Data = photo.Preview;

        Width = _previewData?.Width;
        Height = _previewData?.Height;
    }

    protected override async Task OnLoad(CancellationToken token)
    {
        var stream = await PhotoExportDemoData.GetDemoSource(_previewData?.Url, token);
            
        try
        {
            // A missing stream clears Data, so the thumbnail set in OnPreLoad is not kept.
            Data = stream != null ? IoC.Get<IImageToolsService>().BitmapImageFromStream(stream) : null;
        }
        finally
        {
            // The stream is disposed whether or not decoding succeeds.
            if (stream != null)
                await stream.DisposeAsync();
        }
    }
}
