/*
 * Backs the detail panel for selected photos. It tracks the single selected photo, reports whether
 * a photo is bought or free, runs a photo purchase and shows the unlock paywall. Export work goes
 * to a PhotosExportViewModel built on the same export info: OnUpdate refreshes it and Download
 * starts its export.
 */
using Lunacy.DTO.Photos;
using NewElrevo.Export;
using NewElrevo.ViewModels.Subscriptions;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.Services;
using Lunacy.ViewModels;
using NewElrevo.AssistTools;

namespace NewElrevo.ViewModels.Assets
{
    public sealed class PhotosDetailViewModel : AssetDetailViewModelBase
    {
        public PhotosExportViewModel ExportViewModel { get; }
        public PhotoViewModel? Photo { get; private set; }

        public string UnlockPriceText => "Unlock for $9";
        public string UnlockUrl => "https://store.example/pricing?purchase=photos";

        public PhotosDetailViewModel(MooseExportInfo exportInfo) : base(exportInfo)
        {
            ExportViewModel = new PhotosExportViewModel(exportInfo);
            WatchExportMode(ExportViewModel);
        }

        protected override SubscriptionBase GetSubscription()
        {
            return IoC.Get<ElrevoSubscriptionsViewModel>()
                .GetSubscription(Lunacy.Auth.SubscriptionType.Photos);
        }

        protected override void UpdateSingle(object selectedItem)
        {
            // Any selected item that isn't a photo sets Photo to null.
            Photo = selectedItem as PhotoViewModel;
            RaisePropertyChanged(nameof(Photo));
        }

        protected override async Task OnTakePurchase(ILicenseElement element, string format, string strSize)
        {
            // The license check on the element runs only when the purchase call reports success;
            // otherwise nothing changes.
            if (await IoC.Get<IPurchaseClient>().PurchasePhoto(element.Id))
            {
                element.LicenseVerification();
            }
        }

        public override bool? IsElementPurchasedOrFree(object element)
        {
            // Anything that isn't a photo returns false, never null; a photo counts when it is
            // either purchased or free.
            return element is PhotoViewModel photo && (photo.IsPurchased || photo.IsFree);
        }

        protected override void OnUpdate()
        {
            ExportViewModel.Update();
        }

        public override bool TryShowDialog()
        {
            return TryShowPaywall(
                "Unlock high resolution photos",
                UnlockPriceText,
                UnlockUrl
            );
        }

        public override Task Download()
        {
            // Every mode other than Demo shows a loading toast while the export runs; a demo
            // export runs without one.
            return ExportViewModel.ExportMode != ExportMode.Demo
                ? TaskAssist.WithLoadingToast(ExportViewModel.Export(), "Downloading a better quality photo")
                : ExportViewModel.Export();
        }
    }
}
