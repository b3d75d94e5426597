using Lunacy.Mvvm;

namespace Lunacy.ViewModels;

/// <summary>
/// Inline renaming: Activate shows the name for editing; when editing ends (IsRenameMode false) a
/// changed, non-blank name is handed to the rename action, anything else restores the name.
/// </summary>
public class RenameViewModel(Action<string> rename) : ViewModelBase
{
    private string _startName;
    private bool _isRenameMode;

    public string NameValue
    {
        get;
        set => Set(ref field, value);
    }

    public bool IsRenameMode
    {
        get => _isRenameMode;
        set
        {
            if (!Set(ref _isRenameMode, value) || value)
                return;
            var name = NameValue?.Trim();
            if (!string.IsNullOrEmpty(name) && name != _startName)
                rename(name);
            else
                NameValue = _startName;
        }
    }

    public void Activate(string name)
    {
        _startName = name;
        NameValue = name;
        IsRenameMode = true;
    }
}
