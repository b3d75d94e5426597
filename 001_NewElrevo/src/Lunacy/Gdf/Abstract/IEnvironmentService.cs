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
    Dedicated
}

public enum LinuxSessionType
{
    Unknown,
    X11,
    Wayland
}
