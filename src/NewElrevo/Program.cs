using System;
using Avalonia;

namespace NewElrevo;

internal sealed class Program
{
    [STAThread]
    public static void Main(string[] args) => AppBuilder.Configure<App>()
        .UsePlatformDetect()
#if DEBUG
        .WithDeveloperTools()
#endif
        .LogToTrace()
        .AfterSetup(builder => { })
        .StartWithClassicDesktopLifetime(args);
}
