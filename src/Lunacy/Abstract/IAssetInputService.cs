using Lunacy.DTO.Icons;

namespace Lunacy.Abstract;

/// <summary>
/// Hooks the program may take on the pointer's work with assets: a press on an asset, and a drop.
/// </summary>
public interface IAssetInputService
{
    void PointerPress(IAssetData assetData, Action pointerReleasedAction);

    void Drop(Action postAction);
}
