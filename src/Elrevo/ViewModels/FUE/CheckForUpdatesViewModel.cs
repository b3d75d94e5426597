/*
 * Checks a remote version list for releases newer than a fixed version string, can prefetch the
 * newest installer into the temp folder, and drives an update dialog through bindable text and
 * visibility properties. A CheckForUpdatesMessage starts CheckForUpdates, which fetches versions
 * on a worker thread, then fills Title, Text, CancelText and the button flags before RaiseUpdates
 * and IsVisible show the dialog. When a check runs without the no-updates notice, DownloadUpdate
 * is awaited first and stores the installer path in _downloadFilePath. OnDownloadUpdate later uses
 * that path to launch the installer and shut the app down, or opens the download page when no path
 * is stored.
 */
using System;

using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Newtonsoft.Json;
using Elrevo.Common;
using Elrevo.Messages.FUE;
using Elrevo.ViewModels.OptionsPanel;

namespace Elrevo.ViewModels.FUE
{
    public class CheckForUpdatesViewModel : ViewModelBase
    {
        private bool _isVisible;
        
        public string GetUpdateText { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string CancelText { get; set; }
        public bool IsGetUpdateButtonVisible { get; set; }
        public bool IsErrorImageVisible { get; set; }

        public ICommand CloseUpdatesCommand { get; }
        public ICommand DownloadUpdateCommand { get; }
        /// <summary>
        /// Set only by DownloadUpdate: the temp installer path when a usable file exists, otherwise
        /// null, which makes the download button open the web page instead.
        /// </summary>
        private string _downloadFilePath;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged();
            }
        }

        public CheckForUpdatesViewModel()
        {
            CloseUpdatesCommand = new RelayCommand(OnCloseUpdatesCommand);
            DownloadUpdateCommand = new RelayCommand(OnDownloadUpdate);

            Messenger.Default.Register<CheckForUpdatesMessage>(this, OnCheckForUpdatesMessage);
        }

        /// <summary>
        /// The other text and flag properties have plain setters with no notification, so callers
        /// must call this after assigning them and before IsVisible opens the dialog.
        /// </summary>
        private void RaiseUpdates()
        {
            RaisePropertyChanged("GetUpdateText");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("Text");
            RaisePropertyChanged("CancelText");
            RaisePropertyChanged("IsGetUpdateButtonVisible");
            RaisePropertyChanged("IsErrorImageVisible");
        }

        private void OnDownloadUpdate()
        {
            if (_downloadFilePath != null)
            {
                Icons8Core.NavigatePath(_downloadFilePath);

                Logger.Log("App is going to exit", LogStatus.None, null, LogLevel.Error);

                // Shutdown follows the launch, so the running app exits while the installer
                // starts.
                Application.Current.Shutdown();
            }
            else
            {
                // Without a prefetched file, the download page is opened with an analytics query
                // for the update button click.
                Icons8Core.NavigatePath(Icons8Core.Urls.DownloadNewVersion + Icons8Core.Urls.GetQuery(AnalyticsEventType.ElrevoUpdateBtnClicked));
            }
            
            IsVisible = false;
        }

        private void OnCloseUpdatesCommand()
        {
            IsVisible = false;
        }

        private void OnCheckForUpdatesMessage(CheckForUpdatesMessage msg)
        {
            // The message's ShowNoUpdates flag decides whether failure and up-to-date results are
            // shown and whether the installer is prefetched.
            CheckForUpdates(msg.ShowNoUpdates);
        }

