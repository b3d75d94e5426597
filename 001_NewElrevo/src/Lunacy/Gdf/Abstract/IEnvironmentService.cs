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
    Release,
    Beta,
    Debug,
    MsStore,
    Snap,
    Cloud,
    Dedicated,
    AppStore,

    // Names other readers use for the same variants: this program's own build, and the debug and
    // Snap builds.
    Normal = Elrevo,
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
