/*
 * Holds the remaining allowance for one resource type and checks whether a batch of elements fits
 * within it; an unlimited allowance skips every count.
 */
using System.Collections.Generic;
using System.Linq;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Account;

public class SubscriptionData
{
    public string ResourceName { get; }
    public bool IsUnlimited { get; }
    public int UsagesLeft { get; private set; }

    public SubscriptionData(string resourceName, bool isUnlimited, int usagesLeft)
    {
        ResourceName = resourceName;
        IsUnlimited = isUnlimited;
        UsagesLeft = usagesLeft;
    }

    /// <summary>
    /// Subtracts without clamping, so with 3 left, Use(5) leaves -2.
    /// </summary>
    public void Use(int count)
    {
        if (IsUnlimited) return;
        UsagesLeft -= count;
    }

    public bool CanUse(IEnumerable<IPurchasedElement> elements)
    {
        // Enumerates the elements to count them. An exact fit is allowed: 2 left and 2 elements
        // returns true.
        return IsUnlimited || UsagesLeft >= elements.Count();
    }

    public string? GetLimitMessage(int count)
    {
        if (IsUnlimited)
            return null;

        // A count of zero or less gives no message. For example, 3 with resource "icon" gives "3
        // icons limit will be spent".
        return count switch
        {
            > 1 => $"{count} {ResourceName}s limit will be spent",
            1 => $"1 {ResourceName} limit will be spent",
            _ => null
        };
    }

    public override string ToString()
    {
        return IsUnlimited ? $"Unlimited {ResourceName}s" : $"{UsagesLeft} {ResourceName}s downloads left";
    }
}
