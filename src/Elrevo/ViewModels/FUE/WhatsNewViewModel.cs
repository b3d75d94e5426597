/*
 * Shows a what's-new popup at most once per installed version. The constructor compares the entry
 * assembly's product version with the last saved one, stores the new version synchronously, and
 * shows the popup only when the version equals the single hardcoded value. While shown, it sets
 * NewsViewModel.IsBlocked.
 */
using Lunacy.Base;
using Velvotro.Core.Interfaces;
using System.Windows.Input;
using Lunacy.Mvvm;
using System.Diagnostics;
using System.Reflection;

namespace Elrevo.ViewModels.FUE;

public class WhatsNewViewModel : ViewModelBase
{
    private bool _isVisible;

    public ICommand CancelCommand { get; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public WhatsNewViewModel()
    {
        CancelCommand = new RelayCommand(OnCancelCommand);
        var settings = IoC.Get<IMainSettings>();
        var v = Assembly.GetEntryAssembly()!.Location;
        var ver = FileVersionInfo.GetVersionInfo(v);
        var pickVersion = ver.ProductVersion;
        if (settings.LastVersion == pickVersion)
        {
            return;
        }

        settings.LastVersion = pickVersion;
        settings.Save();

        IsVisible = ver.ProductVersion == "9.6.0.0";
        if (IsVisible)
        {
            // NewsViewModel reads this flag only after its download finishes, so a news popup that
            // is still loading is suppressed.
            NewsViewModel.IsBlocked = true;
        }
    }

    private void OnCancelCommand()
    {
        IsVisible = false;
    }
}
