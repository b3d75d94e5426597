/*
 * View model for one custom export size entry that views bind to: it holds a pixel size and
 * several mode flags, and raises a property change notification for each change. Text typed into
 * SizeStr is parsed, clamped to 1..4096 and pushed into Size, which also refreshes the SizePX
 * label. The accepted value is then reported through ChangedSize. Setting IsTextMode reports the
 * current size and the new flag through CheckedChanged.
 */
using Lunacy.Base;
using Elrevo.ViewModels.ExportMenu.Base;

namespace Elrevo.ViewModels.ExportMenu;

public class CustomSizeItemViewModel : ExportViewModelBase, ISizeItem
{
    /// <summary>
    /// Signature for ChangedSize; it receives the accepted, already clamped size.
    /// </summary>
    public delegate void ChangedSizeHandler(int size);

    private bool _isAbstract;
    /// <summary>
    /// Starting size, which SizeStr shows until text is entered.
    /// </summary>
    private int _size = 50;
    private bool _isInputMode;
    private bool _isDisplayMode;
    private bool _isMultisize;
    private bool _isChecked;
    private bool _isTextMode;
    private string? _sizeStr;
    private bool _isCustomMode = true;
    /// <summary>
    /// Starts with an empty handler so Invoke works when nothing has subscribed.
    /// </summary>
    public event SizeCheckedChangeHandler CheckedChanged = (_, _) => { };

    public bool IsAbstract
    {
        get => _isAbstract;
        set
        {
            _isAbstract = value;
            RaisePropertyChanged(nameof(IsAbstract));
        }
    }

    public int Size
    {
        get => _size;
        set
        {
            _size = value;
            RaisePropertyChanged(nameof(Size));
            // SizePX is computed from Size, so it must be raised here as well.
            RaisePropertyChanged(nameof(SizePX));
        }
    }

    public bool IsCustomMode
    {
        get => _isCustomMode;
        set
        {
            _isCustomMode = value;
            RaisePropertyChanged(nameof(IsCustomMode));
        }
    }

    public bool IsInputMode
    {
        get => _isInputMode;
        set
        {
            _isInputMode = value;
            RaisePropertyChanged(nameof(IsInputMode));
        }
    }

    public bool IsDisplayMode
    {
        get => _isDisplayMode;
        set
        {
            _isDisplayMode = value;
            RaisePropertyChanged(nameof(IsDisplayMode));
        }
    }

    public bool IsMultisize
    {
        get => _isMultisize;
        set
        {
            _isMultisize = value;
            RaisePropertyChanged(nameof(IsMultisize));
        }
    }

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            RaisePropertyChanged(nameof(IsChecked));
        }
    }

    public bool IsTextMode
    {
        get => _isTextMode;
        set
        {
            _isTextMode = value;
            RaisePropertyChanged(nameof(IsTextMode));
            // Passes the current Size and the new IsTextMode value, not IsChecked.
            CheckedChanged.Invoke(this, new SizeCheckedChangeEventArgs(Size, value));
        }
    }

    public string SizeStr
    {
        // The text is built from _size only on the first read; a later change to Size alone leaves
        // the cached text as it was, and only the setter below replaces it.
        get => _sizeStr ??= _size.ToString();
        set
        {
            // Only positive integers are accepted: "5000" is clamped to 4096, Size becomes 4096,
            // and ChangedSize fires with 4096.
            if (int.TryParse(value, out var newStrVal) && newStrVal > 0)
            {
                if (newStrVal > 4096)
                {
                    newStrVal = 4096;
                }

                Size = newStrVal;
                _sizeStr = newStrVal.ToString();
                RaisePropertyChanged("SizeStr");
                ChangedSize.Invoke(newStrVal);
            }
            else
            {
                // Rejected input never reaches Size. TryParse sets newStrVal to 0 when parsing
                // fails, so "abc" is stored as "0", while "-5" stays "-5". ChangedSize is not
                // raised.
                _sizeStr = newStrVal.ToString();
                RaisePropertyChanged("SizeStr");
            }
        }
    }

    public string SizePX
    {
        get => Size + " px";
    }

    /// <summary>
    /// Starts with an empty handler so the setter can invoke it with no subscribers.
    /// </summary>
    public event ChangedSizeHandler ChangedSize = _ => { };
}
