// A stand-in for the vendor's servers (not their code): a test's switch that takes them off the network.
namespace Stubs.Server;

/// <summary>
/// After a test's own POST /_stub/offline {"offline": true} on the stand-in's port, every request to a
/// vendor's host has its connection dropped, as when the servers cannot be reached, until
/// {"offline": false}. A run stops the stand-in instead.
/// </summary>
public static class NetworkRoutes
{
    private static volatile bool _offline;

    public record Switch(bool Offline);

    public static void MapNetworkRoutes(this WebApplication app)
    {
        app.Use(async (context, next) =>
        {
            if (_offline && !StubHost.TestHosts.Contains(context.Request.Host.Host))
                context.Abort();
            else
                await next();
        });

        app.MapPost("/_stub/offline", (Switch body) =>
        {
            _offline = body.Offline;
            return Results.Ok();
        }).RequireHost(StubHost.TestHosts);
    }
}
