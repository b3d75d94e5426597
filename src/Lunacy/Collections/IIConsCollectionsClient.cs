using Lunacy.DTO;
using Lunacy.DTO.Icons;

namespace Lunacy.Services;

/// <summary>
/// The signed-in account's icon collections and the downloads of their icons. A refused or failed call
/// throws HttpRequestException with the status; the bool calls return whether the server did it.
/// </summary>
public interface IIConsCollectionsClient
{
    Task<DocsResponse<IconsCollectionsDocInfoResponse>> GetCollections(IconsCollectionsRequest request, CancellationToken token);

    Task<IconsCollectionsDocInfoResponse> GetCollection(IconsCollectionsIdRequest request, CancellationToken token);

    Task<IconsCollectionsDocInfoResponse> CreateCollection(IconsCollectionsCreateRequest request, CancellationToken token);

    Task<bool> UpdateCollection(IconsCollectionsUpdateRequest request, CancellationToken token);

    Task<bool> DeleteCollection(string id, CancellationToken token);

    Task<bool> ShareCollection(string id, CancellationToken token);

    /// <summary>
    /// The icons the collection took (catalogue icons it held already are left out).
    /// </summary>
    Task<IconsCollectionsIconInfoResponse[]> AddIcons(string id, IconsCollectionsAddIconRequest[] icons, CancellationToken token);

    Task<bool> UpdateIcon(IconsCollectionsUpdateIconRequest request, CancellationToken token);

    Task<bool> DeleteIcon(string collectionId, string id, CancellationToken token);

    Task<IconDownload> DownloadIconSvgAsync(string id, CancellationToken token);

    /// <summary>
    /// A square PNG of pixelSize; hexColor ("RRGGBB") paints the icon in one colour, null keeps its own.
    /// </summary>
    Task<IconDownload> DownloadIconPngAsync(string id, int pixelSize, string hexColor, CancellationToken token);

    /// <summary>
    /// The icon's own colours in a square PNG of pixelSize, for a preview.
    /// </summary>
    Task<IconDownload> GetIconPreviewPngAsync(string id, int pixelSize, CancellationToken token);
}
