// A stand-in for the vendor's servers (not their code): the app-update files, from Data/Updates/.
namespace Stubs.Server;

/// <summary>
/// Every channel folder (elrevo/setup, setup/beta, setup/dev) serves the same files: version.PLATFORM.json
/// is Data/Updates/version.json, and an installer (.exe, .deb, .pkg) is Data/Updates/installer. A test may
/// offer another version through its own route, POST /_stub/updates {"version": "..."} on the stand-in's
/// port; with {"version": null} the version file is not found.
/// </summary>
public static class UpdateRoutes
{
    private static UpdateOffer? _testOffer;

    public record UpdateOffer(string? Version);

    public static void MapUpdateRoutes(this WebApplication app)
    {
        app.MapGet("/elrevo/{**path}", (string path) => Path.GetFileName(path) switch
        {
            var name when name.StartsWith("version.") && name.EndsWith(".json") => _testOffer switch
            {
                null => Results.File(StubHost.DataFile("Updates", "version.json"), "application/json"),
                { Version: null } => Results.NotFound(),
                var offer => Results.Json(offer)
            },
            var name when Path.GetExtension(name) is ".exe" or ".deb" or ".pkg" => Results.File(StubHost.DataFile("Updates", "installer"), "application/octet-stream", name),
            _ => Results.NotFound()
        }).RequireHost("updates-cdn.example");

        app.MapPost("/_stub/updates", (UpdateOffer offer) =>
        {
            _testOffer = offer;
            return Results.Ok();
        }).RequireHost(StubHost.TestHosts);
    }
}
