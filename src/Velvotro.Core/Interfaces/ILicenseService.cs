/*
 * Contract for signing users in by email, by registration or through external providers, for
 * restoring a Microsoft Store licence, and for deciding whether an icon may be exported in a given
 * format and size. Initialize and every Authorize method return tasks, while the login and
 * register requests return nothing.
 */
using System.Threading.Tasks;
using Velvotro.Core.Enums;
using Velvotro.Icons.Common.Model;
using Lunacy.Icons.Model;

namespace Velvotro.Core.Interfaces
{
	public interface ILicenseService
	{
		Task Initialize();
		void SendLoginRequest(string email, string password);
		void SendRegisterRequest(string name, string email, string password);
		Task AuthorizeWithMicrosoft();
		Task AuthorizeWithGitHub();
		Task AuthorizeWithGoogle();
		Task AuthorizeWithFacebook();
		/// <summary>
		/// The nullable return type means callers must handle a null result.
		/// </summary>
		string? ReceiveMicrosoftToken(string token);
		RestoreMicrosoftLicenseResponse RestoreMicrosoftLicense(string token, string microsoftStoreID);
		void Logout();
		void UpdateLicenseInfo();
		UserLicenseInfo UserLicenseInfo { get; }

		bool IsIconExportable(Icon icon, FormatType exportType, int size);
		bool IsFreeSize(int size);
		string LicenseHash { get; }
		string LicenseToken { get; }
	}
}
