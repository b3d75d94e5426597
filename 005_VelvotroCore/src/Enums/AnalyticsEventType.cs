namespace Velvotro.Core.Enums
{
	/// <summary>
	/// Member names are lowercase, so ToString yields lowercase event names.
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
		seepricing
	}
}
