using System.Text.Json;
using System.Text.Json.Serialization;
using Lunacy.DTO.Icons;
using Lunacy.DTO.Illustrations;

namespace Lunacy.DTO.Photos;

/// <summary>
/// The JSON of the catalogue and collections APIs, camelCase.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(OuchData))]
[JsonSerializable(typeof(MoosePhotoAssetData))]
[JsonSerializable(typeof(SuccessResponse))]
[JsonSerializable(typeof(DocsResponse<IconPlatformData>))]
[JsonSerializable(typeof(DocsResponse<IconCategoryData>))]
[JsonSerializable(typeof(DocsResponse<IconData>))]
[JsonSerializable(typeof(DocsResponse<IllustrationsCategoryData>))]
[JsonSerializable(typeof(DocsResponse<IllustrationData>))]
[JsonSerializable(typeof(DocsResponse<PhotoData>))]
[JsonSerializable(typeof(DocsResponse<IconsCollectionsDocInfoResponse>))]
[JsonSerializable(typeof(IconsCollectionsIconsResponse))]
[JsonSerializable(typeof(IconsCollectionsCreateRequest))]
[JsonSerializable(typeof(IconsCollectionsUpdateRequest))]
[JsonSerializable(typeof(IconsCollectionsUpdateIconRequest))]
[JsonSerializable(typeof(IconsCollectionsAddIconRequest[]))]
public partial class IconsJsonContext : JsonSerializerContext;
