using Lunacy.DTO.Icons;

namespace Lunacy.DTO.Photos;

/// <summary>
/// A photo of the catalogue; Urls holds its images by size name, and gains the free preview and the
/// high quality link once they are loaded.
/// </summary>
public record PhotoData(string Id, string Title, bool Free, string Type, Dictionary<string, MoosePhotoAssetData> Urls) : IAssetData;
