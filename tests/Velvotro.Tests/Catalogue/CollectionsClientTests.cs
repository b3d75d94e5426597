using System.Net;
using Lunacy.DTO.Icons;
using Lunacy.Services;
using Lunacy.ViewModels;
using SkiaSharp;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Catalogue;

/// <summary>The collections client and the icon PNG downloads, against the stand-in.</summary>
[Collection(StubServerCollection.Name)]
public class CollectionsClientTests
{
    private const string Dot = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 10 10"><circle cx="5" cy="5" r="4"/></svg>""";

    private readonly IconsCollectionsClient _client = new();

    private static SKColor Centre(byte[] png)
    {
        using var bitmap = SKBitmap.Decode(png);
        return bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
    }

    [Fact]
    public async Task CollectionIsCreatedFilledRenamedEmptiedAndDeleted()
    {
        await CatalogueServices.SignedIn();
        var none = CancellationToken.None;

        var created = await _client.CreateCollection(new("Mine", "", false, false, [new(null, "ios-sun", null)]), none);
        var added = await _client.AddIcons(created.Id, [new("dot", null, Dot), new(null, "ios-sun", null)], none);
        var renamed = await _client.UpdateCollection(new(created.Id, "Weather"), none);
        var iconRenamed = await _client.UpdateIcon(new(created.Id, added[0].Id, "Dot", 0), none);
        var listed = (await _client.GetCollections(new(0, 0, null, false, false, 0, false, false), none)).Docs.Single(p => p.Id == created.Id);
        var removed = await _client.DeleteIcon(created.Id, "ios-sun", none);
        var left = await _client.GetCollection(new(created.Id, false, false, true, false), none);
        var deleted = await _client.DeleteCollection(created.Id, none);

        Assert.Equal(["ios-sun"], created.Icons.Select(p => p.Id));
        // The catalogue icon it held already is not added twice.
        Assert.Equal([(true, "dot")], added.Select(p => (p.IsUserSource, p.Name)));
        Assert.True(renamed && iconRenamed && removed && deleted);
        Assert.Equal(("Weather", 2), (listed.Name, listed.IconsTotal));
        Assert.Equal([(added[0].Id, "Dot")], left.Icons.Select(p => (p.Id, p.Name)));
        var gone = await Assert.ThrowsAsync<HttpRequestException>(() => _client.GetCollection(new(created.Id, false, false, true, false), none));
        Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
    }

    [Fact]
    public async Task PngIsAskedInTheColourWhoseAlphaIsAppliedHereUnlessMulticoloured()
    {
        CatalogueServices.Register();
        var square = new IconViewModel(new("ios_filled-square", "Square", "ios_filled", "free-icons", "Shapes", true, false));
        var colourSquare = new IconViewModel(new("color-square", "Square", "color", "free-icons", "Shapes", true, true));
        var halfRed = new SKColor(255, 0, 0, 128);

        var red = Centre(await square.DownloadPngAsync(64, halfRed, CancellationToken.None));
        var own = Centre(await colourSquare.DownloadPngAsync(32, halfRed, CancellationToken.None));

        Assert.Equal((255, 0, 0), (red.Red, red.Green, red.Blue));
        Assert.InRange(red.Alpha, 127, 129);
        // Its own colours, opaque.
        Assert.Equal(SKColor.Parse("#81C784"), own);
    }
}
