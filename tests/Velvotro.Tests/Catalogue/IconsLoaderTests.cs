/*
 * Loads a category of icons portion by portion through IconsLoader from the stub server. It also
 * downloads PNGs of a single-colour icon and of a multicoloured one. The constructor registers the
 * catalogue services before every test, as the loader and icon view models take them from IoC.
 */
using Lunacy.ViewModels;
using SkiaSharp;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Catalogue;

/// <summary>Browsing the icon catalogue of the stand-in through the framework's loaders, and its PNG downloads.</summary>
[Collection(StubServerCollection.Name)]
public class IconsLoaderTests
{
    public IconsLoaderTests() => CatalogueServices.Register();

    private static string[] Titles(ILoaderElement element) => ((IconSubcategoryViewModel)element).Collection.Select(p => p.Title).ToArray();

    [Fact]
    public async Task CategoryIsLoadedPortionByPortionGroupedBySubcategory()
    {
        // With a portion size of two, the second fetch ends the load and leaves Offset at 4: two
        // fetches of two.
        var loader = new IconsLoader("ios", "free-icons", 2);

        var first = await loader.Fetch(CancellationToken.None);
        var complete = loader.IsLoadComplete;
        var second = await loader.Fetch(CancellationToken.None);

        Assert.False(complete);
        Assert.Equal(["Shapes"], first.Select(p => ((IconSubcategoryViewModel)p).Title));
        Assert.Equal(["Circle", "Square"], Titles(first[0]));
        // The portion ended inside "Shapes": it goes on untitled, then "Symbols" begins.
        Assert.Equal([null, "Symbols"], second.Select(p => ((IconSubcategoryViewModel)p).Title));
        Assert.Equal(["Star"], Titles(second[0]));
        Assert.True(loader.IsLoadComplete);
        Assert.Equal(4, loader.Offset);
        Assert.All(first.Concat(second).SelectMany(p => ((IconSubcategoryViewModel)p).Collection), p => Assert.Equal("ios", p.Platform));
    }

    private static SKColor Centre(byte[] png)
    {
        using var bitmap = SKBitmap.Decode(png);
        return bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
    }

    [Fact]
    public async Task PngIsAskedInTheColourWhoseAlphaIsAppliedHereUnlessMulticoloured()
    {
        var square = new IconViewModel(new("ios_filled-square", "Square", "ios_filled", "free-icons", "Shapes", true, false));
        var colourSquare = new IconViewModel(new("color-square", "Square", "color", "free-icons", "Shapes", true, true));
        // The alpha of 128 is expected back at 127 to 129 in the single-colour PNG's centre pixel.
        var halfRed = new SKColor(255, 0, 0, 128);

        var red = Centre(await square.DownloadPngAsync(64, halfRed, CancellationToken.None));
        // The colour-platform square comes back in its own opaque colour, not the asked red.
        var own = Centre(await colourSquare.DownloadPngAsync(32, halfRed, CancellationToken.None));

        Assert.Equal((255, 0, 0), (red.Red, red.Green, red.Blue));
        Assert.InRange(red.Alpha, 127, 129);
        // Its own colours, opaque.
        Assert.Equal(SKColor.Parse("#81C784"), own);
    }
}
