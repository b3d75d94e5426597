// A stand-in for the vendor's servers (not their code): analytics and crash webhooks, which accept and record.
using System.Collections.Concurrent;

namespace Stubs.Server;

/// <summary>
/// Every request to these hosts is recorded in memory; GET /_stub/reports on the stand-in's port lists them.
/// </summary>
public static class ReportRoutes
{
    private static readonly ConcurrentQueue<Report> Reports = new();

    public record Report(string Host, string Method, string Path, string Body);

    public static void MapReportRoutes(this WebApplication app)
    {
        app.Map("/{**path}", async (HttpRequest request) =>
        {
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            Reports.Enqueue(new Report(request.Host.Host, request.Method, request.Path + request.QueryString, body));
            return Results.Text("1");
        }).RequireHost("analytics.example", "vendor.example", "webhook.example", "teams-webhook.example", "webhook.vendor.example");

        app.MapGet("/_stub/reports", () => Reports.ToArray()).RequireHost(StubHost.TestHosts);
    }
}
