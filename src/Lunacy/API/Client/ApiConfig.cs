namespace Lunacy.API.Client;

/// <summary>
/// What the program tells the servers about itself; set at start.
/// </summary>
public static class ApiConfig
{
    /// <summary>
    /// The program's key to the catalogue APIs (a placeholder here, as the tree's other client ids).
    /// </summary>
    public static string ApiKey { get; set; } = "YOUR_API_KEY";

    public static string AppVersion { get; set; }

    public static string AppVariant { get; set; }
}
