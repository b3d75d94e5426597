// A stand-in for the vendor's servers (not their code): the billing of paid downloads, which answers unpaid.
using System.Collections.Concurrent;

namespace Stubs.Server;

/// <summary>
/// A download is charged (success=true) only for an id that a test recorded through its own route,
/// POST /_stub/purchases {"id": ...} on the stand-in's port; every other one is unpaid (success=false).
/// </summary>
public static class BillingRoutes
{
    private static readonly ConcurrentDictionary<string, bool> Purchases = new();

    public record Purchase(string? Id);

    public static void MapBillingRoutes(this WebApplication app)
    {
        app.MapPost("/api/resources/v1/{kind}/download", Charge).RequireHost("billing.example");
        app.MapPost("/billing/v1/resources/{kind}/download", Charge).RequireHost("api.example");

        app.MapPost("/_stub/purchases", (Purchase body) =>
        {
            Purchases[body.Id ?? ""] = true;
            return Results.Ok();
        }).RequireHost(StubHost.TestHosts);
    }

    /// <summary>Whether a test made the id paid.</summary>
    public static bool IsPaid(string id) => Purchases.ContainsKey(id);

    private static IResult Charge(string kind, Purchase body) => Results.Json(new { success = Purchases.ContainsKey(body.Id ?? "") });
}
