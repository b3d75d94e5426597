/*
 * Offers sign-in through four external providers and switches to the account view when the license
 * service reports an update. The control subscribes OnUpdated to the license service's Updated
 * event while it is loaded and removes it on unload, so an unloaded instance stops sending
 * messages. Every provider button follows the same pattern: disable the ExternalAuth panel, await
 * the provider call, then enable the panel again.
 */
using System.Windows;
using Velvotro.Auth;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Mvvm;
using Elrevo.Messages;

namespace Elrevo.Controls.Login
{
    /// <summary>
    /// Interaction logic for AuthentificationControl.xaml
    /// </summary>
    public partial class AuthentificationControl
    {
        public AuthentificationControl() => InitializeComponent();

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            IoC.Get<ILicenseService>().Updated.UnsubscribeGlobal(OnUpdated);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            IoC.Get<ILicenseService>().Updated.SubscribeGlobal(OnUpdated);
        }

        private void OnUpdated()
        {
            DispatcherHelper.RunAsync(() => { Messenger.Default.Send(new NeedToShowAccount()); });
        }

        private async void MicrosoftClick(object sender, RoutedEventArgs e)
        {
            // ExternalAuth is disabled for the whole awaited provider call so a second click
            // cannot start another sign-in, and it is enabled again once the call returns.
            ExternalAuth.IsEnabled = false;
            await IoC.Get<IAuthService>().AuthorizeWithMicrosoft();
            ExternalAuth.IsEnabled = true;
        }

        private async void FacebookClick(object sender, RoutedEventArgs e)
        {
            ExternalAuth.IsEnabled = false;
            await IoC.Get<IAuthService>().AuthorizeWithFacebook();
            ExternalAuth.IsEnabled = true;
        }

        private async void GoogleClick(object sender, RoutedEventArgs e)
        {
            ExternalAuth.IsEnabled = false;
            await IoC.Get<IAuthService>().AuthorizeWithGoogle();
            ExternalAuth.IsEnabled = true;
        }

        private async void GitHubClick(object sender, RoutedEventArgs e)
        {
            ExternalAuth.IsEnabled = false;
            await IoC.Get<IAuthService>().AuthorizeWithGitHub();
            ExternalAuth.IsEnabled = true;
        }
    }
}
