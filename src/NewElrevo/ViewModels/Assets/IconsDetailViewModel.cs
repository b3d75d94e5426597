/*
 * Detail panel for vector icons: it tracks the selected icon and owns an IconsExportViewModel
 * built from the same export info, whose export mode the base class watches. Purchases go through
 * the purchase client, and TryShowDialog falls back to a paywall. Download runs the export
 * directly in demo mode and wraps it in a loading toast otherwise.
 */
using System.Threading.Tasks;
using NewElrevo.AssistTools;
using NewElrevo.Export;
using NewElrevo.ViewModels.Subscriptions;
using Lunacy;
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.Services;
using Lunacy.ViewModels;
using NewElrevo.ViewModels.Exporters;
using NewElrevo.ViewModels.Converters;

namespace NewElrevo.ViewModels.Assets;

public sealed class IconsDetailViewModel : AssetDetailViewModelBase
{
    public IconsExportViewModel ExportViewModel { get; }

    public IIconSvg Icon { get; private set; }

    public string PlatformName => IconPlatformNameConverter.Instance.GetPlatformName(Icon);

    public string UnlockPriceText => "Unlock for $15";

    public string UnlockUrl => "https://vendor.example/pricing?purchase=icons";

    public IconsDetailViewModel(IconsExportInfo exportInfo)
        : base(exportInfo)
    {
        ExportViewModel = new IconsExportViewModel(exportInfo);
        WatchExportMode(ExportViewModel);
    }

    protected override SubscriptionBase GetSubscription() => IoC.Get<ElrevoSubscriptionsViewModel>().GetSubscription(SubscriptionType.VectorIcons);

    protected override void UpdateSingle(object selectedItem)
    {
        // A selection that is not an icon leaves Icon null; Icon and the derived PlatformName are
        // raised together.
        Icon = selectedItem as IIconSvg;
        RaisePropertyChanged(nameof(Icon), nameof(PlatformName));
    }

    protected override async Task OnTakePurchase(ILicenseElement element, string format, string strSize)
    {
        // License verification reruns on the element only when the purchase call reports success.
        if (await IoC.Get<IPurchaseClient>().PurchaseIcon(element.Id, strSize))
            element.LicenseVerification();
    }

    /// <summary>
    /// Returns false, never null, for anything that is not an icon.
    /// </summary>
    public override bool? IsElementPurchasedOrFree(object element) =>
        element is IIconSvg { IsPurchased: true } or IIconSvg { IsFree: true };

    protected override void OnUpdate() => ExportViewModel.Update();

    public override bool TryShowDialog()
    {
        return TryShowPaywall("Unlock vector icons", UnlockPriceText, UnlockUrl);
    }

    public override Task Download()
    {
        return ExportViewModel.ExportMode == ExportMode.Demo
            ? ExportViewModel.Export()
            : TaskAssist.WithLoadingToast(ExportViewModel.Export(), "Downloading a better quality icon");
    }
}
