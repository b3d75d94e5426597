/*
 * Declares sign-in to a server named by an endpoint string. The password, anonymous and
 * single-sign-on logins each take that endpoint and return a DedicatedLoginResponse, whereas
 * Refresh takes no endpoint and returns an AuthResponse.
 */
using Lunacy.DTO;
using Lunacy.DTO.Dedicated;

namespace Lunacy.License;

/// <summary>
/// Sign-in to a company's own (dedicated) server instead of the public account service.
/// </summary>
public interface IDedicatedAuthService
{
    bool IsLoggedIn { get; }

    bool IsConnectedAndLoggedIn { get; }

    string Token { get; }

    DedicatedSettings Auth { get; }

    /// <summary>
    /// LoggedOut carries plain EventArgs, while AuthChanged carries DedicatedAuthArgs.
    /// </summary>
    event EventHandler LoggedOut;

    event EventHandler<DedicatedAuthArgs> AuthChanged;

    Task<DedicatedLoginResponse> Login(string endpoint, string email, string password, string newPassword, string appVersion, ApplicationType appType);

    Task<DedicatedLoginResponse> LoginAnonymous(string endpoint);

    Task<DedicatedLoginResponse> LoginViaSso(string endpoint, string ssoToken, string appVersion, ApplicationType appType);

    Task<AuthResponse> Refresh(string appVersion, ApplicationType appType);

    void Logout();

    Task<DedicatedPingInfo> PingServer(string endpoint);

    string ValidateEndpoint(string source);

    Task<string> GetSsoUrl(string endpoint);
}
