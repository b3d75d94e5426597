using System.Text.RegularExpressions;

namespace NewElrevo.ViewModels.Account;

/// <summary>
/// The e-mail check of the account forms (the WPF program has its own, Elrevo.Utils.EmailValidation).
/// </summary>
public static partial class EmailValidation
{
    /// <summary>An e-mail address: a local part, an @, and a domain with a dot in it, no spaces.</summary>
    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")]
    public static partial Regex EmailRegex();
}
