/*
 * Labels the kinds of pointer target in the selection box, each with a fixed numeric code.
 */
namespace NewElrevo.Controls.SelectionBoxControl;

internal enum SelectionPointerMode
{
    None = 0,
    Miss = 1,
    Object = 2,
    SelectedObject = 3,
    SelectionRegion = 4
}
