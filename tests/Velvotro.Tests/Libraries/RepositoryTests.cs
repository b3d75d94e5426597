/*
 * Exercises the icon repositories' persistence. Each test writes through one instance, disposes
 * it, and reopens the same files in a fresh instance to prove what was stored. Damaged files raise
 * DatabaseCorruptedException until RecoverDatabase runs. The user repository's collections are
 * checked across a reload after saves, renames and removals.
 */
using Velvotro.Core.Model;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Velvotro.Repository;

namespace Velvotro.Tests.Libraries;

public class RepositoryTests
{
    /// <summary>
    /// Both the writing and the reopening instance must name the three files the same way, so the
    /// second instance finds what the first saved.
    /// </summary>
    private static NewIconsRepository NewIconsRepository(string folder) =>
        new(Path.Combine(folder, "FullIconsIndex.ldb"), Path.Combine(folder, "FullIconsSearchIndex.ldb"), Path.Combine(folder, "FullIcons.ldb"));

    /// <summary>
    /// Sets every indexed field so that a reload can be compared field by field. svgS is optional,
    /// and leaving it null gives an icon with only the first SVG variant.
    /// </summary>
    private static Icon NewIcon(string id, string name, string svg, string? svgS = null) => new()
    {
        Id = id, Name = name, Platform = IconStyleType.Color, Category = "Animals", SubCategory = "Pets",
        Tags = ["pet", name], Popularity = 5, CreatedDate = new DateTime(2020, 5, 1), Svg = svg, SvgS = svgS
    };

    [Fact]
    public async Task IconsRevisionAndSvgSurviveSaveAndReload()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        using (var repo = NewIconsRepository(folder))
        {
            // Loading from an empty folder succeeds with no icons and revision 0, so missing files
            // mean an empty database rather than an error.
            await repo.LoadIconsIndex();
            Assert.Empty(repo.Icons);
            Assert.Equal(0, repo.GetRevision());

            repo.Add(NewIcon("1", "cat", "<svg>cat</svg>", "<svg>c</svg>"));
            repo.Add(NewIcon("2", "dog", "<svg>dög</svg>"));
            repo.SetRevision(3);
            // Both indexes are saved before the using block disposes the repository, and the
            // reload below reads them back.
            repo.SaveIconsIndex();
            repo.SaveIconsSearchIndex();
        }

        using var reloaded = NewIconsRepository(folder);
        await reloaded.LoadIconsIndex();

        Assert.Equal(3, reloaded.GetRevision());
        Assert.Equal(["Animals"], reloaded._data.Categories);
        var cat = reloaded.Icons[0];
        Assert.Equal(("1", "cat", IconStyleType.Color, "Animals", "Pets", 5, new DateTime(2020, 5, 1)),
            (cat.Id, cat.Name, cat.Platform, cat.Category, cat.SubCategory, cat.Popularity, cat.CreatedDate));
        Assert.Equal(["pet", "cat"], cat.Tags);
        // SVG text is not loaded with the index. GetIconString reads it on demand from the data
        // file, with true selecting Svg and false selecting SvgS.
        Assert.False(cat.IsSvgDataLoaded);
        Assert.Equal("<svg>cat</svg>", reloaded.GetIconString(cat, true));
        Assert.Equal("<svg>c</svg>", reloaded.GetIconString(cat, false));
        var dog = reloaded.GetIcon("2");
        // The ö checks that the stored bytes decode back to the same text through StreamReader's
        // default UTF-8.
        Assert.Equal("<svg>dög</svg>", new StreamReader(reloaded.GetIconStream(dog, false)).ReadToEnd());
        // An unknown id gives null rather than an exception.
        Assert.Null(reloaded.GetIcon("3"));
    }

    [Fact]
    public async Task DamagedFilesRaiseDatabaseCorruptedUntilRecovered()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        using (var repo = NewIconsRepository(folder))
        {
            repo.Add(NewIcon("1", "cat", "<svg>cat</svg>"));
            repo.SaveIconsIndex();
            repo.SaveIconsSearchIndex();
        }

        // Truncating only the data file leaves the index readable, so loading succeeds and the
        // damage shows only when an icon's SVG is read.
        File.WriteAllText(Path.Combine(folder, "FullIcons.ldb"), "<svg");
        using var truncated = NewIconsRepository(folder);
        await truncated.LoadIconsIndex();
        Assert.Throws<DatabaseCorruptedException>(() => truncated.GetIconString(truncated.Icons[0], true));
        truncated.Dispose();

        // A file that is not an index fails earlier, at LoadIconsIndex.
        File.WriteAllText(Path.Combine(folder, "FullIconsIndex.ldb"), "this is not an index");
        using var damaged = NewIconsRepository(folder);
        await Assert.ThrowsAsync<DatabaseCorruptedException>(damaged.LoadIconsIndex);

        // After recovery the index file is gone and loading yields an empty database, as the
        // asserts below show.
        damaged.RecoverDatabase();
        await damaged.LoadIconsIndex();
        Assert.Empty(damaged.Icons);
        Assert.False(File.Exists(Path.Combine(folder, "FullIconsIndex.ldb")));
    }

    [Fact]
    public async Task CollectionsWithTheirIconsSurviveSaveAndReload()
    {
        // NewUserRepository takes no paths, so the reloaded instance below reads the same default
        // storage.
        var repo = new NewUserRepository();
        await repo.LoadIconsIndex();
        var kept = new Collection { Id = "c1", Name = "Pets", Icons = [NewIcon("a", "cat", "<svg>cat</svg>"), NewIcon("b", "dog", "<svg>dog</svg>")] };
        // This collection has no Id. It is saved and then removed, and it must not appear after
        // the reload.
        var removed = new Collection { Name = "Local only" };
        repo.SaveCollection(kept);
        repo.SaveCollection(removed);
        // Saving again under the same Id replaces the stored collection, so the reload finds a
        // single collection under the new name.
        repo.SaveCollection(new Collection { Id = "c1", Name = "Pets renamed", Icons = kept.Icons });
        // Removing dog leaves cat as the only icon, and the reloaded cat keeps its Svg and
        // Platform.
        repo.RemoveIcon(kept, kept.Icons[1]);
        repo.RemoveCollection(removed);
        repo.SaveIconsIndex();

        var reloaded = new NewUserRepository();
        await reloaded.LoadIconsIndex();

        var collection = Assert.Single(reloaded.GetCollections());
        Assert.Equal(("c1", "Pets renamed"), (collection.Id, collection.Name));
        var icon = Assert.Single(collection.Icons);
        Assert.Equal(("a", "cat", "<svg>cat</svg>", IconStyleType.Color), (icon.Id, icon.Name, icon.Svg, icon.Platform));
    }
}
