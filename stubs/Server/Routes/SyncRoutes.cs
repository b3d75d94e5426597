// A stand-in for the vendor's servers (not their code): the icon-database sync that Velvotro.Sync's SyncManager reads.
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace Stubs.Server;

/// <summary>
/// Data/sync/revision_N.json is revision N's change list (create, update, delete). list.json is built
/// from those files: the last revision and, per revision, its counts, the size of its gzip file and its
/// URL, where the file is sent gzip-compressed. A test may serve fewer revisions through its own route,
/// POST /_stub/sync {"lastRevision": N} on the stand-in's port; 0 serves them all again.
/// </summary>
public static class SyncRoutes
{
    private const string Host = "desktop.vectorlib.example";
    private static int _lastRevision;

    public record Limit(int LastRevision);

    public static void MapSyncRoutes(this WebApplication app)
    {
        app.MapGet("/sync/4/list.json", () =>
        {
            var revisions = Revisions().Select(id =>
            {
                var changes = JsonNode.Parse(File.ReadAllText(RevisionFile(id)))!.AsArray();
                int Count(string action) => changes.Count(change => (string?)change!["action"] == action);
                return new
                {
                    id,
                    timestamp = new DateTimeOffset(File.GetLastWriteTimeUtc(RevisionFile(id))).ToUnixTimeSeconds(),
                    created = Count("create"),
                    updated = Count("update"),
                    deleted = Count("delete"),
                    bytesize = Gzip(id).Length,
                    url = $"https://{Host}/sync/4/revision_{id}.json.gz"
                };
            }).ToArray();
            return Results.Json(new { last_revision = revisions.Max(r => r.id), revisions });
        }).RequireHost(Host);

        app.MapGet("/sync/4/revision_{id:int}.json.gz", (int id) =>
            Revisions().Contains(id) ? Results.Bytes(Gzip(id), "application/gzip") : Results.NotFound()).RequireHost(Host);

        app.MapPost("/_stub/sync", (Limit limit) =>
        {
            _lastRevision = limit.LastRevision;
            return Results.Ok();
        }).RequireHost(StubHost.TestHosts);
    }

    private static string RevisionFile(int id) => StubHost.DataFile("sync", $"revision_{id}.json");

    private static IEnumerable<int> Revisions() => Directory.GetFiles(StubHost.DataFile("sync"), "revision_*.json")
        .Select(file => int.Parse(Path.GetFileNameWithoutExtension(file)["revision_".Length..]))
        .Where(id => _lastRevision == 0 || id <= _lastRevision)
        .Order();

    private static byte[] Gzip(int id)
    {
        using var output = new MemoryStream();
        using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            gzip.Write(File.ReadAllBytes(RevisionFile(id)));
        return output.ToArray();
    }
}
