// A stand-in for the vendor's servers (not their code): the account API that Velvotro.Auth's Icons8AuthClient and MsStoreAuth call.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace Stubs.Server;

public static class AuthRoutes
{
    private const string Host = "api-icons.velvotro.com";

    /// <summary>Tokens of social users that still have to name their account, by token.</summary>
    private static readonly ConcurrentDictionary<string, string> PendingSocialUsers = new();

    public record Credentials(string? Email, string? Password);

    public record SocialLogin(string? Token, string? Email, string? Password);

    /// <summary>Subscription documents that a test's own call listed for an account, by e-mail.</summary>
    private static readonly ConcurrentDictionary<string, JsonElement> Plans = new(StringComparer.OrdinalIgnoreCase);

    public record Subscriptions(string? Email, JsonElement Docs);

    public static void MapAuthRoutes(this WebApplication app)
    {
        app.MapPost("/auth/v2/register", (Credentials body) =>
            string.IsNullOrWhiteSpace(body.Email) || string.IsNullOrEmpty(body.Password) ? Refuse("Email and password are required", 400)
            : Accounts.Register(body.Email, body.Password) is { } account ? SignedIn(account)
            : Refuse("User already exists", 409)).RequireHost(Host);

        app.MapPost("/auth/v2/login", (Credentials body) =>
            Accounts.Login(body.Email, body.Password) is { } account ? SignedIn(account) : Refuse("Wrong email or password", 401)).RequireHost(Host);

        // The first call brings the provider's code; a social user with no e-mail gets success=false and
        // a token, and the client calls again with that token, an e-mail and a password.
        app.MapPost("/auth/v2/login/{social}", (string social, SocialLogin body) =>
        {
            if (body.Email != null)
            {
                if (!PendingSocialUsers.TryRemove(body.Token ?? "", out var pending))
                    return Refuse("Sign in with the provider again", 401);
                var account = string.IsNullOrEmpty(body.Password) ? null
                    : Accounts.Find(body.Email) == null ? Accounts.Register(body.Email, body.Password)
                    : Accounts.Login(body.Email, body.Password);
                return account == null ? Refuse("Wrong email or password", 401) : SignedIn(Accounts.Link(pending, account));
            }

            if (Accounts.SocialUser(social, body.Token) is not { } socialUser)
                return Refuse("Invalid code", 401);
            if (Accounts.FromSocialUser(socialUser) is { } known)
                return SignedIn(known);
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            PendingSocialUsers[token] = socialUser;
            return Results.Json(new { success = false, token });
        }).RequireHost(Host);

        app.MapPost("/auth/v2/recoverPassword", (Credentials body) =>
            Accounts.Find(body.Email) != null ? Results.Json(new { success = true }) : Refuse("User not found", 404)).RequireHost(Host);

        app.MapGet("/user/v2", (HttpRequest request) =>
            Accounts.FromBearer(request) is { } account ? SignedIn(account) : Refuse("Unauthorized", 401)).RequireHost(Host);

        // No paid plan: an account has no subscription documents, but those a test's own
        // POST /_stub/subscriptions {"email": ..., "docs": [...]} to the stand-in's port lists.
        app.MapGet("/user/v2/subscriptions", (HttpRequest request) =>
            Accounts.FromBearer(request) is { } account
                ? Results.Json(new { docs = Plans.TryGetValue(account.Email, out var docs) ? docs : (object)Array.Empty<object>() })
                : Refuse("Unauthorized", 401)).RequireHost(Host);

        app.MapPost("/_stub/subscriptions", (Subscriptions body) =>
        {
            Plans[body.Email ?? ""] = body.Docs;
            return Results.Ok();
        }).RequireHost(StubHost.TestHosts);

        // The store: no licence to restore; a signed-in account gets a purchase token.
        app.MapPost("/siteApi/payments/microsoft/restoreLicense", () =>
            Results.Json(new { hasLicense = false, success = true })).RequireHost(Host, "payments.pictoshop.example");

        app.MapGet("/siteApi/payments/microsoft/getToken", (HttpRequest request) =>
            Accounts.FromBearer(request) is { } account
                ? Results.Json(new { purchaseToken = Accounts.IssueToken(account), collectionsToken = Accounts.IssueToken(account), success = true })
                : Refuse("Unauthorized", 401)).RequireHost(Host, "payments.pictoshop.example");

        // Social sign-in in the browser: a provider's authorize page sends its signed-in user, user@ its
        // host, back to the redirect_uri with a code for that user; the account server's callback hands
        // the code on to the program's local listener (Velvotro.Auth's SocialAuthBase).
        app.MapGet("/{**page}", (HttpRequest request) => Results.Redirect(
                $"{request.Query["redirect_uri"]}?code={Uri.EscapeDataString($"{Accounts.TestCodePrefix}user@{request.Host.Host}")}"))
            .RequireHost("github.com", "accounts.google.com", "login.microsoftonline.com", "appleid.apple.com", "www.facebook.com");

        app.MapGet("/auth/v1/socials-callback", (string code) => Results.Redirect($"http://localhost:27096/?code={Uri.EscapeDataString(code)}"))
            .RequireHost(Host, "api.provider.example");
    }

    private static IResult SignedIn(Account account)
        => Results.Json(new { success = true, token = Accounts.IssueToken(account), id = account.Id, email = account.Email });

    private static IResult Refuse(string error, int status) => Results.Json(new { success = false, error }, statusCode: status);
}
