/*
 * Shows a rate-the-app popup when a RateUsMessage arrives, but only on UWP and only until the user
 * rates or opts out. Both of those choices set DontAskAgainRateUs, which OnMessage checks, and
 * save the settings on a worker thread.
 */
using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Core.Interfaces;
using Lunacy.Base;
using Lunacy.Mvvm;
using Elrevo.Messages.FUE;
using System.Threading.Tasks;

namespace Elrevo.ViewModels.FUE;

public class RateUsViewModel : ViewModelBase
{
    private bool _isVisible;

    private readonly IMainSettings _settings = IoC.Get<IMainSettings>();

    public ICommand CloseCommand { get; }

    public ICommand RateCommand { get; }

    public ICommand DontAskAgainCommand { get; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public RateUsViewModel()
    {
        CloseCommand = new RelayCommand(OnCloseCommand);
        RateCommand = new RelayCommand(OnRateCommand);
        DontAskAgainCommand = new RelayCommand(OnDontAskAgainCommand);

        Messenger.Default.Register<RateUsMessage>(this, OnMessage);
    }

    private void OnMessage(RateUsMessage msg)
    {
        if (!Icons8Core.IsUWP)
        {
            return;
        }

        if (_settings.DontAskAgainRateUs)
        {
            return;
        }

        IsVisible = true;
    }

    /// <summary>
    /// Closing without choosing leaves the setting unchanged, so a later message shows the popup
    /// again.
    /// </summary>
    private void OnCloseCommand()
    {
        IsVisible = false;
    }

    private void OnRateCommand()
    {
        Icons8Core.NavigatePath("ms-windows-store://review/?ProductId=YOUR_STORE_PRODUCT_ID");
        // Rating also counts as opting out, so the popup is not offered again.
        OnDontAskAgainCommand();
    }

    private void OnDontAskAgainCommand()
    {
        _settings.DontAskAgainRateUs = true;
        Task.Run(() => _settings.Save());
        IsVisible = false;
    }
}
