/*
 * Loads pages of photos for the Photos asset and enriches each loaded photo afterwards. PostLoad
 * first fetches demo data for every photo, then high-resolution PNG data. A license update
 * restores Photos purchases.
 */
using NewElrevo.AssistTools;
using NewElrevo.ViewModels.Subscriptions;
using Lunacy.Base;
using Lunacy.Services;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public class PhotosViewModel : LoaderBaseViewModel
{
    public PhotoNavigationViewModel Navigation { get; }

    /// <summary>
    /// Chaining to the private constructor lets one navigation instance go both to the base loader
    /// and to the Navigation property.
    /// </summary>
    public PhotosViewModel() : this(new PhotoNavigationViewModel())
    {
    }

    private PhotosViewModel(PhotoNavigationViewModel navigation)
        : base(navigation, IoC.Get<ElrevoSubscriptionsViewModel>(), false)
    {
        Navigation = navigation;
    }

    protected override Task OnLicenseServiceUpdated()
    {
        return IoC.Get<IPurchaseClient>()
            .RestorePurchases(Lunacy.Auth.SubscriptionType.Photos);
    }

    protected override async Task PostLoad(ILoaderElement[] elements, CancellationToken token)
    {
        var photos = elements.OfType<PhotoViewModel>().ToArray();

        await Task.WhenAll(photos.Select(p =>
            TaskAssist.WithExceptionHandle(
                PhotoExportDemoData.TryUpdateDemoData(p, token))));

        // This phase starts only after every demo update has finished; within each phase the
        // photos are updated concurrently.
        await Task.WhenAll(photos.Select(p =>
            TaskAssist.WithExceptionHandle(
                PhotoExportHighQualityData.TryUpdatePngHqData(p, token))));
    }
}
