/*
 * Detail panel for selected illustrations, built on AssetDetailViewModelBase. Selecting a single
 * item stores it as Illustration and refreshes its style name. Each update refreshes the export
 * options and starts a background fetch of high-quality data for the current elements; when that
 * fetch reports success, the export options are refreshed again. A purchase that succeeds makes
 * the element recheck its license. Download exports directly in demo mode and otherwise wraps the
 * export in a loading toast.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.Logging;
using Lunacy.Services;
using Lunacy.ViewModels;
using NewElrevo.AssistTools;
using NewElrevo.Export;
using NewElrevo.ViewModels.Subscriptions;
using NewElrevo.ViewModels.Converters;

namespace NewElrevo.ViewModels.Assets;

public sealed class IllustrationsDetailViewModel : AssetDetailViewModelBase
{
	/// <summary>
	/// Source for the newest high-quality fetch. Each new fetch cancels the previous one, so a
	/// stale result does not refresh the export options.
	/// </summary>
	private CancellationTokenSource? _highQualityLoad;

	public IllustrationsExportViewModel ExportViewModel { get; }

	public IllustrationViewModel? Illustration { get; private set; }

	public string? StyleName => IllustrationStyleNameConverter.Instance.GetStyleName(Illustration);

	public string UnlockPriceText => "Unlock for $15";

	public string UnlockUrl => "https://velvotro.com/pricing?purchase=illustrations";

	public IllustrationsDetailViewModel(MooseExportInfo exportInfo)
		: base(exportInfo)
	{
		ExportViewModel = new IllustrationsExportViewModel(exportInfo);
		WatchExportMode(ExportViewModel);
	}

	protected override SubscriptionBase? GetSubscription()
	{
		return IoC.Get<ElrevoSubscriptionsViewModel>().GetSubscription(SubscriptionType.Illustrations);
	}

	protected override void UpdateSingle(object? selectedItem)
	{
		Illustration = selectedItem as IllustrationViewModel;
		RaisePropertyChanged("Illustration", "StyleName");
	}

	protected override async Task OnTakePurchase(ILicenseElement element, string format, string strSize)
	{
		if (await IoC.Get<IPurchaseClient>().PurchaseIllustration(element.Id))
		{
			element.LicenseVerification();
		}
	}

	public override bool? IsElementPurchasedOrFree(object element)
	{
		IllustrationViewModel illustration = element as IllustrationViewModel;
		// An element that is not an illustration counts as neither purchased nor free. This method
		// never returns null.
		return illustration is not null && (illustration.IsPurchased || illustration.IsFree);
	}

	protected override void OnUpdate()
	{
		ExportViewModel.Update();
		LoadHighQualityDataAsync();
	}

	private async Task LoadHighQualityDataAsync()
	{
		_highQualityLoad?.Cancel();
		CancellationTokenSource cancellation = (_highQualityLoad = new CancellationTokenSource());
		IllustrationViewModel[] elements = Elements.OfType<IllustrationViewModel>().ToArray();
		try
		{
			// The flag passed here is true only when a subscription exists and its Type is not the
			// enum's default value.
			if (await IllustrationExportHighQualityData.TryLoadAsync(elements, GetSubscription() is { } subscription && subscription.Type != default, cancellation.Token))
			{
				ExportViewModel.Update();
			}
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception exception)
		{
			// Cancellation by a newer fetch is ignored. Any other failure is only logged, because
			// OnUpdate does not await this task.
			Logger.Log(exception, "Velvotro     ");
		}
	}

	public override bool TryShowDialog()
	{
		return TryShowPaywall("Unlock vector illustrations", UnlockPriceText, UnlockUrl);
	}

	public override Task Download()
	{
		if (ExportViewModel.ExportMode == ExportMode.Demo)
		{
			return ExportViewModel.Export();
		}
		return ExportViewModel.Export().WithLoadingToast("Downloading a better quality illustration");
	}
}
