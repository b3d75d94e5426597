/*
 * Message asking for an update check, carrying a settable ShowNoUpdates flag.
 */
namespace Velvotro.Messages
{
    public class CheckForUpdatesMessage
    {
        public bool ShowNoUpdates { get; set; }
    }
}
