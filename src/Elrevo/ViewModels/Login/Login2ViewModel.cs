/*
 * Holds the current login-area view model and swaps it in response to four navigation messages and
 * to license updates. The constructor subscribes to all of them and picks the account panel or the
 * authorization screen from the current authentication state; CleanUp must remove exactly the same
 * subscriptions. Each switch builds a new view model, so no form state survives navigation.
 */
using Lunacy.License;
using Lunacy.Mvvm;
using System.Windows;
using Velvotro.Core;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using Elrevo.Utils;

namespace Elrevo.ViewModels.Login
{
    public class Login2ViewModel : ViewModelBase
    {
        private ViewModelBase _currentViewModel;

        public ViewModelBase CurrentViewModel
        {
            get { return _currentViewModel; }
            set
            {
                _currentViewModel = value;
                RaisePropertyChanged("CurrentViewModel");
            }
        }

        public Login2ViewModel()
        {
            Messenger.Default.Register<NeedToShowLogin>(this, ToLogin);
            Messenger.Default.Register<NeedToShowRegister>(this, ToRegister);
            Messenger.Default.Register<NeedToShowAuthentification>(this, ToAuthentification);
            Messenger.Default.Register<NeedToShowAccount>(this, ToAccount);
            IoC.Get<ILicenseService>().Updated.SubscribeGlobal(OnLicenseUpdated);

            // Chooses the first screen from the authentication state at construction; a later
            // sign-in arrives only through OnLicenseUpdated or NeedToShowAccount.
            if (Icons8Core.IsAuthentificated)
            {
                // Called directly with null, so no message is sent and the options panel tab is
                // not changed.
                ToAccount(null);
            }
            else
            {
                ToAuthentification(null);
            }
        }

        public override void CleanUp()
        {
            Messenger.Default.Unregister<NeedToShowLogin>(this, ToLogin);
            Messenger.Default.Unregister<NeedToShowRegister>(this, ToRegister);
            Messenger.Default.Unregister<NeedToShowAuthentification>(this, ToAuthentification);
            Messenger.Default.Unregister<NeedToShowAccount>(this, ToAccount);
            // Mirrors the constructor's SubscribeGlobal with the same handler.
            IoC.Get<ILicenseService>().Updated.UnsubscribeGlobal(OnLicenseUpdated);

            base.CleanUp();
        }

        /// <summary>
        /// The kept sign-in ends after the window is built; the licence panel is shown then, on the
        /// dispatcher, without NeedToShowAccount, which would also open the options panel.
        /// </summary>
        private void OnLicenseUpdated()
        {
            DispatcherHelper.RunAsync(() =>
            {
                // Skips the swap when the account panel is already shown, so repeated updates do
                // not recreate it.
                if (Icons8Core.IsAuthentificated && CurrentViewModel is not LicensePanelViewModel)
                    ToAccount(null);
            });
        }

        /// <summary>
        /// The message argument is never read, so null is accepted.
        /// </summary>
        public void ToAuthentification(NeedToShowAuthentification obj)
        {
            CurrentViewModel = new AuthorizationViewModel();
        }

        public void ToAccount(NeedToShowAccount obj)
        {
            CurrentViewModel = new LicensePanelViewModel();
        }

        public void ToLogin(NeedToShowLogin obj)
        {
            CurrentViewModel = new LoginFormViewModel();
        }

        public void ToRegister(NeedToShowRegister obj)
        {
            CurrentViewModel = new RegisterFormViewModel();
        }
    }
}
