/*
 * Base view model for export menu items, holding name, selection, lock and visibility state. Each
 * setter returns early when the value is unchanged, so PropertyChanged fires only on a real
 * change. Items start visible, unselected and unlocked, with a null name.
 */
namespace Velvotro.ViewModels.ExportMenu.Base
{
    using GalaSoft.MvvmLight;

    public class ExportViewModelBase : ViewModelBase, IExportViewModelBase
    {
        private string _name;
        private bool _isSelected;
        private bool _isLocked;
        private bool _isVisible = true;

        #region Props

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                // The lambda form of RaisePropertyChanged takes the property name from the
                // expression, so a rename keeps the notification in step.
                RaisePropertyChanged(() => Name);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked == value) return;
                _isLocked = value;
                RaisePropertyChanged(() => IsLocked);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }
        #endregion
    }
}
