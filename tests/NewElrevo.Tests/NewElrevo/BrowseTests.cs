/*
 * Drives browsing of the icons, illustrations and photos sections. Most steps go through the
 * shared workspace view model; where a view does the work, they go through a headless MainWindow
 * with synthetic mouse input, against data served by the test server. Helpers open a section and
 * wait for its loader, set search text through the navigator, read group or item titles from a
 * loader's collection, and switch the server's offline mode. All tests share one program instance.
 * Dispose therefore closes the windows it opened, turns the server back online, resets both
 * colours and calls Restore, and tests that change a setting put it back in finally blocks.
 */
using System.Net.Http.Json;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Lunacy.Abstract;
using Lunacy.Base;
using Lunacy.IO;
using Lunacy.ViewModels;
using NewElrevo.Controls.ColorPicker;
using NewElrevo.Controls.SelectionBoxControl;
using NewElrevo.Settings;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Assets;
using NewElrevo.Views;
using SkiaSharp;
using Velvotro.Tests.Stubs;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;
using Cmd = NewElrevo.Commands.Commands;

namespace NewElrevo.Tests.NewElrevo;

/// <summary>
/// Browsing, searching, Quick Look and colour, through the program's workspace as its ServiceLocator
/// joins it and, where the job is a view's, through its window, against the stand-in.
/// </summary>
public class BrowseTests : IDisposable
{
    /// <summary>
    /// Every MainWindow a test shows is kept here, so Dispose can close it even when an assertion
    /// failed partway through.
    /// </summary>
    private readonly List<Window> _windows = [];

    /// <summary>The tests share the program: each leaves it online, in its first colours and as it starts.</summary>
    public void Dispose()
    {
        _windows.ForEach(p => p.Close());
        // Turns the server's offline mode off in case a test stopped before doing so itself.
        Offline(false);
        var colors = Workspace.IconsAsset.ColorInspectorViewModel;
        // ResetCommand takes the colour to reset as its parameter, so it is called once for the
        // icon colour and once for the background.
        colors.ResetCommand.Execute(colors.IconsColor);
        colors.ResetCommand.Execute(colors.Background);
        Restore();
    }

    private static WorkspaceViewModel Workspace => MainViewModel.Locator.WorkspaceViewModel;

    private static object Notice => MainViewModel.Locator.Notification.Content;

    /// <summary>Opens the section, as its tab does, once its choices are loaded.</summary>
    private static T Open<T>(T asset) where T : IWorkspaceAsset
    {
        // Setting SelectedAsset is what a tab click does. The assertion fails the test if the
        // loader does not activate within WaitUntil's limit.
        Workspace.SelectedAsset = asset;
        Assert.True(WaitUntil(() => asset.LoaderModel.IsActivated));
        return asset;
    }

    /// <summary>The search text of the open section, as its search box sets it.</summary>
    private static void Search(string text) => ((WorkspaceNavigatorViewModel)Workspace.WorkspaceNavigator).SearchText = text;

    /// <summary>
    /// Titles of the top-level subcategory groups in a loader's collection. Items of other types
    /// are skipped, so a section without groups gives an empty array.
    /// </summary>
    private static string[] Groups(LoaderBaseViewModel model) => model.Collection.OfType<IconSubcategoryViewModel>().Select(p => p.Title).ToArray();

    private static string[] Titles(LoaderBaseViewModel model) =>
        model.Collection.Select(p => p switch { IllustrationViewModel i => i.Title, PhotoViewModel i => i.Title, IconViewModel i => i.Title, _ => null }).ToArray();

    private static void Offline(bool offline)
    {
        using var http = new HttpClient();
        // Posts the flag to the server's _stub/offline route. EnsureSuccessStatusCode throws on a
        // failed request, so a test cannot go on while the server is still in the other mode.
        http.PostAsJsonAsync(new Uri(new StubServerFixture().Address, "_stub/offline"), new { offline }).GetAwaiter().GetResult().EnsureSuccessStatusCode();
    }

