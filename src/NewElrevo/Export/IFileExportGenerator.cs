/*
 * Turns exported content into a Stream and gives the file extension to use.
 */
using System.IO;

namespace NewElrevo.Export
{
    public interface IFileExportGenerator
    {
        string FileExtension { get; }

        Stream Generate(object source, IExportInfo exportInfo);
    }
}
