/*
 * Declares the selected, locked and visible flags that each export menu view model exposes as
 * settable properties.
 */
namespace Velvotro.ViewModels.ExportMenu.Base
{
    public interface IExportViewModelBase
    {
        #region Properties

        bool IsSelected
        {
            get; set;
        }

        bool IsLocked
        {
            get; set;
        }

        bool IsVisible
        {
            get; set;
        }

        #endregion Properties
    }
}
