/*
 * Builds an auth service over an in-memory auth store. It registers that service in the global IoC
 * together with an API client, licence service, subscriptions view model and purchase client, and
 * sets the icon edit colour to black.
 */
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Services;
using Lunacy.Storage;
using Lunacy.ViewModels;
using NewElrevo.Services;
using NewElrevo.ViewModels.Subscriptions;
using SkiaSharp;
using Velvotro.Auth;

namespace Velvotro.Tests.Catalogue;

/// <summary>The services the catalogue code takes from IoC, as the program registers them.</summary>
internal static class CatalogueServices
{
    /// <summary>
    /// Holds the sign-in only in a field, so it starts with none and nothing is written to disk.
    /// </summary>
    private sealed class AuthInMemory : IAuthSettingsService
    {
        private Icons8AuthResponse _auth;

        public Task<Icons8AuthResponse> GetAuth() => Task.FromResult(_auth);

        public Task SetAuth(Icons8AuthResponse auth) => Task.FromResult(_auth = auth);
    }

    /// <summary>Registers them, signed out; icons are drawn in black.</summary>
    public static AuthService Register()
    {
        var auth = new AuthService(new AuthInMemory());
        var api = new CommonApiClient(new CacheService(Directory.CreateTempSubdirectory().FullName));
        IoC.Global.Register<IAuthService>(auth);
        IoC.Global.Register<ICommonApiClient>(api);
        IoC.Global.Register<ILicenseService>(new LicenseService(auth));
        IoC.Global.Register(new ElrevoSubscriptionsViewModel());
        IoC.Global.Register<IPurchaseClient>(new ElrevoPurchaseClient(api));
        IconViewModel.EditColor = SKColors.Black;
        return auth;
    }
}
