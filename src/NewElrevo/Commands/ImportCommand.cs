/*
 * Imports .svg files that the user picks in a file dialog, running them through the shared
 * ExportProgressViewModel into an import target. When no target is passed, the target is built
 * around the icons collection open in the navigator.
 */
using NewElrevo.Export;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Assets;
using Lunacy.Base;
using Lunacy.Input;
using NewElrevo.ViewModels.Dialogs;

namespace NewElrevo.Commands
{
    public class ImportCommand : OpCommandBase<ITargetExport>
    {
        private ITargetExport _targetExport;

        /// <summary>
        /// CanExecute picks the target. Execute takes its own target, or else relies on CanExecute
        /// having run first.
        /// </summary>
        protected override bool CanExecute(ITargetExport targetExport) => CanImport(targetExport);

        protected override async void Execute(ITargetExport targetExport)
        {
            var sourceExport = new FileDialogSourceExport(".svg");
            // An argument passed to Execute wins over the target stored by CanExecute.
            await IoC.Get<ExportProgressViewModel>().Run(sourceExport, targetExport ?? _targetExport);
        }

        private bool CanImport(ITargetExport targetExport)
        {
            // Cleared first so that a failed check leaves no target from an earlier call.
            _targetExport = null;
            if (targetExport != null)
            {
                _targetExport = targetExport;
            }
            else
            {
                // The fallback works only when the open element is an IconsCollectionViewModel;
                // otherwise there is no target and the command stays disabled.
                if (IoC.Get<IWorkspaceNavigator>().CurrentLoaderElement is IconsCollectionViewModel currentLoaderElement)
                    _targetExport = new IconsCollectionsTargetExport(currentLoaderElement);
            }
            return _targetExport != null;
        }
    }
}
