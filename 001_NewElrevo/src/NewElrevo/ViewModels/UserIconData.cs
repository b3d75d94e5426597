namespace NewElrevo.ViewModels;

/// <summary>
/// Icon metadata; Platform, Formats and Url have no default and may be null.
/// </summary>
public class UserIconData
{
    public bool IsUserSource { get; set; }
    public bool IsFree { get; set; }
    public bool? IsColor { get; set; }
    public string Platform { get; set; }
    public string[] Formats { get; set; }
    public string Url { get; set; }
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string CollectionId { get; set; } = string.Empty;
}
