/*
 * Controls the options panel's visibility and its selected tab. It listens for the same four
 * login, register, authorization and account messages as the authorization host. Any one of them
 * switches SelectedTab to index 1, so the panel shows the tab holding those screens. Cleanup
 * removes the registrations.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Messages;
using System.Windows.Input;

namespace Velvotro.ViewModels.OptionsPanel
{
    public class OptionsPanelViewModel: ViewModelBase
    {
        public ICommand HideOptionsCommand { get; }

        public OptionsPanelViewModel()
        {
            HideOptionsCommand = new RelayCommand(OnHideOptions);
            Messenger.Default.Register<NeedToShowLogin>(this, (s) => SelectedTab = 1);
            Messenger.Default.Register<NeedToShowRegister>(this, (s) => SelectedTab = 1);
            Messenger.Default.Register<NeedToShowAuthentification>(this, (s) => SelectedTab = 1);
            Messenger.Default.Register<NeedToShowAccount>(this, (s) => SelectedTab = 1);
        }

        private void OnHideOptions()
        {
            // Only hides the panel. Nothing in this class sets IsVisible back to true.
            IsVisible = false;
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; RaisePropertyChanged("IsVisible"); }
        }

        private int _selectedTab;
        public int SelectedTab
        {
            get { return _selectedTab; }
            set { _selectedTab = value; RaisePropertyChanged("SelectedTab"); }
        }

        /// <summary>
        /// Unregisters by message type for this recipient, which removes the four lambdas added in
        /// the constructor.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<NeedToShowLogin>(this);
            Messenger.Default.Unregister<NeedToShowRegister>(this);
            Messenger.Default.Unregister<NeedToShowAuthentification>(this);
            Messenger.Default.Unregister<NeedToShowAccount>(this);
            base.Cleanup();
        }
    }
}
