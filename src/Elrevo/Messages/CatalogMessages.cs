namespace Elrevo.Messages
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
    /// Marker message with no data; only its type matters. (PlatformSelectedMessage, which stood
    /// here too, is in MainMessages.cs.)
    /// </summary>
    public sealed class SystemIconsLoadedMessage
    {
    }
}
