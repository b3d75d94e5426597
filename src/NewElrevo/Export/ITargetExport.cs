/*
 * Writes export data to a destination, either one item or a whole array, with a progress callback
 * and cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace NewElrevo.Export
{
    public interface ITargetExport
    {
        Task ExportSingle(IExportData exportData, IExportInfo exportInfo, System.Action progress, CancellationToken token);

        Task ExportMany(IExportData[] exportDataArray, IExportInfo exportInfo, System.Action progress, CancellationToken token);
    }
}
