/*
 * Describes one exportable item: its name, and content built asynchronously from the export info,
 * with variants that add a model, a file generator or a size.
 */
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

namespace NewElrevo.Export
{
    public interface IExportData
    {
        string GetName();

        Task<object> GetContent(IExportInfo exportInfo, CancellationToken token);
    }

    /// <summary>
    /// Because T is covariant, an item whose model is a derived type also counts as one with a base
    /// model.
    /// </summary>
    public interface IExportDataWithModel<out T> : IExportData
    {
       public T Model { get; }
    }

    public interface IExportDataWithInfo : IExportData
    {
        public IFileExportGenerator FileExportGenerator { get; }
    }

    public interface IExportDataSize : IExportData
    {
        SKSizeI GetSize(IExportInfo exportInfo);
    }
}
