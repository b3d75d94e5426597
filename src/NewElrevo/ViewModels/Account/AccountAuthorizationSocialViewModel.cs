/*
 * Four commands each start a social sign-in through the shared AuthorizationViewModel's auth
 * service. Each then sends a login analytics event named after the provider, but only when the
 * sign-in reports success. OnAuth holds the shared loading block for the whole call. If the call
 * throws, OnAuth puts the message into the shared error message, logs the exception and returns
 * false. Each command is built on first read and then cached in its backing field.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lunacy.Auth;
using Lunacy.Events;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Velvotro.Auth;

namespace NewElrevo.ViewModels.Account;

public class AccountAuthorizationSocialViewModel : ViewModelBase
{
    private readonly AuthorizationViewModel _authorizationViewModel;

    public ICommand GitHubAuthCommand =>
        field ??= Make(() =>
        {
            OnAuthWithGoogleAnalytics(
                () => _authorizationViewModel.AuthService.AuthorizeWithGitHub(),
                "Github"
            );
        });

    public ICommand GoogleAuthCommand =>
        field ??= Make(() =>
        {
            OnAuthWithGoogleAnalytics(
                () => _authorizationViewModel.AuthService.AuthorizeWithGoogle(),
                "Google"
            );
        });

    public ICommand MsAuthCommand =>
        field ??= Make(() =>
        {
            OnAuthWithGoogleAnalytics(
                () => _authorizationViewModel.AuthService.AuthorizeWithMicrosoft(),
                "Microsoft"
            );
        });

    public ICommand AppleIdAuthCommand =>
        field ??= Make(() =>
        {
            OnAuthWithGoogleAnalytics(
                () => _authorizationViewModel.AuthService.AuthorizeWithApple(),
                "Apple"
            );
        });

    public AccountAuthorizationSocialViewModel(AuthorizationViewModel authorizationViewModel)
    {
        _authorizationViewModel = authorizationViewModel;
    }

    private async Task<bool> OnAuth(Func<Task<Icons8AuthResponse>> authAction)
    {
        // The using releases the block only after the awaited call has finished or thrown.
        using var loading = _authorizationViewModel.Loading.Block();

        try
        {
            var tokenResult = await authAction.Invoke();

            // A response with Success false returns false with no error message set.
            return tokenResult.Success;
        }
        catch (Exception exception)
        {
            _authorizationViewModel.ErrorMessage = exception.Message;
            Logger.Log(exception);
        }

        return false;
    }

    /// <summary>
    /// The method is async void so a command can start it without awaiting. Failures of the auth
    /// call itself are already caught inside OnAuth.
    /// </summary>
    private async void OnAuthWithGoogleAnalytics(
        Func<Task<Icons8AuthResponse>> authAction,
        string method
    )
    {
        var ok = await OnAuth(authAction);
        if (!ok)
        {
            return;
        }

        // The event is sent only after OnAuth returned true.
        BasicAnalytics.Default.Login(method);
    }
}
