/*
 * Drives the paid-feature popup. On a PaidFeatureMessage it reads the user's license info from the
 * ILicenseService in SimpleIoc. If the info exists, it fills the texts with a subscription-renewal
 * offer. Otherwise it builds an unlock offer titled by the requested export format. It then shows
 * the popup and raises change notifications for the texts. The pricing command opens one of two
 * pages, chosen by the license info saved at the last message, and hides the popup.
 */
using System.Configuration;
using System.Diagnostics;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Velvotro.Messages;

namespace Velvotro.ViewModels
{
    public class PaidFeatureViewModel : ViewModelBase
    {
        /// <summary>
        /// Set on each PaidFeatureMessage. Its null check later picks the page the pricing command
        /// opens.
        /// </summary>
        private UserLicenseInfo _licenseInfo;
        /// <summary>
        /// These texts are plain auto-properties, so they raise no change notification themselves.
        /// RaiseUpdates does that after the message handler fills them.
        /// </summary>
        public string Title { get; set; }
        public string Text { get; set; }
        public string Text2 { get; set; }
        public string UnlockText { get; set; }

        private bool _isVisible;

        public ICommand CloseCommand { get; }
        public ICommand SeePricingCommand { get; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; RaisePropertyChanged("IsVisible"); }
        }

        public PaidFeatureViewModel()
        {
            CloseCommand = new RelayCommand(OnCloseCommand);
            SeePricingCommand = new RelayCommand(OnSeePricingCommand);

            Messenger.Default.Register<PaidFeatureMessage>(this, OnPaidFeatureMessage);
        }

        private void RaiseUpdates()
        {
            RaisePropertyChanged("Title");
            RaisePropertyChanged("Text");
            RaisePropertyChanged("Text2");
            RaisePropertyChanged("UnlockText");
        }

        private void OnSeePricingCommand()
        {
            var query = ConfigurationManager.AppSettings["AnalyticsQueryString"];
            // The AppSettings entry is a format string that gets AnalyticsEventType.compare as its
            // argument. The result is appended to the profile page when license info was present,
            // or to the purchase page when it was not.
            Process.Start(new ProcessStartInfo((_licenseInfo != null ? "https://pricing.example/profile/summary" : "https://pricing.example/buy") + string.Format(query, AnalyticsEventType.compare)));
            IsVisible = false;
        }

        private void OnCloseCommand()
        {
            IsVisible = false;
        }

        private void OnPaidFeatureMessage(PaidFeatureMessage msg)
        {
            var licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _licenseInfo = licenseService.UserLicenseInfo;
            if (_licenseInfo != null)
            {
                // A count of 0 or less is replaced by the words "plenty of", e.g. 12 gives "We've
                // created 12 icons" and 0 gives "We've created plenty of icons".
                string icons = _licenseInfo.TotalNewIcons > 0 ? _licenseInfo.TotalNewIcons.ToString() : "plenty of";
                Title = "Subscribe to the new icons";
                Text = "We've created " + icons + " icons";
                Text2 = "since your subscription expired";
                UnlockText = "Subscribe";
            }
            else
            {
                // A format with no case below leaves Title at whatever the previous message set. A
                // missing format falls back to the SVG title.
                if (msg.FormatType != null)
                    switch (msg.FormatType.Value)
                    {
                        case FormatType.Ico:
                            Title = "Unlock Big ICO sizes";
                            break;
                        case FormatType.Png:
                            Title = "Unlock Big PNGs";
                            break;
                        case FormatType.Svg:
                            Title = "Unlock SVGs";
                            break;
                        case FormatType.Eps:
                            Title = "Unlock EPS";
                            break;
                        case FormatType.Pdf:
                            Title = "Unlock PDFs";
                            break;
                    }
                else
                    Title = "Unlock SVGs";

                Text = "Pay once for unlimited use of all the Velvotro icons";
                Text2 = "for all your company's projects";
                UnlockText = "See Pricing";
            }
            // The popup is shown before the text notifications are raised. Both happen in the same
            // handler call.
            IsVisible = true;
            RaiseUpdates();
        }
    }
}
