using Lunacy.Icons.Model;

namespace Velvotro.Core.Messages
{
	/// <summary>
	/// A licence was applied; Saved is true when it came from the file rather than the server.
	/// </summary>
	public sealed record LicenseAppliedMessage(UserLicenseInfo? UserLicenseInfo, bool Saved);

	public sealed record LicenseEnabledMessage;

	public sealed record LicenseDisabledMessage;

	/// <summary>
	/// A sign-in or licence request failed; Message is the text shown to the user, if any.
	/// </summary>
	public sealed record LicenseResponceProcessingFailedMessage(string? Message = null);

	public sealed record BringMainWindowToForegroundMessage;
}
