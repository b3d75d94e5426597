using System.Net.Http.Headers;
using Lunacy.API.Client;
using Lunacy.Base;
using Lunacy.License;

namespace Lunacy.Services;

/// <summary>
/// Builds a request to the APIs: the program's key, the account's token and a body.
/// </summary>
public sealed class HttpRequestMessageBuilder(HttpMethod method, string url)
{
    private readonly HttpRequestMessage _request = new(method, url);

    public HttpRequestMessageBuilder AddApiKey()
    {
        _request.Headers.Add("Api-Key", ApiConfig.ApiKey);
        return this;
    }

    /// <summary>
    /// Adds the signed-in account's token; signed out, the request goes without.
    /// </summary>
    public HttpRequestMessageBuilder TryAddAuthorization()
    {
        if (IoC.Get<IAuthService>().Token is { } token)
            _request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return this;
    }

    public HttpRequestMessageBuilder AddContent(HttpContent content)
    {
        _request.Content = content;
        return this;
    }

    public HttpRequestMessage Build() => _request;
}
