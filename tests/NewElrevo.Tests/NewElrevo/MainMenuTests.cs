/*
 * Drives the shared main view model's theme and simplified-SVG commands, and opens real main
 * windows headlessly. It checks that each choice reaches the settings file, and that a window's
 * position and size come back on the next open. The theme test reads the current values first and
 * puts them back in a finally block, because MainViewModel.Locator and the IoC settings are shared
 * by every test in the assembly. The window test first resets the MainWindow setting to its
 * default, so its expected sizes hold whatever ran before.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using Avalonia.Threading;
using Lunacy.Base;
using Lunacy.IO;
using NewElrevo.Settings;
using NewElrevo.ViewModels;
using NewElrevo.Views;

namespace NewElrevo.Tests.NewElrevo;

public class MainMenuTests
{
    [AvaloniaFact]
    public void DarkThemeAndSimplifiedSvgToggles_AreKeptInTheSettingsFile()
    {
        var menu = MainViewModel.Locator;
        // Both toggles are flipped relative to their current values, so the test works whichever
        // state earlier tests left.
        var (dark, simplified) = (menu.IsDarkMode, menu.IsSimplifiesSVG);
        try
        {
            menu.ChangeThemeCommand.Execute(!dark);
            menu.ChangeSimplifiedSVGCommand.Execute(!simplified);
            Assert.Equal(dark ? ThemeVariant.Light : ThemeVariant.Dark, Application.Current!.ActualThemeVariant);

            // What the program writes on exit is what its next start reads.
            ((LocalSettingsStorage)IoC.Get<ILocalSettingsStorage>()).Flush();
            // A fresh SettingsService over a new LocalSettingsStorage sees only what Flush wrote,
            // so the asserts below fail if the values stayed in memory.
            var next = new SettingsService(new LocalSettingsStorage());
            Assert.Equal(!dark, next.Get(ElrevoSettings.DarkMode));
            Assert.Equal(!simplified, next.Get(ElrevoSettings.SimplifiedSVG));
        }
        finally
        {
            menu.ChangeThemeCommand.Execute(dark);
            menu.ChangeSimplifiedSVGCommand.Execute(simplified);
        }
    }

    [AvaloniaFact]
    public void TheWindowsPlaceAndSize_AreKeptAcrossARestart()
    {
        var settings = IoC.Get<ISettingsService>();
        settings.Set(ElrevoSettings.MainWindow, MainWindowSettings.Default);
        var first = Open();
        first.Close();
        // A first start with no resize keeps the window's own size.
        Assert.Equal((1000d, 600d), (settings.Get(ElrevoSettings.MainWindow).Width, settings.Get(ElrevoSettings.MainWindow).Height));

        var second = Open();
        // The first move after opening is the window manager's placement, which gets the kept place.
        second.Position = new PixelPoint(5, 5);
        second.Position = new PixelPoint(40, 30);
        (second.Width, second.Height) = (900, 650);
        // Runs the queued UI work so the move and resize are handled before Close stores them.
        Dispatcher.UIThread.RunJobs();
        second.Close();

        var third = Open();
        Assert.Equal((new PixelPoint(40, 30), 900d, 650d), (third.Position, third.Width, third.Height));
        third.Close();
    }

    private static MainWindow Open()
    {
        var window = new MainWindow();
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }
}
