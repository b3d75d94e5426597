/*
 * Reports facts about the machine and the OS, mostly by reading WMI classes through
 * System.Management, and joins them into a text block. Identifier returns a property of the first
 * WMI instance that has it, or an empty string. The memory properties turn that string into
 * gigabytes or megabytes. OS version numbers are read once into a Lazy VersionInfo, which drives
 * the IsWin checks and the Windows 10 release names. Two other methods classify the OS by matching
 * its Caption text. The expression-bodied WMI properties query WMI again on every access.
 */
using System;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Velvotro.Core
{
    public static class SystemInformer
    {
        /// <summary>
        /// These values are captured once at type initialization, so CurrentDirectoryApp keeps the
        /// working directory of that moment even if it changes later.
        /// </summary>
        public static readonly int CPU_Count = Environment.ProcessorCount;
        public static readonly string CurrentDirectoryApp = Environment.CurrentDirectory;
        public static readonly string CommandLine = Environment.CommandLine;

        public static string OsName => Identifier("Win32_OperatingSystem", "Caption");
        public static string OsBuild => Identifier("Win32_OperatingSystem", "Version");
        public static string CPU_Name => Identifier("Win32_Processor", "Name");
        public static string GPU_Name => Identifier("Win32_VideoController", "Name");

        public static string Total_RAM_Size
        {
            get { return Convert.ToString(Math.Round(Convert.ToDouble(Identifier("Win32_ComputerSystem", "TotalPhysicalMemory")) / 1024 / 1024 / 1024, 0)) + "GB"; }
        }

        public static string Free_RAM_Size
        {
            get
            {
                // FreePhysicalMemory is in kilobytes, so one division gives megabytes: 8388608
                // becomes "8192 MB".
                return Convert.ToString(Math.Round(Convert.ToDouble(Identifier("Win32_OperatingSystem", "FreePhysicalMemory")) / 1024d)) + " MB";
            }
        }

        public static string Bit_OS
        {
            // This reports the OS bitness, not the process bitness; a 32-bit process on 64-bit
            // Windows still gets "x64".
            get { return Environment.Is64BitOperatingSystem ? "x64" : "x86"; }
        }

        /// <summary>
        /// Lazy means WMI is queried once, on the first IsWin or version-name check, and that
        /// result is reused.
        /// </summary>
        public static Lazy<VersionInfo> CurrentOSVersion { get; } = new Lazy<VersionInfo>(GetVersionInfo);

        public static VersionInfo GetVersionInfo()
        {
            using (var mc = new ManagementClass("Win32_OperatingSystem"))
            using (var moc = mc.GetInstances())
                foreach (var mo in moc)
                {
                    // Only the first instance is used. A Version such as "10.0.17763" gives Major
                    // 10, Minor 0 and Build 17763; fewer than three parts or a non-numeric part
                    // makes this throw.
                    var versionParts = (mo["Version"] as string).Split('.').Select(int.Parse).ToList();

                    return new VersionInfo
                    {
                        Major = versionParts[0],
                        Minor = versionParts[1],
                        Build = versionParts[2]
                    };
                }

            // If WMI lists no instance, default(VersionInfo) is returned.
            return default;
        }

        public static bool IsWin10()
        {
            return CurrentOSVersion.Value.Major == 10;
        }

        public static bool IsWin7()
        {
            return CurrentOSVersion.Value.Major == 6 && CurrentOSVersion.Value.Minor == 1;
        }

        public static bool IsWin8x()
        {
            return CurrentOSVersion.Value.Major == 6 && (CurrentOSVersion.Value.Minor == 2 || CurrentOSVersion.Value.Minor == 3);
        }

        public static string GetWindows10VersionName()
        {
            // The current version is compared with the known release versions in VersionInfos; any
            // other build gives null.
            if (CurrentOSVersion.Value.Equals(VersionInfos.Windows10))
                return "Windows 10 Threshold 1 — Initial Version (1507)";

            if (CurrentOSVersion.Value.Equals(VersionInfos.Windows10_1511))
                return "Windows 10 \tThreshold 2 — November Update (1511)";

            if (CurrentOSVersion.Value.Equals(VersionInfos.Windows10_1607))
                return "Windows 10 \tRedstone 1 — Anniversary Update (1607)";

            if (CurrentOSVersion.Value.Equals(VersionInfos.Windows10_1703))
                return "Windows 10 Redstone 2 — Creators Update (1703)";

            if (CurrentOSVersion.Value.Equals(VersionInfos.Windows10_1709))
                return "Windows 10 Redstone 3 — Fall Creators Update (1709)";

            if (CurrentOSVersion.Value.Equals(VersionInfos.Windows10_1803))
                return "Windows 10 Redstone 4 — April 2018 Update (1803)";

            if (CurrentOSVersion.Value.Equals(VersionInfos.Windows10_1809))
                return "Windows 10 Redstone 5 — October 2018 Update (1809)";

            return null;
        }

        public static string GetOperationSystemName()
        {
            try
            {
                var name = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem")
                    .Get().OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();

                // A null caption makes Regex.IsMatch throw, and the catch turns that into null.
                if (Regex.IsMatch(name?.ToString(), "Windows XP", RegexOptions.IgnoreCase))
                    return "Windows XP";

                if (Regex.IsMatch(name?.ToString(), "Windows Vista", RegexOptions.IgnoreCase))
                    return "Windows Vista";

                if (Regex.IsMatch(name?.ToString(), "Windows 7", RegexOptions.IgnoreCase))
                    return "Windows 7";

                // 8.1 is tested before 8 because the "Windows 8" pattern also matches an 8.1
                // caption.
                if (Regex.IsMatch(name?.ToString(), @"Windows 8\.1", RegexOptions.IgnoreCase))
                    return "Windows 8.1";

                if (Regex.IsMatch(name?.ToString(), "Windows 8", RegexOptions.IgnoreCase))
                    return "Windows 8";

                if (Regex.IsMatch(name?.ToString(), "Windows 10", RegexOptions.IgnoreCase))
                    return "Windows 10";

                // Captions matching none of the patterns fall through to null.
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static OsNames GetOperationSystem()
        {
            try
            {
                var name = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem")
                    .Get().OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();

                // This uses the same patterns in the same order as GetOperationSystemName, but
                // returns OsNames values; failures give Unknown.
                if (Regex.IsMatch(name?.ToString(), "Windows XP", RegexOptions.IgnoreCase))
                    return OsNames.WindowsXP;

                if (Regex.IsMatch(name?.ToString(), "Windows Vista", RegexOptions.IgnoreCase))
                    return OsNames.WindowsVista;

                if (Regex.IsMatch(name?.ToString(), "Windows 7", RegexOptions.IgnoreCase))
                    return OsNames.Windows7;

                if (Regex.IsMatch(name?.ToString(), @"Windows 8\.1", RegexOptions.IgnoreCase))
                    return OsNames.Windows81;

                if (Regex.IsMatch(name?.ToString(), "Windows 8", RegexOptions.IgnoreCase))
                    return OsNames.Windows8;

                if (Regex.IsMatch(name?.ToString(), "Windows 10", RegexOptions.IgnoreCase))
                    return OsNames.Windows10;

                return OsNames.Unknown;
            }
            catch
            {
                return OsNames.Unknown;
            }
        }

        /// <summary>
        /// Return system info
        /// </summary>
        public static string GetSystemInfo()
        {
            // The properties are read in order, and one exception, such as an empty memory value,
            // replaces the whole report with the fixed error text.
            try
            {
                var sb = new StringBuilder();

                sb.Append("Name OS: " + OsName); sb.AppendLine();
                sb.Append("Build OS: " + OsBuild); sb.AppendLine();
                sb.Append("CPU name: " + CPU_Name); sb.AppendLine();
                sb.Append($"CPU count: {CPU_Count}"); sb.AppendLine();
                sb.Append("GPU name: " + GPU_Name); sb.AppendLine();
                sb.Append("Total RAM size: " + Total_RAM_Size); sb.AppendLine();
                sb.Append("Free RAM size: " + Free_RAM_Size); sb.AppendLine();
                sb.Append("Bit OS: " + Bit_OS); sb.AppendLine();
                sb.Append("Current directory app: " + CurrentDirectoryApp); sb.AppendLine();
                sb.Append("Command line: " + CommandLine); sb.AppendLine();
                sb.Append($"Version of the Application: {Assembly.GetEntryAssembly().GetName().Version}"); sb.AppendLine();

                return sb.ToString();
            }
            catch (Exception)
            {
                return "Error getting data from the system";
            }
        }

        private static string Identifier(string wmiClass, string wmiProperty)
        {
            var result = string.Empty;

            using (var oD = new ManagementClass(wmiClass))
            using (var oC = oD.GetInstances())
                foreach (var oO in oC)
                {
                    try
                    {
                        // A null property value throws on ToString; the message goes to the
                        // console and the next instance is tried, so reading stops at the first
                        // non-null value.
                        result = (oO[wmiProperty].ToString()) ?? string.Empty;
                        break;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }

            return result;
        }
    }
}
