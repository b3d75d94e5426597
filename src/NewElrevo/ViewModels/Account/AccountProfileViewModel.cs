/*
 * Backs the signed-in profile page. It shows the subscription period and offers commands to
 * refresh subscriptions, log out and delete the account. Refresh and log-out hold the shared
 * loading block during their call. Account deletion only opens a web page.
 */
using System;
using System.Windows.Input;
using Lunacy.Base;
using Lunacy.Mvvm;
using NewElrevo.ViewModels.Subscriptions;

namespace NewElrevo.ViewModels.Account;

public class AccountProfileViewModel : ViewModelBase
{
    private readonly AuthorizationViewModel _authorizationViewModel;

    public string SubscriptionName => SubscriptionsViewModel.Period;

    /// <summary>
    /// The container is asked again on every read, so this is not cached here.
    /// </summary>
    public ElrevoSubscriptionsViewModel SubscriptionsViewModel =>
        IoC.Get<ElrevoSubscriptionsViewModel>();

    public ICommand LogOutCommand => field ??= Make(OnLogOut);

    public ICommand UpdateCommand => field ??= Make(OnUpdate);

    public ICommand DeleteAccountCommand => field ??= Make(OnDeleteAccount);

    public AccountProfileViewModel(AuthorizationViewModel authorizationViewModel)
    {
        _authorizationViewModel = authorizationViewModel;
    }

    private async void OnUpdate()
    {
        using var loading = _authorizationViewModel.Loading.Block();
        // The block stays in place until the subscription update finishes.
        await _authorizationViewModel.UpdateSubscriptions();
    }

    private void OnLogOut()
    {
        using var loading = _authorizationViewModel.Loading.Block();
        try
        {
            _authorizationViewModel.AuthService.Logout();
        }
        catch (Exception exception)
        {
            // Log-out failures are shown in the shared error message but, unlike login failures,
            // are not logged.
            _authorizationViewModel.ErrorMessage = exception.Message;
        }
    }

    private void OnDeleteAccount()
    {
        Commands.Commands.OpenUrl.Execute("https://velvotro.com/profile/summary/userdata");
    }
}
