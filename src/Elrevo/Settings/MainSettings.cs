namespace Elrevo.Settings
{
    using System;
    using System.Threading.Tasks;
    using Lunacy.License;
    using Velvotro.Auth;
    using Velvotro.Core;
    using Velvotro.Core.Interfaces;
    using Messages;

    /// <summary>
    /// Represents the application settings that keep a state between startups.
    /// </summary>
    public class MainSettings : SettingsBase, ISettingsService, IAuthSettingsService
    {
        #region Props

        /// <summary>
        /// Value that indicates if the user icons should be synchronized with the cloud.
        /// </summary>
        public bool IsSyncEnabled { get; set; }

        /// <summary>
        /// Value that indicates if application should automatically start at the system start up.
        /// </summary>
        public bool AutoRun { get; set; }

        /// <summary>
        /// Shows application in Windows Taskbar.
        /// </summary>
        public bool ShowInTaskbar { get; set; }

        /// <summary>
        /// Shows the window over all the other focusible windows.
        /// </summary>
        public bool TopMost { get; set; }


        /// <summary>
        /// Exports the icons svg in a simplified form.
        /// </summary>
        public bool SimplifiedSvg { get; set; }

        /// <summary>
        /// User Choosen Color
        /// </summary>
        public string LastChoosenColor { get; set; }

        /// <summary>
        /// Dark theme on; FixMode keeps the theme from following the icon colour.
        /// </summary>
        public bool IsDarkModeWasEnabled { get; set; }

        public bool FixMode { get; set; }

        public string LastChoosenSecondaryColor { get; set; }

        public int RateUsCounter { get; set; }

        public bool DontAskAgainRateUs { get; set; }

        /// <summary>
        /// The product version of the last run, for the what's-new notice.
        /// </summary>
        public string LastVersion { get; set; }

        public string[] Ids { get; set; }

        /// <summary>
        /// Ids of the news already shown.
        /// </summary>
        public Guid[] NewsViewed { get; set; }

        /// <summary>
        /// The signed-in account, kept for the next start; null when signed out.
        /// </summary>
        public Icons8AuthResponse Auth { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sync, taskbar button, top-most and simplified SVG are on; autorun is off. A null
        /// LastChoosenColor means no colour has been chosen yet.
        /// </summary>
        public override void SetDefaults()
        {
            IsSyncEnabled = true;
            AutoRun = false;
            ShowInTaskbar = true;
            TopMost = true;
            SimplifiedSvg = true;
            LastChoosenColor = null;
            Ids = Array.Empty<string>();
            NewsViewed = Array.Empty<Guid>();
        }

        /// <summary>
        /// Explicit implementation. Code that holds only ISettingsService can save, and the call
        /// goes through the base class Save.
        /// </summary>
        void ISettingsService.Save()
        {
            Save();
        }

        public Task<Icons8AuthResponse> GetAuth() => Task.FromResult(Auth);

        public Task SetAuth(Icons8AuthResponse auth)
        {
            Auth = auth;
            Save();
            return Task.CompletedTask;
        }

        #endregion
    }
}
