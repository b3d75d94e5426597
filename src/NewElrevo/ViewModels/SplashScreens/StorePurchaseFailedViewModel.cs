/*
 * Splash model for a failed store purchase. ErrorMessage starts empty and notifies on every set,
 * even an unchanged one. Close sends an empty SplashScreenMessage; the other commands open support
 * mail and a live chat page.
 */
using System.Windows.Input;
using Lunacy.Base;
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels.SplashScreens;

public class StorePurchaseFailedViewModel : ViewModelBase, ISplashScreen
{
	private string _errorMessage = string.Empty;

	public string ErrorMessage
	{
		get => _errorMessage;
		set
		{
			_errorMessage = value;
			RaisePropertyChanged(nameof(ErrorMessage));
		}
	}


	public ICommand CloseCommand { get; }
	public ICommand MailToIconsCommand { get; }
	public ICommand OpenLiveChatCommand { get; }

	public StorePurchaseFailedViewModel()
	{
		CloseCommand = new RelayCommand(() => Messenger.Default.Send(new SplashScreenMessage(null)));
		MailToIconsCommand = new RelayCommand(()
			=> IoC.Get<ILaunchService>().OpenUrlAsync("mailto:support@velvotro.com"));
		OpenLiveChatCommand = new RelayCommand(()
			=> IoC.Get<ILaunchService>().OpenUrlAsync("https://velvotro.com/contact?openChat=true"));
	}
}
