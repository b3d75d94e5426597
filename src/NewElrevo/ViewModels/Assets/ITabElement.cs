/*
 * Gives an element a read-only Title string, which IWorkspaceAsset inherits.
 */
namespace NewElrevo.ViewModels.Assets;

public interface ITabElement
{
    string Title { get; }
}
