/*
 * Immutable value that pairs a size with its checked state; the constructor fixes both.
 */
namespace Elrevo.ViewModels.ExportMenu.Base
{
    public struct SizeCheckedChangeEventArgs
    {
        public int Size { get; }
        public bool IsChecked { get; }

        public SizeCheckedChangeEventArgs(int size, bool isChecked)
        {
            Size = size;
            IsChecked = isChecked;
        }
    }
}