    /// <summary>A click (or a double click) of the mouse in the middle of the control.</summary>
    private static void Click(Window window, Control control, Point? at = null, int clicks = 1)
    {
        // The point defaults to the control's centre and is translated into window coordinates,
        // because headless mouse events take window points. TranslatePoint gives null when the
        // control is not in that window, and .Value then throws.
        var point = control.TranslatePoint(at ?? new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        // With clicks set to 2, two press-and-release pairs at the same point make a double click.
        for (var i = 0; i < clicks; i++)
        {
            window.MouseDown(point, MouseButton.Left);
            window.MouseUp(point, MouseButton.Left);
        }
        WaitUntil(() => true);
    }

    private MainWindow ShowWindow()
    {
        var window = new MainWindow();
        _windows.Add(window);
        window.Show();
        // The news splash comes first (once the start's news is in); its close button leads to the workspace.
        Assert.True(WaitUntil(() =>
        {
            // The close command is called on every poll through ?., so a splash that appears late
            // is still closed, and nothing happens while there is none. The wait ends once news
            // data is loaded and a TabStrip is visible.
            MainViewModel.Locator.SplashScreen.Content?.CloseCommand.Execute(null);
            return IoC.Get<INewsService>().Data != null && window.GetVisualDescendants().OfType<TabStrip>().Any(p => p.IsEffectivelyVisible);
        }));
        return window;
    }

    [AvaloniaFact]
    public void IconsAreBrowsedByStyleAndCategoryPagedOnScrollAndSearchedInAnIconsStyle()
    {
        var window = ShowWindow();
        var icons = Open(Workspace.IconsAsset).Icons.Model;
        var navigation = icons.Navigation;
        // Choosing ios reloads the categories. Count > 1 waits for entries beyond Categories[0],
        // the All entry that is clicked further down.
        navigation.Platforms.First(p => p.Code == "ios").ClickCommand.Execute(null);
        Assert.True(WaitUntil(() => navigation.SelectedPlatform.Code == "ios" && navigation.Categories.Count > 1));
        // The stand-in's retired styles are left out.
        Assert.DoesNotContain(navigation.Platforms, p => IconPlatformViewModel.IgnoredPlatformCodes[1..].Contains(p.Code));
        navigation.Categories.First(p => p.Code == "arrows").ClickCommand.Execute(null);
        Assert.True(WaitUntil(() => Groups(icons).SequenceEqual(["Directional", "Circular"]) && navigation.Header == "Arrows"));

        // "All" lists the style's categories five at a time; the next come when the grid is scrolled to its end.
        navigation.Categories[0].ClickCommand.Execute(null);
        // Five groups with no reset load running means the first page is in. IsResetLoading keeps
        // the count from being read while the list is still being replaced.
        Assert.True(WaitUntil(() => Groups(icons).Length == 5 && !icons.IsResetLoading));
        // The first visible SelectionBoxControl is the grid. Its ScrollViewer is scrolled directly
        // instead of through wheel events.
        window.GetVisualDescendants().OfType<SelectionBoxControl>().First(p => p.IsEffectivelyVisible).GetVisualDescendants().OfType<ScrollViewer>().First().ScrollToEnd();
        Assert.True(WaitUntil(() => Groups(icons).SequenceEqual(["Free Icons", "Arrows", "Weather", "Media", "Files", "Travel"])));
        // After the second page the loader reports loading complete, so these six groups are the
        // whole list for the style.
        Assert.True(icons.CurrentLoader.IsLoadComplete);

        navigation.Platforms.First(p => p.Code == "all").ClickCommand.Execute(null);
        Assert.True(WaitUntil(() => navigation.SelectedPlatform.Code == "all" && !icons.IsResetLoading));
        Search("star");
        // Both the header count and the collection size are waited for, because the header and the
        // items arrive separately.
        Assert.True(WaitUntil(() => navigation.Header == "4 'star' icons found" && icons.Collection.Count == 4));
        // A rectangle dragged from below the gap between two icons selects what it covers once released:
        // up over the right one, then over the left one alone.
        TreeViewItem[] shown = [];
        // Visible icon items sorted by X position. The assignment inside the lambda keeps the last
        // result, so the array can be used once the wait sees exactly four.
        Assert.True(WaitUntil(() => (shown = window.GetVisualDescendants().OfType<TreeViewItem>().Where(p => p.DataContext is IconViewModel && p.IsEffectivelyVisible)
            .OrderBy(p => p.TranslatePoint(default, window)!.Value.X).ToArray()).Length == 4));
        Point At(Control item, double x, double y) => item.TranslatePoint(new Point(x, y), window)!.Value;
        // The second and third items from the left are the pair on either side of the gap.
        var (left, right) = (shown[1], shown[2]);
        // X is the midpoint between the left item's right edge and the right item's left edge; Y
        // is 20 pixels below the left item's bottom. For example, edges at 100 and 120 give X =
        // 110.
        var gap = new Point((At(left, left.Bounds.Width, 0).X + At(right, 0, 0).X) / 2, At(left, 0, left.Bounds.Height + 20).Y);
        // The press is 10 pixels below the gap point, so it lands on empty space. The moves go up
        // to the gap, over the right item, then back to the left one, where the button is
        // released.
        window.MouseDown(gap + new Point(0, 10), MouseButton.Left);
        foreach (var point in new[] { gap, At(right, 20, 20), At(left, 20, 20) })
            window.MouseMove(point);
        window.MouseUp(At(left, 20, 20), MouseButton.Left);
        // Only the left item is selected: what counts is the rectangle when it is released, not
        // every item it passed over.
        Assert.Equal([left.DataContext], Workspace.WorkspaceSelector.Collection);
        // Cleared so that the next step's selection holds only the ios_filled icon.
        Workspace.WorkspaceSelector.Collection.Clear();
        // A right click selects the icon; "Search in This Style" searches its style.
        Workspace.WorkspaceSelector.Collection.Add(icons.Collection.OfType<IconViewModel>().First(p => p.Platform == "ios_filled"));
        // The command gets the selected icon itself. It switches the navigation to that icon's
        // platform and keeps the current search text.
        Cmd.OpenIconPlatform.Execute(Workspace.WorkspaceSelector.Collection[0]);
        // The header (the count) and the list come in two answers.
        Assert.True(WaitUntil(() => navigation.Header == "1 'star' icons found" && !icons.IsResetLoading));
        Assert.Equal("ios_filled", navigation.SelectedPlatform.Code);
        Assert.Equal(["ios_filled-star"], icons.Collection.OfType<IconViewModel>().Select(p => p.Id));
    }

    [AvaloniaFact]
    public void SearchCountsWhatItFoundInTheHeaderAndSaysWhenItFoundNothing()
    {
        var window = ShowWindow();
        // The search box is found by its Watermark. Setting its Text reaches the open section the
        // same way typing would.
        var box = window.GetVisualDescendants().OfType<TextBox>().First(p => p.Watermark == "Search");
        var icons = Open(Workspace.IconsAsset).Icons.Model;
        icons.Navigation.Platforms.First(p => p.Code == "all").ClickCommand.Execute(null);
        Assert.True(WaitUntil(() => icons.Navigation.SelectedPlatform.Code == "all" && !icons.IsResetLoading));
        box.Text = "arrow";
        // Notice == null also confirms that no not-found message is left from an earlier state.
        Assert.True(WaitUntil(() => icons.Navigation.Header == "6 'arrow' icons found" && icons.Collection.Count == 6 && Notice == null));
        box.Text = "no such icon";
        Assert.True(WaitUntil(() => Notice is ContentNotFoundNotificationMessage));
        // The message breaks its line with Environment.NewLine, so the expected string is built
        // the same way and holds on any platform.
        Assert.Equal($"No icons found for{Environment.NewLine}'no such icon'", ((ContentNotFoundNotificationMessage)Notice).Text);

        // Each section keeps its own search text; the box shows the open section's.
        var illustrations = Open(Workspace.IllustrationsAsset).Illustrations.Model;
        // Style and category are set on the navigation model directly. The wait then checks that
        // the box was emptied for this section.
        illustrations.Navigation.SelectedStyle = illustrations.Navigation.Styles.First(p => p.Code == "flat");
        illustrations.Navigation.SelectedCategory = illustrations.Navigation.Categories.First(p => p.Code == "business");
        Assert.True(WaitUntil(() => string.IsNullOrEmpty(box.Text)));
        box.Text = "office";
        Assert.True(WaitUntil(() => illustrations.Navigation.Header == "1 'office' illustrations found" && Titles(illustrations).SequenceEqual(["City Office"])));
        // Clears the illustrations search, so its text does not carry over into later tests that
        // share the program.
        Search(null);

        var photos = Open(Workspace.PhotosAsset).Photos.Model;
        // Photos are limited to the photo type before searching, so only that type's results are
        // counted.
        photos.Navigation.SelectedType = photos.Navigation.Types.First(p => p.Code == "photo");
        box.Text = "sun";
        Assert.True(WaitUntil(() => photos.Navigation.Header == "1 'sun' photos found" && Titles(photos).SequenceEqual(["Beach Sunset"])));
        box.Text = "moon";
        // The pattern with var text holds only when the notice is the not-found message and its
        // text begins with the photos wording.
        Assert.True(WaitUntil(() => Notice is ContentNotFoundNotificationMessage { Text: var text } && text.StartsWith("No photos found")));
    }

    [AvaloniaFact]
    public void OfflineTheWorkspaceSaysSoAndTryAgainLoadsOnceTheServersAreBack()
    {
        // No window is shown here; this test works on the view models alone.
        var illustrations = Open(Workspace.IllustrationsAsset).Illustrations.Model;
        var navigation = illustrations.Navigation;
        navigation.SelectedStyle = navigation.Styles.First(p => p.Code == "flat");
        navigation.SelectedCategory = navigation.Categories.First(p => p.Code == "business");
        Assert.True(WaitUntil(() => Titles(illustrations).SequenceEqual(["City Office"])));
        // Offline mode is switched on only after a first successful load. The search that follows
        // then fails, and the collection is left empty.
        Offline(true);
        Search("office");
        Assert.True(WaitUntil(() => Notice is ServerOfflineNotificationMessage));
        Assert.Empty(illustrations.Collection);
        // Still offline: trying again says so again.
        Cmd.RetryLoad.Execute(null);
        // Loading must have stopped and the status must read offline with no cached items: the
        // state a retry reaches while the server stays down.
        Assert.True(WaitUntil(() => !illustrations.Loading.IsBlocked && illustrations.Status == AssetStatus.OfflineNoItemsCache));
        Offline(false);

        // Back online, a retry loads the search result again and the offline notice is cleared.
        Cmd.RetryLoad.Execute(null);
        Assert.True(WaitUntil(() => Titles(illustrations).SequenceEqual(["City Office"]) && Notice == null));
        // The header is waited for separately, because it can update after the items.
        Assert.True(WaitUntil(() => navigation.Header == "1 'office' illustrations found"));
    }

    [AvaloniaFact]
    public void IllustrationsAreBrowsedByStyleAndCategoryAndPhotosByTypeAndOrder()
    {
        var window = ShowWindow();
        // Finds the visible ComboBox whose ItemsSource is this very list (compared by reference),
        // so choices go through the control as a user's would. First throws if no such box shows.
        ComboBox TopBarChoice(object items) => window.GetVisualDescendants().OfType<ComboBox>().First(p => p.IsEffectivelyVisible && p.ItemsSource == items);
        // The side bar's categories and types are ListBoxes, matched the same way.
        ListBox SideBarChoice(object items) => window.GetVisualDescendants().OfType<ListBox>().First(p => p.IsEffectivelyVisible && p.ItemsSource == items);
        var illustrations = Open(Workspace.IllustrationsAsset).Illustrations.Model;
        var navigation = illustrations.Navigation;
        // Waits until the styles ComboBox is in the visual tree before TopBarChoice looks for it,
        // because First would throw otherwise.
        Assert.True(WaitUntil(() => window.GetVisualDescendants().OfType<ComboBox>().Any(p => p.IsEffectivelyVisible && p.ItemsSource == navigation.Styles)));
        TopBarChoice(navigation.Styles).SelectedItem = navigation.Styles.First(p => p.Code == "outline");
        SideBarChoice(navigation.Categories).SelectedItem = navigation.Categories.First(p => p.Code == "nature");
        Assert.True(WaitUntil(() => Titles(illustrations).SequenceEqual(["Lonely Tree"]) && navigation.Header == "Nature"));
        SideBarChoice(navigation.Categories).SelectedItem = navigation.Categories.First(p => p.Code == "business");
        Assert.True(WaitUntil(() => Titles(illustrations).SequenceEqual(["Growth Chart"]) && navigation.Header == "Business"));

        var photos = Open(Workspace.PhotosAsset).Photos.Model;
        Assert.True(WaitUntil(() => window.GetVisualDescendants().OfType<ComboBox>().Any(p => p.IsEffectivelyVisible && p.ItemsSource == photos.Navigation.Orders)));
        SideBarChoice(photos.Navigation.Types).SelectedItem = photos.Navigation.Types.First(p => p.Code == "photo");
        TopBarChoice(photos.Navigation.Orders).SelectedItem = photos.Navigation.Orders.First(p => p.Code == "latest");
        // The latest and oldest orders give the same two photos in opposite sequences. This shows
        // that the chosen order reaches the loaded list.
        Assert.True(WaitUntil(() => Titles(photos).SequenceEqual(["Beach Sunset", "Forest Path"]) && photos.Navigation.Header == "Photo"));
        TopBarChoice(photos.Navigation.Orders).SelectedItem = photos.Navigation.Orders.First(p => p.Code == "oldest");
        Assert.True(WaitUntil(() => Titles(photos).SequenceEqual(["Forest Path", "Beach Sunset"])));
        SideBarChoice(photos.Navigation.Types).SelectedItem = photos.Navigation.Types.First(p => p.Code == "model");
        Assert.True(WaitUntil(() => Titles(photos).SequenceEqual(["Studio Portrait"]) && photos.Navigation.Header == "Model"));
    }

    [AvaloniaFact]
    public void QuickLookShowsTheIconIllustrationOrPhotoDoubleClicked()
    {
        var window = ShowWindow();
        // The same steps run for each of the three sections. The icons section's first item is a
        // group, so its first child is used instead.
        foreach (var asset in new IWorkspaceAsset[] { Workspace.IconsAsset, Workspace.IllustrationsAsset, Workspace.PhotosAsset })
        {
            Open(asset);
            Assert.True(WaitUntil(() => asset.LoaderModel.Collection.Count > 0 && !asset.LoaderModel.IsResetLoading));
            var element = asset.LoaderModel.Collection[0] is IconSubcategoryViewModel group ? group.Collection[0] : asset.LoaderModel.Collection[0];
            TreeViewItem Item() => window.GetVisualDescendants().OfType<TreeViewItem>().FirstOrDefault(p => p.DataContext == element && p.IsEffectivelyVisible);
            // dynamic reads Preview, and below Title, from whichever item type this is. The double
            // click waits until the item shows and has its preview.
            Assert.True(WaitUntil(() => Item() != null && ((dynamic)element).Preview != null));
            Click(window, Item(), clicks: 2);

            var dialog = Assert.IsType<AssetPreviewViewModel>(MainViewModel.Locator.Dialog.Content);
            Assert.True(WaitUntil(() => !dialog.Loading.IsBlocked && dialog.Preview.Data != null));
            Assert.Equal(((dynamic)element).Title, dialog.Preview.Title);
            // An icon's preview holds the icon view model itself; illustrations and photos hold a
            // loaded Bitmap.
            Assert.True(element is IconViewModel ? dialog.Preview.Data == element : dialog.Preview.Data is Avalonia.Media.Imaging.Bitmap);
            // Closed before the next section, so the dialog checked after the next double click is
            // that section's own.
            MainViewModel.Locator.CloseDialogCommand.Execute(null);
        }
    }

    [AvaloniaFact]
    public void ColoursChosenInTheTopBarRecolourTheIconsAndAreKeptWithThePalette()
    {
        var icons = Open(Workspace.IconsAsset).Icons.Model;
        var colors = Workspace.IconsAsset.ColorInspectorViewModel;
        var settings = IoC.Get<ISettingsService>();
        var window = ShowWindow();
        // First visible control of a type, optionally filtered. First throws when none matches,
        // which fails the test at that step.
        T Part<T>(Func<T, bool> which = null) where T : Control =>
            window.GetVisualDescendants().OfType<T>().First(p => p.IsEffectivelyVisible && (which == null || which(p)));
        // Buttons are told apart by their bound command and, when one is given, by their
        // CommandParameter compared by reference.
        Button Button(ICommand command, object parameter = null) =>
            Part<Button>(p => p.Command == command && (parameter == null || p.CommandParameter == parameter));
        // True when every icon in every group has the colour. A collection with no groups also
        // counts as true.
        bool IconsIn(SKColor color) => icons.Collection.OfType<IconSubcategoryViewModel>().SelectMany(p => p.Collection).All(p => p.Color == color);
        Assert.True(WaitUntil(() => icons.Collection.Count > 0 && window.GetVisualDescendants().OfType<SelectorColorView>().Any(p => p.IsEffectivelyVisible)));

        // The icon colour's swatch opens the picker; the hex box, the canvas and the hue slider change the colour.
        Click(window, Button(colors.OpenCommand, colors.IconsColor));
        Assert.Equal(colors.IconsColor, MainViewModel.Locator.Popup.Content);
        var hex = Part<ColorTextBox>();
        hex.Text = "123456";
        // Enter is raised as a KeyDown routed event on the hex box, which applies the typed text.
        hex.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
        Assert.True(WaitUntil(() => IconsIn(new SKColor(0x12, 0x34, 0x56))));
        // The setting is stored as #aarrggbb with full alpha, so 123456 is kept as #ff123456.
        Assert.Equal("#ff123456", settings.Get(ElrevoSettings.Workspace).IconColor);
        var canvas = Part<ColorCanvas>();
        // Its square of saturation (across) and value (up) stands in its middle: the top right is the
        // brightest. It takes clicks once it is drawn, as its colours are worked out in the background.
        Assert.True(WaitUntil(() => canvas.GetVisualDescendants().OfType<Rectangle>().Any(p => p.Name == "PART_SpectrumRectangle" && p.Fill != null)));
        // X = (W + H) / 2 - 2 is the right edge of a square as tall as the canvas and centred in
        // it: the centre W/2 plus half a side H/2. For example, 300 by 200 gives x = 248 and y =
        // 2, near that square's top right.
        Click(window, canvas, new Point((canvas.Bounds.Width + canvas.Bounds.Height) / 2 - 2, 2));
        // ToHsv reports saturation and value from 0 to 100. Above 90 on both means the click
        // landed near the brightest corner.
        bool Bright() { colors.IconsColor.Value.ToHsv(out _, out var saturation, out var value); return saturation > 90 && value > 90; }
        Assert.True(WaitUntil(() => Bright() && IconsIn(colors.IconsColor.Value)));
        var hue = colors.IconsColor.Value;
        // A click near the start of the hue slider. The check is only that the colour changed and
        // that the icons follow it.
        Click(window, Part<ColorSpectrumSlider>(), new Point(2, 8));
        Assert.True(WaitUntil(() => colors.IconsColor.Value != hue && IconsIn(colors.IconsColor.Value)));

        // Closing keeps the new colour at the head of the palette.
        var chosen = colors.IconsColor.Value;
        Click(window, Button(colors.CloseCommand));
        Assert.Null(MainViewModel.Locator.Popup.Content);
        // Both the palette's first entry and the saved palette are checked, so the new colour
        // heads the list in memory and in the settings.
        Assert.Equal(chosen, colors.ColorCollection[0]);
        Assert.Equal(colors.ColorCollection.ToHexStrings(), settings.Get(ElrevoSettings.Workspace).Palette);

        // The background's swatch: a palette colour, then reset; the swap button exchanges the two.
        Click(window, Button(colors.OpenCommand, colors.Background));
        // Palette swatches are the Borders whose DataContext is an SKColor, in palette order;
        // ElementAt(3) is the fourth, matching ColorCollection[3].
        Click(window, Part<ColorPalette>().GetVisualDescendants().OfType<Border>().Where(p => p.DataContext is SKColor).ElementAt(3));
        Assert.Equal(colors.ColorCollection[3], colors.Background.Value);
        Click(window, Button(colors.ResetCommand, colors.Background));
        Assert.Equal(colors.Background.DefaultColor, colors.Background.Value);
        Click(window, Button(colors.CloseCommand));
        var (background, icon) = (colors.Background.Value, colors.IconsColor.Value);
        Click(window, Button(colors.SwapColorsCommand));
        // Tuple comparison: after the swap, the background holds the former icon colour and the
        // icon colour holds the former background.
        Assert.Equal((icon, background), (colors.Background.Value, colors.IconsColor.Value));
        Assert.True(WaitUntil(() => IconsIn(background)));
        // The icon colour setting follows the swap. SKColor.ToString gives the same #aarrggbb form
        // that is stored.
        Assert.Equal(background.ToString(), settings.Get(ElrevoSettings.Workspace).IconColor);
    }

    [AvaloniaFact]
    public void TheSimplifiedSvgToggleReloadsTheIconsWithTheSvgItAsksFor()
    {
        var icons = Open(Workspace.IconsAsset).Icons.Model;
        Assert.True(WaitUntil(() => icons.Collection.Count > 0 && !icons.IsResetLoading));
        // The first setting, put back in finally, so later tests see icons as they were.
        var simplified = MainViewModel.Locator.IsSimplifiesSVG;
        string FirstSvg()
        {
            // LoadSource's task is polled until complete, and its stream is then read whole as
            // text.
            var load = icons.Collection.OfType<IconSubcategoryViewModel>().First().Collection[0].LoadSource(CancellationToken.None);
            Assert.True(WaitUntil(() => load.IsCompleted));
            return new StreamReader(load.Result).ReadToEnd();
        }

        try
        {
            // Switches to the other value, then back again, so both directions are checked and the
            // program ends in its first state.
            foreach (var simplify in new[] { !simplified, simplified })
            {
                var before = icons.Collection.ToArray();
                MainViewModel.Locator.ChangeSimplifiedSVGCommand.Execute(simplify);
                // The same count with no item in common shows the collection was rebuilt with new
                // view models instead of being kept.
                Assert.True(WaitUntil(() => icons.Collection.Count == before.Length && !icons.Collection.Intersect(before).Any() && !icons.IsResetLoading));
                Assert.Equal(simplify, IconViewModel.IsSimplified);
                // The unsimplified SVG contains a <title> element; the simplified one does not.
                Assert.Equal(!simplify, FirstSvg().Contains("<title>"));
            }
        }
        finally
        {
            MainViewModel.Locator.IsSimplifiesSVG = simplified;
        }
    }

    [AvaloniaFact]
    public void TheTabAndThePanelWidthAreKeptAcrossARestart()
    {
        // Photos is opened before the window, so Photos is the saved page when the settings are
        // written.
        Open(Workspace.PhotosAsset);
        var window = ShowWindow();
        var column = window.Get<Grid>("ViewGrid").ColumnDefinitions[0];
        var splitter = window.Get<GridSplitter>("GridSplitter");
        // The splitter must be visible and the column's MinWidth set to 180 before the starting
        // width is read.
        Assert.True(WaitUntil(() => splitter.IsEffectivelyVisible && column.MinWidth == 180));
        var width = column.ActualWidth;

        // Dragging the splitter; then the program exits, which writes the settings file.
        var from = splitter.TranslatePoint(new Point(2, 100), window)!.Value;
        window.MouseDown(from, MouseButton.Left);
        window.MouseMove(from + new Point(30, 0));
        window.MouseMove(from + new Point(60, 0));
        window.MouseUp(from + new Point(60, 0), MouseButton.Left);
        // The width grows by the 60 pixel drag but is capped at 400. For example, 250 becomes 310
        // and 360 becomes 400.
        Assert.True(WaitUntil(() => Math.Abs(column.ActualWidth - Math.Min(width + 60, 400)) < 1));
        window.Close();
        ((LocalSettingsStorage)IoC.Get<ILocalSettingsStorage>()).Flush();

        // The next start reads it: the same tab, the same width.
        var next = new SettingsService(new LocalSettingsStorage());
        // A new SettingsService over a new LocalSettingsStorage reads only what Flush wrote, as a
        // restart would.
        Assert.Equal("Photos", next.Get(ElrevoSettings.Pages).Page);
        // The saved width must match the live column to within half a pixel.
        Assert.Equal(column.ActualWidth, next.Get(ElrevoSettings.Panels).WidthLayersPanel, 0.5);
        // A new MainWindow in the same program plays the restart. Its first column must come up at
        // the kept width, to within one pixel.
        var restarted = ShowWindow();
        Assert.True(WaitUntil(() => Math.Abs(restarted.Get<Grid>("ViewGrid").ColumnDefinitions[0].ActualWidth - column.ActualWidth) < 1));
    }
}
