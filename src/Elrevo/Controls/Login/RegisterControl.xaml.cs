/*
 * Code-behind for a registration form. DoRegister requires an email that matches the validation
 * regex and a non-blank password, disables the inputs and awaits the auth service; on failure it
 * re-enables them and shows the error in red in the title. While the control is loaded, it listens
 * to the license service's Updated event and sends a message through the dispatcher to show the
 * account view. The password lives in both a PasswordBox and a plain TextBox that are kept in
 * sync, with one visible at a time.
 */
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Velvotro.Core.Extensions;

#pragma warning disable VSTHRD100

namespace Elrevo.Controls.Login
{
    public partial class RegisterControl
    {
        private readonly ILicenseService _licenseService;
        private readonly IAuthService _authService;

        public RegisterControl()
        {
            InitializeComponent();

            // Services are resolved from the container after InitializeComponent, so both the
            // named elements and the services exist before Loaded fires.
            _licenseService = IoC.Get<ILicenseService>();
            _authService = IoC.Get<IAuthService>();

            // This handler only focuses the email box; the license subscription happens in a
            // separate Loaded handler.
            Loaded += RegisterControl_Loaded;
        }

        private void RegisterControl_Loaded(object sender, RoutedEventArgs e)
        {
            Email.Focus();
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            DoRegister();
        }

        private async void DoRegister()
        {
            var email = Email.Text;
            var password = Password.Password;

            // An empty or invalid email returns focus to the email box and stops here.
            if (string.IsNullOrWhiteSpace(email) || !EmailValidation.BuildRegex().IsMatch(email))
            {
                Email.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                // Focuses whichever of the two password inputs is currently shown.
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

            // Inputs are disabled before the await, so a second click or Enter cannot start
            // another registration in the meantime.
            Disable(true);

            try
            {
                await _authService.Register(email, password, allowedEmailPromo: true);
            }
            catch (Exception ex)
            {
                // On failure the form is re-enabled, and the exception message with a sad-face
                // suffix replaces the title.
                Disable(false);
                Title.Text = ex.Message + " :(";
                Title.Foreground = Brushes.Red;
            }
        }

        /// <summary>
        /// The parameter means disable, so it is inverted first: Disable(true) sets IsEnabled to
        /// false on all four controls.
        /// </summary>
        private void Disable(bool value)
        {
            value = !value;

            Email.IsEnabled = value;
            Password.IsEnabled = value;
            Register.IsEnabled = value;
            Cancel.IsEnabled = value;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new NeedToShowAuthentification());
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the subscription in UserControl_Loaded, so an unloaded control stops
            // reacting to license updates.
            _licenseService.Updated.UnsubscribeGlobal(LicenseServiceOnUpdated);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _licenseService.Updated.SubscribeGlobal(LicenseServiceOnUpdated);
        }

        private void LicenseServiceOnUpdated()
        {
            // The message is sent through the dispatcher, so the handler can be called from any
            // thread; the returned task is discarded.
            _ = DispatcherHelper.RunAsync(() =>
            {
                Messenger.Default.Send(new NeedToShowAccount());
            });
        }

        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DoRegister();
                // Marks Enter as handled so the key press does not travel further.
                e.Handled = true;
            }
        }

        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The placeholder is shown only while the password is empty.
            EnterPassword.Visibility = Password.Password.Length == 0 
                ? Visibility.Visible 
                : Visibility.Hidden;
            
            // The inequality check stops the two change handlers from looping: setting the TextBox
            // fires OnPasswordTextChanged, which finds the values equal and does nothing.
            if (PasswordRevealed.Text != Password.Password)
                PasswordRevealed.Text = Password.Password;
        }

        private void OnShowPasswordClick(object sender, MouseButtonEventArgs e)
        {
            if (Password.IsVisible)
            {
                Password.Visibility = Visibility.Hidden;
                PasswordRevealed.Visibility = Visibility.Visible;
                // Puts the caret at the end of the revealed text before focusing, so typing
                // continues after the existing characters.
                PasswordRevealed.SelectionStart = PasswordRevealed.Text.Length;
                PasswordRevealed.Focus();
            }
            else
            {
                Password.Visibility = Visibility.Visible;
                PasswordRevealed.Visibility = Visibility.Hidden;
                Password.Focus();
            }
        }

        private void OnPasswordTextChanged(object sender, TextChangedEventArgs e)
        {
            EnterPassword.Visibility = PasswordRevealed.Text.Length == 0
                ? Visibility.Visible
                : Visibility.Hidden;

            if (PasswordRevealed.Text != Password.Password)
                Password.Password = PasswordRevealed.Text;
        }
    }
}
