/*
 * Defines an export run from a source to a target, using the shared export info, an optional
 * progress callback and cancellation, and announced by the Started and Completed events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NewElrevo.Export;

public interface IExchangeService
{
    IExportInfo ExportInfo { get; set; }

    event EventHandler<IExportData[]> Started;

    event EventHandler Completed;

    Task Export(ISourceExport sourceExport, ITargetExport targetExport, Action progress = null, CancellationToken cancellationToken = default);
}
