/*
 * Turns account allowances into ElrevoSubscription entries and exposes them as AssetSubscriptions,
 * a new list filtered from Subscriptions on each read. Because that list is computed, Update and
 * Reset raise its notification after the base refresh. GetPeriodValue maps YEAR and MONTH to
 * labels, and any other value reads as no subscription.
 */
using System.Collections.Generic;
using System.Linq;
using Lunacy.Abstract;
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using Velvotro.Auth;

namespace NewElrevo.ViewModels.Subscriptions;

public class ElrevoSubscriptionsViewModel : SubscriptionsBaseViewModel
{
	public List<ElrevoSubscription> AssetSubscriptions => Subscriptions.OfType<ElrevoSubscription>().ToList();

	protected override SubscriptionBase TryCreateSubscription(Icons8Allowance allowance)
	{
		// Only download allowances for resources listed in Assets become subscriptions;
		// returning null skips the allowance.
		if (allowance.AccountingType == "download" && Icons8Allowances.Assets.Contains(allowance.Resource))
			return new ElrevoSubscription(allowance.Resource, allowance.IsUnlimited, allowance.UsagesLeft);

		return null;
	}

	protected override string GetPeriodValue(string period)
	{
		return period switch
		{
			"YEAR" => "Yearly subscription",
			"MONTH" => "Monthly subscription",
			_ => "You don’t have subscriptions"
		};
	}

	public override void Update(Icons8SubscriptionsResponse subscriptionsResponse)
	{
		base.Update(subscriptionsResponse);
		
		RaisePropertyChanged(nameof(AssetSubscriptions));
	}

	public override void Reset()
	{
		base.Reset();
		RaisePropertyChanged(nameof(AssetSubscriptions));
	}
}
