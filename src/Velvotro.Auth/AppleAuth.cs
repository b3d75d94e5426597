using Lunacy.Base;

namespace Velvotro.Auth;

/// <summary>
/// Sign in with Apple, the same browser code flow as the other providers.
/// </summary>
public class AppleAuth : SocialAuthBase
{
    private const string clientId = "YOUR_APPLE_CLIENT_ID";
    private const string redirectUri = "https://api-icons.velvotro.com/auth/v1/socials-callback";
    private const string state = "{\"type\":\"apple\",\"client\":\"appWindows\"}";
    private const string authorizationRequest = "https://appleid.apple.com/auth/authorize" +
                                                "?response_type=code&response_mode=query" +
                                                $"&client_id={clientId}" +
                                                $"&state={state}" +
                                                $"&redirect_uri={redirectUri}";

    /// <summary>
    /// Returns the code from the browser's redirect, or null when the response has none.
    /// </summary>
    public async Task<string?> Launch(Action windowActivateAction)
    {
        // The listener starts before the browser opens, so the response cannot arrive before
        // anything listens.
        StartHttpListener();

        await IoC.Get<ILaunchService>().OpenUrlAsync(authorizationRequest);

        var responseParameters = await WaitForRequest();

        // Brings the app window back to the front after the browser step; a null action is
        // skipped.
        windowActivateAction?.Invoke();

        return ExtractCode(responseParameters);
    }
}
