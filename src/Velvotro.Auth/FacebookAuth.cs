/*
 * Runs a Facebook sign-in through the base class. It starts the listener, opens a fixed
 * authorization URL via the launch service, awaits the request values, reactivates the caller's
 * window and returns the extracted code.
 */
using System;
using Lunacy.Base;
using System.Threading.Tasks;

namespace Velvotro.Auth
{
    public class FacebookAuth : SocialAuthBase
    {
        public async Task<string> Launch(Action windowActivateAction)
        {
            // The listener starts before the browser opens, so it is already running when
            // WaitForRequest awaits the values.
            StartHttpListener();
  
            await IoC.Get<ILaunchService>().OpenUrlAsync(authorizationRequest);
  
            var values = await WaitForRequest();
  
            windowActivateAction?.Invoke();
  
            return ExtractCode(values);
        }

        const string redirectUri = "https://api.provider.example/auth/v1/socials-callback";
        const string state = @"{""type"":""microsoft"",""client"":""appWindows""}";

        const string clientId = "YOUR_FACEBOOK_CLIENT_ID";

        const string authorizationRequest =
            $"https://www.facebook.com/v6.0/dialog/oauth" +
            $"?client_id={clientId}" +
            "&scope=email" +
            "&display=popup" +
            "&response_type=code" +
            $"&state={state}" +
            $"&redirect_uri={redirectUri}";
    }
}
