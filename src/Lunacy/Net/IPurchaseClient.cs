using Lunacy.Auth;

namespace Lunacy.Services;

/// <summary>
/// Buys single assets from the account's subscriptions and remembers what was bought.
/// </summary>
public interface IPurchaseClient
{
    Task RestorePurchases(SubscriptionType subscriptionType);

    bool HasPurchase(SubscriptionType subscriptionType, string id);

    bool CanPurchase(SubscriptionType subscriptionType, string id);

    /// <returns>Whether the asset is bought; false when billing refuses it.</returns>
    Task<bool> PurchaseIcon(string id, string size);

    Task<bool> PurchasePhoto(string id);

    Task<bool> PurchaseIllustration(string id);

    Task<bool> PurchaseTemplate(string id);
}
