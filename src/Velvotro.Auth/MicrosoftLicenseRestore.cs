/*
 * Immutable records holding license-restore outcomes and purchase/collections token results.
 */
namespace Velvotro.Auth;

public record RestoreMicrosoftLicenseResponse(bool HasLicense, bool Success, string Error);

public record MsTokenResponse(string PurchaseToken, string CollectionsToken, bool Success);
