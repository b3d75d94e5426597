/*
 * Immutable positional records describe a subscription document: its status, its permission and
 * state flags, an expiry value, and products that each carry a price amount, a quantity and
 * allowances.
 */
using System.Text.Json.Serialization;

namespace Velvotro.Auth;

/// <summary>
/// Record equality compares each listed value, but Products is an array, so it matches only the
/// same instance.
/// </summary>
public record Icons8SubscriptionDocument(
    string Id,
    string Source,
    string Status,
    string Type,
    string Period,
    bool AllowUpdateMembersLimit,
    bool AllowUpdateProducts,
    bool AllowUpdatePaymentMethod,
    bool AllowUnsubscribe,
    bool AllowPause,
    bool AllowResume,
    bool IsTrial,
    bool IsObsolete,
    bool IsSiteDefault,
    bool IsSetupFinished,
    bool IsGroup,
    bool IsGroupOwner,
    long ExpireAt,
    long? LimitsPeriodStartedAt,
    Icons8SubscriptionProduct[] Products
);

/// <summary>
/// Amount is a nested record and compares by value.
/// </summary>
public record Icons8SubscriptionProduct(
    string Alias,
    string Name,
    string Description,
    bool IsTrial,
    Icons8SubscriptionAmount Amount,
    bool IsObsolete,
    int Quantity,
    Icons8Allowance[] Allowances
);

/// <summary>
/// Currency is a free string; nothing here checks or converts it.
/// </summary>
public record Icons8SubscriptionAmount(
    double Value,
    string Currency
);
