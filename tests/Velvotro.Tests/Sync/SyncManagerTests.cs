/*
 * Runs SyncManager against the stub sync server, whose served data is switched through a test-only
 * route before each run. The first run fills an empty repository to revision 1. The second moves
 * it to revision 2, which renames and re-tags 9001, drops 9002, adds 9005 and new categories, and
 * the result is checked after disposing and reopening the files.
 */
using System.Net.Http.Json;
using Velvotro.Icons.Common.Enums;
using Velvotro.Repository;
using Velvotro.Sync;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Sync;

/// <summary>Velvotro.Sync's SyncManager against the stand-in's sync server (stubs/Server/Data/sync).</summary>
[Collection(StubServerCollection.Name)]
public class SyncManagerTests(StubServerFixture server)
{
    /// <summary>
    /// Sends lastRevision to the stub's control route and fails the test on any non-success status.
    /// </summary>
    private async Task ServeRevisionsUpTo(int lastRevision)
    {
        using var client = new HttpClient();
        (await client.PostAsJsonAsync(new Uri(server.Address, "_stub/sync"), new { lastRevision })).EnsureSuccessStatusCode();
    }

    private static NewIconsRepository OpenRepository(string folder) =>
        new(Path.Combine(folder, "FullIconsIndex.ldb"), Path.Combine(folder, "FullIconsSearchIndex.ldb"), Path.Combine(folder, "FullIcons.ldb"));

    [Fact]
    public async Task RunFillsAnEmptyDatabaseThenAppliesTheNextRevisionAndKeepsIt()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        using var repo = OpenRepository(folder);

        await ServeRevisionsUpTo(1);
        await new SyncManager(repo).Run();

        Assert.Equal(1, repo.GetRevision());
        // Ids are compared in repository order here. After the reload they are sorted first, so no
        // order is relied on there.
        Assert.Equal(["9001", "9002", "9003", "9004"], repo.Icons.Select(icon => icon.Id));
        var cat = repo.GetIcon("9001");
        Assert.Equal(("cat", IconStyleType.Color, "Animals", "Pets", 50, new DateTime(2020, 9, 13, 12, 26, 40)),
            (cat.Name, cat.Platform, cat.Category, cat.SubCategory, cat.Popularity, cat.CreatedDate));
        Assert.Equal(["cat", "pet"], cat.Tags);
        Assert.StartsWith("<svg viewBox=\"0 0 48 48\"><path fill=\"#ff9800\"", cat.Svg);
        Assert.EndsWith("8 34z\"/></svg>", cat.SvgS);

        await ServeRevisionsUpTo(0);
        await new SyncManager(repo).Run();
        // Disposing before reopening makes the second run's changes come from the files rather
        // than from memory.
        repo.Dispose();

        using var reloaded = OpenRepository(folder);
        await reloaded.LoadIconsIndex();
        Assert.Equal(2, reloaded.GetRevision());
        Assert.Equal(["9001", "9003", "9004", "9005"], reloaded.Icons.Select(icon => icon.Id).Order());
        var kitty = reloaded.GetIcon("9001");
        // SvgSLength 0 shows that the update cleared 9001's second SVG variant while giving it a
        // new main Svg.
        Assert.Equal(("kitty", 80, 0), (kitty.Name, kitty.Popularity, kitty.IconIndex.SvgSLength));
        Assert.Equal(["cat", "pet", "kitten"], kitty.Tags);
        Assert.StartsWith("<svg viewBox=\"0 0 48 48\"><path fill=\"#9c27b0\"", kitty.Svg);
        Assert.Equal(["Animals", "Buildings", "Shapes", "Weather"], reloaded._data.Categories);
    }
}
