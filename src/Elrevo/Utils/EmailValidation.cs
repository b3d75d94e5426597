using System.Text.RegularExpressions;

namespace Elrevo.Utils
{
    /// <summary>
    /// The e-mail check of the login and register forms: something@domain.tld, no spaces.
    /// </summary>
    public static partial class EmailValidation
    {
        [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")]
        public static partial Regex BuildRegex();
    }
}
