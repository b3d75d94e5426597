/*
 * Size entry in the export menu; the constructor sets Size and a display name such as "32 px".
 * Unlike the base setters, IsAbstract, IsMultisize and IsChecked raise PropertyChanged on every
 * assignment, even when the value is unchanged. Setting IsChecked also raises CheckedChanged with
 * the size and the new state.
 */
namespace Velvotro.ViewModels.ExportMenu
{
    using Base;

    public class SizeItemViewModel : ExportViewModelBase, ISizeItem
    {
        private bool _isAbstract;
        private bool _isMultiSize;
        private bool _isChecked;

        public int Size { get; set; }

        /// <summary>
        /// The empty default handler lets Invoke run when nothing is subscribed.
        /// </summary>
        public event SizeCheckedChangeHandler CheckedChanged = delegate { };

        #region Init

        public SizeItemViewModel(int size)
        {
            Size = size;
            Name = $"{Size} px";
        }

        #endregion

        #region Props

        public bool IsAbstract
        {
            get { return _isAbstract; }
            set
            {
                _isAbstract = value;
                RaisePropertyChanged(() => IsAbstract);
            }
        }
        public bool IsMultisize
        {
            get { return _isMultiSize; }
            set
            {
                _isMultiSize = value;
                RaisePropertyChanged(() => IsMultisize);
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
                CheckedChanged.Invoke(this, new SizeCheckedChangeEventArgs(Size, value));
            }
        }

        #endregion

        /// <summary>
        /// Returns the bare number, for example 32, without the px suffix that Name has.
        /// </summary>
        public override string ToString()
        {
            return $"{Size}";
        }
    }
}
