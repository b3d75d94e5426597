using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Mvvm;
using Velvotro.Auth;

namespace Lunacy.ViewModels;

/// <summary>
/// The signed-in account's subscriptions: one per download allowance that the program makes a
/// subscription of, and the period of the plan they come from.
/// </summary>
public abstract class SubscriptionsBaseViewModel : ViewModelBase
{
    public IReadOnlyList<SubscriptionBase> Subscriptions { get; private set; } = [];

    public string? Period { get; private set; }

    /// <summary>
    /// Raised after every <see cref="Update"/> and <see cref="Reset"/>.
    /// </summary>
    public event EventHandler? Updated;

    /// <summary>
    /// The subscription for the product; a new <see cref="EmptySubscription"/> when there is none.
    /// </summary>
    public SubscriptionBase GetSubscription(SubscriptionType type) => Subscriptions.FirstOrDefault(x => x.Type == type) ?? new EmptySubscription();

    /// <summary>
    /// Reads the subscriptions again, e.g. to show the usages an export spent.
    /// </summary>
    public async Task RefreshUsagesAsync() => Update(await IoC.Get<IAuthService>().GetSubscriptions());

    /// <summary>
    /// With several plans, the period is that of the last one that gave a subscription.
    /// </summary>
    public virtual void Update(Icons8SubscriptionsResponse subscriptionsResponse)
    {
        string? period = null;
        var subscriptions = new List<SubscriptionBase>();
        foreach (var doc in subscriptionsResponse.Docs ?? [])
        foreach (var product in doc.Products ?? [])
        foreach (var allowance in product.Allowances ?? [])
        {
            if (TryCreateSubscription(allowance) is not { } subscription)
                continue;
            subscription.KeepPurchases(GetSubscription(subscription.Type));
            subscriptions.Add(subscription);
            period = doc.Period;
        }

        Set(subscriptions, period);
    }

    public virtual void Reset() => Set([], null);

    /// <summary>
    /// The subscription that an allowance gives, or null when it gives none.
    /// </summary>
    protected abstract SubscriptionBase? TryCreateSubscription(Icons8Allowance allowance);

    /// <summary>
    /// The text shown for a plan's period; null with no plan.
    /// </summary>
    protected abstract string GetPeriodValue(string? period);

    private void Set(IReadOnlyList<SubscriptionBase> subscriptions, string? period)
    {
        Subscriptions = subscriptions;
        Period = GetPeriodValue(period);
        RaisePropertyChanged(nameof(Subscriptions), nameof(Period));
        Updated?.Invoke(this, EventArgs.Empty);
    }
}
