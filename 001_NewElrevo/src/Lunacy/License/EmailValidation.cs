using System.Text.RegularExpressions;

namespace Lunacy.License;

public static partial class EmailValidation
{
    /// <summary>An e-mail address: a local part, an @, and a domain with a dot in it, no spaces.</summary>
    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")]
    public static partial Regex EmailRegex();
}
