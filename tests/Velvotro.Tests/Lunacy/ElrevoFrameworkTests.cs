/*
 * Tests a last-in-first-out scheduler and the crash-report webhook sender. The webhook test reads
 * back what the stub server recorded through its test-only reports route, to check the JSON card
 * built from the payload object.
 */
using System.Text.Json.Nodes;
using Lunacy.Logging;
using Lunacy.Threading;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Lunacy;

/// <summary>
/// The framework parts that the WPF program (Elrevo) uses and NewElrevo does not.
/// </summary>
[Collection(StubServerCollection.Name)]
public class ElrevoFrameworkTests(StubServerFixture stub)
{
    [Fact]
    public void LifoSchedulerRunsTheLastAddedFirstAndGoesOnAfterAFailure()
    {
        var scheduler = new LifoPriorityScheduler(ThreadPriority.Normal);
        var started = new ManualResetEventSlim();
        var gate = new ManualResetEventSlim();
        var order = new List<int>();
        var done = new CountdownEvent(3);
        // The first action blocks on gate so that the next four queue up behind it. Waiting on
        // started confirms it is running before they are added, otherwise one of them could be
        // picked first.
        scheduler.AddAction(() => { started.Set(); gate.Wait(); });
        Assert.True(started.Wait(TimeSpan.FromSeconds(10)));

        scheduler.AddAction(() => { lock (order) order.Add(1); done.Signal(); });
        // This action throws between items 1 and 2. The scheduler must carry on, so done still
        // reaches zero.
        scheduler.AddAction(() => throw new InvalidDataException("broken SVG"));
        scheduler.AddAction(() => { lock (order) order.Add(2); done.Signal(); });
        scheduler.AddAction(() => { lock (order) order.Add(3); done.Signal(); });
        gate.Set();

        Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
        // Queued as 1, throw, 2, 3 and run newest first, the order is 3, 2, then the throwing
        // action, then 1.
        Assert.Equal([3, 2, 1], order);
    }

    [Fact]
    public async Task CrashReportCardReachesTheWebhook()
    {
        var payload = new MicrosoftTeamsPayload { Title = "Index was outside the bounds", Summary = "Exception", ThemeColor = "FF8888" };
        var facts = new MessageSection();
        facts.Facts.Add(new MessageFact { Name = "App", Value = "9.6.8.0, 12s" });
        payload.Sections.Add(facts);
        payload.Sections.Add(new MessageSection { Text = "    at Elrevo.IconsApp" });

        // The fixture's proxy sends this post to the stub server, which records its path and body.
        await MicrosoftTeams.Send(payload, "https://webhook.example/IncomingWebhook/crash-test");

        using var http = new HttpClient();
        var reports = JsonNode.Parse(await http.GetStringAsync(new Uri(stub.Address, "_stub/reports")))!.AsArray();
        // Picks the report whose path contains this test's marker, so reports from other tests
        // sharing the server don't interfere.
        var card = JsonNode.Parse((string)reports.Single(r => ((string)r!["path"]!).Contains("crash-test"))!["body"]!)!;
        Assert.Equal("MessageCard", (string?)card["@type"]);
        Assert.Equal("Index was outside the bounds", (string?)card["title"]);
        Assert.Equal("App", (string?)card["sections"]![0]!["facts"]![0]!["name"]);
        Assert.Equal("    at Elrevo.IconsApp", (string?)card["sections"]![1]!["text"]);
    }
}
