/*
 * Backs the About panel. Icon count and revision are read from global core state on every get. The
 * commands either request an update check or open a page through NavigatePath with an analytics
 * query appended.
 */
using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Lunacy.Mvvm;
using Elrevo.Messages.FUE;
using Elrevo.Services;

namespace Elrevo.ViewModels.OptionsPanel
{
    public class AboutViewModel : ViewModelBase
    {
        private bool _isSyncInProgress;

        public ICommand CheckForUpdatesCommand { get; }
        public ICommand OpenLicenseAgreementCommand { get; }
        public ICommand OpenWebsiteCommand { get; }
        public ICommand OpenFaqCommand { get; }
        public ICommand OpenPrivacyPolicyCommand { get; }

        public string Version => "9.6.8.0 ";
        public string TotalIcons => Icons8Core.IconsCount.ToString();
        public string IconsRevision => "Icons Revision: " + Icons8Core.IconsRevision;

        public bool IsSyncInProgress 
        {
            get => _isSyncInProgress; 
            set
            { 
                _isSyncInProgress = value;
                // TotalIcons and IconsRevision are computed on each read, so they are notified
                // together with the sync flag to refresh after a sync.
                RaisePropertyChanged(nameof(IsSyncInProgress), nameof(TotalIcons), nameof(IconsRevision));
            }
        }

        public AboutViewModel()
        {
            CheckForUpdatesCommand = new RelayCommand(OnCheckForUpdates);
            OpenWebsiteCommand = new RelayCommand(OnOpenWebsite);
            OpenLicenseAgreementCommand = new RelayCommand(OnOpenLicenseAgreement);
            OpenFaqCommand = new RelayCommand(OnOpenFaqCommand);
            OpenPrivacyPolicyCommand = new RelayCommand(OnOpenPrivacyPolicyCommand);
        }

        private void OnOpenPrivacyPolicyCommand()
        {
            Icons8Core.NavigatePath(Icons8Core.Urls.PrivacyPolicy + Icons8Core.Urls.GetQuery(AnalyticsEventType.About));
        }

        static void OnCheckForUpdates()
        {
            // ShowNoUpdates is set for this manual check.
            Messenger.Default.Send(new CheckForUpdatesMessage { ShowNoUpdates = true });
        }

        static void OnOpenLicenseAgreement()
        {
            // A free license opens the License page; any other license opens Terms and Conditions.
            // Both carry the Eula query.
            Icons8Core.NavigatePath((Icons8Core.LicenseIsFree 
                ? Icons8Core.Urls.License 
                : Icons8Core.Urls.TermsAndConditions) + Icons8Core.Urls.GetQuery(AnalyticsEventType.Eula));
        }

        static void OnOpenWebsite()
        {
            Icons8Core.NavigatePath(Icons8Core.Urls.Icons8Website + Icons8Core.Urls.GetQuery(AnalyticsEventType.Faq));
        }

        static void OnOpenFaqCommand()
        {
            Icons8Core.NavigatePath(Icons8Core.Urls.FAQ + Icons8Core.Urls.GetQuery(AnalyticsEventType.About));
        }
    }
}
