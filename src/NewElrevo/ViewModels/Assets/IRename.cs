/*
 * Requires implementers to expose a read-only RenameViewModel property.
 */
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public interface IRename
{
    RenameViewModel RenameViewModel { get; }
}
