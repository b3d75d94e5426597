namespace Lunacy.Logging;

/// <summary>
/// What the program tells about itself with every hit; filled by the callback it gives.
/// </summary>
public sealed class GoogleAnalyticsParameters
{
    public string? ApplicationName { get; set; }

    public string? ApplicationId { get; set; }

    public string? ApplicationVersion { get; set; }

    public string? ApplicationInstallerId { get; set; }

    public string? ScreenResolution { get; set; }

    public int CustomMetric1 { get; set; }

    public int CustomMetric2 { get; set; }
}

/// <summary>
/// Sends every log entry as a Measurement Protocol hit (form POST) to the URL it is made with: an
/// error as an exception hit, anything else as an event (category: tag, action: status, label:
/// message). Sending never blocks the caller; a failed send is only written to the debug output,
/// as logging it would send again. <see cref="Dispose"/> waits a little for the hits still going.
/// </summary>
public sealed class GoogleAnalyticsLogTarget(string trackingId, string url, Action<GoogleAnalyticsParameters>? describe = null)
    : ILogTarget, IDisposable
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
    private readonly string _clientId = Guid.NewGuid().ToString();
    private readonly List<Task> _sending = [];

    public void Write(LogEntry entry)
    {
        var parameters = new GoogleAnalyticsParameters();
        describe?.Invoke(parameters);
        var hit = new Dictionary<string, string?>
        {
            ["v"] = "1",
            ["tid"] = trackingId,
            ["cid"] = _clientId,
            ["an"] = parameters.ApplicationName,
            ["aid"] = parameters.ApplicationId,
            ["av"] = parameters.ApplicationVersion,
            ["aiid"] = parameters.ApplicationInstallerId,
            ["sr"] = parameters.ScreenResolution,
            ["cm1"] = parameters.CustomMetric1.ToString(),
            ["cm2"] = parameters.CustomMetric2.ToString()
        };
        if (entry.Level == LogLevel.Error || entry.Exception is not null)
        {
            hit["t"] = "exception";
            hit["exd"] = Cut(entry.Exception?.GetType().Name + ": " + (entry.Exception?.Message ?? entry.Message), 150);
            hit["exf"] = "0";
        }
        else
        {
            hit["t"] = "event";
            hit["ec"] = string.IsNullOrWhiteSpace(entry.Tag) ? "App" : entry.Tag.Trim();
            hit["ea"] = entry.Status.ToString();
            hit["el"] = Cut(entry.Message, 500);
        }

        var task = Send(hit.Where(x => x.Value is not null).Select(x => new KeyValuePair<string, string>(x.Key, x.Value!)));
        lock (_sending)
        {
            _sending.RemoveAll(t => t.IsCompleted);
            _sending.Add(task);
        }
    }

    public void Dispose()
    {
        Task[] sending;
        lock (_sending)
            sending = _sending.ToArray();
        Task.WaitAll(sending, TimeSpan.FromSeconds(3));
    }

    private async Task Send(IEnumerable<KeyValuePair<string, string>> hit)
    {
        try
        {
            using var response = await Http.PostAsync(url, new FormUrlEncodedContent(hit));
        }
        catch (Exception e)
        {
            System.Diagnostics.Debug.WriteLine("Analytics hit not sent: " + e.Message);
        }
    }

    private static string Cut(string text, int length) => text.Length <= length ? text : text[..length];
}
