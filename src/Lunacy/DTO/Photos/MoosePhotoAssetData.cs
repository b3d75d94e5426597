namespace Lunacy.DTO.Photos;

/// <summary>
/// A downloadable image of a photo or an illustration: where it is and its size in pixels.
/// </summary>
public record MoosePhotoAssetData
{
    public string Url { get; init; }

    public double Width { get; init; }

    public double Height { get; init; }
}

/// <summary>
/// A high quality format (e.g. "svg", "png-hd") that is downloaded only through its own link.
/// </summary>
public record HighQualityAssetData : MoosePhotoAssetData
{
    public string MediaFormat { get; init; }
}

/// <summary>
/// The free preview of a photo or an illustration.
/// </summary>
public record OuchData(MoosePhotoAssetData Preview1x);
