/*
 * Shows the news splash in a headless main window. It checks that a news item appears once with
 * its image, that Escape or its subscribe command closes it, and that its id is then recorded in
 * the NewsViewed setting. NewsViewed is emptied before each Initialize that should show the item,
 * and closing the item writes its id back, which is why the second Initialize shows nothing. The
 * launch service is swapped for a recorder in IoC and the original is registered again in finally.
 * Dispose calls Restore so later tests start without a splash.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Lunacy.Abstract;
using Lunacy.Base;
using Lunacy.IO;
using Lunacy.Mvvm;
using NewElrevo.Settings;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.SplashScreens;
using NewElrevo.Views;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;

namespace NewElrevo.Tests.NewElrevo;

public class NewsTests : IDisposable
{
    /// <summary>The test leaves the program as it starts, with no splash.</summary>
    public void Dispose() => Restore();

    /// <summary>
    /// Records each URL instead of opening it, so the subscribe command can be checked without
    /// starting a browser; file and folder opens do nothing.
    /// </summary>
    private sealed class Launches : ILaunchService
    {
        public List<string> Opened { get; } = new();
        public Task OpenUrlAsync(string url)
        {
            Opened.Add(url);
            return Task.CompletedTask;
        }

        public Task OpenFileAsync(string path, string? arguments = null, bool? useShellExecute = null) => Task.CompletedTask;
        public Task OpenFolderAsync(string path) => Task.CompletedTask;
    }

    [AvaloniaFact]
    public void TheStandInsNewsShowsOnceWithItsImage_EscapeOrItsButtonClosesIt()
    {
        var settings = IoC.Get<ISettingsService>();
        var news = IoC.Get<INewsService>();
        // The window is up before the news arrives, as at the program's start.
        Messenger.Default.Send(new SplashScreenMessage(null));
        var window = new MainWindow();
        window.Show();
        var splash = window.FindControl<SplashScreenView>("SplashScreen")!;

        settings.Set(ElrevoSettings.NewsViewed, []);
        news.Initialize();
        Assert.True(WaitUntil(() => splash.Content is NewsViewModel { Image: not null }));
        Assert.Equal("Collections, now in the cloud", ((NewsViewModel)splash.Content!).Header);
        window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
        Assert.True(WaitUntil(() => splash.Content == null));
        Assert.Equal(new[] { news.Data.Id }, settings.Get(ElrevoSettings.NewsViewed));

        // A news item seen is not shown again.
        news.Data = null;
        // Clearing Data and waiting for it to be set again shows when Initialize has finished,
        // since the splash stays empty either way.
        news.Initialize();
        Assert.True(WaitUntil(() => news.Data != null));
        Assert.Null(splash.Content);

        // Its button opens the news' link.
        var launches = new Launches();
        var launcher = IoC.Get<ILaunchService>();
        IoC.Global.Register<ILaunchService>(launches);
        try
        {
            settings.Set(ElrevoSettings.NewsViewed, []);
            news.Initialize();
            Assert.True(WaitUntil(() => splash.Content is NewsViewModel { Image: not null }));
            ((NewsViewModel)splash.Content!).SubscribeCommand.Execute(null);
            Assert.True(WaitUntil(() => launches.Opened.Count == 1 && splash.Content == null));
            Assert.Equal("https://vendor.example/app/windows", launches.Opened[0]);
            Assert.Equal(new[] { news.Data.Id }, settings.Get(ElrevoSettings.NewsViewed));
        }
        finally
        {
            IoC.Global.Register(launcher);
            window.Close();
        }
    }
}
