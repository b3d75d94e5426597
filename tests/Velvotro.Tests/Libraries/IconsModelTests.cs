/*
 * Checks the icon model: platform codes parse to a style with its export sizes, an Icon comes back
 * whole from a protobuf round trip, and Clone gives a copy with a new id.
 */
using ProtoBuf;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;

namespace Velvotro.Tests.Libraries;

public class IconsModelTests
{
    [Fact]
    public void PlatformCodeParsesToItsStyleAndGivesItsExportSizes()
    {
        var style = "ios_glyphs".ParsePlatformCode();

        Assert.Equal(IconStyleType.Glyphs, style);
        Assert.Equal(new[] { 30, 60, 90, 480 }, style.GetExportSizes());
        // Parsing is case-sensitive: the upper-case code is not a known key.
        Assert.Throws<KeyNotFoundException>(() => "IOS_GLYPHS".ParsePlatformCode());
        // Elrevo asks for the user's own icons by PurchasedVelvotro; an uploaded one is FreeCustom.
        Assert.Equal(IconStyleType.FreeCustom, IconStyleType.PurchasedVelvotro);
    }

    [Fact]
    public void IconSurvivesAProtobufRoundTrip()
    {
        var icon = new Icon { Id = "42", Name = "home", Platform = IconStyleType.Color, Category = "Buildings", Tags = ["house"], Popularity = 7, Svg = "<svg/>" };
        using var stream = new MemoryStream();

        Serializer.Serialize(stream, icon);
        stream.Position = 0;
        var copy = Serializer.Deserialize<Icon>(stream);

        Assert.Equal(("42", "home", IconStyleType.Color, "Buildings", 7, "<svg/>"), (copy.Id, copy.Name, copy.Platform, copy.Category, copy.Popularity, copy.Svg));
        Assert.Equal(["house"], copy.Tags);
        // An Svg set before serialising counts as loaded in the copy.
        Assert.True(copy.IsSvgDataLoaded);
    }

    [Fact]
    public void ACloneForACollectionTakesTheNewIdAndLeavesTheCataloguesIcon()
    {
        var icon = new Icon { Id = "42", Name = "home", Platform = IconStyleType.Color };

        var clone = icon.Clone("c1");

        // The catalogue's icon keeps its id; only the clone takes the new one.
        Assert.Equal(("42", "c1", "home", IconStyleType.Color), (icon.Id, clone.Id, clone.Name, clone.Platform));
    }
}
