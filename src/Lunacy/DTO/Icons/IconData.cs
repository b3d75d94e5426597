namespace Lunacy.DTO.Icons;

/// <summary>
/// A catalogue icon: its style (platform code), category and subcategory. IsColor is null when the
/// style does not say whether its icons are multicoloured.
/// </summary>
public record IconData(string Id, string Title, string Platform, string Category, string Subcategory, bool Free, bool? IsColor)
    : IAssetData;

/// <summary>
/// An icon style with the pixel sizes its icons are drawn for.
/// </summary>
public record IconPlatformData(string Code, string Title, int[] ExportSizes, bool? IsColor);

/// <summary>
/// A category of a style, with its first icons when they were asked for.
/// </summary>
public record IconCategoryData(string Code, string Title, IconData[] Icons);
