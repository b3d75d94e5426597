/*
 * Drives the About view's update check from start to finish. Offer tells the test server which
 * version to serve, the update service checks, and Shows polls the visible TextBlocks of a
 * headless AboutView until the expected status texts appear. The program's own startup check has
 * to settle first, so that its result cannot replace the one the test is waiting for.
 */
using System.Net.Http.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using NewElrevo.ViewModels;
using NewElrevo.Views;
using Velvotro.Tests.Stubs;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;

namespace NewElrevo.Tests.NewElrevo;

public class AboutTests
{
    /// <summary>
    /// Address of the StubServerFixture's server. A fixture is created only to read it, and Offer
    /// posts to its _stub/updates route.
    /// </summary>
    private static readonly Uri StandIn = new StubServerFixture().Address;

    /// <summary>Has the stand-in offer this version (null: its version file is missing).</summary>
    private static void Offer(string? version) =>
        new HttpClient().PostAsJsonAsync(new Uri(StandIn, "_stub/updates"), new { version }).Result.EnsureSuccessStatusCode();

    /// <summary>Whether the view shows all these texts.</summary>
    private static bool Shows(Control view, params string[] texts) =>
        !texts.Except(view.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text)).Any();

    [AvaloniaFact]
    public void CheckForUpdatesFindsDownloadsAndOffersTheStandInsNewerVersion_ThenUpToDateAndCheckFailed()
    {
        var updates = IoC.Get<IAppUpdateService>();
        // The program's own check, 8 seconds after its start, is let finish first.
        WaitUntil(() => updates.Status is not (ApplicationUpdateStatus.None or ApplicationUpdateStatus.IsChecking or ApplicationUpdateStatus.IsDownloading));
        var about = MainViewModel.Locator.AboutViewModel;
        // The main menu's "Check for updates..." opens About and checks (headless, with no window to restore).
        var view = new AboutView();
        new Window { Content = view }.Show();
        about.OpenDialog();
        Assert.True(WaitUntil(() => Shows(view, "Elrevo 1", "Standalone Edition")));

        Offer("9.0");
        // Any folder left under the temp data path for 9.0 is deleted before the check, so the
        // test starts without an already downloaded 9.0.
        var installer = Path.Combine(PathsHelper.LunacyTempDataFolderPath, "9.0");
        if (Directory.Exists(installer))
            Directory.Delete(installer, true);
        updates.CheckForUpdates(true);
        Assert.True(WaitUntil(() => Shows(view, "Version 9.0 is available!", "Download")));
        var progress = new List<string>();
        // Subscribed before the download starts, so that every reported step is recorded and the
        // last one can be checked as 100%.
        updates.DownloadProgressChanged += (_, percent) => progress.Add(percent);
        about.DownloadUpdateCommand.Execute(null);
        Assert.True(WaitUntil(() => Shows(view, "Update to 9.0 is ready!", "Install")));
        Assert.Equal("100%", progress.Last());

        // An offer of 0.1, below the running version, is reported as up to date. Offer(null) then
        // makes the next check fail and show its failure text.
        Offer("0.1");
        updates.CheckForUpdates(true);
        Assert.True(WaitUntil(() => Shows(view, "Elrevo is up to date")));

        Offer(null);
        updates.CheckForUpdates(true);
        Assert.True(WaitUntil(() => Shows(view, "Couldn't check for updates")));
    }
}
