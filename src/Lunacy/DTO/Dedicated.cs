namespace Lunacy.DTO
{
    /// <summary>
    /// The program signing in to a dedicated server.
    /// </summary>
    public enum ApplicationType
    {
    }

    public record AuthResponse;
}

namespace Lunacy.DTO.Dedicated
{
    public record DedicatedLoginResponse;

    public record DedicatedSettings;

    public record DedicatedPingInfo;

    public sealed class DedicatedAuthArgs : EventArgs;
}
