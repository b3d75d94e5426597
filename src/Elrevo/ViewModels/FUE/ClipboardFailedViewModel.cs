/*
 * Shows a dialog when copying text to the clipboard fails, keeping the text from the
 * ClipboardFailedMessage so Retry can try again. Retry hides the dialog only when
 * ClipboardHelper.TrySetText reports success, while Cancel just hides it.
 */
#region

using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages.FUE;
using Elrevo.Utils;

#endregion

namespace Elrevo.ViewModels.FUE
{
    public class ClipboardFailedViewModel : ViewModelBase
    {
        private bool _isVisible;
        private string _forText;

        public ICommand CancelCommand { get; }
        public ICommand RetryCommand { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged();
            }
        }

        public ClipboardFailedViewModel()
        {
            CancelCommand = new RelayCommand(OnCancelCommand);
            RetryCommand = new RelayCommand(OnRetryCommand);

            Messenger.Default.Register<ClipboardFailedMessage>(this, OnClipboardFailedMessage);
        }

        private void OnRetryCommand()
        {
            // A second failure keeps the dialog open; _forText stays set until the next failure
            // message replaces it.
            IsVisible = !ClipboardHelper.TrySetText(_forText);
        }

        private void OnCancelCommand()
        {
            IsVisible = false;
        }

        private void OnClipboardFailedMessage(ClipboardFailedMessage msg)
        {
            Logger.Log("clipboardfailed");
            _forText = msg.ForText;
            IsVisible = true;
        }
    }
}
