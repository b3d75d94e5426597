/*
 * Checks a remote version file for a newer build of the app, downloads the matching installer for
 * installer-based variants, and then launches it. The constructor reads the running version and
 * derives its short forms. Except on macOS, it also starts a background loop that calls
 * CheckForUpdatesAsync again and again until Status leaves the idle, up-to-date or download-failed
 * states. Every state change goes through UpdateStatus, which sets Status, raises StatusChanged
 * and picks a toast. Status also guards against overlapping checks and downloads. The installer
 * path and download URL are only filled in by DownloadNewVersionInfo, so downloading and
 * installing need a check to have run first.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Lunacy.Abstract;
using Lunacy.API.Client;
using Lunacy.Base;
using Lunacy.Events;
using Lunacy.Gdf;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Notifications;
using Lunacy.Threading;
using Velvotro.Tools;
using NewElrevo.Settings;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace NewElrevo.Services
{

    /// <summary>
    /// Shape of the remote version JSON. Only Version is read, and DownloadNewVersionInfo parses it
    /// with Version.Parse.
    /// </summary>
    public record ElrevoVersionInfo(string Version);

    public class ElrevoAppUpdateService : IAppUpdateService
    {
        /// <summary>
        /// While blocked, UpdateToast shows nothing and check-failed toasts are skipped, but Status
        /// still changes and StatusChanged still fires.
        /// </summary>
        public Blocker NotificationsBlocker { get; } = new();

        private readonly ILaunchService _launchService;
        private readonly IToastService _toastService;
        private readonly IEnvironmentService _environmentService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Local path of the installer for the remote version. It is null until
        /// DownloadNewVersionInfo runs; while null, TryDownloadInstallerFileAsync reports success
        /// without downloading, and the macOS and Windows install branches launch nothing.
        /// </summary>
        private string _installerFilePath;
        private string _latestBuildUrl;
        private Version _currentBuildVersion;
        /// <summary>
        /// Starts equal to the current version, so IsUpdateAvailable is false until a fetch
        /// succeeds. A failed fetch keeps the last loaded value.
        /// </summary>
        private Version _remoteBuildVersion;
        /// <summary>
        /// Indexed by the count of consecutive failures minus one, and used only to shorten the
        /// normal interval. Example for Release: the interval is 12h; after the first failure it is
        /// min(12h, 2m) = 2m, after the third it is 60m, and from the fourth on it is 12h again.
        /// </summary>
        private static readonly TimeSpan[] RetryDelays =
        [
            TimeSpan.FromMinutes(2),
            TimeSpan.FromMinutes(10),
            TimeSpan.FromMinutes(60),
        ];

        public ElrevoAppUpdateService(ILaunchService launchService, IToastService toastService, IEnvironmentService environmentService, ISettingsService settingsService)
        {
            _toastService = toastService;
            _environmentService = environmentService;
            _settingsService = settingsService;
            _launchService = launchService;
            // Tries the assembly version first, then the file version of the application, then a
            // fixed fallback. The remote version starts as the same value.
            var assembly = Assembly.GetExecutingAssembly();
            _remoteBuildVersion = _currentBuildVersion = assembly.GetName().Version
                                                         ?? GetVersionFromFile(PathsHelper.ApplicationPath)
                                                         ?? new Version(8, 1, 0, 9999);
            var version = _currentBuildVersion.ToString();
            // The full four-part string is also handed to ApiConfig for API use.
            ApiConfig.AppVersion = AppVersion = version;
            int partsCount = 4;
            ShortAppVersion = _currentBuildVersion.ToString(partsCount);
            while (ShortAppVersion.EndsWith(".0"))
            {
                partsCount--;
                ShortAppVersion = _currentBuildVersion.ToString(partsCount);
            }
            partsCount = 3;
            ShortAppVersionWithoutBuildNumber = _currentBuildVersion.ToString(partsCount);
            while (ShortAppVersionWithoutBuildNumber.EndsWith(".0"))
            {
                partsCount--;
                ShortAppVersionWithoutBuildNumber = _currentBuildVersion.ToString(partsCount);
            }

            Logger.Log("App version: " + AppVersion + " . Short: " + ShortAppVersionWithoutBuildNumber, LogStatus.Success, "UpdateCheck");

            // The loop is started only here, so once it exits it never runs again.
            if (!OperatingSystem.IsMacOS())
                CheckForUpdatesLoop();
        }

        /// <summary>
        /// Returns null when the file has no file version or the version can't be parsed, which
        /// lets the constructor fall through to its fixed default.
        /// </summary>
        private static Version GetVersionFromFile(string filePath)
        {
            var versionString = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
            return Version.TryParse(versionString, out var version) ? version : null;
        }

        /// <summary>
        /// Fire-and-forget loop. It waits 8 seconds first, and the while condition is re-checked
        /// after each delay, so states such as IsAvailable, IsDownloaded or IsDownloading end it
        /// for good.
        /// </summary>
        private async void CheckForUpdatesLoop()
        {
            await Task.Delay(8000);
            int failures = 0;
            while (Status is ApplicationUpdateStatus.None or ApplicationUpdateStatus.IsActual or ApplicationUpdateStatus.IsDownloadFailed)
            {
                bool ok = await CheckForUpdatesAsync(false);
                // CheckForUpdatesAsync returns false only from CheckForInstallerUpdates, when the
                // version info failed to load or the download failed. Any true result resets the
                // count.
                failures = ok ? 0 : failures + 1;
                // Debug and Beta poll every 2 minutes, so the retry caps never shorten their
                // interval.
                var interval = _environmentService.AppVariant is AppVariantType.Debug or AppVariantType.Beta
                    ? TimeSpan.FromMinutes(2)
                    : TimeSpan.FromHours(12);
                if (failures > 0 && failures <= RetryDelays.Length)
                    interval = TimeSpan.FromTicks(Math.Min(interval.Ticks, RetryDelays[failures - 1].Ticks));
                await Task.Delay(interval);
            }
        }

        public event EventHandler<ApplicationUpdateStatus> StatusChanged;
        public event EventHandler<string> DownloadProgressChanged;

        public ApplicationUpdateStatus Status { get; private set; } = ApplicationUpdateStatus.None;


        public string ShortAppVersion { get; private set; }
        public string ShortAppVersionWithoutBuildNumber { get; private set; }

        public string AppVersion { get; private set; }
        public string NewAppVersion { get; private set; }

        public string DownloadProgress { get; private set; }
        public bool LastCheckFailed { get; private set; }


        /// <summary>
        /// Clears the paths and sets both versions to zero, so any version that loads counts as
        /// newer, then runs a manual check. ShortAppVersionWithoutBuildNumber keeps its old value.
        /// </summary>
        public void DebugCheckForUpdatesWithZeroVersion()
        {
            _installerFilePath = null;
            _latestBuildUrl = null;
            _currentBuildVersion = _remoteBuildVersion = new Version(0, 0, 0, 0);
            AppVersion = "0.0.0.0";
            ShortAppVersion = "0";
            CheckForUpdates(true);
        }

        public void TryInstallDedicatedCompatibleVersion(string endpoint, string version) { }

        public void CheckPrivateCloudInstaller(string endpoint, string version) { }


        /// <summary>
        /// Public fire-and-forget wrapper. The success flag from CheckForUpdatesAsync is discarded.
        /// </summary>
        public async void CheckForUpdates(bool manual = true)
        {
            await CheckForUpdatesAsync(manual);
        }


        private async Task<bool> CheckForUpdatesAsync(bool manual)
        {
            // A running download counts as success, so the loop adds no failure. Its toast closes
            // itself after 5 seconds whether or not the check is manual.
            if (Status == ApplicationUpdateStatus.IsDownloading)
            {
                _toastService.Show(new LoadingToast("Downloading...", new CancellationTokenSource(5000).Token));
                return true;
            }
            // Returns quietly while another check is in progress, so two checks never run
            // together.
            if (Status is ApplicationUpdateStatus.IsChecking || OperatingSystem.IsBrowser())
                return true;

            if (OperatingSystem.IsMacOS())
            {
                UpdateStatus(ApplicationUpdateStatus.IsActual, manual);
                return true;
            }

            // Only these variants get a real success flag. The Microsoft Store check is async void
            // and is not awaited, so it reports true at once.
            if (_environmentService.AppVariant is AppVariantType.Release or AppVariantType.Beta or AppVariantType.Debug)
                return await CheckForInstallerUpdates(manual);
            if (_environmentService.AppVariant is AppVariantType.MsStore)
                CheckForMsStoreUpdates(manual);
            else if (_environmentService.AppVariant is AppVariantType.Snap)
                UpdateStatus(ApplicationUpdateStatus.IsActual, manual);
            else if (_environmentService.AppVariant is AppVariantType.Cloud or AppVariantType.Dedicated)
                UpdateStatus(ApplicationUpdateStatus.IsActual, manual);
            else
                UpdateStatus(ApplicationUpdateStatus.IsActual, manual);

            return true;
        }

        /// <summary>
        /// Status is set before the event fires, so handlers reading Status see the new value. The
        /// toast comes last.
        /// </summary>
        private void UpdateStatus(ApplicationUpdateStatus status, bool manual)
        {
            Status = status;
            StatusChanged?.Invoke(this, status);
            UpdateToast(status, manual);
        }

        /// <summary>
        /// Token of the "Checking for updates" toast. Every UpdateToast call cancels it before the
        /// blocker test, so that toast closes on the next status even while notifications are
        /// blocked.
        /// </summary>
        private CancellationTokenSource _loadingSource;
        private void UpdateToast(ApplicationUpdateStatus status, bool manual)
        {
            _loadingSource?.Cancel();
            _loadingSource = null;

            if (NotificationsBlocker.IsBlocked)
                return;

            // Automatic checks show a toast only for IsDownloaded, and for IsAvailable on store,
            // cloud and Snap variants. For installer variants the IsAvailable case falls through
            // silently, and the toast waits until the installer is on disk.
            switch (status)
            {
                case ApplicationUpdateStatus.IsDownloading:
                    if (!manual)
                        return;
                    _toastService.Show(new LoadingToast("Downloading...", new CancellationTokenSource(5000).Token));
                    break;
                case ApplicationUpdateStatus.IsActual:
                    if (!manual)
                        return;
                    _toastService.Show(new Toast(ToastIconType.Success, "Elrevo is up to date"));
                    break;
                case ApplicationUpdateStatus.IsChecking:
                    if (!manual)
                        return;
                    _loadingSource = new CancellationTokenSource();
                    _toastService.Show(new LoadingToast("Checking for updates...", _loadingSource.Token));
                    break;
                case ApplicationUpdateStatus.IsAvailable when _environmentService.AppVariant is AppVariantType.MsStore or AppVariantType.Cloud or AppVariantType.Snap:
                    ShowUpdateToast();
                    break;
                case ApplicationUpdateStatus.IsDownloaded:
                    ShowUpdateToast();
                    break;
                case ApplicationUpdateStatus.IsDownloadFailed:
                    if (!manual)
                        return;
                    _toastService.Show(new Toast(ToastIconType.InternetOff, "Downloading update failed", timeout: 7));
                    break;
            }
        }

        /// <summary>
        /// NewAppVersion is read through the IoC container, not from this instance. If the "Update"
        /// action throws, the error is logged and the download page is opened in the browser
        /// instead.
        /// </summary>
        private void ShowUpdateToast()
        {
            string newVersion = IoC.Get<IAppUpdateService>().NewAppVersion;
            var toast =
                new ActionToast(
                    ToastIconType.UpdateAvailable, "Elrevo " + newVersion + " is available!", "Update", async () =>
                    {
                        try
                        {
                            await InstallUpdateAsync();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                            BasicAnalytics.Default.OpenURL("https://downloads.example/app/windows");
                            _launchService.OpenUrlAsync("https://downloads.example/app/windows");
                        }
                    }
                    , timeout: 7)
                {
                    IsContinuable = false
                };
            _toastService.Show(toast);
        }


        private async Task<bool> CheckForInstallerUpdates(bool manual)
        {
            // Automatic checks wait for internet, then re-test Status, because a manual check may
            // have moved it on while this one waited.
            if (!manual)
            {
                var networkService = IoC.Get<INetworkService>();
                await networkService.WaitForInternetConnection();
                if (Status is not (ApplicationUpdateStatus.None or ApplicationUpdateStatus.IsActual or ApplicationUpdateStatus.IsDownloadFailed))
                    return true;
            }
            // This sets Status to IsChecking, so the IsDownloading test below only catches a
            // download that began while the fetch was running.
            bool versionLoaded = await DownloadNewVersionInfo(manual);
            if (Status == ApplicationUpdateStatus.IsDownloading)
            {
                _toastService.Show(new LoadingToast("Downloading...", new CancellationTokenSource(5000).Token));
                return true;
            }

            // This can be true even when the fetch failed, because _remoteBuildVersion keeps an
            // earlier loaded value.
            if (IsUpdateAvailable())
            {
                UpdateStatus(ApplicationUpdateStatus.IsAvailable, manual);
                // Manual checks never start a download here. They reach IsDownloaded only if the
                // installer is already on disk; otherwise Status stays IsAvailable.
                if (manual)
                {
                    if (!versionLoaded)
                    {
                        if (!NotificationsBlocker.IsBlocked)
                            ShowCheckFailedToast();
                    }

                    if (IsInstallerExists())
                        UpdateStatus(ApplicationUpdateStatus.IsDownloaded, manual);
                }
                else if (await TryDownloadInstallerFileAsync(manual))
                {
                    UpdateStatus(ApplicationUpdateStatus.IsDownloaded, manual);
                }
                else
                {
                    UpdateStatus(ApplicationUpdateStatus.IsDownloadFailed, manual);
                    return false;
                }
            }
            else if (!versionLoaded)
            {
                // Passes false so no "up to date" toast appears; the check-failed toast replaces
                // it for manual checks.
                UpdateStatus(ApplicationUpdateStatus.IsActual, false);
                if (manual && !NotificationsBlocker.IsBlocked)
                    ShowCheckFailedToast();
            }
            else
            {
                UpdateStatus(ApplicationUpdateStatus.IsActual, manual);
            }
            return versionLoaded;
        }

        private void ShowCheckFailedToast()
        {
            _toastService.Show(new Toast(ToastIconType.InternetOff, "Couldn't check for updates. Check your connection and try again", timeout: 7));
        }


        private bool IsUpdateAvailable() => _remoteBuildVersion > _currentBuildVersion;

        /// <summary>
        /// Automatic callers skip this, since CheckForInstallerUpdates already waited for internet.
        /// For manual calls, a missing network returns false at once after asking the network
        /// service to update.
        /// </summary>
        private static async Task<bool> IsNetworkReadyAsync(bool manual)
        {
            if (!manual)
                return true;
            var networkService = IoC.Get<INetworkService>();
            await networkService.WaitForInitialize();
            if (networkService.IsNetworkAvailable)
                return true;
            networkService.Update();
            return false;
        }

        private async Task<bool> DownloadNewVersionInfo(bool manual)
        {
            // Shows the checking toast for manual calls, and makes CheckForUpdatesAsync refuse to
            // run a second check.
            UpdateStatus(ApplicationUpdateStatus.IsChecking, manual);
            if (!OperatingSystem.IsBrowser())
                HttpWebRequest.DefaultCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Refresh);
            var loaded = false;
            if (await IsNetworkReadyAsync(manual))
            {
                try
                {
                    var version = await ApiHttp.Client.GetFromJsonAsync<ElrevoVersionInfo>(
                        "https://updates-cdn.example/" + CurrentSetupFolder + "version." + PlatformKey + ".json");

                    // A malformed or missing version string throws here; the catch logs it and
                    // loaded stays false.
                    _remoteBuildVersion = Version.Parse(version.Version);
                    Logger.Log("Remote version: " + _remoteBuildVersion, LogStatus.Success, "UpdateCheck");
                    loaded = true;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, "UpdateCheck");
                }

            }

            // The values below are set even when the fetch failed, using the last known remote
            // version. With no successful fetch, NewAppVersion equals the current version.
            LastCheckFailed = !loaded;

            NewAppVersion = _remoteBuildVersion.ToString();
            _installerFilePath = Path.Combine(PathsHelper.LunacyTempDataFolderPath, NewAppVersion, CurrentSetupFileName);
            _latestBuildUrl = "https://updates-cdn.example/" + CurrentSetupFolder + CurrentSetupFileName;
            return loaded;
        }

        private async void CheckForMsStoreUpdates(bool manual)
        {
            try
            {
                UpdateStatus(ApplicationUpdateStatus.IsChecking, manual);
                bool hasUpdates = false;
                await Task.Delay(100);//makes the toast singleInstance


                if (hasUpdates)
                    UpdateStatus(ApplicationUpdateStatus.IsAvailable, manual);
                else
                    UpdateStatus(ApplicationUpdateStatus.IsActual, manual);
            }
            catch (Exception ex)
            {
                // On failure it reports IsActual with no toast, and shows the check-failed toast
                // instead when the call was manual.
                Logger.Log(ex, "UpdateCheck");
                UpdateStatus(ApplicationUpdateStatus.IsActual, false);

                if (manual && !NotificationsBlocker.IsBlocked)
                    ShowCheckFailedToast();
            }
        }

        /// <summary>
        /// If the installer is already present or no path is known yet,
        /// TryDownloadInstallerFileAsync returns true, so this reports IsDownloaded without any
        /// network use.
        /// </summary>
        public async void DownloadUpdate(bool manual)
        {
            if (Status == ApplicationUpdateStatus.IsDownloading)
                return;


            if (await TryDownloadInstallerFileAsync(manual))
                UpdateStatus(ApplicationUpdateStatus.IsDownloaded, manual);
            else
                UpdateStatus(ApplicationUpdateStatus.IsDownloadFailed, manual);
        }

        public async void InstallUpdate()
        {
            await InstallUpdateAsync();
        }

        /// <summary>
        /// Records an analytics event, then picks a path by variant and OS: the store page, the
        /// Snap store, nothing for Cloud, or launching the downloaded installer. The main window is
        /// closed on every path, Cloud included.
        /// </summary>
        private async Task InstallUpdateAsync()
        {
            BasicAnalytics.Default.Custom("install_update");
            if (_environmentService.AppVariant is AppVariantType.MsStore)
            {
                await _launchService.OpenUrlAsync("ms-windows-store://downloadsandupdates");
            }
            else if (_environmentService.AppVariant is AppVariantType.Snap)
            {
                Process.Start($"snap-store", "--mode=updates");
            }
            else if (_environmentService.AppVariant is not AppVariantType.Cloud)
            {
                if (OperatingSystem.IsMacOS())
                {
                    if (_installerFilePath != null)
                    {
                        try
                        {
                            // Renames e.g. "Elrevo.pkg" to "Elrevo.installing.pkg", overwriting a
                            // leftover from an earlier attempt. If the rename or the launch
                            // throws, the original path is launched.
                            string newFilePath = Path.Combine(Path.GetDirectoryName(_installerFilePath), Path.GetFileNameWithoutExtension(_installerFilePath) + ".installing.pkg");
                            File.Move(_installerFilePath, newFilePath, true);
                            await _launchService.OpenFileAsync(newFilePath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                            await _launchService.OpenFileAsync(_installerFilePath);
                        }

                    }
                }
                else if (OperatingSystem.IsWindows())
                {
                    if (_installerFilePath != null)
                    {
                        try
                        {
                            string newFilePath = Path.Combine(Path.GetDirectoryName(_installerFilePath), Path.GetFileNameWithoutExtension(_installerFilePath) + ".installing.exe");
                            File.Move(_installerFilePath, newFilePath, true);
                            // Runs the installer with silent, close-apps and restart-apps
                            // switches.
                            await _launchService.OpenFileAsync(newFilePath, "/SILENT /FORCECLOSEAPPLICATIONS /RESTARTAPPLICATIONS");
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                            await _launchService.OpenFileAsync(_installerFilePath, "/SILENT /FORCECLOSEAPPLICATIONS /RESTARTAPPLICATIONS");
                        }

                    }
                }
                else if (OperatingSystem.IsLinux())
                {
                    // Unlike the macOS and Windows branches, the rename runs outside the try, so
                    // its exceptions reach the caller. From the update toast, that opens the
                    // download page.
                    string newFilePath = Path.Combine(Path.GetDirectoryName(_installerFilePath), Path.GetFileNameWithoutExtension(_installerFilePath) + ".installing.deb");
                    File.Move(_installerFilePath, newFilePath, true);
                    string directoryName = Path.GetDirectoryName(newFilePath);
                    string fileName = Path.GetFileName(newFilePath);
                    try
                    {
                        StartDebInstallTerminal(directoryName, fileName);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                        directoryName = Path.GetDirectoryName(_installerFilePath);
                        fileName = Path.GetFileName(_installerFilePath);
                        StartDebInstallTerminal(directoryName, fileName);
                    }
                }
            }

            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.Close();
        }

        /// <summary>
        /// Opens gnome-terminal in the installer folder and runs sudo dpkg -i on the file. The name
        /// is wrapped in single quotes, and each quote inside it becomes '\'' so the shell reads it
        /// literally: a'b becomes 'a'\''b'.
        /// </summary>
        private static void StartDebInstallTerminal(string directoryName, string fileName)
        {
            var startInfo = new ProcessStartInfo("gnome-terminal");
            startInfo.ArgumentList.Add("--working-directory=" + directoryName);
            startInfo.ArgumentList.Add("-e");
            startInfo.ArgumentList.Add("sudo dpkg -i '" + fileName.Replace("'", "'\\''") + "'");
            Process.Start(startInfo);
        }

        /// <summary>
        /// Success without downloading when the installer is already present or no path is known.
        /// The file is first written to a system temp file and only then moved into place, so the
        /// installer path only ever holds a complete download. Status stays IsDownloading until the
        /// caller sets the outcome.
        /// </summary>
        private async Task<bool> TryDownloadInstallerFileAsync(bool manual)
        {
            if (IsInstallerExists() || _installerFilePath == null)
                return true;
            UpdateStatus(ApplicationUpdateStatus.IsDownloading, manual);

            string tempPath = null;
            try
            {
                tempPath = Path.GetTempFileName();
                using var request =
                    new HttpRequestMessage(HttpMethod.Get, _latestBuildUrl);
                request.Options.Set(ApiHttp.TimeoutOption, TimeSpan.FromSeconds(100));
                using var response =
                    await ApiHttp.SendAsync(request, CancellationToken.None, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                using var content = new HttpContentWithProgressNotification(response.Content,
                    x =>
                    {
                        DownloadProgressChanged?.Invoke(this, DownloadProgress = x.ToString() + "%");
                    });

                using (var fileStream = File.Create(tempPath))
                    await content.CopyToAsync(fileStream);


                // File.Move without overwrite throws if the target exists, so a leftover file,
                // such as one rejected by IsInstallerExists, is deleted first.
                if (File.Exists(_installerFilePath))
                    File.Delete(_installerFilePath);
                PathsHelper.TryCreateDirectory(Path.GetDirectoryName(_installerFilePath));
                File.Move(tempPath, _installerFilePath);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "UpdateCheck");

                if (tempPath != null)
                {
                    // Cleanup errors are swallowed so the result stays a plain false.
                    try { File.Delete(tempPath); } catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// Files of 20 bytes or fewer count as missing.
        /// </summary>
        private bool IsInstallerExists() => File.Exists(_installerFilePath) && new FileInfo(_installerFilePath).Length > 20;

        /// <summary>
        /// Used for both the local installer path and the download URL. On Windows, any
        /// architecture other than X86 or Arm64 gets the x64 setup.
        /// </summary>
        private static string CurrentSetupFileName
        {
            get
            {

                if (OperatingSystem.IsMacOS())
                {
                    return "Elrevo.pkg";
                }
                else if (OperatingSystem.IsLinux())
                {
                    return RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "Elrevo.ARM.deb" : "Elrevo.deb";
                }
                else
                {
                    return RuntimeInformation.OSArchitecture switch
                    {
                        Architecture.X86 => "ElrevoSetup_x86.exe",
                        Architecture.Arm64 => "ElrevoSetup_arm64.exe",
                        _ => "ElrevoSetup_x64.exe",
                    };
                }
            }
        }

        /// <summary>
        /// Every OS other than macOS and Linux maps to "win".
        /// </summary>
        private static string PlatformKey
        {
            get
            {
                if (OperatingSystem.IsMacOS())
                    return "osx";
                else if (OperatingSystem.IsLinux())
                    return "linux";
                else
                    return "win";
            }
        }

        /// <summary>
        /// The channel is "setup" by default. It becomes "setup/beta" when the beta setting is on
        /// or the variant is Beta, or "setup/dev" if the variant is Debug. A Debug build without
        /// the setting stays on "setup".
        /// </summary>
        private string CurrentSetupFolder
        {
            get
            {
                var releaseChannel = "setup";

                if (_settingsService.Get<AppUpdateSettings>(ElrevoSettings.AppUpdate).BetaUpdates || _environmentService.AppVariant == AppVariantType.Beta)
                    releaseChannel = _environmentService.AppVariant == AppVariantType.Debug ? "setup/dev" : "setup/beta";


                return $"elrevo/{releaseChannel}/";
            }
        }
    }
}
