/*
 * Shared flags for export menu items: whether an item is selected, locked and visible.
 */
namespace Elrevo.ViewModels.ExportMenu.Base
{
    public interface IExportViewModelBase
    {
        public bool IsSelected { get; set; }
        public bool IsLocked { get; set; }
        public bool IsVisible { get; set; }
    }
}
