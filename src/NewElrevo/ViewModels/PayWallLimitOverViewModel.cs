/*
 * Dialog model for the exhausted-limit paywall; OpenDialog does nothing.
 */
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels;

public class PayWallLimitOverViewModel : ViewModelBase, IDialog
{
	public void OpenDialog()
	{

	}
}
