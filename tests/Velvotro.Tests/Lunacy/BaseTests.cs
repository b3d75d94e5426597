/*
 * Covers PicoContainer's constructor injection and the static Logger writing through a
 * FileLogTarget. The container builds Report by resolving its IClock parameter from the registered
 * mapping and keeps each instance, so later lookups return the same objects.
 */
using Lunacy.Base;
using Lunacy.Logging;

namespace Velvotro.Tests.Lunacy;

public class BaseTests
{
    /// <summary>
    /// These nested types give the container an interface, its implementation and a consumer that
    /// needs the interface through its constructor.
    /// </summary>
    public interface IClock { DateTime Now { get; } }

    public sealed class FixedClock : IClock { public DateTime Now => new(2026, 1, 2); }

    public sealed class Report(IClock clock) { public IClock Clock { get; } = clock; }

    [Fact]
    public void ContainerBuildsAClassFromItsRegisteredServicesOnce()
    {
        var container = new PicoContainer(new ReflectionTypeFactory());
        container.Register<IClock, FixedClock>();
        container.Register<Report>();

        var report = (Report)container.TryGet(typeof(Report))!;

        Assert.IsType<FixedClock>(report.Clock);
        Assert.Same(report, container.TryGet(typeof(Report)));
        Assert.Same(report.Clock, container.TryGet(typeof(IClock)));
    }

    [Fact]
    public void ContainerNamesTheServiceThatIsMissing()
    {
        var container = new PicoContainer(new ReflectionTypeFactory());
        container.Register<Report>();

        // With IClock unregistered, resolving Report throws an IoCException whose message names
        // the missing type, while asking for IClock directly returns null.
        var error = Assert.Throws<IoCException>(() => container.TryGet(typeof(Report)));

        Assert.Contains(nameof(IClock), error.Message);
        Assert.Null(container.TryGet(typeof(IClock)));
    }

    [Fact]
    public void LoggerReachesTheFileTarget()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        var target = new FileLogTarget(directory);
        Logger.AddTarget(target);

        Logger.Log("sync finished", LogStatus.Success, "Sync");
        Logger.Log(new InvalidOperationException("disk full"), "Export");
        // Flushing before the read puts buffered lines on disk. The directory must hold exactly
        // one file for Single to pass.
        target.Flush();

        var text = File.ReadAllText(Directory.GetFiles(directory).Single());
        Assert.Contains("[Success] [Sync] sync finished", text);
        Assert.Contains("[Error] [Error] [Export] System.InvalidOperationException: disk full", text);
    }
}
