/*
 * Checks for, downloads and launches new versions of the app, choosing the route by app variant.
 * Installer builds compare against a JSON version file fetched over HTTP and download a
 * platform-specific installer into a per-version temp folder, while store variants report a status
 * or open their store. Every status change goes through UpdateStatus, which stores it, raises
 * StatusChanged and shows a toast; automatic checks show only a few of these toasts. The
 * constructor works out the current version and starts a background loop that rechecks while the
 * app is up to date. Installing hands the installer to the OS launcher and then closes the main
 * window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using Lunacy.API.Client;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Localization;
using Lunacy.Logging;
using Lunacy.Notifications;
using Lunacy.Services;
using Lunacy.Threading;
using Velvotro.Tools;
using NewElrevo.Settings;

namespace NewElrevo.Services
{
	public class AppUpdateService : IAppUpdateService
	{
		private readonly ILaunchService _launchService;
		private readonly IToastService _toastService;
		private readonly IEnvironmentService _environmentService;
		private readonly IAppSettings _settingsService;
		/// <summary>
		/// While blocked, UpdateToast still cancels any loading toast but shows no new one; Status
		/// and StatusChanged are still updated.
		/// </summary>
		public Blocker NotificationsBlocker { get; } = new Blocker();
		public ApplicationUpdateStatus Status { get; private set; }

		public string ShortAppVersion { get; private set; }
		public string ShortAppVersionWithoutBuildNumber { get; private set; }
		public string AppVersion { get; private set; }
		public string NewAppVersion { get; private set; }
		public string DownloadProgress { get; private set; }

		/// <summary>
		/// Set by DownloadNewVersionInfo to a per-version path in the app's temp data folder; while
		/// null, installing and downloading skip all file work.
		/// </summary>
		private string _installerFilePath;
		private string _latestBuildUrl;
		private Version _currentBuildVersion;
		private Version _remoteBuildVersion;
		/// <summary>
		/// Cancel source of the "checking for updates" loading toast, kept so the next status
		/// change can dismiss it.
		/// </summary>
		private CancellationTokenSource _loadingSource;

		public event EventHandler<ApplicationUpdateStatus> StatusChanged;
		public event EventHandler<string> DownloadProgressChanged;

		public AppUpdateService(ILaunchService launchService, IToastService toastService, IEnvironmentService environmentService, IAppSettings settingsService)
		{
			_toastService = toastService;
			_environmentService = environmentService;
			_settingsService = settingsService;
			_launchService = launchService;
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			// Both versions start equal, so IsUpdateAvailable stays false until a remote version
			// is fetched. The fallback order is the assembly version, then the file version of the
			// app executable, then a fixed constant.
			_remoteBuildVersion = _currentBuildVersion = assembly.GetName().Version ?? GetVersionFromFile(PathsHelper.ApplicationPath) ?? new Version(8, 1, 0, 9999);
			ApiConfig.AppVersion = AppVersion = _currentBuildVersion.ToString();

			int shortVersionPartsCount = 4;
			ShortAppVersion = _currentBuildVersion.ToString(shortVersionPartsCount);
			while(ShortAppVersion.EndsWith(".0"))
			{
				shortVersionPartsCount--;
				ShortAppVersion = _currentBuildVersion.ToString(shortVersionPartsCount);
			}
			
			shortVersionPartsCount = 3;
			ShortAppVersionWithoutBuildNumber = _currentBuildVersion.ToString(shortVersionPartsCount);
			while(ShortAppVersionWithoutBuildNumber.EndsWith(".0"))
			{
				shortVersionPartsCount--;
				ShortAppVersionWithoutBuildNumber = _currentBuildVersion.ToString(shortVersionPartsCount);
			}
			
			Logger.Log($"App version: {AppVersion} . Short: {ShortAppVersionWithoutBuildNumber}", LogStatus.None, "UpdateChecker", LogLevel.Info);

			// Not awaited, so the loop runs on its own after construction.
			CheckForUpdatesLoop();
		}

		private static Version GetVersionFromFile(string filePath)
		{
			if (!Version.TryParse(FileVersionInfo.GetVersionInfo(filePath).FileVersion, out var version)) return null;
			return version;
		}

		/// <summary>
		/// async void, so no caller observes its exceptions. The first check waits 8 seconds after
		/// startup.
		/// </summary>
		private async void CheckForUpdatesLoop()
		{
			await Task.Delay(8000);
			// The condition is tested after each delay; any other status at that moment, such as
			// UpdateAvailable, ReadyToInstall or a check still InProgress, ends periodic checking.
			while(Status == ApplicationUpdateStatus.Latest || Status == ApplicationUpdateStatus.Ignore)
			{
				// Runs as an automatic check; the delay below starts without waiting for the check
				// to finish.
				CheckForUpdates(false);

				AppVariantType variant = _environmentService.AppVariant;
				// Release and ReleaseLauncher recheck every 2 minutes, all other variants every 12
				// hours.
				await Task.Delay(variant is AppVariantType.Release or AppVariantType.ReleaseLauncher ? TimeSpan.FromMinutes(2) : TimeSpan.FromHours(12));
			}
		}

		public void DebugCheckForUpdatesWithZeroVersion()
		{
			_installerFilePath = _latestBuildUrl = null;
			_remoteBuildVersion = _currentBuildVersion = new(0, 0, 0, 0);
			AppVersion = "0.0.0.0";
			ShortAppVersion = "0";
			CheckForUpdates();
		}

		public void CheckForUpdates(bool manual = true)
		{
			// A running download gets a loading toast whose token cancels after 5000 ms, closing
			// it on its own.
			if (Status == ApplicationUpdateStatus.InDownloadProcess)
			{
				_toastService.Show(new LoadingToast(IoC.Get<ILocalizationService>().GetString(LocalizationKey.AlreadyDownloadingUpdate),
					new CancellationTokenSource(5000).Token));
				return;
			}

			// A check already in progress, or running in a browser, returns without any toast.
			if (Status == ApplicationUpdateStatus.InProgress || OperatingSystem.IsBrowser()) return;

			switch (_environmentService.AppVariant)
			{
				// Only these three variants use the version file and installer download; Mac App
				// Store, Snap Store and any other variant always report Latest.
				case AppVariantType.Release or AppVariantType.ReleaseLauncher or AppVariantType.Devtool:
					CheckForInstallerUpdates(manual);
					break;
				case AppVariantType.WindowsStore:
					CheckForMsStoreUpdates(manual);
					break;
				case AppVariantType.MacAppStore:
					UpdateStatus(ApplicationUpdateStatus.Latest, manual);
					break;
				case AppVariantType.LinuxSnapStore:
					UpdateStatus(ApplicationUpdateStatus.Latest, manual);
					break;
				default:
					UpdateStatus(ApplicationUpdateStatus.Latest, manual);
					break;
			}
		}

		/// <summary>
		/// The single place that changes Status, so StatusChanged and the toast always match the
		/// stored value.
		/// </summary>
		private void UpdateStatus(ApplicationUpdateStatus status, bool manual)
		{
			Status = status;
			StatusChanged?.Invoke(this, status);
			UpdateToast(status, manual);
		}

		private void UpdateToast(ApplicationUpdateStatus status, bool manual)
		{
			// Cancels any earlier "checking" toast first, so it disappears once the check moves on
			// to another status.
			_loadingSource?.Cancel();
			_loadingSource = null;
			
			if (NotificationsBlocker.IsBlocked) return;

			// For automatic checks (manual false), only UpdateAvailable on store variants and
			// ReadyToInstall show a toast; the other statuses return silently.
			switch (status)
			{
				case ApplicationUpdateStatus.InDownloadProcess:
					if (!manual) return;
					_toastService.Show(new LoadingToast(IoC.Get<ILocalizationService>().GetString(LocalizationKey.AlreadyDownloadingUpdate),
						new CancellationTokenSource(5000).Token));
					break;
				case ApplicationUpdateStatus.Latest:
					if(!manual) return;
					_toastService.Show(new Toast(ToastIconType.Checkmark, IoC.Get<ILocalizationService>().GetString(LocalizationKey.ElrevoHasLatestVersion), 2, 3));
					break;
				case ApplicationUpdateStatus.InProgress:
					if (!manual) return;

					_loadingSource = new CancellationTokenSource();
					_toastService.Show(new LoadingToast(IoC.Get<ILocalizationService>().GetString(LocalizationKey.AlreadyCheckingUpdates), _loadingSource.Token, 1));
					break;
				// Installer variants show nothing here and wait for ReadyToInstall, once the
				// installer is on disk.
				case ApplicationUpdateStatus.UpdateAvailable:
					switch (_environmentService.AppVariant)
					{
						case AppVariantType.WindowsStore or AppVariantType.MacAppStore or AppVariantType.LinuxSnapStore:
							ShowUpdateToast();
							break;
					}

					break;
				case ApplicationUpdateStatus.ReadyToInstall:
					ShowUpdateToast();
					break;
				case ApplicationUpdateStatus.CannotDownload:
					if (!manual) return;
					_toastService.Show(new Toast(ToastIconType.WarningTriangle, IoC.Get<ILocalizationService>().GetString(LocalizationKey.CantDownloadInstaller)));
					break;
			}
		}

		private void ShowUpdateToast()
		{
			string version = IoC.Get<IAppUpdateService>().NewAppVersion;
			// Clicking Update installs; if installing throws, the error is logged and the download
			// web page is opened instead.
			IoC.Get<IToastService>().Show(new ActionToast(ToastIconType.Update, $"Elrevo {version} is available!", "Update", async () =>
			{
				try
				{
					await InstallUpdateAsync();
				}
				catch (Exception e)
				{
					Logger.Log(e);
					GoogleAnalytics.Default.OpenURL("https://design-app.example/app/windows");
					IoC.Get<ILaunchService>().OpenUrlAsync("https://design-app.example/app/windows").DoNotWait();
				}
			}, timeout: 7));
		}

		/// <summary>
		/// async void, started from CheckForUpdates without awaiting, so its outcome shows only
		/// through Status and its events.
		/// </summary>
		private async void CheckForInstallerUpdates(bool manual)
		{
			await DownloadNewVersionInfo(manual);

			// A download may have started while the version info was loading; the check then ends
			// with a short toast and leaves Status at InDownloadProcess.
			if (Status == ApplicationUpdateStatus.InDownloadProcess)
			{
				_toastService.Show(new LoadingToast(IoC.Get<ILocalizationService>().GetString(LocalizationKey.AlreadyDownloadingUpdate),
					new CancellationTokenSource(5000).Token));
				return;
			}

			if (IsUpdateAvailable())
			{
				UpdateStatus(ApplicationUpdateStatus.UpdateAvailable, manual);

				// A manual check moves to ReadyToInstall only when an earlier download left the
				// installer on disk, otherwise Status stays UpdateAvailable. An automatic check
				// downloads in the background.
				if (manual)
				{
					if (IsInstallerExists())
					{
						UpdateStatus(ApplicationUpdateStatus.ReadyToInstall, manual);
					}
				}
				else if (await TryDownloadInstallerFileAsync(manual))
				{
					UpdateStatus(ApplicationUpdateStatus.ReadyToInstall, manual);
				}
				else
				{
					UpdateStatus(ApplicationUpdateStatus.CannotDownload, manual);
				}
			}
			else
			{
				UpdateStatus(ApplicationUpdateStatus.Latest, manual);
			}
		}

		private bool IsUpdateAvailable()
			=> (!_settingsService.AppUpdate.BetaUpdates && _environmentService.AppVariant != AppVariantType.Devtool && _remoteBuildVersion != _currentBuildVersion)
			   || _remoteBuildVersion > _currentBuildVersion;

		/// <summary>
		/// Always ends by setting NewAppVersion, the installer path and the URL, even when the
		/// fetch failed. The last known remote version is used then, which equals the current one
		/// if no fetch has succeeded yet.
		/// </summary>
		private async Task DownloadNewVersionInfo(bool manual)
		{
			UpdateStatus(ApplicationUpdateStatus.InProgress, manual);
			if (!OperatingSystem.IsBrowser()) System.Net.HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Refresh);

			// Waits, with Status at InProgress, until the network service reports a connection.
			await IoC.Get<INetworkService>().WaitForInternetConnection();

			try
			{
				// Built from CurrentSetupFolder and PlatformKey, e.g. version.win.json in the
				// release setup folder.
				string url = $"https://cdn.design-app.example/{CurrentSetupFolder}version.{PlatformKey}.json";
				using var client = new HttpClient();
				var serializedVersion = await client.GetFromJsonAsync<VersionInfo>(url);
				// A failed request, bad JSON, a null response or an unparsable version throws and
				// is caught below, leaving _remoteBuildVersion unchanged.
				_remoteBuildVersion = Version.Parse(serializedVersion.Version);

				Logger.Log($"Remote version: {_remoteBuildVersion}", LogStatus.None, "UpdateChecker", LogLevel.Info);
			}
			catch (Exception e)
			{
				Logger.Log(e);
			}

			NewAppVersion = _remoteBuildVersion.ToString();
			_installerFilePath = Path.Combine(PathsHelper.LunacyTempDataFolderPath, NewAppVersion, CurrentSetupFileName);
			_latestBuildUrl = $"https://cdn.design-app.example/{CurrentSetupFolder}{CurrentSetupFileName}";
		}

		/// <summary>
		/// Picks the installer by OS and then architecture: macOS always gets the .pkg, Linux the
		/// ARM .deb on Arm64, and Windows x86 or Arm64, with x64 for every other architecture.
		/// </summary>
		private static string CurrentSetupFileName
		{
			get
			{
				if (OperatingSystem.IsMacOS())
					return $"Elrevo.pkg";

				if (OperatingSystem.IsLinux())
				    return RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "Elrevo.ARM.deb" : "Elrevo.deb";

				return RuntimeInformation.OSArchitecture switch
				       {
					       Architecture.X86 => "ElrevoSetup_x86.exe",
					       Architecture.Arm64 => "ElrevoSetup_arm64.exe",
					       _ => $"ElrevoSetup_x64.exe"
				       };
			}
		}

		/// <summary>
		/// Anything that is not macOS or Linux is treated as Windows.
		/// </summary>
		private static string PlatformKey
			=> OperatingSystem.IsMacOS() ? "osx" : OperatingSystem.IsLinux() ? "linux" : "win";
		
		private async void CheckForMsStoreUpdates(bool manual)
		{
			try
			{
				UpdateStatus(ApplicationUpdateStatus.InProgress, manual);
				bool hasUpdates = false;

				await Task.Delay(100);

				if (hasUpdates)
				{
					UpdateStatus(ApplicationUpdateStatus.UpdateAvailable, manual);
					return;
				}

				UpdateStatus(ApplicationUpdateStatus.Latest, manual);
			}
			catch (Exception e)
			{
				Logger.Log(e, "UpdateChecker");
			}
		}

		/// <summary>
		/// Public entry point for downloading; a call while a download is running is ignored.
		/// </summary>
		public async void DownloadUpdate(bool manual)
		{
			if (Status == ApplicationUpdateStatus.InDownloadProcess) return;

			if (await TryDownloadInstallerFileAsync(manual))
			{
				UpdateStatus(ApplicationUpdateStatus.ReadyToInstall, manual);
			}
			else
			{
				UpdateStatus(ApplicationUpdateStatus.CannotDownload, manual);
			}
		}

		public async void InstallUpdate()
		{
			await InstallUpdateAsync();
		}

		/// <summary>
		/// Store variants hand over to their store, and the Mac App Store branch does nothing.
		/// Direct installs rename the file with an .installing suffix and launch it. After every
		/// branch, including a break on a missing installer path, the main window is closed.
		/// </summary>
		private async Task InstallUpdateAsync()
		{
			GoogleAnalytics.Default.Custom("install_update");
			switch (_environmentService.AppVariant)
			{
				case AppVariantType.WindowsStore:
				{
					await _launchService.OpenUrlAsync("ms-windows-store://downloadsandupdates");
					break;
				}
				case AppVariantType.LinuxSnapStore:
				{
					System.Diagnostics.Process.Start("snap-store", "--mode=updates");
					break;
				}
				case AppVariantType.MacAppStore:
				{
					break;
				}
				default:
				{
					if (OperatingSystem.IsMacOS())
					{
						// With no installer path there is nothing to launch.
						if (_installerFilePath == null) break;
						try
						{
							// If the rename or the launch throws, the installer is launched again
							// from its original path.
							string renamedPath = Path.Combine(Path.GetDirectoryName(_installerFilePath), Path.GetFileNameWithoutExtension(_installerFilePath) + ".installing.pkg");
							File.Move(_installerFilePath, renamedPath, true);
							await _launchService.OpenFileAsync(renamedPath, null, false);
						}
						catch(Exception e)
						{
							Logger.Log(e);
							await _launchService.OpenFileAsync(_installerFilePath, null, false);
						}
					} 
					else if(OperatingSystem.IsWindows())
					{
						if (_installerFilePath == null) break;

						try
						{
							string renamedPath = Path.Combine(Path.GetDirectoryName(_installerFilePath), Path.GetFileNameWithoutExtension(_installerFilePath) + ".installing.exe");
							File.Move(_installerFilePath, renamedPath, true);
							await _launchService.OpenFileAsync(renamedPath, "/SILENT /FORCECLOSEAPPLICATIONS /RESTARTAPPLICATIONS", true);
						}
						catch (Exception e)
						{
							Logger.Log(e);
							await _launchService.OpenFileAsync(_installerFilePath, "/SILENT /FORCECLOSEAPPLICATIONS /RESTARTAPPLICATIONS", true);
						}
					}
					else if(OperatingSystem.IsLinux())
					{
						if (_installerFilePath == null) break;

						// Unlike the macOS and Windows branches, the rename is outside the try, so
						// a failed move propagates to the caller. Only a failing terminal start
						// falls back to the original file name.
						string renamedPath = Path.Combine(Path.GetDirectoryName(_installerFilePath), Path.GetFileNameWithoutExtension(_installerFilePath) + ".installing.deb");
						File.Move(_installerFilePath, renamedPath, true);

						string aptPath = Path.GetDirectoryName(renamedPath);
						string aptName = Path.GetFileName(renamedPath);
						try
						{
							StartPackageInstallInTerminal(aptPath, aptName);
						}
						catch (Exception e)
						{
							Logger.Log(e);
							
							aptPath = Path.GetDirectoryName(_installerFilePath);
							aptName = Path.GetFileName(_installerFilePath);
							
							StartPackageInstallInTerminal(aptPath, aptName);
						}
					}

					break;
				}
			}

			(Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.Close();
		}

		/// <summary>
		/// Opens gnome-terminal in the package's folder and runs sudo dpkg -i on the bare file name
		/// there. Each ArgumentList entry reaches the terminal as one argument.
		/// </summary>
		private static void StartPackageInstallInTerminal(string workingDirectory, string packageFileName)
		{
			var startInfo = new ProcessStartInfo("gnome-terminal");
			startInfo.ArgumentList.Add($"--working-directory={workingDirectory}");
			startInfo.ArgumentList.Add("-e");
			startInfo.ArgumentList.Add($"sudo dpkg -i {packageFileName}");
			Process.Start(startInfo);
		}

		/// <summary>
		/// Returns true without downloading when the installer is already on disk or no installer
		/// path has been set yet.
		/// </summary>
		private async Task<bool> TryDownloadInstallerFileAsync(bool manual)
		{
			if (IsInstallerExists() || _installerFilePath == null) return true;

			string tempPath = null;

			UpdateStatus(ApplicationUpdateStatus.InDownloadProcess, manual);

			try
			{
				// Downloads to a temp file and moves it into place only after the copy completes,
				// so a partial download never sits at the installer path.
				tempPath = Path.GetTempFileName();

				using var client = new HttpClient();
				// ResponseHeadersRead streams the body as it arrives instead of buffering it, so
				// progress can be reported during the copy.
				var response = await client.GetAsync(_latestBuildUrl, HttpCompletionOption.ResponseHeadersRead);
				response.EnsureSuccessStatusCode();

				var progress = new HttpContentWithProgressNotification(response.Content, (x) =>
				{
					// Progress is stored and raised as a percent string such as "42%".
					DownloadProgressChanged?.Invoke(this, DownloadProgress = $"{x}%");
				}, 4096);

				await using (var stream = await progress.ReadAsStreamAsync())
				await using (var file = File.Create(tempPath))
				{
					await stream.CopyToAsync(file);
				}
				
				// File.Move without overwrite fails when the target exists, hence the delete
				// first.
				if (File.Exists(_installerFilePath)) File.Delete(_installerFilePath);
				
				PathsHelper.TryCreateDirectory(Path.GetDirectoryName(_installerFilePath));
				File.Move(tempPath, _installerFilePath);
				return true;
			}
			catch (Exception e)
			{
				// Any failure, including an HTTP error status, returns false, and the callers then
				// set CannotDownload.
				Logger.Log(e, "UpdateChecker");
				return false;
			}
		}

		/// <summary>
		/// Files of 100 bytes or less count as absent, so an empty or truncated installer is
		/// downloaded again.
		/// </summary>
		private bool IsInstallerExists() => File.Exists(_installerFilePath) && new FileInfo(_installerFilePath).Length > 100;

		/// <summary>
		/// Beta updates pick another folder: Release gets "setup/dev" and other variants
		/// "setup/beta". For example, ReleaseLauncher with beta gives "elrevo/setup/beta/", and
		/// without beta "elrevo/setup/".
		/// </summary>
		private string CurrentSetupFolder
		{
			get
			{
				string str = "setup";
				if (_settingsService.AppUpdate.BetaUpdates)
					str = _environmentService.AppVariant == AppVariantType.Release ? "setup/dev" : "setup/beta";
				return $"elrevo/{str}/";
			}
		}
	}
}