        /// <summary>
        /// Being async void, callers cannot await it or observe its exceptions; control returns to
        /// the caller at the first await.
        /// </summary>
        public async void CheckForUpdates(bool showNoUpdatesNotification)
        {
            // On UWP no check runs and nothing is shown.
            if (Velvotro.Core.Icons8Core.IsUWP) return;

            // GetVersions blocks on the network, so it runs on the thread pool; it returns an
            // empty array rather than throwing, which the next check treats as a failed check.
            var versions = await Task.Run(GetVersions);
            if (versions == null || versions.Length == 0)
            {
                if (showNoUpdatesNotification)
                {
                    Title = "Oops";
                    Text = "Failed to check for a new version";
                    CancelText = "OK";
                    IsGetUpdateButtonVisible = false;
                    IsErrorImageVisible = true;

                    RaiseUpdates();

                    IsVisible = true;
                }

                return;
            }

            var currentVersion = SoftwareVersion.Parse("9.6.8.0", null);
            // Keeps every listed version for which IsLessThan holds against the current one; the
            // first of them in list order is the one prefetched.
            var greaterVersions = versions.Where(v => currentVersion.IsLessThan(v)).ToArray();
            if (greaterVersions.Length > 0)
            {
                // Prefetch happens only for checks that do not show the no-updates notice; a check
                // that does show it leaves ready false and offers the web download.
                bool ready = !showNoUpdatesNotification;
                if (ready)
                {
                    //Prefetch
                    ready = await DownloadUpdate(greaterVersions.First().ToString());
                }

                if (ready)
                {
                    GetUpdateText = "Install";
                    Text = "A new update is downloaded and ready to install";
                }
                else
                {
                    GetUpdateText = "Get new version";
                    Text = "A new update is available";
                }

                Title = "Awesome!";
                CancelText = "No, thanks";
                IsGetUpdateButtonVisible = true;
                IsErrorImageVisible = false;

                RaiseUpdates();

                // Sets the static NewsViewModel.IsBlocked flag while this dialog is shown; other
                // dialogs set the same flag.
                NewsViewModel.IsBlocked = true;

                IsVisible = true;
            }
            else if (showNoUpdatesNotification)
            {
                Title = "Awesome!";
                Text = "You are using the latest version of this app";
                CancelText = "Nice!";
                IsErrorImageVisible = false;

                RaiseUpdates();

                IsVisible = true;
            }
        }

        /// <summary>
        /// Reuses an installer already at the versioned temp path before downloading;
        /// _downloadFilePath is updated on every path and cleared when no usable file results.
        /// </summary>
        public async Task<bool> DownloadUpdate(string version)
        {
            string fileName = "ElrevoSetup." + version + ".exe";
            var downloadTo = Path.Combine(Path.GetTempPath(), fileName);
            if (IsInstallFileDownloaded(downloadTo)) //Already downloaded
            {
                _downloadFilePath = downloadTo;
                return true;
            }

            await TryDownloadUpdateFile(downloadTo);

            if (IsInstallFileDownloaded(downloadTo))
            {
                _downloadFilePath = downloadTo;
                return true;
            }

            _downloadFilePath = null;
            return false;
        }

        private static bool IsInstallFileDownloaded(string downloadTo)
        {
            var fileInfo = new FileInfo(downloadTo);
            // A file counts as complete only above 150 MiB and if written under 7 days ago; e.g.
            // 160 MiB written 3 days ago is reused, while 100 MiB or 8 days old leads to a new
            // download over it.
            if (fileInfo.Exists && fileInfo.Length > /*150MB*/ 150L * 1024 * 1024)
            {
                var lastUpdated = DateTime.UtcNow - fileInfo.LastWriteTimeUtc;
                return lastUpdated.TotalDays < 7;
            }
            return false;
        }

        /// <summary>
        /// Runs the blocking download on the thread pool; any failure deletes the partial file and
        /// is swallowed, so the caller learns the outcome only by re-checking the file.
        /// </summary>
        private static Task TryDownloadUpdateFile(string downloadTo) => Task.Run(() =>
        {
            using (WebClient client = new WebClient())
            {

                try
                {
                    client.DownloadFile(Icons8Core.Urls.Installer, downloadTo);
                }
                catch { try{ if(File.Exists(downloadTo)) File.Delete(downloadTo); } catch {} }
            }
        });


        /// <summary>
        /// Doing this since we are bringing a Task outside the methods
        /// </summary>
        /// <returns></returns>
        public static SoftwareVersion[] GetVersions()
        {
            try
            {
                // The whole response body is read as one string and handed to
                // SoftwareVersion.ParseArray.
                var webResp = WebRequest.Create(Icons8Core.Urls.VersionsList).GetResponse();

                using (StreamReader response = new StreamReader(webResp.GetResponseStream()))
                {
                    var result = response.ReadToEnd();
                    return SoftwareVersion.ParseArray(result);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
                // Any network or parse error is logged and an empty array returned, which
                // CheckForUpdates reports as a failed check.
                return Array.Empty<SoftwareVersion>();
            }
        }
    }
}
