using System.Text;
using System.Xml.Linq;
using NewElrevo.ViewModels.Assets;
using NewElrevo.AssistTools;
using NewElrevo.ViewModels.Exporters;

namespace NewElrevo.Export;

/// <summary>
/// Makes SVG output; for icon exports it resizes the image and, unless multicolour, recolours it.
/// </summary>
public class SvgExportGenerator : IFileExportGenerator
{
    /// <summary>
    /// Zero (the parameterless constructor) means the size comes from the export info.
    /// </summary>
    private readonly int _exportSize;
    public string FileExtension => ".svg";

    public SvgExportGenerator()
    {
        
    }
    /// <summary>
    /// Provides SVG document export generation
    /// </summary>
    /// <param name="exportSize">
    /// Provides the size of the property by which the image will be scaled.
    /// E.g. If zero is passed, it will assume the original size, 32 will be
    /// scaled by the 32px width and height property.
    /// </param>
    public SvgExportGenerator(int exportSize)
    {
        _exportSize = exportSize;
    }

    public Stream Generate(object source, IExportInfo exportInfo)
    {
        // Only string XML sources are accepted.
        if (source is not string xmlSource)
            throw new InvalidCastException(nameof(source));

        if (exportInfo is IconsExportInfo iconsExportInfo)
        {
            // A positive export size sets both width and height, so output is square; e.g. 32
            // gives 32x32 whatever the icon's own aspect.
            var document = _exportSize > 0
                ? XDocument.Parse(xmlSource).WithWidth(_exportSize).WithHeight(_exportSize)
                : XDocument.Parse(xmlSource).WithWidth(iconsExportInfo.Size.Width).WithHeight(iconsExportInfo.Size.Height);

            if (!iconsExportInfo.IsMulticolor)
                document = document.WithColor(iconsExportInfo.Color);
            
            xmlSource = document.ToString();
        }
        
        // Non-icon exports pass the source through unchanged, encoded as UTF-8.
        return new MemoryStream(Encoding.UTF8.GetBytes(xmlSource));
    }
}
