/*
 * Shared small types: the phases of an expander event, a signed column side, and a source of
 * drag-and-drop data.
 */
namespace NewElrevo.Controls.Behaviors;
using System.Threading.Tasks;
using Avalonia.Input;

public enum ExpanderEventType
{
    Expanding,

    Expanded
}

public enum ColumnVariableType
{
    /// <summary>
    /// Left and Right have opposite signs, so casting one to int gives 1 or -1.
    /// </summary>
    Left = 1,
    Right = -1
}

public interface IDoDrop
{
    Task<DataTransfer> GetDataObject(Avalonia.Platform.Storage.IStorageProvider storageProvider);
    Task TakePurchase();
}
