using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lunacy.Logging;

public sealed class MessageFact
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("value")]
    public string? Value { get; set; }
}

public sealed class MessageSection
{
    [JsonPropertyName("text")]
    public string? Text { get; set; }

    [JsonPropertyName("facts")]
    public List<MessageFact> Facts { get; set; } = [];
}

/// <summary>
/// A Teams message card: a title and summary, a colour bar and sections of text and facts.
/// </summary>
public sealed class MicrosoftTeamsPayload
{
    [JsonPropertyName("@type")]
    public string Type => "MessageCard";

    [JsonPropertyName("@context")]
    public string Context => "https://schema.org/extensions";

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("summary")]
    public string? Summary { get; set; }

    [JsonPropertyName("themeColor")]
    public string? ThemeColor { get; set; }

    [JsonPropertyName("sections")]
    public List<MessageSection> Sections { get; set; } = [];
}

/// <summary>
/// Posts a message card to a Teams incoming webhook. A failure is only logged, so a crash report
/// cannot raise another crash.
/// </summary>
public static class MicrosoftTeams
{
    private static readonly HttpClient Http = new();

    public static async Task Send(MicrosoftTeamsPayload payload, string url)
    {
        try
        {
            var json = JsonSerializer.Serialize(payload);
            using var response = await Http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
        }
        catch (Exception e)
        {
            Logger.Log(e.Message, LogStatus.Warning, "WebHook");
        }
    }
}
