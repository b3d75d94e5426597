namespace Lunacy.Base;

public static class ShortGuid
{
    /// <summary>
    /// The guid's 16 bytes as 22 characters of URL-safe base64.
    /// </summary>
    public static string ToShortGuid(Guid guid) => Convert.ToBase64String(guid.ToByteArray()).Replace('/', '_').Replace('+', '-')[..22];
}
