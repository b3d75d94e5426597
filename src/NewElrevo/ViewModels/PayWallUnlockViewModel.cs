/*
 * Unlock paywall dialog: callers set Title, UnlockText and UnlockUrl before sending it, and
 * OpenDialog re-raises the texts and login state. Its commands open the vendor site or send the
 * account dialog through the messenger.
 */
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Mvvm;
using System.Windows.Input;

namespace NewElrevo.ViewModels;

public class PayWallUnlockViewModel : ViewModelBase, IDialog
{
	public string Title { get; set; }
	public string UnlockText { get; set; }
	public string UnlockUrl { get; set; }

	/// <summary>
	/// Read live from the auth service, but views see it again only after a notification.
	/// </summary>
	public bool IsLoggedIn => IoC.Get<IAuthService>().IsLoggedIn;

	private ICommand _goToIcons8Command;

	public ICommand GoToIcons8Command => _goToIcons8Command ??= Make(
		() => IoC.Get<ILaunchService>().OpenUrlAsync("https://velvotro.com"));

	private ICommand _logInCommand;

	public ICommand LogInCommand =>
		_logInCommand ??= Make(() => { Messenger.Default.Send(new DialogMessage(MainViewModel.Locator.AccountViewModel)); });

	public void OpenDialog()
	{
		RaisePropertyChanged(nameof(IsLoggedIn), nameof(Title), nameof(UnlockText));
	}
}
