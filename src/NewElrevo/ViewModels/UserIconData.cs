/*
 * Data holder for one icon. The only constructor assigns eight values through tuple
 * deconstruction, replacing the empty-string defaults on Id, Title and CollectionId. IsColor is
 * not taken by the constructor, so it stays null until set.
 */
using Lunacy.DTO.Icons;

namespace NewElrevo.ViewModels;

public class UserIconData : IAssetData
{
    public UserIconData(string id, string title, bool isUserSource, bool free, string url, string platform, string[] formats,
        string collectionId)
    {
        (Id, Title, IsUserSource, Free, Url, Platform, Formats, CollectionId) =
            (id, title, isUserSource, free, url, platform, formats, collectionId);
    }

    public bool IsUserSource { get; set; }
    public bool Free { get; set; }
    public bool? IsColor { get; set; }
    public string Platform { get; set; }
    public string[] Formats { get; set; }
    public string Url { get; set; }
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string CollectionId { get; set; } = string.Empty;
}
