using Lunacy.Common.Messages;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.ViewModels.Subscriptions;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Catalogue;

/// <summary>Browsing and searching the icon catalogue of the stand-in through the framework's loaders.</summary>
[Collection(StubServerCollection.Name)]
public class IconsLoaderTests
{
    private sealed class Navigation : IconNavigationBaseViewModel;

    private sealed class Icons(Navigation navigation) : LoaderBaseViewModel(navigation, new ElrevoSubscriptionsViewModel(), true);

    public IconsLoaderTests() => CatalogueServices.Register();

    private static string[] Titles(ILoaderElement element) => ((IconSubcategoryViewModel)element).Collection.Select(p => p.Title).ToArray();

    [Fact]
    public async Task CategoryIsLoadedPortionByPortionGroupedBySubcategory()
    {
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

    [Fact]
    public async Task ChosenCategoryFillsTheListAndASearchThatFindsNothingSaysSo()
    {
        var navigation = new Navigation();
        var icons = new Icons(navigation);
        async Task Updated(Action change)
        {
            var updated = new TaskCompletionSource<LoaderEventArgs>();
            navigation.Updated += (_, args) => updated.TrySetResult(args);
            change();
            await (await updated.Task.WaitAsync(TimeSpan.FromSeconds(20))).ResetCompletedTask;
        }

        Assert.True(await navigation.Init());
        await Updated(() => Messenger.Default.Send(new IconsNavigationMessage("ios", "arrows")));
        var found = icons.Collection.ToArray();
        await Updated(() => navigation.SearchText = "no such icon");

        Assert.DoesNotContain(navigation.Platforms, p => IconPlatformViewModel.IgnoredPlatformCodes[1..].Contains(p.Code));
        Assert.Equal(("ios", "arrows"), (navigation.SelectedPlatform.Code, navigation.SelectedCategory.Code));
        Assert.Equal(["Directional", "Circular"], found.Select(p => ((IconSubcategoryViewModel)p).Title));
        Assert.Empty(icons.Collection);
        Assert.Equal(AssetStatus.EmptySearchResults, icons.Status);
        Assert.IsType<IconsSearchLoader>(icons.CurrentLoader);
    }
}
