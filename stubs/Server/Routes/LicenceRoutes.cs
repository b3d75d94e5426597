// A stand-in for the vendor's servers (not their code): the licence server of Velvotro.Core's LicenseService, which never grants a licence.
using System.Xml.Linq;

namespace Stubs.Server;

/// <summary>
/// Signs accounts in (same accounts as the account API) and always refuses a licence: a reply holds the
/// profile and no licences node, which LicenseService reads as "signed in, no licence". A refused
/// sign-in is an error node.
/// </summary>
public static class LicenceRoutes
{
    private static readonly string[] Hosts = ["api.vendor.example", "api.pictoshop.example"];

    public static void MapLicenceRoutes(this WebApplication app)
    {
        app.MapPost("/api/auth/register", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (string.IsNullOrWhiteSpace(form["email"]) || string.IsNullOrEmpty(form["password"]))
                return Reply(Error("Email and password are required"), 400);
            return Accounts.Register(form["email"]!, form["password"]!) is { } account ? Reply(Profile(account)) : Reply(Error("User already exists"), 409);
        }).RequireHost(Hosts);

        app.MapPost("/api/auth/login", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return Reply(Accounts.Login(form["email"], form["password"]) is { } account ? Profile(account) : Error("Wrong email or password"));
        }).RequireHost(Hosts);

        // Hash is the login value of an earlier reply.
        app.MapGet("/api/auth/info", (string? hash) =>
            Reply(Accounts.FromToken(hash) is { } account ? Profile(account) : Error("Unknown login"))).RequireHost(Hosts);

        // Google, GitHub and Facebook send {"code": ...}; Microsoft sends its token as Bearer.
        app.MapPost("/api/auth/login/{social}/", async (string social, HttpRequest request) =>
        {
            var code = social == "ms"
                ? request.Headers.Authorization.ToString().Replace("Bearer ", "")
                : (await request.ReadFromJsonAsync<SocialCode>())?.Code;
            var socialUser = Accounts.SocialUser(social, code);
            return Reply(socialUser != null && Accounts.FromSocialUser(socialUser) is { } account ? Profile(account) : Error($"No account for this {social} sign-in"));
        }).RequireHost(Hosts);
    }

    public record SocialCode(string? Code);

    private static XElement Profile(Account account)
    {
        var token = Accounts.IssueToken(account);
        return new XElement("result",
            new XElement("authToken", token),
            new XElement("login", token),
            new XElement("profile",
                new XElement("id", account.Id),
                new XElement("name", account.Email.Split('@')[0]),
                new XElement("email", account.Email)));
    }

    private static XElement Error(string message) => new("error", message);

    private static IResult Reply(XElement content, int status = 200)
        => Results.Text(new XElement("velvotro", content).ToString(), "application/xml", statusCode: status);
}
