using Lunacy.DTO.Icons;
using Lunacy.DTO.Photos;

namespace Lunacy.DTO.Illustrations;

/// <summary>
/// An illustration of the catalogue; Styles are the titles of its styles, Urls its PNGs by size name,
/// which gains the free preview and the high quality formats once they are loaded.
/// </summary>
public record IllustrationData(string Id, string Title, bool Free, string Category, string[] Styles,
    Dictionary<string, MoosePhotoAssetData> Urls) : IAssetData;

/// <summary>
/// An illustration style or category.
/// </summary>
public record IllustrationsCategoryData(string Code, string Title);
