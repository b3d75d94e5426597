/*
 * Hosts the account dialog. It builds one AuthorizationViewModel and gives it to the social, login
 * and register page models, so they share one loading block, error message and auth service. While
 * a profile page exists it is always the page shown. Otherwise the shown page is whichever of
 * login or register was last chosen. AuthChanged is passed in as the auth-change callback: it
 * builds or drops the profile page and resets the stored page to login. CleanUp must run to detach
 * the messenger and store handlers that the constructor attaches.
 */
using System;
using System.Windows.Input;
using Lunacy.Base;
using Lunacy.Events;
using Lunacy.License;
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels.Account;

public class AccountViewModel : ViewModelBase, IDialog
{
    private object _currentPage;
    /// <summary>
    /// The service is resolved again on every use, so subscribing and unsubscribing each reach
    /// whatever instance the container returns at that moment.
    /// </summary>
    private static IStoreService _storeService => IoC.Get<IStoreService>();

    public AuthorizationViewModel AuthorizationViewModel { get; }

    public AccountAuthorizationSocialViewModel AuthorizationSocialViewModel { get; }

    public AccountLoginViewModel LoginViewModel { get; }

    public AccountRegisterViewModel RegisterViewModel { get; }

    public AccountProfileViewModel ProfileViewModel { get; private set; }

    public object CurrentPage
    {
        // While logged in, setting CurrentPage changes the stored page but not the page shown.
        get => ProfileViewModel ?? _currentPage;
        private set
        {
            _currentPage = value;
            // Switching pages clears the errors, so a login error does not follow the user onto
            // the register page.
            AuthorizationViewModel.ErrorsClear();
            RaisePropertyChanged(nameof(CurrentPage));
        }
    }

    public bool IsLoggedIn => AuthorizationViewModel.AuthService.IsLoggedIn;

    public string Title => "Authorization";

    public ICommand GoToLogInCommand =>
        field ??= Make(() =>
        {
            CurrentPage = LoginViewModel;
        });

    public ICommand GoToRegisterCommand =>
        field ??= Make(() =>
        {
            CurrentPage = RegisterViewModel;
        });

    public ICommand OpenPasswordForgotCommand => field ??= Make(OnOpenPasswordForgot);

    public AccountViewModel()
    {
        AuthorizationViewModel = new AuthorizationViewModel(
            IoC.Get<IAuthService>(),
            IoC.Get<Lunacy.Base.ILaunchService>(),
            AuthChanged
        );

        AuthorizationSocialViewModel = new AccountAuthorizationSocialViewModel(
            AuthorizationViewModel
        );
        LoginViewModel = new AccountLoginViewModel(AuthorizationViewModel);
        RegisterViewModel = new AccountRegisterViewModel(AuthorizationViewModel);

        // The field is set directly, so the setter's error clearing and notification are skipped
        // during construction.
        _currentPage = LoginViewModel;

        Messenger.Default.Register<AccountUnauthorizedBlockerMessage>(
            this,
            OnAccountUnauthorizedBlockerMessage
        );
        _storeService.NeedToShowLogin += StoreServiceOnNeedToShowLogin;

        // This is not awaited, so the constructor returns before the subscriptions finish
        // updating.
        AuthorizationViewModel.UpdateSubscriptions();
    }

    public override void CleanUp()
    {
        Messenger.Default.Unregister<AccountUnauthorizedBlockerMessage>(
            this,
            OnAccountUnauthorizedBlockerMessage
        );
        _storeService.NeedToShowLogin -= StoreServiceOnNeedToShowLogin;
    }

    public void OpenDialog()
    {
        // Reopening the dialog resyncs the profile page with the current login state.
        AuthChanged(AuthorizationViewModel.AuthService.IsLoggedIn);
        AuthorizationViewModel.ErrorsClear();
    }

    private void AuthChanged(bool isLoggedIn)
    {
        ProfileViewModel = isLoggedIn ? new AccountProfileViewModel(AuthorizationViewModel) : null;
        // The stored page is reset without the setter, so errors are not cleared here. The
        // notification below still covers CurrentPage.
        _currentPage = LoginViewModel;

        RaisePropertyChanged(nameof(CurrentPage), nameof(ProfileViewModel), nameof(IsLoggedIn));
    }

    private void OnAccountUnauthorizedBlockerMessage(AccountUnauthorizedBlockerMessage message)
    {
        // A signed-in user is never blocked.
        if (AuthorizationViewModel.AuthService.IsLoggedIn)
        {
            return;
        }

        // The blocker flag is set before the dialog state is refreshed.
        AuthorizationViewModel.IsUnauthorizedBlocker = true;

        OpenDialog();
    }

    private void OnOpenPasswordForgot()
    {
        BasicAnalytics.Default.OpenURL("https://velvotro.com/profile/summary");

        // The URL is opened without awaiting.
        AuthorizationViewModel.LaunchService.OpenUrlAsync(
            "https://velvotro.com/profile/summary"
        );
    }

    private void StoreServiceOnNeedToShowLogin(object sender, EventArgs e)
    {
        // Asks for this dialog to be shown through the messenger.
        Messenger.Default.Send(new DialogMessage(this));
    }
}
