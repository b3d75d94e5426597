/*
 * Subscription whose text shows remaining downloads: Resource "x" with 5 left gives "5 xs
 * downloads left", or "Unlimited xs".
 */
namespace NewElrevo.ViewModels.Subscriptions;

public class ElrevoSubscription : Lunacy.ViewModels.SubscriptionBase
{
	public ElrevoSubscription(string resourceName, bool isUnlimited, int usageLeft) : base(resourceName, isUnlimited,
		usageLeft)
	{
	}

	public override string ToString()
	{
		if (!IsUnlimited)
			return $"{UsagesLeft} {Resource}s downloads left";

		return $"Unlimited {Resource}s";
	}
}
