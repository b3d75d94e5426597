namespace Lunacy.DTO.Icons;

/// <summary>
/// What an asset view model reads from the data it shows: the asset's id, its title and whether it
/// is free.
/// </summary>
public interface IAssetData
{
    string Id { get; }

    string Title { get; }

    bool Free { get; }
}
