/*
 * Exports an icon as a XAML resource dictionary holding one keyed DrawingImage. The base exporter
 * renders the icon to an SVG file beside the target path, and that file is read back and converted
 * to a drawing. The drawing is serialized with XamlWriter, re-indented, and stripped of its
 * SvgLink.Key attributes. The result is wrapped and written to the target path.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
using Velvotro.Core.Enums;
using Velvotro.Icons.Common.Model;
using Microsoft.Win32;
using Elrevo.Common;

namespace Elrevo.Exporters;

public class XamlExporter : BaseExporter
{
    public override FormatType Type => FormatType.Xaml;
    public override string FileExtension => ".xaml";
    public override string MimeType => "image/xaml+xml";
    public override int Size { get; protected set; }

    public XamlExporter() { }
    public XamlExporter(int size) => Size = size;

    public override bool ExportIcon(Icon icon, Color color, string exportPath = null)
    {
        // The platform size serves as both width and height, so the rendered SVG is square.
        var size = GetPlatformSize(icon.Platform);

        // With no path given, a save dialog asks for one; cancelling it returns false before
        // anything is written.
        if (string.IsNullOrEmpty(exportPath))
        {
            var dialog = new SaveFileDialog
            {
                FileName = icon.Name,
                DefaultExt = ".xaml",
                Filter = "Xaml files (.xaml)|*.xaml",
            };

            var result = dialog.ShowDialog();

            if (result == true)
            {
                exportPath = dialog.FileName;
            }
            else
                return false;
        }

        // The intermediate SVG keeps the full target name plus ".svg", e.g. icons/up.xaml becomes
        // icons/up.xaml.svg.
        var svgPath = exportPath + ".svg";
        ExportIcon(svgPath, "svg", icon, color, size, size);

        var text = File.ReadAllText(svgPath);
        var drawing = SvgToDrawingProvider.GetDrawingImage(icon.Id.ToString(), text);

        var xaml = XamlWriter.Save(drawing);
        xaml = this.FormatXml(xaml);
        xaml = xaml.Replace(" svg:SvgLink.Key=\"DrawingLayer\"", "");

        // Key example: icon "Arrow Up" with Id 42 gives x:Key "Velvotro_Arrow_Up_42".
        var name = icon.Name.Replace(" ", "_");
        // The serialized drawing loses its first two lines before being concatenated under the
        // header, whose own keyed DrawingImage tag opens the element.
        xaml = $"<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
               $"    xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
               $">\n\n" +
               $"<DrawingImage x:Key=\"Velvotro_{name}_{icon.Id}\">\n" +
               $"{string.Join(string.Empty, xaml.Split('\n').Skip(2).Aggregate(string.Empty, (a, i) => (a = a + i)))}" +
               $"\n\n</ResourceDictionary>";
 
        // File.Create overwrites any existing file at the path, and the writer is flushed and
        // closed when the method returns.
        using var streamWriter = new StreamWriter(File.Create(exportPath));
        streamWriter.Write(xaml);

        return true;
    }

    private string FormatXml(string xml)
    {
        // Re-parses the XamlWriter output and writes it back with two-space indentation and
        // platform newlines, then decodes the UTF-8 bytes into the string returned to the caller.
        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
        xmlDoc.LoadXml(xml);
        using var stream = new MemoryStream();
        using (System.Xml.XmlWriter xmlWriter =
            System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings 
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = Environment.NewLine,
                Encoding = System.Text.Encoding.UTF8
            }))
        {
            xmlDoc.Save(xmlWriter);
        }
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }
}
