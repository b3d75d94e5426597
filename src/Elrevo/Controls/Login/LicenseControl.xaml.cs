/*
 * Shows the signed-in account's email and plan, and handles the logout and upgrade actions. While
 * loaded, the control listens to the license service's Updated event and refreshes through
 * SetValues, which it also calls once on load; the handler is removed on unload. Both services are
 * resolved once in the constructor and reused by every handler.
 */
using System.Windows;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages;

namespace Elrevo.Controls.Login
{
    /// <summary>
    /// Interaction logic for LicenseControl.xaml
    /// </summary>
    public partial class LicenseControl
    {
        private readonly ILicenseService _licenseService;
        private readonly IAuthService _authService;

        public LicenseControl()
        {
            InitializeComponent();
            _licenseService = IoC.Get<ILicenseService>();
            _authService = IoC.Get<IAuthService>();
        }

        private void LicenseServiceOnUpdated()
        {
            DispatcherHelper.RunAsync(SetValues);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _licenseService.Updated.UnsubscribeGlobal(LicenseServiceOnUpdated);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _licenseService.Updated.SubscribeGlobal(LicenseServiceOnUpdated);
            SetValues();
        }

        private void SetValues()
        {
            // A missing Auth requests the authentication view, but the fields below are still
            // filled, so Email ends up null.
            if (_authService.Auth == null)
            {
                Messenger.Default.Send(new NeedToShowAuthentification());
            }

            Email.Text = _authService.Auth?.Email;
            // A Microsoft Store purchase takes precedence over the Active flag; with
            // MsStorePurchased false and Active true the text becomes "Paid plan".
            if (_licenseService.AssetsLicense.MsStorePurchased)
                Plan.Text = "Microsoft Store subscription";
            else
                Plan.Text = _licenseService.AssetsLicense.Active ? "Paid plan" : "Free plan";
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            _authService.Logout();
            Messenger.Default.Send(new NeedToShowAuthentification());
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            // On UWP the upgrade uses the store purchase when signed in and otherwise requests the
            // login view. Elsewhere the pricing page always opens, and the login view is also
            // requested when not signed in.
            if (Icons8Core.IsUWP)
            {
                if (Icons8Core.IsAuthentificated)
                {
                    Logger.Log("purchase pressed");
                    IoC.Get<IStoreService>().PurchaseUnlock();
                }
                else
                {
                    Messenger.Default.Send(new NeedToShowLogin());
                }

                return;
            }

            Logger.Log("see pricing pressed");
            Icons8Core.NavigatePath(Icons8Core.Urls.PaidLicense + Icons8Core.Urls.GetQuery(AnalyticsEventType.DownloadLicense));
            if (!Icons8Core.IsAuthentificated)
            {
                Messenger.Default.Send(new NeedToShowLogin());
            }
        }
    }
}
