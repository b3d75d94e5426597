using Lunacy.Base;
using Lunacy.DTO.Icons;
using Lunacy.Imaging;
using Lunacy.Mvvm;

namespace Lunacy.ViewModels;

/// <summary>
/// An asset of a list (icon, illustration, photo) over its data: its preview, loaded by UpdateContent,
/// its source file, and whether it is purchased (LicenseVerification).
/// </summary>
public abstract class AssetViewModelBase<T> : ViewModelBase, ILoaderElement, ILicenseElement where T : IAssetData
{
    protected AssetViewModelBase(T model)
    {
        Model = model;
    }

    public T Model { get; }

    public string Id => Model.Id;

    public string Title => Model.Title;

    public bool IsFree => Model.Free;

    public bool IsPurchased { get; private set; }

    /// <summary>
    /// What the view draws: a bitmap of the UI toolkit, or an IconPngPreview for icons.
    /// </summary>
    public object Preview { get; private set; }

    public void LicenseVerification()
    {
        IsPurchased = UpdatePurchase();
        RaisePropertyChanged(nameof(IsPurchased));
    }

    public Task<Stream> LoadSource(CancellationToken token) => OnLoadSource(token);

    /// <summary>
    /// Loads the preview unless the one shown will do.
    /// </summary>
    public async Task UpdateContent(CancellationToken token)
    {
        if (HasCurrentPreview)
            return;
        var stream = await OnLoadPreviewAsync(token);
        if (stream == null)
            return;
        await using (stream)
            Preview = await CreatePreview(stream);
        RaisePropertyChanged(nameof(Preview));
    }

    protected virtual bool HasCurrentPreview => Preview != null;

    protected abstract Task<Stream> OnLoadPreviewAsync(CancellationToken token);

    protected virtual Task<Stream> OnLoadSource(CancellationToken token) => Task.FromResult<Stream>(null);

    protected virtual Task<object> CreatePreview(Stream stream) =>
        Task.FromResult(IoC.Get<IImageToolsService>().BitmapImageFromStream(stream));

    /// <summary>
    /// Whether the asset is purchased.
    /// </summary>
    protected virtual bool UpdatePurchase() => false;

    /// <summary>
    /// What a click on the element's view does; nothing by default.
    /// </summary>
    protected virtual void OnClick()
    {
    }

    protected virtual void OnDoubleClick()
    {
    }
}
