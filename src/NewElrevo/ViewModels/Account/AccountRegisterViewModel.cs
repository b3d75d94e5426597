/*
 * Registers a new account with the shared form's e-mail and password plus the newsletter choice.
 * Registration is allowed only after the terms are accepted. The terms flag sets whether the
 * create command can run, and the handler checks it again. Changing the flag calls Refresh, so
 * bound controls re-query the command. Success sends a sign-up analytics event, and failure puts
 * the exception message into the shared error message.
 */
using System;
using System.Windows.Input;
using Lunacy.Events;
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels.Account;

public class AccountRegisterViewModel : ViewModelBase
{
    private readonly AuthorizationViewModel _authorizationViewModel;

    private bool _isSubscribeToNewsletter;

    public bool IsAgreeWithTerms
    {
        get => field;
        set
        {
            Set(ref field, value);

            // Refresh runs even when Set found the value unchanged.
            Refresh();
        }
    }

    public bool IsSubscribeToNewsletter
    {
        get => _isSubscribeToNewsletter;
        set
        {
            _isSubscribeToNewsletter = value;
            RaisePropertyChanged(nameof(IsSubscribeToNewsletter));
        }
    }

    public ICommand AccountCreateCommand =>
        field ??= Make(OnAccountCreate, () => IsAgreeWithTerms);

    public AccountRegisterViewModel(AuthorizationViewModel authorizationViewModel)
    {
        _authorizationViewModel = authorizationViewModel;
    }

    private async void OnAccountCreate()
    {
        // The terms are checked again because the command can be executed without its can-execute
        // being consulted.
        if (!_authorizationViewModel.IsValid() || !IsAgreeWithTerms)
        {
            return;
        }

        using var loading = _authorizationViewModel.Loading.Block();
        try
        {
            var (login, password) = _authorizationViewModel;

            await _authorizationViewModel.AuthService.Register(
                login,
                password,
                _isSubscribeToNewsletter
            );

            BasicAnalytics.Default.SignUp("Velvotro");
        }
        catch (Exception exception)
        {
            _authorizationViewModel.ErrorMessage = exception.Message;
        }
    }

    /// <summary>
    /// The cast assumes Make returned an IRelayCommand.
    /// </summary>
    private void Refresh()
    {
        ((IRelayCommand)AccountCreateCommand).TryRaiseCanExecuteChanged();
    }
}
