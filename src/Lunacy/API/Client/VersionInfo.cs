namespace Lunacy.API.Client;

/// <summary>
/// The latest version that the update server offers.
/// </summary>
public record VersionInfo(string Version);
