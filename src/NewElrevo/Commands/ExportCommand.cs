/*
 * Exports from a source chosen in CanExecute, which tries the command parameter first, then the
 * workspace selector, then the element open in the navigator. Execute ignores its argument and
 * uses the stored choice. When that choice is the WorkspaceSelectorViewModel, the work is handed
 * to its detail view's DownloadCommand. Any other source needs a logged-in user, or the account
 * dialog opens instead. The source is then run into a FileTargetExport through the shared
 * ExportProgressViewModel.
 */
using NewElrevo.Export;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Assets;
using Lunacy.Base;
using Lunacy.Input;
using Lunacy.License;
using Lunacy.Mvvm;
using NewElrevo.ViewModels.Dialogs;

namespace NewElrevo.Commands
{
    public class ExportCommand : OpCommandBase<ISourceExport>
    {
        /// <summary>
        /// Source chosen by the most recent CanExecute; null when nothing can export.
        /// </summary>
        private ISourceExport _sourceExport;

        protected override bool CanExecute(ISourceExport sourceExport) => CanExport(sourceExport);

        protected override async void Execute(ISourceExport sourceExport)
        {
            // The selector path skips the login check below and leaves the export to the detail
            // view's DownloadCommand.
            if (_sourceExport is WorkspaceSelectorViewModel workspaceSelectorViewModel)
            {
                workspaceSelectorViewModel.DetailViewModel.DownloadCommand.Execute(null);
            }
            else
            {
                if (!IoC.Get<IAuthService>().IsLoggedIn)
                {
                    Messenger.Default.Send(new DialogMessage(MainViewModel.Locator.AccountViewModel));
                    return;
                }
                // Exported items are written out as files.
                var targetExport = new FileTargetExport();
                await IoC.Get<ExportProgressViewModel>().Run(_sourceExport, targetExport);
            }
        }

        private bool CanExport(ISourceExport sourceExport)
        {
            // Cleared first so that a failed check leaves no source from an earlier call.
            _sourceExport = null;
            if (sourceExport != null && sourceExport.CanExport())
            {
                _sourceExport = sourceExport;
            }
            else
            {
                // The selector is asked only when the parameter is missing or has nothing to
                // export.
                var selector = IoC.Get<IWorkspaceSelector>();
                if (selector != null && selector.CanExport())
                {
                    _sourceExport = selector;
                }
                else
                {
                    // The open element is used only if it implements ISourceExport and can export
                    // right now.
                    var openElement = IoC.Get<IWorkspaceNavigator>().CurrentLoaderElement as ISourceExport;
                    if (openElement != null && openElement.CanExport())
                        _sourceExport = openElement;
                }
            }
            return _sourceExport != null;
        }
    }
}
