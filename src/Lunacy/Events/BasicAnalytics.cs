using System.Text;
using System.Text.Json.Nodes;
using Lunacy.Logging;

namespace Lunacy.Events;

/// <summary>
/// What is known about the user when an event is sent; filled by the callback the program gives.
/// </summary>
public sealed class AnalyticsView
{
    public string? UserId { get; set; }

    public bool HasLicense { get; set; }
}

/// <summary>
/// Sends usage events as JSON, one POST each, to the URL it is made with. Sending never blocks or
/// breaks the caller: a failure is only logged.
/// </summary>
public class BasicAnalytics(string url, string clientId, string appVariant, string appVersion, string osName, bool isDebug, Action<AnalyticsView>? describe = null)
{
    private static readonly HttpClient Http = new();

    public static BasicAnalytics Default { get; set; }

    public void Custom(string name) => Send("custom", name);

    public void Login(string method) => Send("login", method);

    public void SignUp(string method) => Send("sign_up", method);

    public void OpenURL(string link) => Send("open_url", link);

    public void Launch(string appName, string path) => Send("launch", path, appName);

    public void Exception(Exception exception) => Send("exception", exception.GetType().Name + ": " + exception.Message);

    private void Send(string type, string value, string? appName = null)
    {
        try
        {
            var view = new AnalyticsView();
            describe?.Invoke(view);
            var body = new JsonObject
            {
                ["client_id"] = clientId,
                ["event"] = type,
                ["value"] = value,
                ["app"] = appName,
                ["variant"] = appVariant,
                ["version"] = appVersion,
                ["os"] = osName,
                ["debug"] = isDebug,
                ["user_id"] = view.UserId,
                ["has_license"] = view.HasLicense,
                ["time"] = DateTime.UtcNow.ToString("O")
            };
            _ = PostAsync(body.ToJsonString());
        }
        catch (Exception e)
        {
            Logger.Log(e, "Analytics");
        }
    }

    private async Task PostAsync(string json)
    {
        try
        {
            using var response = await Http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
        }
        catch (Exception e)
        {
            Logger.Log(e.Message, LogStatus.Warning, "Analytics");
        }
    }
}
