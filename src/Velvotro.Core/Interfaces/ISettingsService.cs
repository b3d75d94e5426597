/*
 * Contract for user preferences covering window behaviour, last chosen colours, rate-us prompt
 * state, last version and viewed news. Save is its only method; the properties are plain get/set
 * pairs.
 */
using System;

namespace Velvotro.Core.Interfaces
{
	public interface ISettingsService
	{
		bool IsSyncEnabled { get; set; }
		bool AutoRun { get; set; }
		bool ShowInTaskbar { get; set; }
		bool TopMost { get; set; }
		bool SimplifiedSvg { get; set; }
		bool IsDarkModeWasEnabled { get; set; }
		bool FixMode { get; set; }
		string LastChoosenColor { get; set; }
		string LastChoosenSecondaryColor { get; set; }
		int RateUsCounter { get; set; }
		bool DontAskAgainRateUs { get; set; }
		string LastVersion { get; set; }
		string[] Ids { get; set; }
		/// <summary>
		/// News entries are tracked by Guid, so a viewed check compares identifiers.
		/// </summary>
		Guid[] NewsViewed { get; set; }

		void Save();
	}
}
