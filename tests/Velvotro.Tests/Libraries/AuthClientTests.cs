/*
 * Calls the auth client's register, login, refresh, subscriptions, password recovery and social
 * sign-in, and the store licence calls, against the stub server. Each test registers a new address
 * built from a Guid, so tests do not collide on a taken email. Failures come back as a plain
 * Exception, so the asserts check that a call throws, and its message only for a wrong password.
 */
using Velvotro.Auth;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Libraries;

/// <summary>Velvotro.Auth's account jobs, called as a program calls them, against the stand-in servers.</summary>
[Collection(StubServerCollection.Name)]
public class AuthClientTests
{
    private readonly Icons8AuthClient _client = new();

    private static string NewEmail() => $"{Guid.NewGuid():N}@example.com";

    private async Task<Icons8AuthResponse> Registered(string email) => await _client.Register(email, "secret1", false, false);

    [Fact]
    public async Task RegisteredAccountLogsInAndAWrongPasswordOrTakenEmailIsRefused()
    {
        var email = NewEmail();
        var registered = await Registered(email);

        var login = await _client.Login(email, "secret1");

        Assert.True(login.Success);
        Assert.Equal((registered.Id, email), (login.Id, login.Email));
        Assert.False(string.IsNullOrEmpty(login.Token));
        // A wrong password is refused with this message, and registering the same email again
        // throws.
        Assert.Equal("Wrong email or password", (await Assert.ThrowsAsync<Exception>(() => _client.Login(email, "secret2"))).Message);
        await Assert.ThrowsAsync<Exception>(() => _client.Register(email, "secret2", false, false));
    }

    [Fact]
    public async Task TokenRefreshesTheAccountAndReadsSubscriptionsWithNoPaidPlan()
    {
        var email = NewEmail();
        var token = (await Registered(email)).Token!;

        var refreshed = await _client.Refresh(token);
        var subscriptions = await _client.GetSubscriptions(token);

        Assert.Equal(email, refreshed.Email);
        // A new account's subscriptions list no plans at all.
        Assert.Empty(subscriptions.Docs!);
        await Assert.ThrowsAsync<Exception>(() => _client.Refresh("not-a-token"));
        await Assert.ThrowsAsync<Exception>(() => _client.GetSubscriptions("not-a-token"));
    }

    [Fact]
    public async Task RecoverPasswordIsAcceptedForAKnownEmail()
    {
        var email = NewEmail();
        await Registered(email);

        // Passes if the call returns without throwing; nothing else is checked.
        await _client.RecoverPassword(email);
    }

    [Fact]
    public async Task SocialCodeSignsInAndAsksForAnAccountOnlyWhenTheProviderGaveNoEmail()
    {
        var (email, named) = (NewEmail(), NewEmail());
        // Counts how often the client asks for credentials, which the test expects only when the
        // provider gave no email.
        var asked = 0;
        Task<Icons8Credentials> AskCredentials()
        {
            asked++;
            return Task.FromResult(new Icons8Credentials(named, "secret1"));
        }

        // This code carries an email, so the sign-in takes that email without asking.
        var withEmail = await _client.SocialLogin("google", "test-code:" + email, AskCredentials);
        var githubCode = $"test-code:user{Guid.NewGuid():N}";
        var linked = await _client.SocialLogin("github", githubCode, AskCredentials);
        // The same code again signs in to the account linked the first time, so asked stays at 1.
        var again = await _client.SocialLogin("github", githubCode, AskCredentials);

        Assert.True(withEmail.Success && linked.Success && again.Success);
        Assert.Equal((email, named, named, 1), (withEmail.Email, linked.Email, again.Email, asked));
        // A code without the expected prefix is refused.
        await Assert.ThrowsAsync<Exception>(() => _client.SocialLogin("google", "forged-code", AskCredentials));
    }

    [Fact]
    public async Task MsStoreRestoreIsReadAndAPurchaseTokenGivenToASignedInAccountOnly()
    {
        var store = new MsStoreAuth();
        var token = (await Registered(NewEmail())).Token!;

        // Whether a licence is restored is the store's answer; that it was read is the client's.
        Assert.True((await store.RestoreMicrosoftLicense(token, "9NBLGGH4R315")).Success);
        Assert.False(string.IsNullOrEmpty(await store.ReceiveMicrosoftToken(token)));
        // An unknown token gives null rather than an exception.
        Assert.Null(await store.ReceiveMicrosoftToken("not-a-token"));
    }
}
