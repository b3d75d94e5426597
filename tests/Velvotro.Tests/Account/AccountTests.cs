/*
 * Runs the account service, licence service and purchase client against the stub server, each test
 * with a fresh account and a settings file of its own. The first test posts a plan to the stub
 * before a sign-in and waits for the licence service's Updated event, so each assert reads the
 * licence as recomputed for that sign-in. The second test registers its auth service and a
 * subscriptions view model in the global IoC, where the purchase client looks them up. It records
 * a purchase on the stub between two purchase attempts.
 */
using System.Net.Http.Json;
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.IO;
using Lunacy.License;
using Lunacy.Services;
using Lunacy.Settings;
using Lunacy.Storage;
using NewElrevo.Services;
using NewElrevo.ViewModels.Subscriptions;
using Velvotro.Auth;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Account;

/// <summary>The framework's account service, licence and NewElrevo's purchases, against the stand-in servers.</summary>
[Collection(StubServerCollection.Name)]
public class AccountTests(StubServerFixture stubs)
{
    private const string Password = "secret1";

    /// <summary>Keeps these tests' sign-ins in a settings file of their own (the program's keeping is tested in NewElrevo.Tests).</summary>
    private sealed class KeptAuth(ISettingsStorage storage) : IAuthSettingsService
    {
        /// <summary>
        /// Reads and writes the sign-in under SettingKey.Auth in the given storage, with null as
        /// the default when none is kept.
        /// </summary>
        public Task<Icons8AuthResponse> GetAuth() => storage.Get<Icons8AuthResponse>(SettingKey.Auth, null);

        public Task SetAuth(Icons8AuthResponse auth) => storage.Set(SettingKey.Auth, auth);
    }

    /// <summary>
    /// Each call gives a new temporary folder, so no two auth services share a settings file.
    /// </summary>
    private static string NewSettingsFile() => Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.json");

    private static AuthService NewAuthService(LocalSettingsStorage local) => new(new KeptAuth(new SettingsStorage(local)));

    private static async Task<string> NewAccount()
    {
        // A Guid in the address keeps each account new, since registering an email that is already
        // taken throws.
        var email = $"{Guid.NewGuid():N}@example.com";
        await new Icons8AuthClient().Register(email, Password, false, false);
        return email;
    }

    [Fact]
    public async Task LicenceIsInactiveWithoutAnUnexpiredPaidPlan()
    {
        var auth = NewAuthService(new LocalSettingsStorage(NewSettingsFile()));
        var licences = new LicenseService(auth);
        var updated = new TaskCompletionSource();
        licences.Updated.SubscribeGlobal(() => updated.TrySetResult());
        var email = await NewAccount();
        using var http = new HttpClient();

        // The stand-in lists no plan until the test lists one, with an icon allowance, expiring at the given time.
        async Task SignIn(long? expireAt = null)
        {
            if (expireAt != null)
                (await http.PostAsJsonAsync(new Uri(stubs.Address, "_stub/subscriptions"),
                    new { email, docs = new[] { new { expireAt, products = new[] { new { allowances = new[] { new { resource = "icon" } } } } } } })).EnsureSuccessStatusCode();
            // A new source per sign-in, so the wait below ends on the Updated raised after this
            // login and not on an earlier one.
            updated = new TaskCompletionSource();
            await auth.Login(email, Password);
            await updated.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        await SignIn();
        Assert.False(licences.AssetsLicense.Active);
        Assert.False(licences.PersonalCloudLicense.Active);

        // Expired a day ago: the plan is listed, but the licence stays inactive.
        await SignIn(DateTimeOffset.Now.AddDays(-1).ToUnixTimeMilliseconds());
        Assert.False(licences.AssetsLicense.Active);

        var expireAt = DateTimeOffset.Now.AddDays(30).ToUnixTimeMilliseconds();
        await SignIn(expireAt);
        Assert.True(licences.AssetsLicense.Active);
        // The licence's expiry is the plan's expireAt, compared in Unix milliseconds.
        Assert.Equal(expireAt, new DateTimeOffset(licences.AssetsLicense.Expires).ToUnixTimeMilliseconds());
        Assert.False(licences.PersonalCloudLicense.Active);
    }

    [Fact]
    public async Task BillingRefusesAnUnpaidPurchaseAndARecordedOneIsKeptUnderTheIconName()
    {
        var auth = NewAuthService(new LocalSettingsStorage(NewSettingsFile()));
        await auth.Login(await NewAccount(), Password);
        var subscriptions = new ElrevoSubscriptionsViewModel();
        // The account's plan as its subscriptions would list it, with five icon downloads left.
        subscriptions.Update(new Icons8SubscriptionsResponse
        {
            Docs = [new("1", "site", "active", "icons", "MONTH", false, false, false, false, false, false, false, false, false, true, false, false, 0, null,
                [new("icons", "Icons", "", false, new(0, "USD"), false, 1, [new("icon", "download", false, 5)])])]
        });
        IoC.Global.Register<IAuthService>(auth);
        IoC.Global.Register(subscriptions);
        var client = new ElrevoPurchaseClient(new CommonApiClient(new CacheService(Directory.CreateTempSubdirectory().FullName)));
        var id = Guid.NewGuid().ToString("N");

        // Before the stub records a purchase of this id, PurchaseIcon returns false and no
        // purchase is kept.
        Assert.False(await client.PurchaseIcon(id, "64x64"));
        Assert.False(client.HasPurchase(SubscriptionType.VectorIcons, id));

        using var http = new HttpClient();
        (await http.PostAsJsonAsync(new Uri(stubs.Address, "_stub/purchases"), new { id })).EnsureSuccessStatusCode();

        Assert.True(await client.PurchaseIcon(id, "64x64"));
        Assert.True(client.HasPurchase(SubscriptionType.VectorIcons, id));
        // The allowance of five icon downloads drops to four with the recorded purchase.
        Assert.Equal(4, subscriptions.GetSubscription(SubscriptionType.Icons).UsagesLeft);
    }
}
