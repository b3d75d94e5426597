using System.Net.Http.Json;
using Avalonia.Headless.XUnit;
using Lunacy.IO;
using Lunacy.Threading;
using NewElrevo.ViewModels;
using Velvotro.Tests.Stubs;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;

namespace NewElrevo.Tests.NewElrevo;

public class ReportsTests
{
    private record Report(string Host, string Method, string Path, string Body);

    private static readonly Uri StandIn = new StubServerFixture().Address;

    private static bool Reported(string host, string text) =>
        new HttpClient().GetFromJsonAsync<Report[]>(new Uri(StandIn, "_stub/reports")).Result!
            .Any(r => r.Host == host && r.Body.Contains(text));

    [AvaloniaFact]
    public void AnUnhandledExceptionIsLoggedToTheFileAndSentToTheWebhook_AnalyticsEventsReachTheStandIn()
    {
        var message = "Crash of the reports test " + Guid.NewGuid();
        TaskPipe.Run(() => throw new InvalidOperationException(message));

        var log = Path.Combine(PathsHelper.LogsDirectoryPath, $"log_{DateTime.Now:yyyy-MM-dd}.txt");
        Assert.Contains(message, File.ReadAllText(log));
        // Sent before the handler returns: an unhandled exception ends the process right after.
        Assert.True(Reported("webhook.example", message));

        MainViewModel.Locator.AboutViewModel.OpenDialog();
        Assert.True(WaitUntil(() => Reported("analytics.example", "\"launch/elrevo/") && Reported("analytics.example", "\"open_about\"")));
    }
}
