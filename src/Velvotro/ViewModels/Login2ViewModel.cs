/*
 * Hosts the authorization area and swaps the view model shown in it. There are four navigation
 * messages from Messenger.Default, one per screen. The constructor registers for all four and then
 * picks the first screen from AppCore.IsAuthentificated. Each handler replaces CurrentViewModel
 * with a new instance, so the previous screen's state is dropped. Cleanup unregisters all four
 * message types before running the base cleanup.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Messages;

namespace Velvotro.ViewModels
{
    public class Login2ViewModel : ViewModelBase
    {
        private ViewModelBase _currentViewModel;
        public ViewModelBase CurrentViewModel
        {
            get { return _currentViewModel; }
            // The view binds to this property to choose which child view to render.
            set { _currentViewModel = value; RaisePropertyChanged("CurrentViewModel"); }
        }

        public Login2ViewModel()
        {
            Messenger.Default.Register<NeedToShowLogin>(this, ToLogin);
            Messenger.Default.Register<NeedToShowRegister>(this, ToRegister);
            Messenger.Default.Register<NeedToShowAuthentification>(this, ToAuthentification);
            Messenger.Default.Register<NeedToShowAccount>(this, ToAccount);

            // The handlers ignore their argument, so they are called with null here to choose the
            // first screen.
            if (AppCore.IsAuthentificated)
            {
                ToAccount(null);
            }
            else
            {
                ToAuthentification(null);
            }

        }
        
        public override void Cleanup()
        {
            Messenger.Default.Unregister<NeedToShowLogin>(this);
            Messenger.Default.Unregister<NeedToShowRegister>(this);
            Messenger.Default.Unregister<NeedToShowAuthentification>(this);
            Messenger.Default.Unregister<NeedToShowAccount>(this);
            base.Cleanup();
        }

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
