/*
 * Wraps one catalogue photo for the list: its licence is checked as soon as it is built, its
 * preview streams from the "small" URL, and its purchase is looked up under the photos
 * subscription.
 */
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.DTO.Photos;
using Lunacy.Services;

namespace Lunacy.ViewModels;

/// <summary>
/// A catalogue photo; its preview is its small JPEG.
/// </summary>
public class PhotoViewModel : AssetViewModelBase<PhotoData>
{
    public PhotoViewModel(PhotoData model) : base(model)
    {
        LicenseVerification();
    }

    /// <summary>
    /// Without a usable small URL the preview is a null stream, not an exception.
    /// </summary>
    protected override Task<Stream> OnLoadPreviewAsync(CancellationToken token) =>
        Model.Urls?.GetValueOrDefault("small")?.Url is { } url ? CatalogueApi.GetStream(url, token) : Task.FromResult<Stream>(null);

    protected override bool UpdatePurchase() => IoC.Get<IPurchaseClient>().HasPurchase(SubscriptionType.Photos, Id);
}
