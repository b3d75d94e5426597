// A stand-in for the vendor's servers (not their code): the accounts its sign-in and licence routes share, in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Stubs.Server;

public record Account(string Id, string Email, string Password);

/// <summary>
/// Accounts live as long as the process. A token is issued at each sign-in and names its account.
/// Social sign-in takes no provider here: a code "test-code:WHO" stands for what a provider hands back
/// for its user WHO. When WHO is an e-mail the provider gave one, and that account is used (made on
/// first use); otherwise the caller must name an account (e-mail and password) once, and the social
/// user stays linked to it.
/// </summary>
public static class Accounts
{
    public const string TestCodePrefix = "test-code:";

    /// <summary>Tokens begin as the account server's do, with a JWT's HS256 header, by which NewElrevo takes a pasted one.</summary>
    private const string JwtHeader = "eyJhbGciOiJIUzI1NiIsInR5cCI6IkpXVCJ9.";

    private static readonly ConcurrentDictionary<string, Account> ByEmail = new(StringComparer.OrdinalIgnoreCase);
    private static readonly ConcurrentDictionary<string, Account> ByToken = new();
    private static readonly ConcurrentDictionary<string, Account> BySocialUser = new();
    private static int _lastId;

    /// <summary>Null when the e-mail is taken.</summary>
    public static Account? Register(string email, string password)
    {
        var account = new Account(Interlocked.Increment(ref _lastId).ToString(), email, password);
        return ByEmail.TryAdd(email, account) ? account : null;
    }

    public static Account? Find(string? email) => ByEmail.GetValueOrDefault(email ?? "");

    /// <summary>Null when there is no such account or the password is wrong.</summary>
    public static Account? Login(string? email, string? password) => Find(email) is { } account && account.Password == password ? account : null;

    public static string IssueToken(Account account)
    {
        var token = JwtHeader + Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        ByToken[token] = account;
        return token;
    }

    public static Account? FromToken(string? token) => ByToken.GetValueOrDefault(token ?? "");

    public static Account? FromBearer(HttpRequest request)
        => FromToken(request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") ? header[7..] : null);

    /// <summary>The social user that a code stands for ("google:WHO"), or null for a code not issued here.</summary>
    public static string? SocialUser(string social, string? code)
        => code?.StartsWith(TestCodePrefix) == true && code.Length > TestCodePrefix.Length ? $"{social}:{code[TestCodePrefix.Length..]}" : null;

    /// <summary>The account linked to the social user, or the one of the e-mail that the provider gave.</summary>
    public static Account? FromSocialUser(string socialUser)
    {
        if (BySocialUser.TryGetValue(socialUser, out var linked))
            return linked;
        var who = socialUser[(socialUser.IndexOf(':') + 1)..];
        if (!who.Contains('@'))
            return null;
        var account = Find(who) ?? Register(who, Convert.ToHexString(RandomNumberGenerator.GetBytes(16))) ?? Find(who);
        return Link(socialUser, account);
    }

    public static Account Link(string socialUser, Account account) => BySocialUser[socialUser] = account;
}
