/*
 * Wraps one catalogue illustration for the list: its licence is checked as soon as it is built,
 * its preview streams from the "small" URL, and its purchase is looked up under the illustrations
 * subscription.
 */
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.DTO.Illustrations;
using Lunacy.Services;

namespace Lunacy.ViewModels;

/// <summary>
/// A catalogue illustration; its preview is its small PNG.
/// </summary>
public class IllustrationViewModel : AssetViewModelBase<IllustrationData>
{
    public IllustrationViewModel(IllustrationData model) : base(model)
    {
        LicenseVerification();
    }

    /// <summary>
    /// When Urls is null, has no "small" entry, or that entry has no Url, the result is a completed
    /// task holding a null stream instead of an exception.
    /// </summary>
    protected override Task<Stream> OnLoadPreviewAsync(CancellationToken token) =>
        Model.Urls?.GetValueOrDefault("small")?.Url is { } url ? CatalogueApi.GetStream(url, token) : Task.FromResult<Stream>(null);

    protected override bool UpdatePurchase() => IoC.Get<IPurchaseClient>().HasPurchase(SubscriptionType.Illustrations, Id);
}
