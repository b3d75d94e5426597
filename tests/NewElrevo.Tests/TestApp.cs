using Avalonia;
using Avalonia.Headless;
using Velvotro.Tests.Stubs;

[assembly: AvaloniaTestApplication(typeof(NewElrevo.Tests.TestApp))]
// One App for all tests, as in a run: the program's statics (MainViewModel.Locator and what it registered)
// are made once per process.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace NewElrevo.Tests;

/// <summary>
/// The tests run in the program's own App (its theme, resources and ServiceLocator), headless, with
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
