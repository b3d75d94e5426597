/*
 * Contract for a size entry in the export menu. It extends the shared export flags with a size,
 * abstract and multisize flags, and a checked state whose changes are reported through
 * CheckedChanged.
 */
namespace Elrevo.ViewModels.ExportMenu.Base
{
    public interface ISizeItem : IExportViewModelBase
    {
        bool IsAbstract { get; set; }

        int Size { get; set; }

        bool IsMultisize { get; set; }

        bool IsChecked { get; set; }

        event SizeCheckedChangeHandler CheckedChanged;
    }

    /// <summary>
    /// Handlers receive the size item that changed, along with event arguments describing the
    /// change.
    /// </summary>
    public delegate void SizeCheckedChangeHandler(ISizeItem sizeItem, SizeCheckedChangeEventArgs size);
}
