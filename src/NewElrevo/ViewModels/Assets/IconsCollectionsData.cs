/*
 * Plain data for one icon collection: id, name and description default to empty strings, alongside
 * default and downloaded flags and an icon total.
 */
namespace NewElrevo.ViewModels.Assets;

public class IconsCollectionsData
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public bool IsDefault { get; set; }

    /// <summary>
    /// IsDownloaded
    /// </summary>
    public bool IsDownloaded { get; set; }

    /// <summary>
    /// IconsTotal
    /// </summary>
    public int IconsTotal { get; set; }
}
