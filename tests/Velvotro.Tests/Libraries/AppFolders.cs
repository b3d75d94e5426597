using System.Runtime.CompilerServices;

namespace Velvotro.Tests.Libraries;

/// <summary>
/// Points the per-user folders (settings, database, licence cache) at a fresh folder of this test
/// run before any test asks for them.
/// </summary>
internal static class AppFolders
{
    public static readonly string Root = Directory.CreateTempSubdirectory("velvotro-tests-").FullName;

    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, true);
    }
}
