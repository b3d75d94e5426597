/*
 * Runs the Microsoft sign-in flow. It starts the shared local listener from the base class, opens
 * the Microsoft authorization page through the launch service, and waits for the redirect request
 * to reach that listener. It then reactivates the app window and returns the authorization code
 * taken from the request's query string.
 */
using Lunacy.Base;
using Lunacy.Logging;

namespace Velvotro.Auth;

public class MicrosoftAuth : SocialAuthBase
{
    private const string state = "{\"type\":\"microsoft\",\"client\":\"appWindows\"}";
    private const string redirectUri = "https://api-icons.velvotro.com/auth/v1/socials-callback";
    private const string scope = "https://graph.microsoft.com/user.read";
    private const string clientId = "YOUR_CLIENT_ID";
    private const string authorizationRequest = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize" +
                                                $"?client_id={clientId}" +
                                                $"&response_type=code&scope={scope}" +
                                                $"&state={state}" +
                                                $"&redirect_uri={redirectUri}" +
                                                "&response_mode=query";

    /// <summary>
    /// Starting the listener before opening the URL means an early callback is not missed. Returns
    /// null when the query carries an error or no code. A TimeoutException after one minute
    /// propagates, and in that case the window action is never invoked.
    /// </summary>
    public async Task<string?> Launch(Action windowActivateAction)
    {
        StartHttpListener();

        await IoC.Get<ILaunchService>().OpenUrlAsync(authorizationRequest);

        var responseParameters = await WaitForRequest();

        windowActivateAction?.Invoke();

        return ExtractCode(responseParameters) ?? null;
    }
}
