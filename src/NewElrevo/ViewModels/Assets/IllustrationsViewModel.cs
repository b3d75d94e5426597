/*
 * List view model for illustrations, built on LoaderBaseViewModel with its own navigation and no
 * select-all. When the license service updates, it restores illustration purchases. After each
 * load, it fetches free-preview data for every loaded illustration concurrently.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.Services;
using Lunacy.ViewModels;
using NewElrevo.AssistTools;
using NewElrevo.ViewModels.Subscriptions;

namespace NewElrevo.ViewModels.Assets;

public class IllustrationsViewModel : LoaderBaseViewModel
{
	public IllustrationNavigationViewModel Navigation { get; }

	public IllustrationsViewModel()
		: this(new IllustrationNavigationViewModel())
	{
	}

	/// <summary>
	/// This constructor lets the same navigation instance reach both the base class and Navigation.
	/// </summary>
	private IllustrationsViewModel(IllustrationNavigationViewModel navigation)
		: base(navigation, IoC.Get<ElrevoSubscriptionsViewModel>(), canSelectAll: false)
	{
		Navigation = navigation;
	}

	protected override Task OnLicenseServiceUpdated()
	{
		return IoC.Get<IPurchaseClient>().RestorePurchases(SubscriptionType.Illustrations);
	}

	protected override async Task PostLoad(ILoaderElement[] elements, CancellationToken token)
	{
		await Task.WhenAll(elements.OfType<IllustrationViewModel>().ToArray()
			.Select(p => IllustrationExportDemoData.TryUpdateDemoData(p, token).WithExceptionHandle()));
	}
}
