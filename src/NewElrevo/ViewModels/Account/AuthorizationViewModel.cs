/*
 * Backs the sign-in form. It holds the email and password, raising a change notification on every
 * set, validates them into a single ErrorMessage, and reacts to changes in the auth service. The
 * constructor initializes the service, subscribes to AuthChanged and pre-fills the stored email,
 * and CleanUp removes that subscription. On login the handler stores the email and refreshes the
 * shared subscriptions view model, and on logout it resets that view model. Both paths then invoke
 * the caller's callback and broadcast a reload message. Callers run IsValid and then read the
 * credentials through Deconstruct.
 */
using Lunacy.Base;
using Lunacy.IO;
using Lunacy.License;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Lunacy.Threading;
using Velvotro.Tools;
using NewElrevo.Settings;
using NewElrevo.ViewModels.Subscriptions;

namespace NewElrevo.ViewModels.Account;

public class AuthorizationViewModel : ViewModelBase
{
    public IAuthService AuthService { get; }
    public ILaunchService LaunchService { get; }

    public Blocker Loading { get; } = new Blocker();

    private const int MinPasswordLength = 6;
    private string _email;
    private string _password;
    private readonly string _emailErrorText = "Invalid email address";
    /// <summary>
    /// Built from MinPasswordLength, so with the current constant it reads "Must be at least 6
    /// characters long".
    /// </summary>
    private readonly string _passwordErrorText = $"Must be at least {MinPasswordLength} characters long";
    /// <summary>
    /// Receives the login state after each auth change. It may be null, since it is invoked with ?.
    /// </summary>
    private readonly Action<bool> _actionAuthChanged;

    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            RaisePropertyChanged();
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            _password = value;
            RaisePropertyChanged();
        }
    }

    private string errorMessage;
    public string ErrorMessage
    {
        get => errorMessage;
        set
        {
            errorMessage = value;
            RaisePropertyChanged();
        }
    }

    private bool isUnauthorizedBlocker;
    public bool IsUnauthorizedBlocker
    {
        get => isUnauthorizedBlocker;
        set
        {
            isUnauthorizedBlocker = value;
            RaisePropertyChanged();
        }
    }

    public AuthorizationViewModel(IAuthService authService, ILaunchService launchService, Action<bool> actionAuthChanged)
    {
        AuthService = authService;
        LaunchService = launchService;
        _actionAuthChanged = actionAuthChanged;

        // Initialize runs before the handler is attached, so an AuthChanged raised synchronously
        // during Initialize does not reach this view model.
        AuthService.Initialize();
        AuthService.AuthChanged += AuthServiceOnAuthChanged;

        Email = IoC.Get<ISettingsService>().Get(ElrevoSettings.AccountEmail);
    }

    public override void CleanUp()
    {
        // Without this, the service keeps a reference to this instance and the handler keeps
        // running after the view is gone.
        AuthService.AuthChanged -= AuthServiceOnAuthChanged;
    }

    /// <summary>
    /// The subscription refresh is awaited before the callback and the message, so both of them
    /// observe the updated subscriptions.
    /// </summary>
    async void AuthServiceOnAuthChanged(object sender, AuthArgs e)
    {
        if(AuthService.IsLoggedIn)
        {
            // If Auth is null, Email becomes null and null is stored as the account email.
            Email = AuthService.Auth?.Email;
            IoC.Get<ISettingsService>().Set(ElrevoSettings.AccountEmail, Email);
            await UpdateSubscriptions();
        }
        else
        {
            IoC.Get<ElrevoSubscriptionsViewModel>().Reset();
        }
            
        // The flag is only ever cleared here, and only on a login.
        if(IsUnauthorizedBlocker && AuthService.IsLoggedIn)
        {
            IsUnauthorizedBlocker = false;
        }

        _actionAuthChanged?.Invoke(AuthService.IsLoggedIn);

        Messenger.Default.Send(new IconsCollectionsReloadMessage(AuthService.IsLoggedIn));
    }

    public async Task UpdateSubscriptions()
    {
        try
        {
            var subscriptionResponse = await AuthService.GetSubscriptions();
            IoC.Get<ElrevoSubscriptionsViewModel>().Update(subscriptionResponse);
            // nameof yields only the string "SubscriptionName", so the notification is raised on
            // this view model under that name.
            RaisePropertyChanged(nameof(AccountProfileViewModel.SubscriptionName));
        }
        catch(Exception e)
        {
            // The failure is kept in ErrorMessage and logged instead of propagating, which keeps
            // the awaiting async void handler from throwing.
            ErrorMessage = e.Message;

            Logger.Log($"User profile update: {e.Message}", LogStatus.Error);
        }
    }
        

    public void ErrorsClear()
    {
        ErrorMessage = null;
    }

    /// <summary>
    /// The email is checked first, and IsEmailValid clears ErrorMessage, so at most one message is
    /// shown. For example, a 5-character password such as "abc12" fails and sets the password text.
    /// </summary>
    public bool IsValid()
    {
        if (!IsEmailValid())
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(Password) || Password.Length < MinPasswordLength)
        {
            ErrorMessage = _passwordErrorText;
            return false;
        }

        return true;
    }

    public bool IsEmailValid()
    {
        ErrorsClear();

        // Null or whitespace short-circuits before the regex is applied.
        if (string.IsNullOrWhiteSpace(Email) || !EmailValidation.EmailRegex().IsMatch(Email))
        {
            ErrorMessage = _emailErrorText;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lets callers write var (email, password) = viewModel. It reads the backing fields directly.
    /// </summary>
    public void Deconstruct(out string email, out string password)
    {
        email = _email;
        password = _password;
    }
}
