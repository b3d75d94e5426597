/*
 * Keeps the observable list of download allowances taken from a subscription response, plus a
 * display name for the billing period. Update rebuilds the list from the response, or falls back
 * to Reset when no allowance qualifies. Both paths set Period and change the collection before
 * raising Updated, so listeners see both at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AvaloniaEdit.Utils;
using Velvotro.Auth;

namespace NewElrevo.ViewModels.Account;

public class SubscriptionsViewModel : ObservableCollection<SubscriptionData>
{
    public string? Period { get; private set; }

    /// <summary>
    /// Returns the first entry with a matching resource name, or null.
    /// </summary>
    public SubscriptionData? this[string resourceName] =>
        Items.FirstOrDefault(p => p.ResourceName == resourceName);

    public event EventHandler Updated;

    public void Update(Icons8SubscriptionsResponse subscriptionsResponse)
    {
        var (period, subscriptions) = GetPeriodAndSubscriptions(subscriptionsResponse);

        if (subscriptions.Any())
        {
            Period = GetSubscriptionName(period);
            // Clear and AddRange raise collection notifications before Updated fires.
            this.Clear();
            this.AddRange(subscriptions);
            Updated?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            Reset();
        }
    }

    public void Reset()
    {
        Period = GetSubscriptionName(null);
        this.Clear();
        Updated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Only the exact strings YEAR and MONTH map to a name; null, empty or any other value gives
    /// the no-subscription text.
    /// </summary>
    private static string GetSubscriptionName(string? period)
        => period switch
        {
            "YEAR" => "Yearly subscription",
            "MONTH" => "Monthly subscription",
            _ => "You don’t have subscriptions"
        };

    /// <summary>
    /// Walks documents, products and allowances, keeping download allowances for the three listed
    /// resources. Period comes from the document of the last allowance kept, so mixed periods
    /// resolve to the final one; if none is kept it stays empty. The null-forgiving operators
    /// assume Docs, Products and Allowances are present.
    /// </summary>
    private static (string, List<SubscriptionData>) GetPeriodAndSubscriptions(
        Icons8SubscriptionsResponse subscriptionsResponse)
    {
        var period = string.Empty;
        var subscription = new List<SubscriptionData>();
        string[] allowedResources = { "icon", "illustration", "photo" };
        foreach (var doc in subscriptionsResponse.Docs!)
        foreach (var product in doc.Products!)
        foreach (var allowance in product.Allowances!)
            if (allowance.AccountingType == "download" && allowedResources.Contains(allowance.Resource))
            {
                period = doc.Period!;
                subscription.Add(new SubscriptionData(allowance.Resource!, allowance.IsUnlimited, allowance.UsagesLeft));
            }

        return (period, subscription);
    }
}
