/*
 * Shows an error dialog whose header and two lines come from each ErrorMessage received. The text
 * properties are set privately and announced before IsVisible turns on, so the dialog opens with
 * the new text, and a later message replaces it. Ok hides the dialog, while contact support opens
 * the support chat without closing it.
 */
#region

using System.Windows.Input;
using Velvotro.Core;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages.FUE;

#endregion

namespace Elrevo.ViewModels.FUE
{
    public class ErrorMessageViewModel : ViewModelBase
    {
        private bool _isVisible;

        public string Header { get; private set; }
        public string Line1 { get; private set; }
        public string Line2 { get; private set; }

        public ICommand OkCommand { get; }
        public ICommand ContactSupportCommand { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged();
            }
        }

        public ErrorMessageViewModel()
        {
            OkCommand = new RelayCommand(OnOkCommand);
            ContactSupportCommand = new RelayCommand(OnContactSupportCommand);
            Messenger.Default.Register<ErrorMessage>(this, OnErrorMessage);
        }

        private void OnContactSupportCommand()
        {
            Icons8Core.NavigatePath(Icons8Core.Urls.SupportChatUrl);
        }

        private void OnOkCommand()
        {
            IsVisible = false;
        }

        private void OnErrorMessage(ErrorMessage msg)
        {
            Header = msg.Header;
            Line1 = msg.Line1;
            Line2 = msg.Line2;
            RaisePropertyChanged(nameof(Header), nameof(Line1), nameof(Line2));

            // News is blocked through the static flag; hiding the dialog with Ok does not clear
            // it.
            NewsViewModel.IsBlocked = true;
            IsVisible = true;
        }
    }
}
