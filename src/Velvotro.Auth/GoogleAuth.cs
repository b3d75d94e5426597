/*
 * Drives Google sign-in through the shared base flow: listener, browser launch, awaited request
 * values, window reactivation and code extraction.
 */
using System;
using Lunacy.Base;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Velvotro.Auth
{
    public class GoogleAuth : SocialAuthBase
    {
        public async Task<string> Launch(Action windowActivateAction)
        {
            StartHttpListener();
  
            await IoC.Get<ILaunchService>().OpenUrlAsync(authorizationRequest);
  
            NameValueCollection values = await WaitForRequest();
  
            windowActivateAction?.Invoke();
  
            return ExtractCode(values);
        }

        const string clientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";
        const string redirectUri = "https://api.provider.example/auth/v1/socials-callback";
        const string state = "{\"type\":\"google\",\"client\":\"appWindows\"}";

        /// <summary>
        /// Requests response_type=code with access_type=offline. The state JSON and redirect target
        /// match the other providers except for the type field, and all parts are concatenated
        /// without escaping.
        /// </summary>
        const string authorizationRequest =
            $"https://accounts.google.com/o/oauth2/v2/auth" +
            $"?response_type=code" +
            $"&scope=profile email" +
            $"&access_type=offline" +
            $"&client_id={clientId}" +
            $"&state={state}" +
            $"&redirect_uri={redirectUri}";
    }
}
