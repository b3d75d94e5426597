using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Velvotro.Core.Enums;
using System;
using System.Diagnostics;
using System.Linq;
#if WINDOWS
using System.Windows.Media;
#endif
using System.IO;
using System.Reflection;

namespace Velvotro.Core
{
    public static class Icons8Core
    {
        #region Public properties

        public static IconStyleType CurrentPlatform {get;set;}

        public static int CurrentSize { get; set; }

#if WINDOWS
        public static Color CurrentColor
        {
            get => _CurrentColor;
            set
            {
                _CurrentColor = value;
                // Keeps CurrentColorHtml in step with the colour; alpha is dropped, so a
                // half-transparent red gives "#FF0000".
                CurrentColorHtml = $"#{value.R:X2}{value.G:X2}{value.B:X2}";
            }
        }

        public static Color CurrentSecondaryColor { get; set; }
#endif

        /// <summary>
        /// Settable only through CurrentColor; stays null until that setter has run once.
        /// </summary>
        public static string CurrentColorHtml { get; private set; }

        public static bool IsUWP { get; set; }

        public static bool CurrentSizeIsCustom { get; set; }
        public static string CurrentCategory { get; set; }

        public static int IconsCount { get; set; } = 170000;

        public static int IconsRevision { get; set; } = 1;

        public static FormatType CurrentFormat { get; set; }

        public static bool LicenseIsFree => !LicenseIsActive;

        /// <summary>
        /// A licence counts only once signed in; an active store or site licence without an email
        /// and hash still reads as free.
        /// </summary>
        public static bool LicenseIsActive => IsAuthentificated && (IsUwpLicenseActive || IsIcons8LicenseActive);

        /// <summary>
        /// Both the email and the hash must be non-null; an empty string still counts as signed in.
        /// </summary>
        public static bool IsAuthentificated => LicenseEmail != null && LicenseHash != null;

        public static bool NotAuthentificated => !IsAuthentificated;

        public static bool IsUwpLicenseActive { get; set; }

        /// <summary>
        /// Needs a product name and an expiry later than local now; a licence expiring exactly now
        /// is already inactive.
        /// </summary>
        public static bool IsIcons8LicenseActive => License?.LicenseInfo?.ProductInfo?.Name != null && (License.LicenseInfo.Expires > DateTime.Now);

        public static License License { get; set; }

        public static string LicenseHash => License?.Hash;

        public static string LicenseEmail => License?.UserInfo?.Email;

        #endregion

        public const string MsTeamsWebHookException = @"https://webhook.vendor.example/IncomingWebhook/WEBHOOK_ID_PLACEHOLDER";
#if WINDOWS
        private static Color _CurrentColor;
#endif

