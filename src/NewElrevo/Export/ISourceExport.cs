/*
 * Provides the export items for the given settings and reports whether an export can run now.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NewElrevo.Export
{
    public interface ISourceExport
    {
        Task<IEnumerable<IExportData>> GetExportData(IExportInfo exportInfo);

        bool CanExport();
    }
}
