using Velvotro.Auth;

namespace Lunacy.License;

/// <summary>
/// The signed-in account. A failed sign-in throws and leaves the account as it was.
/// </summary>
public interface IAuthService
{
    bool IsLoggedIn { get; }

    /// <summary>
    /// The signed-in account, or null.
    /// </summary>
    Icons8AuthResponse? Auth { get; }

    string? Token { get; }

    /// <summary>
    /// Raised after every sign-in and sign-out.
    /// </summary>
    event EventHandler<AuthArgs> AuthChanged;

    /// <summary>
    /// Signs the kept account in again. <paramref name="bringToFront"/> brings the program's window
    /// forward when a social sign-in returns from the browser.
    /// </summary>
    Task Initialize(Action? bringToFront = null);

    Task<Icons8AuthResponse> Login(string email, string password);

    Task<Icons8AuthResponse> Register(string email, string password, bool allowedEmailPromo);

    /// <summary>
    /// Signs in with a token of the account.
    /// </summary>
    Task<Icons8AuthResponse> TryRefresh(string token);

    void Logout();

    /// <summary>
    /// The account's subscriptions; none when signed out.
    /// </summary>
    Task<Icons8SubscriptionsResponse> GetSubscriptions();

    Task<Icons8AuthResponse> AuthorizeWithGitHub();

    Task<Icons8AuthResponse> AuthorizeWithGoogle();

    Task<Icons8AuthResponse> AuthorizeWithMicrosoft();

    Task<Icons8AuthResponse> AuthorizeWithFacebook();

    Task<Icons8AuthResponse> AuthorizeWithApple();
}

public sealed class AuthArgs : EventArgs;

/// <summary>
/// Keeps the signed-in account between runs.
/// </summary>
public interface IAuthSettingsService
{
    Task<Icons8AuthResponse> GetAuth();

    Task SetAuth(Icons8AuthResponse auth);
}
