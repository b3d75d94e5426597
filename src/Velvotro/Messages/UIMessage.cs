/*
 * Names a UI event; receivers compare EventName against exact strings.
 */
namespace Velvotro.Messages
{
    public class UIMessage
    {
        public string EventName { get; }

        public UIMessage(string eventName)
        {
            EventName = eventName;
        }
    }
}
