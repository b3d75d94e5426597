/*
 * Sign-in form. DoLogin checks the email format and a non-blank password, disables the inputs and
 * runs SendLoginRequest on the thread pool. The outcome comes back only through messenger messages
 * registered while the control is loaded. A failure re-enables the form and shows the message in a
 * red title, and a success sends NeedToShowAccount. Both handlers go through DispatcherHelper, so
 * UI work runs on the dispatcher thread whichever thread sends the message. A PasswordBox and a
 * plain TextBox mirror each other so the password can be shown.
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
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    public partial class LoginControl : Grid
    {
        private readonly ILicenseService _licenseService;

        public LoginControl()
        {
            this.InitializeComponent();
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();

            this.Loaded += RegisterControl_Loaded;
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

        private async void DoLogin()
        {
            var email = Email.Text;
            // The password is always read from the PasswordBox; the revealed TextBox keeps it in
            // sync.
            var password = SecureStringExtensions.SecureStringToString(Password.SecurePassword);
            if (!Regex.IsMatch(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$"))
            {
                Email.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                // Focus goes to whichever of the two password inputs is currently visible.
                if (Password.IsVisible) Password.Focus();
                else PasswordRevealed.Focus();
                return;
            }
            // The form stays disabled until LoginFailed re-enables it; a success moves to the
            // account view instead.
            Disable(true);
            await Task.Run(() => { _licenseService.SendLoginRequest(email, password); });
        }

        void Disable(bool value)
        {
            // The flag is inverted: Disable(true) turns the inputs off, and Disable(false) turns
            // them back on.
            value = !value;
            this.Email.IsEnabled = value;
            this.Password.IsEnabled = value;
            this.Login.IsEnabled = value;
            Cancel.IsEnabled = value;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
            Messenger.Default.Unregister<LicenseResponceProcessingFailedMessage>(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<LicenseAppliedMessage>(this, LicenseApplied);
            Messenger.Default.Register<LicenseResponceProcessingFailedMessage>(this, LoginFailed);
        }

        private void LoginFailed(LicenseResponceProcessingFailedMessage message)
        {
            DispatcherHelper.RunAsync(()=>
            {
                Disable(false);
                // For example, a message "Wrong password" is shown as "Wrong password :(".
                Title.Text = message.Message + " :(";
                Title.Foreground = Brushes.Red;
                Password.Focus();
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
                DoLogin();
                // Marks the key as handled so Enter triggers no further handling after submitting.
                e.Handled = true;
            }
        }

        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            this.EnterPassword.Visibility = this.Password.Password.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
            // The inequality check stops the two change handlers from echoing each other
            // endlessly. The copy fires OnPasswordTextChanged, which finds both values equal and
            // stops.
            if (PasswordRevealed.Text != Password.Password) PasswordRevealed.Text = Password.Password;
        }

        private void OnShowPasswordClick(object sender, MouseButtonEventArgs e)
        {
            if (Password.IsVisible)
            {
                // Hidden, not Collapsed, keeps the layout slot, so swapping the inputs does not
                // shift the form.
                Password.Visibility = Visibility.Hidden;
                PasswordRevealed.Visibility = Visibility.Visible;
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
