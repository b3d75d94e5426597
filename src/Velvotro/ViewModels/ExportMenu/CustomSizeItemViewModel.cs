/*
 * Holds the state of one user-defined export size (a pixel value with a few display-mode flags)
 * and reports changes through two events. The string SizeStr is the editable entry point. It
 * validates typed text, clamps it, writes the result to Size and raises ChangedSize. Toggling
 * IsTextMode raises CheckedChanged with the current Size. Setting Size also raises a change for
 * SizePX, so a bound pixel label stays current.
 */
using Velvotro.ViewModels.ExportMenu.Base;

namespace Velvotro.ViewModels.ExportMenu
{
    public class CustomSizeItemViewModel : ExportViewModelBase, ISizeItem
    {
        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event SizeCheckedChangeHandler CheckedChanged = (a, c) => { };
        public event ChangedSizeHandler ChangedSize = (size) => { };
        public delegate void ChangedSizeHandler(int size);

        #region Backing Fields

        private bool _isAbstract;
        /// <summary>
        /// Starting value, so SizeStr reads "50" and SizePX reads "50 px" before any input.
        /// </summary>
        private int _size = 50;
        private bool _isCustomMode = true;
        private bool _isInputMode;
        private bool _isDisplayMode;
        private bool _isMultisize;
        private bool _isChecked;
        private bool _isTextMode;
        private string _sizeStr;

        #endregion

        #region UI Bound Properties

        public bool IsAbstract
        {
            get { return _isAbstract; }
            set { _isAbstract = value; RaisePropertyChanged(nameof(IsAbstract)); }
        }

        public int Size
        {
            get { return _size; }
            set { _size = value; RaisePropertyChanged(nameof(Size)); RaisePropertyChanged(nameof(SizePX)); }
        }

        public bool IsCustomMode
        {
            get { return _isCustomMode; }
            set { _isCustomMode = value; RaisePropertyChanged(nameof(IsCustomMode)); }
        }

        public bool IsInputMode
        {
            get { return _isInputMode; }
            set { _isInputMode = value; RaisePropertyChanged(nameof(IsInputMode)); }
        }

        public bool IsDisplayMode
        {
            get { return _isDisplayMode; }
            set { _isDisplayMode = value; RaisePropertyChanged(nameof(IsDisplayMode)); }
        }

        public bool IsMultisize
        {
            get { return _isMultisize; }
            set { _isMultisize = value; RaisePropertyChanged(nameof(IsMultisize)); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; RaisePropertyChanged(nameof(IsChecked)); }
        }

        public bool IsTextMode
        {
            get { return _isTextMode; }
            set
            {
                _isTextMode = value;
                RaisePropertyChanged(nameof(IsTextMode));
                // Reports the current Size together with the new flag value, e.g. Size 64 switched
                // on gives (this, args for 64 and true).
                CheckedChanged(this, new SizeCheckedChangeEventArgs(Size, value));
            }
        }
        public string SizeStr
        {
            // The text is built from _size on the first read and cached after that.
            get { return _sizeStr ?? (_sizeStr = _size.ToString()); }
            set
            {
                var number = Size;
                // Only positive integers are accepted. Text such as "abc", "0" or "-5" goes to the
                // else branch.
                if (int.TryParse(value, out number) && number > 0)
                {
                    // The upper bound is 4096, so typing "5000" stores 4096 and shows "4096" in
                    // the box.
                    if(number > 4096)
                        number = 4096;
                    Size = number;
                    _sizeStr = number.ToString();
                    RaisePropertyChanged(nameof(SizeStr));
                    // Only raised for accepted input, after Size and the text already hold the
                    // clamped value.
                    ChangedSize(number);
                }
                else
                {
                    // Rejected input is replaced by the last valid size, and the change
                    // notification makes the bound text box show it again.
                    _sizeStr = Size.ToString();
                    RaisePropertyChanged(nameof(SizeStr));
                }
            }
        }

        public string SizePX => Size + " px";

        #endregion

    }
}
