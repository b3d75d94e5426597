/*
 * Throws an unhandled exception on TaskPipe and opens the About dialog. It then checks for the
 * exception's text in the log file and in the reports kept by the stub server, and for the
 * analytics events there.
 */
using System.Net.Http.Json;
using Avalonia.Headless.XUnit;
using Lunacy.Threading;
using NewElrevo.Utils;
using NewElrevo.ViewModels;
using Velvotro.Tests.Stubs;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;

namespace NewElrevo.Tests.NewElrevo;

public class ReportsTests
{
    private record Report(string Host, string Method, string Path, string Body);

    private static readonly Uri StandIn = new StubServerFixture().Address;

    /// <summary>
    /// Asks the stub server for every request it has recorded and matches on host and a piece of
    /// the body; the Guid in the message keeps earlier reports from matching.
    /// </summary>
    private static bool Reported(string host, string text) =>
        new HttpClient().GetFromJsonAsync<Report[]>(new Uri(StandIn, "_stub/reports")).Result!
            .Any(r => r.Host == host && r.Body.Contains(text));

    [AvaloniaFact]
    public void AnUnhandledExceptionIsLoggedToTheFileAndSentToTheWebhook_AnalyticsEventsReachTheStandIn()
    {
        var message = "Crash of the reports test " + Guid.NewGuid();
        TaskPipe.Run(() => throw new InvalidOperationException(message));

        // The file of the day the program started on.
        Assert.Contains(message, File.ReadAllText(ElrevoExceptionHandler.LogTarget.FilePath));
        // Sent before the handler returns: an unhandled exception ends the process right after.
        Assert.True(Reported("webhook.example", message));

        MainViewModel.Locator.AboutViewModel.OpenDialog();
        Assert.True(WaitUntil(() => Reported("analytics.example", "\"launch/elrevo/") && Reported("analytics.example", "\"open_about\"")));
    }
}
