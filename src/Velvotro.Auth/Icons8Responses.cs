namespace Velvotro.Auth;

/// <summary>
/// Every answer of the account and billing APIs carries Success and Error; a non-empty Error means
/// the call failed.
/// </summary>
public record Icons8ResponseBase
{
    public bool Success { get; init; }

    public string? Error { get; init; }
}

public record Icons8AuthResponse : Icons8ResponseBase
{
    public string? Token { get; init; }

    public string? Id { get; init; }

    public string? Email { get; init; }
}

public record Icons8SubscriptionsResponse : Icons8ResponseBase
{
    public Icons8SubscriptionDocument[]? Docs { get; init; }
}

public record Icons8Allowance(
    string? Resource,
    string? AccountingType,
    bool IsUnlimited,
    int UsagesLeft
);

public record Icons8Credentials(string Email, string Password);
