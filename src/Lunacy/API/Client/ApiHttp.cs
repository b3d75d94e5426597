namespace Lunacy.API.Client;

/// <summary>
/// The HTTP client the framework's API calls share. A request sent through <see cref="SendAsync"/>
/// waits <see cref="TimeoutOption"/> when it sets one, else 30 seconds; one sent through
/// <see cref="Client"/> itself waits the client's 100 seconds, which no option exceeds.
/// </summary>
public static class ApiHttp
{
    public static readonly HttpRequestOptionsKey<TimeSpan> TimeoutOption = new("Lunacy.Timeout");

    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

    public static HttpClient Client { get; private set; } = new();

    public static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token,
        HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(request.Options.TryGetValue(TimeoutOption, out var time) ? time : DefaultTimeout);
        return await Client.SendAsync(request, completionOption, timeout.Token);
    }

    /// <summary>
    /// A new client with new connections, for when the old ones may have gone stale (after sleep).
    /// </summary>
    internal static void Renew() => Client = new HttpClient();
}
