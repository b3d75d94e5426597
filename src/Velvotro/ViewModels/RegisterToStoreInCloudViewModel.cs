/*
 * Shows the popup asking the user to register or log in for cloud storage, at most once across
 * runs. The once-only flag is kept in SyncSettings. The popup's buttons send the login or register
 * navigation message through AppCore.Post, then hide the popup.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Messages;
using Velvotro.Sync;

namespace Velvotro.ViewModels
{
    public class RegisterToStoreInCloudViewModel : ViewModelBase
    {
        public ICommand CloseCommand { get; }
        public ICommand RegisterCommand { get; }
        public ICommand LoginCommand { get; }

        private bool _isVisible;
        private SyncSettings _settings;

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; RaisePropertyChanged("IsVisible"); }
        }

        public RegisterToStoreInCloudViewModel()
        {
            CloseCommand = new RelayCommand(OnCloseCommand);
            LoginCommand = new RelayCommand(OnLoginCommand);
            RegisterCommand = new RelayCommand(OnRegisterCommand);

            Messenger.Default.Register<RegisterToStoreInCloudMessage>(this, OnMessage);
        }

        private void OnMessage(RegisterToStoreInCloudMessage msg)
        {
            // Authenticated users never see the popup, and for them the shown flag stays unset.
            if (AppCore.IsAuthentificated)
                return;
            // The settings are loaded on the first message and reused after that, so the flag set
            // below is seen by later messages in the same run.
            var settings = _settings ?? (_settings = SettingsBase.Load<SyncSettings>());
            if (settings.IsLoginToSyncPopupShown)
                return;
            // The flag is set in memory before the save starts. Later messages in the same run
            // return early even if the save has not finished.
            settings.IsLoginToSyncPopupShown = true;
            // Saving runs on a thread-pool task that is not awaited, so showing the popup does not
            // wait for it.
            Task.Run(() => settings.Save());
            IsVisible = true;
        }

        private void OnCloseCommand()
        {
            IsVisible = false;
        }

        private void OnLoginCommand()
        {
            // Login2ViewModel and OptionsPanelViewModel register for this message type on
            // Messenger.Default.
            AppCore.Post.Send(new NeedToShowLogin());
            IsVisible = false;
        }

        private void OnRegisterCommand()
        {
            AppCore.Post.Send(new NeedToShowRegister());
            IsVisible = false;
        }
    }
}
