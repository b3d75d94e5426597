using Lunacy.Base;
using Lunacy.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

namespace Velvotro.Auth;

/// <summary>
/// Every call uses a new HttpClient with a 10-second timeout per request. Failures surface as
/// exceptions.
/// </summary>
public class Icons8AuthClient
{
    public const string AuthBaseUrl = "https://api-icons.velvotro.com/auth/v2";

    public const string UserBaseUrl = "https://api-icons.velvotro.com/user/v2";

    /// <summary>
    /// Authenticates user with the specified email and password.
    /// </summary>
    /// <exception cref="Exception">Authentication failed for some reason, see exception message for details.</exception>
    public async Task<Icons8AuthResponse> Login(string email, string password)
    {
        using HttpClient client = new();
        client.Timeout = TimeSpan.FromSeconds(10D);
        using var response = await client.PostAsJsonAsync($"{AuthBaseUrl}/login",
            new
            {
                email,
                password
            });

        return await HandleResponse(response);
    }

    /// <summary>
    /// Authenticates (and registers if it's a new user) using Social account.
    /// </summary>
    /// <exception cref="Exception">Authentication failed for some reason, see exception message for details.</exception>
    public async Task<Icons8AuthResponse> SocialLogin(string social, string code,
        Func<Task<Icons8Credentials>> requestLoginPasswordFunc)
    {
        using HttpClient client = new();
        client.Timeout = TimeSpan.FromSeconds(10D);
        using var response = await client.PostAsJsonAsync($"{AuthBaseUrl}/login/{social}",
            new
            {
                token = code,
                client = "appWindows",
                isExternalAuthor = false
            });

        // The body is read directly rather than through HandleResponse, because an unsuccessful
        // result here is not an error. It leads to the credential prompt.
        var auth = await response.Content.ReadFromJsonAsync<Icons8AuthResponse>();

        if (auth == null)
        {
            throw new Exception("Null response");
        }

        if (auth.Success)
        {
            return auth;
        }

        // The callback is only needed when the first attempt fails.
        if(requestLoginPasswordFunc == null)
        {
            throw new Exception("Request Login Password Function is null");
        }

        var login = await requestLoginPasswordFunc();

        // The retry sends the token returned by the first call, not the original code, together
        // with the entered credentials. The same client is reused.
        using var retryResponse = await client.PostAsJsonAsync($"{AuthBaseUrl}/login/{social}",
            new
            {
                token = auth.Token,
                client = "appWindows",
                isExternalAuthor = false,
                email = login.Email,
                password = login.Password
            });

        return await HandleResponse(retryResponse);
    }

    /// <summary>
    /// Registers a user with the specified data.
    /// </summary>
    /// <exception cref="Exception">Registration failed for some reason, see exception message for details.</exception>
    public async Task<Icons8AuthResponse> Register(string email, string password, bool subscribe, bool isExternalAuthor)
    {
        using HttpClient client = new();
        client.Timeout = TimeSpan.FromSeconds(10D);
        using var response = await client.PostAsJsonAsync($"{AuthBaseUrl}/register",
            new { email, password, subscribe, isExternalAuthor });

        return await HandleResponse(response);
    }

    /// <summary>
    /// Uses the specified JWT token to request user data.
    /// </summary>
    /// <exception cref="Exception">Request failed for some reason, see exception message for details.</exception>
    public async Task<Icons8AuthResponse> Refresh(string token)
    {
        using HttpClient client = new();
        client.Timeout = TimeSpan.FromSeconds(10D);
        // The token goes in the Bearer header. The reply is parsed like a login response.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await client.GetAsync(UserBaseUrl);

        return await HandleResponse(response);
    }

    /// <summary>
    /// Gets personal information about subscriptions.
    /// </summary>
    /// <exception cref="Exception">Request failed for some reason, see exception message for details.</exception>
    /// <param name="token">Velvotro account token.</param>
    public async Task<Icons8SubscriptionsResponse> GetSubscriptions(string token)
    {
        using HttpClient client = new();
        client.Timeout = TimeSpan.FromSeconds(10D);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await client.GetAsync($"{UserBaseUrl}/subscriptions");

        var subscriptions = await response.Content.ReadFromJsonAsync<Icons8SubscriptionsResponse>();

        if (subscriptions == null)
        {
            throw new Exception("Null response");
        }
        // Error text is checked before the status code, so the server's message takes precedence
        // over a generic HTTP failure.
        if (!string.IsNullOrWhiteSpace(subscriptions.Error))
        {
            throw new Exception(subscriptions?.Error ?? "Null response");
        }

        response.EnsureSuccessStatusCode();
        return subscriptions;
    }

    /// <summary>
    /// Requests password recovery for the specified email address.
    /// </summary>
    /// <exception cref="Exception">Operation failed for some reason, see exception message for details.</exception>
    public async Task RecoverPassword(string email)
    {
        using HttpClient client = new();
        client.Timeout = TimeSpan.FromSeconds(10D);
        using var response = await client.PostAsJsonAsync($"{AuthBaseUrl}/recoverPassword",
            new
            {
                email,
            });

        // Here the status is checked before the body, so an HTTP failure throws
        // HttpRequestException without reading any error text.
        response.EnsureSuccessStatusCode();
        var auth = await response.Content.ReadFromJsonAsync<Icons8ResponseBase>();

        if (auth == null)
        {
            throw new Exception("Null response");
        }
        if (!string.IsNullOrWhiteSpace(auth.Error))
        {
            throw new Exception(auth?.Error ?? "Null response");
        }
    }

    /// <summary>
    /// Reads the body even on a failing status so the server's Error becomes the exception message.
    /// Only when Error is blank does EnsureSuccessStatusCode decide. A body that is not JSON throws
    /// while reading.
    /// </summary>
    private static async Task<Icons8AuthResponse> HandleResponse(HttpResponseMessage response)
    {
        var auth = await response.Content.ReadFromJsonAsync<Icons8AuthResponse>();

        if (auth == null)
        {
            throw new Exception("Null response");
        }
        if (!string.IsNullOrWhiteSpace(auth.Error))
        {
            throw new Exception(auth?.Error ?? "Null response");
        }

        response.EnsureSuccessStatusCode();
        return auth;
    }
}
