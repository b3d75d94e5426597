/*
 * Controls whether the options panel is shown and which tab it has selected. Every login
 * navigation message, whether login, register, authorization or account, sets SelectedTab to 1, so
 * the same messages that swap Login2ViewModel's content also bring that tab forward.
 * HideOptionsCommand is the only command here, and it hides the panel.
 */
#region

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using System.Windows.Media.Animation;

using Lunacy.Mvvm;
using Lunacy.Logging;
using Lunacy.Base;

using Elrevo.Messages;
using Elrevo.Utils;

using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Extensions;


#endregion

namespace Elrevo.ViewModels.OptionsPanel
{
    public class OptionsPanelViewModel : ViewModelBase
    {
        private bool _isVisible;
        private int _selectedTab;

        public ICommand HideOptionsCommand { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// SelectedTab is an index; setting it raises a change notification even when the value is
        /// unchanged.
        /// </summary>
        public int SelectedTab
        {
            get => _selectedTab;
            set
            {
                _selectedTab = value;
                RaisePropertyChanged();
            }
        }

        public OptionsPanelViewModel()
        {
            HideOptionsCommand = new RelayCommand(OnHideOptions);

            Messenger.Default.Register<NeedToShowLogin>(this, ShowLogin);
            Messenger.Default.Register<NeedToShowRegister>(this, ShowRegister);
            Messenger.Default.Register<NeedToShowAuthentification>(this, ShowAuth);
            Messenger.Default.Register<NeedToShowAccount>(this, ShowAccount);
        }


        private void ShowAccount(NeedToShowAccount obj)
        {
            SelectedTab = 1;
        }

        private void ShowAuth(NeedToShowAuthentification obj)
        {
            SelectedTab = 1;
        }

        private void ShowRegister(NeedToShowRegister obj)
        {
            SelectedTab = 1;
        }

        private void ShowLogin(NeedToShowLogin obj)
        {
            SelectedTab = 1;
        }


        private void OnHideOptions()
        {
            IsVisible = false;
        }

        /// <summary>
        /// Unregisters the four handlers registered in the constructor; the pairs must stay in step
        /// or stale handlers remain.
        /// </summary>
        public override void CleanUp()
        {
            Messenger.Default.Unregister<NeedToShowLogin>(this, ShowLogin);
            Messenger.Default.Unregister<NeedToShowRegister>(this, ShowRegister);
            Messenger.Default.Unregister<NeedToShowAuthentification>(this, ShowAuth);
            Messenger.Default.Unregister<NeedToShowAccount>(this, ShowAccount);

            base.CleanUp();
        }
    }
}
