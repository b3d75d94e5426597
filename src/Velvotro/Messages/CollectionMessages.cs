/*
 * Message types for collection actions. Each is an immutable carrier set only in its constructor,
 * or empty where the type alone is the signal, as with RequestUploadSvgMessage and
 * RegisterToStoreInCloudMessage. Files and Icons keep the array reference as passed, so later
 * changes by the sender show through.
 */
namespace Velvotro.Messages
{
    using Core.Model;

    public class CollectionSelectedMessage
    {
        public Collection Collection { get; }

        public CollectionSelectedMessage(Collection collection)
        {
            Collection = collection;
        }
    }

    public class RequestUploadSvgMessage
    {
    }

    public class DeleteIconFromCollectionMessage
    {
        public Icon Icon { get; }
        public Collection Collection { get; }

        public DeleteIconFromCollectionMessage(Icon icon, Collection collection)
        {
            Icon = icon;
            Collection = collection;
        }
    }

    public class AddUserIconsToCollectionMessage
    {
        public string[] Files { get; }

        public AddUserIconsToCollectionMessage(string[] files)
        {
            Files = files;
        }
    }

    public class SelectedIconsMessage
    {
        public Icon[] Icons { get; }

        public SelectedIconsMessage(Icon[] icons)
        {
            Icons = icons;
        }
    }

    public class RegisterToStoreInCloudMessage
    {
    }
}
