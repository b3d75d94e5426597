/*
 * Exposes the ICommand that closes the splash screen.
 */
using System.Windows.Input;

namespace NewElrevo.ViewModels;

public interface ISplashScreen
{
    ICommand CloseCommand { get; }
}
