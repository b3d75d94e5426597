namespace Lunacy.Gdf.Abstract;

/// <summary>
/// Facts about this run of the program.
/// </summary>
public interface IEnvironmentService
{
    AppVariantType AppVariant { get; }

    string OsName { get; }

    bool IsDebug { get; }
}

/// <summary>
/// How the program was built and shipped; it picks the update channel.
/// </summary>
public enum AppVariantType
{
    Elrevo,
    Beta,
    Debug,
    MsStore,
    Snap,
    Cloud,
    Dedicated,
    AppStore,

    // Names other readers use for the same variants: this program's own build (the one its installer
    // ships, which the update service calls Release), and the debug and Snap builds.
    Normal = Elrevo,
    Release = Elrevo,
    Standalone = Elrevo,
    Development = Debug,
    Snapcraft = Snap
}

public enum LinuxSessionType
{
    Unknown,
    X11,
    Wayland
}
