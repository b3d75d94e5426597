/*
 * Follows the same flow as the Facebook variant, but for GitHub. It starts the listener, opens the
 * authorization URL in the browser and awaits the request values, then returns their code after
 * the window is reactivated.
 */
using System;
using Lunacy.Base;
using System.Threading.Tasks;

namespace Velvotro.Auth
{
    public class GitHubAuth : SocialAuthBase
    {
        public async Task<string> Launch(Action windowActivateAction)
        {
            StartHttpListener();
  
            await IoC.Get<ILaunchService>().OpenUrlAsync(authorizationRequest);
  
            var values = await WaitForRequest();
  
            // This is a null-conditional call, so passing null skips window reactivation but still
            // returns the extracted code.
            windowActivateAction?.Invoke();
  
            return ExtractCode(values);
        }

        const string redirectUri = "https://api.provider.example/auth/v1/socials-callback";
        const string state = @"{""type"":""github"",""client"":""appWindows""}";

        const string clientId = "YOUR_GITHUB_CLIENT_ID";

        const string authorizationRequest =
            $"https://github.com/login/oauth/authorize" +
            $"?client_id={clientId}" +
            "&scope=user" +
            $"&state={state}" +
            $"&redirect_uri={redirectUri}";
    }
}
