using System;
using System.Windows.Input;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.Events;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;

namespace NewElrevo.ViewModels;

public class AboutViewModel : ViewModelBase, IDialog
{
    // Services

    private static readonly IEnvironmentService EnvironmentService = IoC.Get<IEnvironmentService>();
    /// <summary>
    /// Static, so both services are resolved once for the type and shared by every instance.
    /// </summary>
    private static readonly IAppUpdateService AppUpdateService = IoC.Get<IAppUpdateService>();

    // Properties

    public string Version => GetVersion();
    public string Variant => GetVariant();
    public string UpdateStatusString => GetUpdateStatusString();
    public string DownloadProgress => AppUpdateService.DownloadProgress;
    public string Copyright => GetCopyright();
    /// <summary>
    /// Read live from the service on each get, which is why the event handlers only need to raise
    /// notifications.
    /// </summary>
    public ApplicationUpdateStatus UpdateStatus => AppUpdateService.Status;
    // Returns true if the last update check failed
    public bool IsCheckFailed => UpdateStatus == ApplicationUpdateStatus.IsActual && ((AppUpdateService as Services.ElrevoAppUpdateService)?.LastCheckFailed ?? false);

    // Returns true if CheckForUpdates succeeded and no update is available
    public bool IsUpToDate => UpdateStatus == ApplicationUpdateStatus.IsActual && !IsCheckFailed;

    // Commands

    private ICommand? downloadUpdateCommand;
    /// <summary>
    /// Created on first access and cached in the backing field, so the same command instance is
    /// returned afterwards.
    /// </summary>
    public ICommand DownloadUpdateCommand => downloadUpdateCommand ??= Make(() =>
    {
        AppUpdateService.DownloadUpdate(true);
    });

    private ICommand? installUpdateCommand;
    public ICommand InstallUpdateCommand => installUpdateCommand ??= Make(() =>
    {
        AppUpdateService.InstallUpdate();
    });

    // Constructors

    public AboutViewModel()
    {
        // These subscriptions are the only way the dialog learns of status or progress changes
        // without being reopened.
        AppUpdateService.StatusChanged += AppUpdateServiceOnStatusChanged;
        AppUpdateService.DownloadProgressChanged += AppUpdateServiceOnDownloadProgressChanged;
    }

    private void AppUpdateServiceOnDownloadProgressChanged(object? sender, string e)
    {
        Dispatcher.Run(() =>
        {
            RaisePropertyChanged(nameof(DownloadProgress));
        });
    }

    private void AppUpdateServiceOnStatusChanged(object? sender, ApplicationUpdateStatus e)
    {
        Dispatcher.Run(() =>
        {
            // IsCheckFailed, IsUpToDate and UpdateStatusString are all derived from UpdateStatus,
            // so they are raised together; leaving one out would keep its binding on the old
            // value.
            RaisePropertyChanged(nameof(UpdateStatus), nameof(UpdateStatusString), nameof(IsCheckFailed), nameof(IsUpToDate));
        });
    }

    // Interface methods

    public void OpenDialog()
    {
        // The analytics event is recorded on every opening, before the refresh is queued.
        BasicAnalytics.Default.Custom("open_about");
        Dispatcher.Run(() =>
        {
            // Refresh update status each time the dialog opens.
            RaisePropertyChanged(nameof(UpdateStatus), nameof(UpdateStatusString), nameof(IsCheckFailed), nameof(IsUpToDate));
        });
    }

    // Private

    private string GetVersion()
    {
        // Yields the application name and the short version separated by one space.
        return PathsHelper.AppName + " " + AppUpdateService.ShortAppVersion;
    }

    private string GetVariant()
    {
        // For example, MsStore with IsDebug true gives "MS Store Debug Edition". A variant value
        // with no case here throws ArgumentOutOfRangeException, so a new enum member needs its own
        // label.
        return EnvironmentService.AppVariant switch
        {
            AppVariantType.Development => "Development",
            AppVariantType.Beta => "Beta",
            AppVariantType.Standalone => "Standalone",
            AppVariantType.MsStore => "MS Store",
            AppVariantType.AppStore => "App Store",
            AppVariantType.Snapcraft => "Snapcraft",
            _ => throw new ArgumentOutOfRangeException()
        } + (EnvironmentService.IsDebug ? " Debug" : "") + " Edition";
    }

    /// <summary>
    /// IsActual splits on the same LastCheckFailed test used by IsCheckFailed, and the two must
    /// stay in step. Unlisted statuses yield an empty string.
    /// </summary>
    private string GetUpdateStatusString()
    {
        // For example, IsAvailable with NewAppVersion "2.1" gives "Version 2.1 is available!", and
        // IsDownloaded gives "Update to 2.1 is ready!".
        return UpdateStatus switch
        {
            ApplicationUpdateStatus.IsAvailable => "Version " + AppUpdateService.NewAppVersion + " is available!",
            ApplicationUpdateStatus.IsDownloaded => "Update to " + AppUpdateService.NewAppVersion + " is ready!",
            ApplicationUpdateStatus.IsDownloading => "Downloading...",
            ApplicationUpdateStatus.IsActual => (AppUpdateService as Services.ElrevoAppUpdateService)?.LastCheckFailed ?? false
                ? "Couldn't check for updates"
                : PathsHelper.AppName + " is up to date",
            ApplicationUpdateStatus.IsChecking => "Checking for updates...",
            ApplicationUpdateStatus.IsDownloadFailed => "Downloading update failed",
            _ => string.Empty
        };
    }

    private string GetCopyright()
    {
        // The year comes from the local clock on each get.
        return $"Copyright © {DateTime.Now.Year} Velvotro LLC. All rights reserved.";
    }
}
