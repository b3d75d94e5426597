// A stand-in for the vendor's servers (not their code): the app-update files, from Data/Updates/.
namespace Stubs.Server;

/// <summary>
/// Every channel folder (elrevo/setup, setup/beta, setup/dev) serves the same files: version.PLATFORM.json
/// is Data/Updates/version.json, and an installer (.exe, .deb, .pkg) is Data/Updates/installer.
/// </summary>
public static class UpdateRoutes
{
    public static void MapUpdateRoutes(this WebApplication app)
    {
        app.MapGet("/elrevo/{**path}", (string path) => Path.GetFileName(path) switch
        {
            var name when name.StartsWith("version.") && name.EndsWith(".json") => Results.File(StubHost.DataFile("Updates", "version.json"), "application/json"),
            var name when Path.GetExtension(name) is ".exe" or ".deb" or ".pkg" => Results.File(StubHost.DataFile("Updates", "installer"), "application/octet-stream", name),
            _ => Results.NotFound()
        }).RequireHost("updates-cdn.example");
    }
}
