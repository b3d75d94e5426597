/*
 * Decides whether the missing-database screen is shown by checking two database files in the data
 * directory, and offers either closing the process or opening the download page before closing it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Velvotro.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace Velvotro.ViewModels
{
    public class DataBaseNotFoundViewModel : ViewModelBase
    {
        public bool IsVisible
        {
            get
            {
                try
                {
                    var directory = AppCore.FileSystem.GetDataBaseDirectory().FullName;
                    var mainDbFile = new FileInfo(Path.Combine(directory, "NewIcons.db"));
                    var indexDbFile = new FileInfo(Path.Combine(directory, "NewIconsIndex.db"));
                    // Visible when either file is missing or smaller than its minimum byte size;
                    // any exception while checking also counts as visible.
                    return !mainDbFile.Exists || !indexDbFile.Exists || indexDbFile.Length < 1049600L
                           || mainDbFile.Length < 209715200L;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        public ICommand CloseCommand { get; private set; }
        public ICommand DownloadUpdateCommand { private set; get; }

        public DataBaseNotFoundViewModel()
        {
            CloseCommand = new RelayCommand(OnClose);
            DownloadUpdateCommand = new GalaSoft.MvvmLight.Command.RelayCommand(OnDownloadUpdate);
        }

        private void OnDownloadUpdate()
        {
            AppCore.NavigatePath(AppCore.Urls.DownloadNewVersion);
            // Opens the download link first, then ends the process through OnClose.
            OnClose();
        }

        private void OnClose()
        {
            // Kills the current process at once, with no normal shutdown.
            Process.GetCurrentProcess().Kill();
        }
    }
}
