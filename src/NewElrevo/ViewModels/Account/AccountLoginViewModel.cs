/*
 * Logs in either with the e-mail and password in the shared AuthorizationViewModel or with a token
 * read from the clipboard. Both paths hold the shared loading block during the auth call. A
 * "Velvotro" login analytics event is sent only when that call completes without throwing. On
 * failure, the exception message goes to the shared error message and a log entry.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lunacy.Base;
using Lunacy.Events;
using Lunacy.Logging;
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels.Account;

public class AccountLoginViewModel : ViewModelBase
{
    private readonly AuthorizationViewModel _authorizationViewModel;

    public ICommand LogInCommand => field ??= Make(OnLogIn);

    public ICommand LogInWithTokenCommand => field ??= Make(OnLogInWithToken);

    public AccountLoginViewModel(AuthorizationViewModel authorizationViewModel)
    {
        _authorizationViewModel = authorizationViewModel;
    }

    private async void OnLogIn()
    {
        // The form check runs before the loading block, so invalid input returns with no loading
        // state.
        if (!_authorizationViewModel.IsValid())
        {
            return;
        }

        using var loading = _authorizationViewModel.Loading.Block();
        try
        {
            // This relies on the shared view model's deconstruction into login and password.
            var (login, password) = _authorizationViewModel;

            await _authorizationViewModel.AuthService.Login(login, password);

            BasicAnalytics.Default.Login("Velvotro");
        }
        catch (Exception exception)
        {
            _authorizationViewModel.ErrorMessage = exception.Message;
            Logger.Log("Log in: " + exception.Message);
        }
    }

    /// <summary>
    /// Only the token is sent, so the e-mail and password fields are not checked; an earlier error
    /// is cleared, as a valid form's check clears it.
    /// </summary>
    private async Task OnLogInWithToken(string token)
    {
        _authorizationViewModel.ErrorsClear();

        using var loading = _authorizationViewModel.Loading.Block();
        try
        {
            await _authorizationViewModel.AuthService.TryRefresh(token);

            BasicAnalytics.Default.Login("Velvotro");
        }
        catch (Exception exception)
        {
            _authorizationViewModel.ErrorMessage = exception.Message;
            Logger.Log("Log in: " + exception.Message);
        }
    }

    private async void OnLogInWithToken()
    {
        var text = await IoC.Get<Lunacy.Gdf.Abstract.IClipboardService>().GetText();

        // Null clipboard text or text without the fixed prefix is ignored silently, with no error
        // shown. The "== true" comparison is what makes the null case false.
        if (text?.StartsWith("eyJhbGciOiJIUzI1NiIsInR5cCI6IkpXVCJ9.") == true)
        {
            await OnLogInWithToken(text);
        }
    }
}
