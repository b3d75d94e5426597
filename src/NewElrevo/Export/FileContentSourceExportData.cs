/*
 * Wraps a file content source as an export item. Its name is the file name without extension, and
 * its content is the whole stream read as text, regardless of the export settings.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.IO;

namespace NewElrevo.Export
{
    public class FileContentSourceExportData : IExportData
    {
        private readonly IFileContentSource _fileContentSource;

        public FileContentSourceExportData(IFileContentSource fileContentSource)
        {
            _fileContentSource = fileContentSource;
        }

        public string GetName()
        {
            return Path.GetFileNameWithoutExtension(_fileContentSource.Path);
        }

        public async Task<object> GetContent(IExportInfo exportInfo, CancellationToken token)
        {
            // Disposing the reader also disposes the stream taken from the source. The token can
            // cancel the read.
            using var stream = new StreamReader(_fileContentSource.GetContentStream());
            return await stream.ReadToEndAsync(token); 
        }
    }
}
