/*
 * Offers registration or login for cloud sync at most once. A RegisterToStoreInCloudMessage shows
 * the popup only to a user who is not authenticated and has not seen it before. The seen flag is
 * saved before the popup appears. Login and Register hand off to other views through messenger
 * messages and hide the popup.
 */
using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Sync;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using System.Threading.Tasks;

namespace Elrevo.ViewModels.FUE;

public class RegisterToStoreInCloudViewModel : ViewModelBase
{
    /// <summary>
    /// Loaded lazily on the first message that gets past the authentication check, then reused for
    /// later messages.
    /// </summary>
    private SyncSettings? _settings;
    private bool _isVisible;

    public ICommand CloseCommand { get; }

    public ICommand RegisterCommand { get; }

    public ICommand LoginCommand { get; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            RaisePropertyChanged(nameof(IsVisible));
        }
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
        if (Icons8Core.IsAuthentificated)
        {
            // already authentificated
            return;
        }

        // check if showed popup in past
        _settings ??= SettingsBase.Load<SyncSettings>();
        if (_settings.IsLoginToSyncPopupShown)
        {
            return;
        }

        // The flag is set before the popup is shown, so a popup that is closed or ignored never
        // returns; the save runs on a worker thread.
        _settings.IsLoginToSyncPopupShown = true;
        Task.Run(() => _settings.Save());

        IsVisible = true;
    }

    private void OnCloseCommand()
    {
        IsVisible = false;
    }

    private void OnLoginCommand()
    {
        Messenger.Default.Send(new NeedToShowLogin());
        IsVisible = false;
    }

    private void OnRegisterCommand()
    {
        Messenger.Default.Send(new NeedToShowRegister());
        IsVisible = false;
    }
}
