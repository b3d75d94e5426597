/*
 * Picks the thing to delete in CanExecute, trying the command parameter first, then the workspace
 * selection, then the element open in the navigator, and keeping the first one whose CanDelete is
 * true. Execute ignores its own argument and deletes that stored choice, so it acts only after a
 * CanExecute call has found a target.
 */
using Lunacy.Base;
using Lunacy.Input;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.Commands
{
    public class DeleteCommand : OpCommandBase<IDeletable>
    {
        /// <summary>
        /// Target chosen by the most recent CanExecute; null when nothing could be deleted.
        /// </summary>
        private IDeletable _deletable;

        protected override bool CanExecute(IDeletable deletable) => CanDelete(deletable);

        protected override void Execute(IDeletable deletable)
        {
            _deletable?.Delete();
        }

        private bool CanDelete(IDeletable deletable)
        {
            // Cleared first so that a check which finds nothing leaves no target from an earlier
            // call.
            _deletable = null;
            if (deletable != null && deletable.CanDelete())
            {
                _deletable = deletable;
            }
            else
            {
                var selector = IoC.Get<IWorkspaceSelector>();
                if (selector != null && selector.CanDelete())
                {
                    _deletable = selector;
                }
                else
                {
                    var openElement = IoC.Get<IWorkspaceNavigator>().CurrentLoaderElement as IDeletable;
                    if (openElement != null && openElement.CanDelete())
                        _deletable = openElement;
                }
            }
            return _deletable != null;
        }
    }
}
