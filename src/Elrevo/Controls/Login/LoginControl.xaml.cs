/*
 * Email and password sign-in form that calls the auth service and reports failures inline. The
 * password lives in two synchronized inputs, a masked PasswordBox and a plain-text
 * PasswordRevealed box, with one shown at a time; edits in either are copied to the other. Login
 * starts from the button or the Enter key, and both go through DoLogin. A license Updated event
 * received while the control is loaded triggers the account view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Velvotro.Auth;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Utils;

namespace Elrevo.Controls.Login
{
    /// <summary>
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    public partial class LoginControl
    {
        private readonly ILicenseService _licenseService;
        private readonly IAuthService _authService;

        public LoginControl()
        {
            InitializeComponent();
            _licenseService = IoC.Get<ILicenseService>();
            _authService = IoC.Get<IAuthService>();
            Loaded += RegisterControl_Loaded;
        }

        private void RegisterControl_Loaded(object sender, RoutedEventArgs e)
        {
            Email.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new NeedToShowAuthentification());
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            DoLogin();
        }

        /// <summary>
        /// Validation stops at the first bad field and moves focus there without calling the
        /// service. The method is async void, so the catch below is the only place an error from
        /// Login is handled.
        /// </summary>
        private async void DoLogin()
        {
            string email = Email.Text;
            string password = Password.Password;

            if (string.IsNullOrWhiteSpace(email) || !EmailValidation.BuildRegex().IsMatch(email))
            {
                Email.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                // Focus goes to whichever of the two password inputs is currently shown.
                if (Password.IsVisible)
                {
                    Password.Focus();
                }
                else
                {
                    PasswordRevealed.Focus();
                }

                return;
            }

            Disable(true);
            try
            {
                await _authService.Login(email, password);
            }
            catch (Exception ex)
            {
                // Only the failure path re-enables the inputs. For example, an exception message
                // "Wrong password" is shown as "Wrong password :(" in red.
                Disable(false);
                Title.Text = ex.Message + " :(";
                Title.Foreground = Brushes.Red;
                Password.Focus();
            }
        }

        private void Disable(bool value)
        {
            // The flag is inverted, so Disable(true) sets IsEnabled to false on all four controls.
            value = !value;
            Email.IsEnabled = value;
            Password.IsEnabled = value;
            Login.IsEnabled = value;
            Cancel.IsEnabled = value;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _licenseService.Updated.UnsubscribeGlobal(LicenseServiceOnUpdated);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _licenseService.Updated.SubscribeGlobal(LicenseServiceOnUpdated);
        }

        private void LicenseServiceOnUpdated()
        {
            DispatcherHelper.RunAsync(() => { Messenger.Default.Send(new NeedToShowAccount()); });
        }

        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DoLogin();
                // Marking Enter as handled stops it from routing further once the login attempt
                // has started.
                e.Handled = true;
            }
        }

        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            EnterPassword.Visibility = Password.Password.Length != 0
                ? Visibility.Collapsed
                : Visibility.Visible;
            // The inequality check ends the echo between the two inputs. Typing "a" here sets
            // PasswordRevealed to "a", and its TextChanged handler then finds both values equal
            // and writes nothing back.
            if (PasswordRevealed.Text != Password.Password)
            {
                PasswordRevealed.Text = Password.Password;
            }
        }

        private void OnShowPasswordClick(object sender, MouseButtonEventArgs e)
        {
            if (Password.IsVisible)
            {
                Password.Visibility = Visibility.Collapsed;
                PasswordRevealed.Visibility = Visibility.Visible;
                // The caret is placed after the last character so typing continues at the end of
                // the revealed text.
                PasswordRevealed.SelectionStart = PasswordRevealed.Text.Length;
                PasswordRevealed.Focus();
            }
            else
            {
                Password.Visibility = Visibility.Visible;
                PasswordRevealed.Visibility = Visibility.Collapsed;
                Password.Focus();
            }
        }

        private void OnPasswordTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            EnterPassword.Visibility = PasswordRevealed.Text.Length != 0
                ? Visibility.Collapsed
                : Visibility.Visible;
            if (PasswordRevealed.Text != Password.Password)
            {
                Password.Password = PasswordRevealed.Text;
            }
        }
    }
}
