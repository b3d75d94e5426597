/*
 * Backs the sign-in choice screen: Login and Register only broadcast NeedToShowLogin or
 * NeedToShowRegister, which Login2ViewModel uses to swap the shown form and OptionsPanelViewModel
 * uses to select its tab.
 */
using Lunacy.Mvvm;

using System.Windows;
using Velvotro.Core;
using Elrevo.Messages;


namespace Elrevo.ViewModels.Login
{
    public class AuthorizationViewModel : ViewModelBase
    {
        public RelayCommand Login { get; }
        public RelayCommand Register { get; }
        public RelayCommand MsAuth { get; }

        public AuthorizationViewModel()
        {
            Login = new RelayCommand(OnLogin);
            Register = new RelayCommand(OnRegister);
            MsAuth = new RelayCommand(OnMsAuth);
        }

        private void OnMsAuth()
        {
        }

        private void OnLogin()
        {
            Messenger.Default.Send(new NeedToShowLogin());
        }

        private void OnRegister()
        {
            Messenger.Default.Send(new NeedToShowRegister());
        }
    }
}
