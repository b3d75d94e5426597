using Avalonia;
using Avalonia.Headless;
using Velvotro.Tests.Stubs;

[assembly: AvaloniaTestApplication(typeof(NewElrevo.Tests.TestApp))]
// One App for all tests, as the program has one: its container and MainViewModel.Locator are made once.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
// The tests share that App and its signed-in account, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewElrevo.Tests;

/// <summary>
/// The tests run in the program's own App (its theme, resources and ServiceLocator), one for the
/// assembly as the program has one (its view models are static: MainViewModel.Locator), headless, with
/// the stand-in servers started first and the program's data folder in a folder of its own.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        _ = new StubServerFixture();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("NewElrevo.Tests").FullName);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