        /// <summary>
        /// Opens the URL through the shell so the default browser or handler picks it. Any failure,
        /// including a null or malformed URL, is swallowed and nothing opens.
        /// </summary>
        public static void NavigatePath(string url)
        {
            try
            {
                var ps = new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                };

                Process.Start(ps);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Matching ignores case, so "popular" and "POPULAR" are free; null or unknown names are
        /// not.
        /// </summary>
        private static readonly string[] _freeCategories = {"Popular", "Logos", "Characters"};
        public static bool IsFreeCategory(string categoryName)
        {
            return _freeCategories.Any(x => x.Equals(categoryName, StringComparison.OrdinalIgnoreCase));
        }

        public static class Urls
        {
            public const string GitHubAuthUrl = "https://api.vendor.example/api/auth/login/github/";
            public const string FacebookAuthUrl = "https://api.vendor.example/api/auth/login/facebook/";
            public const string GoogleAuthUrl = "https://api.vendor.example/api/auth/login/google/";
            public static string MsAuthUrl { get; } = "https://api.vendor.example/api/auth/login/ms/";
            public static string ApiLoginUrl { get; } = "https://api.vendor.example/api/auth/login";
            public static string ApiRegisterUrl { get; } = "https://api.vendor.example/api/auth/register";
            public static string ApiInfoUrl { get; } = "https://api.vendor.example/api/auth/info";
            public static string AnalyticsQueryString { get; } = "?utm_source=winapp&utm_medium=app&utm_campaign={0}";
            public static string ApiHost { get; } = "https://www.vendor.example/siteApi/icons/collections";
            public static string TermsAndConditions { get; } = "https://www.vendor.example/terms-and-conditions/";
            public static string License { get; } = "https://www.vendor.example/license/";
            public static string SeePricingLoggedIn { get; } = "https://www.vendor.example/profile/summary";
            public static string SeePricing { get; } = "https://www.vendor.example/buy";
            public static string Pricing { get; } = "https://www.vendor.example/pricing/";
            public static string VersionsList { get; } = "http://s.vendor.example/download/DesktopApp_for_Windows/info/list.txt";
            public static string DownloadNewVersion { get; } = "https://www.vendor.example/downloader/?pack=appWin";
            public static string PaidLicense { get; } = $"https://www.vendor.example/paid-license/";
            public static string RequestIcon { get; } = "https://www.vendor.example/request-icon/";
            public static string Icons8Website { get; } = @"https://www.vendor.example/";
            public static string SupportChatUrl { get; } = @"https://www.vendor.example/contact?openchat=true";

            public static string FAQ { get; } = @"http://www.vendor.example/faq";
            public static string PrivacyPolicy { get; } = @"https://www.vendor.example/privacy-policy";

            public static string Installer { get; } = @"https://s.vendor.example/download/DesktopApp_for_Windows/ElrevoSetup.exe";

            /// <summary>
            /// Puts the enum name into the campaign slot, so a value named Launch gives
            /// "?utm_source=winapp&amp;utm_medium=app&amp;utm_campaign=Launch". Without a type it names
            /// notfound, the nothing-found view's request-icon link.
            /// </summary>
            public static string GetQuery(AnalyticsEventType type = AnalyticsEventType.notfound) => string.Format(AnalyticsQueryString, type);
        }

        /// <summary>
        /// Each getter creates its folder on first call and caches it; a folder deleted later is
        /// not recreated while the process runs.
        /// </summary>
        public static class FileSystem
        {
            private static string _appDir;
            private static DirectoryInfo _applicationDirectory;
            private static DirectoryInfo _logsDirectory;
            private static DirectoryInfo _settingsDirectory;
            private static DirectoryInfo _databaseDirectory;

            public static string GetAppDir()
            {
                // Cached after the first call; depends on an entry assembly that has a file
                // location.
                return _appDir ??= Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }

            public static DirectoryInfo GetApplicationDirectory()
            {
                if (_applicationDirectory != null)
                    return _applicationDirectory;

                // The company folder is created first so the app folder below it has a parent.
                var companyAppDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Velvotro");

                var companyDirectory = new DirectoryInfo(companyAppDataDir);

                if (!companyDirectory.Exists)
                    companyDirectory.Create();

                _applicationDirectory = new DirectoryInfo(Path.Combine(companyAppDataDir, "Elrevo"));

                if (!_applicationDirectory.Exists)
                    _applicationDirectory.Create();

                return _applicationDirectory;
            }

            public static DirectoryInfo GetLogsDirectory()
            {
                if (_logsDirectory != null)
                    return _logsDirectory;

                // Going through GetApplicationDirectory ensures the parent folders exist before
                // the subfolder is created.
                _logsDirectory = new DirectoryInfo(Path.Combine(GetApplicationDirectory().FullName, "Logs"));

                if (!_logsDirectory.Exists)
                    _logsDirectory.Create();

                return _logsDirectory;
            }

            public static DirectoryInfo GetSettingsDirectory()
            {
                if (_settingsDirectory != null)
                    return _settingsDirectory;

                _settingsDirectory = new DirectoryInfo(Path.Combine(GetApplicationDirectory().FullName, "Data"));

                if (!_settingsDirectory.Exists)
                    _settingsDirectory.Create();

                return _settingsDirectory;
            }

            public static DirectoryInfo GetDataBaseDirectory()
            {
                if (_databaseDirectory != null)
                    return _databaseDirectory;

                _databaseDirectory = new DirectoryInfo(Path.Combine(GetApplicationDirectory().FullName, "Db"));

                if (!_databaseDirectory.Exists)
                    _databaseDirectory.Create();

                return _databaseDirectory;
            }
        }
    }
}
