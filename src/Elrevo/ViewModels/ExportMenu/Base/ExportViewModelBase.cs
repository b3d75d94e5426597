/*
 * Base for the export menu's format and size items. It holds a display name plus selected, locked
 * and visible flags, and each setter raises a property change only when the new value differs from
 * the stored one. IsVisible starts true and the other two flags start false.
 */
using Lunacy.Mvvm;

namespace Elrevo.ViewModels.ExportMenu.Base;

public class ExportViewModelBase : ViewModelBase, IExportViewModelBase
{
    string _name;
    bool _isSelected;
    bool _isLocked;

    public string Name
    {
        get => _name;
        set
        {
            if (_name == value)
                return;
            _name = value;
            RaisePropertyChanged();
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
                return;
            _isSelected = value;
            RaisePropertyChanged();
        }
    }

    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            if (_isLocked == value)
                return;
            _isLocked = value;
            RaisePropertyChanged();
        }
    }

    bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value)
                return;
            _isVisible = value;
            RaisePropertyChanged();
        }
    }
}
