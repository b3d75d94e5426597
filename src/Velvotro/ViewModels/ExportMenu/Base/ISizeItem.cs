/*
 * Describes an export-menu size entry: a size value, several state flags including IsChecked, and
 * a CheckedChanged event.
 */
namespace Velvotro.ViewModels.ExportMenu.Base
{
    /// <summary>
    /// Receives the item that changed together with its event arguments.
    /// </summary>
    public delegate void SizeCheckedChangeHandler(ISizeItem sizeItem, SizeCheckedChangeEventArgs size);

    public interface ISizeItem : IExportViewModelBase
    {
        #region Properties

        bool IsAbstract
        {
            get; set;
        }

        int Size
        {
            get; set;
        }

        bool IsMultisize
        {
            get; set;
        }

        bool IsChecked
        {
            get; set;
        }

        #endregion Properties

        #region Events

        event SizeCheckedChangeHandler CheckedChanged;

        #endregion Events
    }
}
