namespace Velvotro.Core.Enums
{
	/// <summary>
	/// ToString yields the event name; an aliased value may give either of its names.
	/// </summary>
	public enum AnalyticsEventType
	{
		//---------------------------
		// ICONS Events
		//---------------------------

		// Icon not found
		notfound,
		// Unlock event

		unlocksvg,
		/// <summary>
		/// Every FormatType except Png has a matching unlock event here.
		/// </summary>
		unlockpdf,
		unlockpng,
		unlockeps,
		unlockico,
		unlockxaml,

		// buttons
		faq,
		renew,
		upgrade,
		compare,
		reinstall,
		license,
		tray,
		options,
		seepricing,

		// The WPF program's events.
		About,
		AppUpgradeTrayClick,
		DownloadLicense,
		ElrevoUpdateBtnClicked,
		Eula,
		ShowBecomeAProPopup,
		TrayGoToIcons8Website,
		// The same events under the names the WPF program uses.
		Faq = faq,
		unlockPNG = unlockpng,
		unlockSVG = unlocksvg,
		unlockPDF = unlockpdf,
		unlockEPS = unlockeps,
		unlockICO = unlockico,
		unlockXAML = unlockxaml
	}
}
