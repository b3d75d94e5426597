using Lunacy.Auth;

namespace Lunacy.ViewModels;

/// <summary>
/// What one download allowance of the account's subscription still allows, and the assets bought
/// from it.
/// </summary>
/// <param name="resource">the allowance's resource: "icon", "photo" or "illustration".</param>
public abstract class SubscriptionBase(string? resource, bool isUnlimited, int usagesLeft)
{
    private HashSet<string> _purchased = [];

    public SubscriptionType Type { get; } = resource switch
    {
        "icon" => SubscriptionType.Icons,
        "photo" => SubscriptionType.Photos,
        "illustration" => SubscriptionType.Illustrations,
        _ => SubscriptionType.Free
    };

    public string? Resource { get; } = resource;

    public bool IsUnlimited { get; } = isUnlimited;

    public int UsagesLeft { get; private set; } = usagesLeft;

    public bool HasPurchase(string id)
    {
        lock (_purchased)
            return _purchased.Contains(id);
    }

    /// <summary>
    /// Whether the asset may be bought from this subscription, or already was.
    /// </summary>
    public bool CanUse(string id) => Type != SubscriptionType.Free && (IsUnlimited || UsagesLeft > 0 || HasPurchase(id));

    /// <summary>
    /// Records the asset as bought; the first time, that spends one usage.
    /// </summary>
    public void Use(string id)
    {
        lock (_purchased)
            if (_purchased.Add(id) && !IsUnlimited)
                UsagesLeft--;
    }

    /// <summary>
    /// The assets bought are those recorded by <see cref="Use"/>; the account API gives no list of
    /// earlier purchases to read again.
    /// </summary>
    public Task RefreshPurchasedList() => Task.CompletedTask;

    /// <summary>
    /// Takes over the purchases of the subscription this one replaces.
    /// </summary>
    internal void KeepPurchases(SubscriptionBase previous)
    {
        if (previous.Type == Type)
            _purchased = previous._purchased;
    }
}

/// <summary>
/// No subscription: nothing can be bought.
/// </summary>
public sealed class EmptySubscription() : SubscriptionBase(null, false, 0);
