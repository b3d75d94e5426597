/*
 * Shows the signed-in email and plan from the shared ILicenseService, with logout and upgrade
 * actions. While the control is loaded it listens for LicenseAppliedMessage and refreshes the
 * fields. Unloaded drops that registration, so the messenger stops calling a detached control.
 * Missing license info, or a logout, sends NeedToShowAuthentification.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;

namespace Velvotro.Controls.Login
{
    /// <summary>
    /// Interaction logic for LicenseControl.xaml
    /// </summary>
    public partial class LicenseControl : Grid
    {
        private readonly ILicenseService _licenseService;
        public LicenseControl()
        {
            this.InitializeComponent();
            // Resolved from the default SimpleIoc container, so the service must be registered
            // before this control is created.
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<LicenseAppliedMessage>(this, LicenseApplied);
            // Evaluated once per load; LicenseApplied refreshes the text fields but not this
            // button.
            btnUpgrade.Visibility = AppCore.LicenseIsFree ? Visibility.Visible : Visibility.Collapsed;
            this.SetValues();
        }

        private void SetValues()
        {
            if (this._licenseService.UserLicenseInfo == null)
            {
                // Execution continues after the send, so Email is cleared and Plan shows "Free
                // plan".
                Messenger.Default.Send(new Messages.NeedToShowAuthentification());
            }

            this.Email.Text = this._licenseService.UserLicenseInfo?.UserEmail;
            this.Plan.Text = this._licenseService.UserLicenseInfo?.ProductName ?? "Free plan";
        }

        private void LicenseApplied(LicenseAppliedMessage message)
        {
            this.SetValues();
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            this._licenseService.Logout();
            Messenger.Default.Send(new Messages.NeedToShowAuthentification());
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            AppCore.NavigatePath(AppCore.Urls.PaidLicense);
        }
    }
}
