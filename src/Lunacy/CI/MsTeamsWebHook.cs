using System.Text;
using System.Text.Json.Nodes;
using Lunacy.Logging;

namespace Lunacy.CI.DTO;

/// <summary>
/// Posts a report card (title, text and a list of facts) to a Teams incoming webhook. A failure
/// is only logged, so a crash report cannot raise another crash. It returns once the card is
/// sent, as the crash handlers call it just before the process ends.
/// </summary>
public static class MsTeamsWebHook
{
    private static readonly HttpClient Http = new();

    public static void Send(string url, string title, string text, (string Name, string Value)[] facts)
    {
        try
        {
            var card = new JsonObject
            {
                ["@type"] = "MessageCard",
                ["@context"] = "https://schema.org/extensions",
                ["summary"] = title,
                ["title"] = title,
                ["text"] = text,
                ["sections"] = new JsonArray(new JsonObject
                {
                    ["facts"] = new JsonArray(facts.Select(f => (JsonNode)new JsonObject { ["name"] = f.Name, ["value"] = f.Value }).ToArray())
                })
            };
            using var response = Http.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(card.ToJsonString(), Encoding.UTF8, "application/json") });
        }
        catch (Exception e)
        {
            Logger.Log(e.Message, LogStatus.Warning, "WebHook");
        }
    }
}
