/*
 * Writes an SVG export. The source stream is read as UTF-8 text. When the export info is an
 * ExportInfo, width and height are set from its Size through SvgAssist. The text is then returned
 * as a new UTF-8 memory stream.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using NewElrevo.Export;
using NewElrevo.AssistTools;

namespace NewElrevo.ViewModels.Assets;

public class IllustrationSvgExportGenerator : IFileExportGenerator
{
    public string FileExtension => ".svg";

    public Stream Generate(object source, IExportInfo exportInfo)
    {
        if (source is not Stream xmlStream) throw new InvalidCastException(nameof(source));
            
        using StreamReader sr = new StreamReader(xmlStream, Encoding.UTF8);
        string xmlString = sr.ReadToEnd();

        if (exportInfo is ExportInfo info)
        {
            var document = XDocument.Parse(xmlString);
            document = SvgAssist.WithWidth(document, info.Size.Width);
            document = SvgAssist.WithHeight(document, info.Size.Height);
            // XDocument.ToString omits any XML declaration.
            xmlString = document.ToString();
        }
            
        byte[] bytes = Encoding.UTF8.GetBytes(xmlString);
        return new MemoryStream(bytes);
    }
}
