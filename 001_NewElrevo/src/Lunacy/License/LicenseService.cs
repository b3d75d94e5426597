using Lunacy.Gdf.Abstract;
using Lunacy.Logging;
using Velvotro.Auth;

namespace Lunacy.License;

public interface ILicenseService
{
    /// <summary>
    /// Icons, photos and illustrations.
    /// </summary>
    LicenseStatus AssetsLicense { get; }

    LicenseStatus PersonalCloudLicense { get; }

    /// <summary>
    /// Raised when the licences have been read again.
    /// </summary>
    LunacyEvent Updated { get; }
}

/// <param name="MsStorePurchased">bought in the Microsoft Store; no store is sold through here.</param>
public sealed record LicenseStatus(bool Active, bool MsStorePurchased = false);

/// <summary>
/// The licences are what the signed-in account's subscriptions allow, read again at every sign-in
/// and sign-out; signed out, or when they can't be read, none is active.
/// </summary>
public sealed class LicenseService : ILicenseService
{
    private readonly IAuthService _authService;

    public LicenseService(IAuthService authService)
    {
        _authService = authService;
        _authService.AuthChanged += (_, _) => Refresh();
        if (_authService.IsLoggedIn)
            Refresh();
    }

    public LicenseStatus AssetsLicense { get; private set; } = new(false);

    public LicenseStatus PersonalCloudLicense { get; private set; } = new(false);

    public LunacyEvent Updated { get; } = new();

    private async void Refresh()
    {
        string?[] resources = [];
        try
        {
            var subscriptions = await _authService.GetSubscriptions();
            resources = (subscriptions.Docs ?? []).SelectMany(x => x.Products ?? []).SelectMany(x => x.Allowances ?? []).Select(x => x.Resource).ToArray();
        }
        catch (Exception e)
        {
            Logger.Log("Licence: " + e.Message, LogStatus.Error, "Auth");
        }

        AssetsLicense = new(resources.Any(Icons8Allowances.Assets.Contains));
        PersonalCloudLicense = new(resources.Any(Icons8Allowances.PersonalCloud.Contains));
        Updated.InvokeForAllTabs();
    }
}
