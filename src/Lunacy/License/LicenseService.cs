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

/// <param name="Expires">when the last plan that grants the licence expires: it is active until then.</param>
/// <param name="MsStorePurchased">bought in the Microsoft Store; no store is sold through here.</param>
public sealed record LicenseStatus(DateTime Expires = default, bool MsStorePurchased = false)
{
    public bool Active => Expires > DateTime.Now;
}

/// <summary>
/// The licences are what the signed-in account's unexpired subscriptions allow, read again at every
/// sign-in and sign-out; signed out, or when they can't be read, none is active. A licence runs until
/// the last plan that grants it expires.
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

    public LicenseStatus AssetsLicense { get; private set; } = new();

    public LicenseStatus PersonalCloudLicense { get; private set; } = new();

    public LunacyEvent Updated { get; } = new();

    private async void Refresh()
    {
        (DateTime Expires, string?[] Resources)[] plans = [];
        try
        {
            var subscriptions = await _authService.GetSubscriptions();
            // ExpireAt is in Unix milliseconds, as the account server's other times are.
            plans = (subscriptions.Docs ?? []).Select(x => (DateTimeOffset.FromUnixTimeMilliseconds(x.ExpireAt).LocalDateTime,
                (x.Products ?? []).SelectMany(p => p.Allowances ?? []).Select(a => a.Resource).ToArray())).ToArray();
        }
        catch (Exception e)
        {
            Logger.Log("Licence: " + e.Message, LogStatus.Error, "Auth");
        }

        AssetsLicense = Grant(plans, Icons8Allowances.Assets);
        PersonalCloudLicense = Grant(plans, Icons8Allowances.PersonalCloud);
        Updated.InvokeForAllTabs();
    }

    private static LicenseStatus Grant((DateTime Expires, string?[] Resources)[] plans, string[] allowed)
        => new(plans.Where(x => x.Resources.Any(allowed.Contains)).Select(x => x.Expires).DefaultIfEmpty().Max());
}
