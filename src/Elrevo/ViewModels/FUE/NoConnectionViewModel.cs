/*
 * Shows a no-connection popup for the latest NoConnectionMessage received through the messenger
 * and lets the user retry or cancel. The message carries the text and an optional async retry
 * delegate. Its Complete and Cancel calls report the outcome back to the sender.
 */
using System.Windows.Input;
using Velvotro.Core;
using Lunacy.Mvvm;
using Elrevo.Messages.FUE;

namespace Elrevo.ViewModels.FUE;

public class NoConnectionViewModel : ViewModelBase
{
    private NoConnectionMessage? _currentMessage;
    private bool _isVisible;
    private bool _isControlsEnabled = true;

    public string? Text => _currentMessage?.Message;

    /// <summary>
    /// The retry button appears only when the message supplies a retry delegate.
    /// </summary>
    public bool IsRetryVisible => _currentMessage?.RetryAction != null;

    public ICommand CancelCommand { get; }

    public ICommand RetryCommand { get; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public bool IsControlsEnabled
    {
        get => _isControlsEnabled;
        set
        {
            _isControlsEnabled = value;
            RaisePropertyChanged(nameof(IsControlsEnabled));
        }
    }

    public NoConnectionViewModel()
    {
        CancelCommand = new RelayCommand(OnCancelCommand);
        RetryCommand = new RelayCommand(OnRetryCommand);
        Messenger.Default.Register<NoConnectionMessage>(this, OnNoConnectionMessage);
    }

    private async void OnRetryCommand()
    {
        if (_currentMessage?.RetryAction == null)
        {
            return;
        }

        // Controls stay disabled while the retry is awaited so it cannot be started twice. A false
        // result keeps the popup open and re-enables the controls.
        IsControlsEnabled = false;

        var result = await _currentMessage.RetryAction.Invoke();
        if (result)
        {
            _currentMessage.Complete();
            _currentMessage = null;
            IsVisible = false;
        }

        IsControlsEnabled = true;
    }

    private void OnCancelCommand()
    {
        if (_currentMessage == null)
        {
            return;
        }

        _currentMessage.Cancel();
        _currentMessage = null;
        IsVisible = false;
    }

    private void OnNoConnectionMessage(NoConnectionMessage msg)
    {
        // A new message replaces the current one without completing or cancelling the old one.
        _currentMessage = msg;
        // Text and IsRetryVisible are computed properties, so their notifications are raised by
        // hand.
        RaisePropertyChanged(nameof(Text), nameof(IsRetryVisible));
        IsVisible = true;
    }
}
