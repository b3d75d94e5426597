/*
 * Copies the icons in the workspace selection into a private list and shows a toast. As an
 * ISourceExport, it later gives those remembered icons to the export pipeline, so a paste or
 * export reads the snapshot taken at copy time rather than the current selection.
 */
using NewElrevo.Export;
using NewElrevo.ViewModels.Assets;
using Lunacy.Base;
using Lunacy.Input;
using Lunacy.Notifications;
using Lunacy.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NewElrevo.ViewModels.Exporters;

namespace NewElrevo.Commands
{
    public class CopyCommand : OpCommandBase, ISourceExport
    {
        /// <summary>
        /// Snapshot taken by the last Execute; each copy replaces it instead of adding to it.
        /// </summary>
        private readonly List<IIconSvg> _data = new List<IIconSvg>();

        protected override bool CanExecute()
        {
            var selectedIcons = IoC.Get<IWorkspaceSelector>().Collection.OfType<IIconSvg>().ToList();
            // Non-icon items in the selection are skipped by OfType, so a mix of icons and other
            // items is allowed as long as at least one icon is present and every icon is
            // exportable.
            return selectedIcons.Count > 0 && selectedIcons.All(p => p.IsExportable);
        }

        protected override void Execute()
        {
            _data.Clear();
            var data = IoC.Get<IWorkspaceSelector>().Collection.OfType<IIconSvg>();
            if (data != null)
                _data.AddRange(data);
            IoC.Get<IToastService>().Show(new Toast(ToastIconType.Compacted, "Icons Copied!") { IsContinuable = false });
        }

        public Task<IEnumerable<IExportData>> GetExportData(IExportInfo exportInfo) =>
            Task.FromResult<IEnumerable<IExportData>>(_data.Select(p => new IconExportData(p, exportInfo.FileExportGenerator is SvgExportGenerator)));

        /// <summary>
        /// False until a copy has captured at least one icon.
        /// </summary>
        public bool CanExport() => _data.Count > 0;
    }
}
