/*
 * A view model contract with one method that opens its dialog.
 */
namespace NewElrevo.ViewModels;

public interface IDialog
{
    void OpenDialog();
}
