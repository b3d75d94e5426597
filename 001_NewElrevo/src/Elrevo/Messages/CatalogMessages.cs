namespace Velvotro.Messages
{
    /// <summary>
    /// Keeps the array reference it is given.
    /// </summary>
    public sealed class CategoriesLoadedMessage
    {
        public readonly string[] AllCategories;

        public CategoriesLoadedMessage(string[] allCategories)
        {
            AllCategories = allCategories;
        }
    }

    /// <summary>
    /// Marker messages with no data; only their type matters.
    /// </summary>
    public class PlatformSelectedMessage
    {
    }

    public sealed class SystemIconsLoadedMessage
    {
    }
}
