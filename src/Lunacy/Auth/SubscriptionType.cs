namespace Lunacy.Auth;

/// <summary>
/// The product a subscription or purchase is for; <see cref="Free"/> (the default) is none.
/// </summary>
public enum SubscriptionType
{
    Free,
    Icons,
    Photos,
    Illustrations,
    // Other names the program reads the same products under.
    VectorIcons = Icons,
    Icons8Icons = Icons,
    Icons8Photos = Photos
}
