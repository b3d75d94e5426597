/*
 * Pairs a deletion permission check with an asynchronous delete operation.
 */
using System.Threading.Tasks;

namespace NewElrevo.ViewModels.Assets;

public interface IDeletable
{
    bool CanDelete();
    Task Delete();
}
