/*
 * Decides whether a blocking database-problem dialog is shown and handles its two buttons.
 * IsVisible is computed on every read: a corruption message forces it on, otherwise on non-UWP
 * builds it checks that the two database files exist and are large enough. The corruption message
 * switches the text to a recovery offer, and the main button either runs repository recovery on
 * UWP or opens the download page and ends the process elsewhere.
 */
#region

using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Extensions;
using Velvotro.Repository;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages.FUE;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

#endregion

namespace Elrevo.ViewModels.FUE
{
    public class DataBaseNotFoundViewModel : ViewModelBase
    {
        public bool IsVisible
        {
            get
            {
                // The corruption flag wins over every other test, including the UWP exclusion
                // below.
                if (_isDatabaseCorrupted)
                {
                    return true;
                }



                if (Velvotro.Core.Icons8Core.IsUWP) return false;
                
                try
                {
                    var dbPath = Icons8Core.FileSystem.GetDataBaseDirectory().FullName;
                    var iconsFile = new FileInfo(Path.Combine(dbPath, "FullIcons.ldb"));
                    var indexFile = new FileInfo(Path.Combine(dbPath, "FullIconsIndex.ldb"));

                    // Shown when a file is missing or too small: index under 1 MiB or icons file
                    // under 200 MiB; e.g. a 150 MiB icons file shows the dialog.
                    bool visible = !iconsFile.Exists || !indexFile.Exists || indexFile.Length < 1024*1024 || iconsFile.Length < 200*1024*1024;
                    // Reading IsVisible has a side effect: a positive result also blocks news.
                    if (visible) NewsViewModel.IsBlocked = true;

                    return visible;
                }
                catch (System.Exception ex)
                {
                    Logger.Log(ex);
                    // Errors are logged and reported without waiting, and the dialog stays hidden.
                    MicrosoftTeams.Send(IconsApp.CreatePayload(ex), "https://teams-webhook.example/<TEAMS_WEBHOOK_URL>").DoNotWait();
                    return false;
                }
            }
        }


        private bool _isDatabaseCorrupted;


        public string Message { get; set; } = "Please get and install the latest version of Elrevo.";
        public string OkText { get; set; } = "Get latest version";

        public ICommand CloseCommand { get; }
        public ICommand DownloadUpdateCommand { get; }


        public DataBaseNotFoundViewModel()
        {
            CloseCommand = new RelayCommand(OnClose);
            DownloadUpdateCommand = new RelayCommand(OnDownloadUpdate);
            Messenger.Default.Register<DatabaseCorruptedMessage>(this, OnDatabaseCorruptedMessage);
        }

        private void OnDatabaseCorruptedMessage(DatabaseCorruptedMessage msg)
        {
            // Repeated corruption messages are ignored after the first.
            if (_isDatabaseCorrupted) return;

            _isDatabaseCorrupted = true;
            Message = "We can try to recover database";
            if (Icons8Core.IsUWP) OkText = "Run recovery";

            // IsVisible has no backing field, so raising it makes bindings re-read the getter,
            // which now returns true.
            RaisePropertyChanged("IsVisible", "Message", "OkText");

            Logger.Log("database corrupt");
        }

        private void OnDownloadUpdate()
        {
            if (Icons8Core.IsUWP)
            {
                // After recovery the flag is cleared; re-raising IsVisible then yields false,
                // since the getter returns false on UWP.
                IconsApp.Repo.RecoverDatabase();
                _isDatabaseCorrupted = false;
                RaisePropertyChanged("IsVisible");
            }
            else
            {
                Icons8Core.NavigatePath(Icons8Core.Urls.DownloadNewVersion + Icons8Core.Urls.GetQuery(AnalyticsEventType.ElrevoUpdateBtnClicked));
                OnClose();
            }
        }

        private void OnClose()
        {
            // Kills the current process at once, so both buttons end the app without a normal
            // shutdown.
            Process.GetCurrentProcess().Kill();
        }
    }
}
