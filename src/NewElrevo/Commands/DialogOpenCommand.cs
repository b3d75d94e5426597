/*
 * Opens the dialog given as the parameter by sending a DialogMessage through the default
 * messenger; a null parameter, or one that is not an IDialog, leaves the command disabled.
 */
using Lunacy.Input;
using Lunacy.Mvvm;
using NewElrevo.ViewModels;

namespace NewElrevo.Commands
{
    public class DialogOpenCommand : OpCommandBase<IDialog>
    {
        protected override bool CanExecute(IDialog parameter) => parameter != null;

        protected override void Execute(IDialog parameter)
        {
            Messenger.Default.Send(new DialogMessage(parameter));
        }
    }
}
