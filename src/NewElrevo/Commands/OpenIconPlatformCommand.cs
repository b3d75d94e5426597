using Lunacy.Input;
using Lunacy.Mvvm;
using NewElrevo.ViewModels;
using Lunacy.Common.Messages;
using Lunacy.ViewModels;

namespace NewElrevo.Commands
{
    public class OpenIconPlatformCommand : OpCommandBase<IIconSvg>
    {
        protected override bool CanExecute(IIconSvg parameter) => !string.IsNullOrEmpty(parameter?.Platform);

        protected override void Execute(IIconSvg parameter)
        {
            // Switches to page 0 first, then navigates to the icon's platform.
            Messenger.Default.Send(new IconsAssetOpenPage(0));
            Messenger.Default.Send(new IconsNavigationMessage(parameter?.Platform));
        }
    }
}
