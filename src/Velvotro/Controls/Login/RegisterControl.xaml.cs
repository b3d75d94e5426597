/*
 * Registration form built like the sign-in form. DoRegister validates the email and password,
 * disables the inputs, sends SendRegisterRequest on the thread pool and then waits for messages.
 * LicenseResponceProcessingFailedMessage re-enables the form and puts the error in a red title
 * without moving focus. LicenseAppliedMessage sends NeedToShowAccount through the dispatcher. The
 * registrations last only from Loaded to Unloaded, and the masked and revealed password inputs
 * stay in sync in both directions.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Common;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Messages;

namespace Velvotro.Controls.Login
{
    /// <summary>
    /// Interaction logic for RegisterControl.xaml
    /// </summary>
    public partial class RegisterControl : Grid
    {
        private readonly ILicenseService _licenseService;

        public RegisterControl()
        {
            this.InitializeComponent();
            // ILicenseService must be registered in SimpleIoc before this control is constructed.
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            this.Loaded += RegisterControl_Loaded;
        }

        private void RegisterControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret in Email as soon as the form appears.
            Email.Focus();
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            DoRegister();
        }

        private async void DoRegister()
        {
            var email = Email.Text;
            var pass = SecureStringExtensions.SecureStringToString(Password.SecurePassword);
            if (!Regex.IsMatch(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$"))
            {
                Email.Focus();
                return;
            }
            // A whitespace-only password is refused just like an empty one.
            if (string.IsNullOrWhiteSpace(pass))
            {
                if (Password.IsVisible) Password.Focus();
                else PasswordRevealed.Focus();
                return;
            }
            Disable(true);
            // The first argument is passed as an empty string; only the email and password come
            // from the form.
            await Task.Run(() => { _licenseService.SendRegisterRequest("", email, pass); });
        }

        void Disable(bool value)
        {
            // Inverted flag: true disables the four controls, and false enables them.
            value = !value;
            this.Email.IsEnabled = value;
            this.Password.IsEnabled = value;
            Register.IsEnabled = value;
            Cancel.IsEnabled = value;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new NeedToShowAuthentification());
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
            Messenger.Default.Unregister<LicenseResponceProcessingFailedMessage>(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<LicenseAppliedMessage>(this, LicenseApplied);
            // Each Register here pairs with an Unregister in UserControl_Unloaded, so a removed
            // form receives no results.
            Messenger.Default.Register<LicenseResponceProcessingFailedMessage>(this, LoginFailed);
        }

        private void LoginFailed(LicenseResponceProcessingFailedMessage message)
        {
            DispatcherHelper.RunAsync(() =>
            {
                Disable(false);
                // For example, "Email already taken" is shown as "Email already taken :(".
                Title.Text = message.Message + " :(";
                Title.Foreground = Brushes.Red;
            });
        }

        private void LicenseApplied(LicenseAppliedMessage message)
        {
            DispatcherHelper.RunAsync(() =>
            {
                Messenger.Default.Send(new NeedToShowAccount());
            });
        }

        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the password box submits, just like the Register button.
                DoRegister();
                e.Handled = true;
            }
        }

        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            this.EnterPassword.Visibility = this.Password.Password.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
            // Copying only when the values differ ends the loop between this handler and
            // OnPasswordTextChanged after one round.
            if (PasswordRevealed.Text != Password.Password) PasswordRevealed.Text = Password.Password;
        }

        private void OnShowPasswordClick(object sender, MouseButtonEventArgs e)
        {
            if (Password.IsVisible)
            {
                Password.Visibility = Visibility.Hidden;
                PasswordRevealed.Visibility = Visibility.Visible;
                // Moves the caret to the end of the revealed text.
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
            this.EnterPassword.Visibility = PasswordRevealed.Text.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
            if (PasswordRevealed.Text != Password.Password) Password.Password = PasswordRevealed.Text;
        }
    }
}
