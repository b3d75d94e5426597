using Lunacy.Base;
using Lunacy.Logging;
using Velvotro.Auth;

namespace Lunacy.License;

/// <summary>
/// Signs in through Velvotro.Auth's account client and keeps the account through <see cref="IAuthSettingsService"/>,
/// taken from the container when none is given.
/// </summary>
public class AuthService : IAuthService
{
    private readonly Icons8AuthClient _client = new();
    private IAuthSettingsService? _settings;
    private Action? _bringToFront;

    public AuthService()
    {
    }

    public AuthService(IAuthSettingsService settings) => _settings = settings;

    private IAuthSettingsService Settings => _settings ??= IoC.Get<IAuthSettingsService>();

    public Icons8AuthResponse? Auth { get; private set; }

    public bool IsLoggedIn => Auth != null;

    public string? Token => Auth?.Token;

    public event EventHandler<AuthArgs>? AuthChanged;

    /// <summary>
    /// The kept token is checked with the account server; when that fails (refused or offline) this
    /// run starts signed out, and the token stays kept for the next one.
    /// </summary>
    public async Task Initialize(Action? bringToFront = null)
    {
        _bringToFront = bringToFront ?? _bringToFront;
        if (IsLoggedIn || await Settings.GetAuth() is not { Token: { } token })
            return;
        try
        {
            await TryRefresh(token);
        }
        catch (Exception e)
        {
            Logger.Log("Kept sign-in: " + e.Message, LogStatus.Warning, "Auth");
        }
    }

    public async Task<Icons8AuthResponse> Login(string email, string password)
        => await SignIn(await _client.Login(email, password));

    public async Task<Icons8AuthResponse> Register(string email, string password, bool allowedEmailPromo)
        => await SignIn(await _client.Register(email, password, allowedEmailPromo, false));

    /// <summary>
    /// The user data the server answers with may carry no token; the given one is kept then.
    /// </summary>
    public async Task<Icons8AuthResponse> TryRefresh(string token)
    {
        var auth = await _client.Refresh(token);
        return await SignIn(auth with { Token = auth.Token ?? token });
    }

    public void Logout()
    {
        Auth = null;
        Settings.SetAuth(null);
        AuthChanged?.Invoke(this, new AuthArgs());
    }

    public Task<Icons8SubscriptionsResponse> GetSubscriptions()
        => Token is { } token ? _client.GetSubscriptions(token) : Task.FromResult(new Icons8SubscriptionsResponse { Docs = [] });

    public Task<Icons8AuthResponse> AuthorizeWithGitHub() => SocialLogin("github", new GitHubAuth().Launch);

    public Task<Icons8AuthResponse> AuthorizeWithGoogle() => SocialLogin("google", new GoogleAuth().Launch);

    public Task<Icons8AuthResponse> AuthorizeWithMicrosoft() => SocialLogin("microsoft", new MicrosoftAuth().Launch);

    public Task<Icons8AuthResponse> AuthorizeWithFacebook() => SocialLogin("facebook", new FacebookAuth().Launch);

    public Task<Icons8AuthResponse> AuthorizeWithApple() => SocialLogin("apple", new AppleAuth().Launch);

    /// <summary>
    /// The provider's page opens in the browser and hands its code back; an account the provider
    /// gave no e-mail for can't be named here, and the client refuses it.
    /// </summary>
    private async Task<Icons8AuthResponse> SocialLogin(string social, Func<Action?, Task<string?>> launch)
    {
        var code = await launch(_bringToFront) ?? throw new Exception("The sign-in was not completed");
        return await SignIn(await _client.SocialLogin(social, code, null));
    }

    private async Task<Icons8AuthResponse> SignIn(Icons8AuthResponse auth)
    {
        Auth = auth;
        await Settings.SetAuth(auth);
        AuthChanged?.Invoke(this, new AuthArgs());
        return auth;
    }
}
