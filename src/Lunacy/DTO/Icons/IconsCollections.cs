namespace Lunacy.DTO.Icons;

// The requests and answers of the collections API (Lunacy.Services.IIConsCollectionsClient).

/// <summary>
/// The account's collections: a page of them (Amount 0: all), those whose name holds Search, only the
/// shared ones when Shared; each with its IconsAmount newest icons (0: the server's preview count),
/// carrying their SVG text when Svg (catalogue icons) or UserSvgs (the account's own), and their
/// formats when Formats.
/// </summary>
public record IconsCollectionsRequest(int Offset, int Amount, string Search, bool Svg, bool UserSvgs, int IconsAmount,
    bool Formats, bool Shared);

/// <summary>
/// One collection, with its icons when Icons; Svg, UserSvgs and Formats as in
/// <see cref="IconsCollectionsRequest"/>.
/// </summary>
public record IconsCollectionsIdRequest(string Id, bool Svg, bool UserSvgs, bool Icons, bool Formats);

/// <summary>
/// A catalogue icon by Id, or an SVG of the account's own as text.
/// </summary>
public record IconsCollectionsAddIconRequest(string Name, string Id, string Svg);

public record IconsCollectionsCreateRequest(string Name, string Description, bool IsDefault, bool IsDownloaded,
    IconsCollectionsAddIconRequest[] Icons);

public record IconsCollectionsUpdateRequest(string Id, string Name);

/// <summary>
/// A new name for an icon of a collection and, when Position is above 0, its new place (1: the first).
/// </summary>
public record IconsCollectionsUpdateIconRequest(string CollectionId, string Id, string Name, int Position);

public record IconsCollectionsDocInfoResponse(string Id, string Name, string Description, int IconsTotal,
    IconsCollectionsIconInfoResponse[] Icons, bool? IsDefault, bool? IsDownloaded);

/// <summary>
/// An icon of a collection; Url is where its SVG is downloaded, Platform is null for the account's own.
/// </summary>
public record IconsCollectionsIconInfoResponse(string Id, string Name, bool IsUserSource, bool IsFree, bool? IsColor,
    string Url, string Platform, string[] Formats);

public record IconsCollectionsIconsResponse(IconsCollectionsIconInfoResponse[] Icons);
