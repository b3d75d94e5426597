/*
 * Exports an icon as a PNG, or in another format chosen through the save dialog's file extension.
 * The platform size is resolved first and goes into the suggested filename and both output
 * dimensions. The chosen path and format string are then passed to the inherited ExportIcon
 * overload. A path supplied by the caller always exports as png, since only the dialog branch
 * changes the format.
 */
using System.Linq;
using Velvotro;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Icons.Common.Model;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Elrevo.Exporters
{
    /// <summary>
    /// Renders PNG by default; the extension picked in the dialog can switch the output format.
    /// </summary>
    public class PngExporter : BaseExporter
    {
        public PngExporter() { }
        public PngExporter(int size) { Size = size; }

        public override FormatType Type
        {
            get { return FormatType.Png; }
        }

        public override string FileExtension
        {
            get { return ".png"; }
        }

        public override string MimeType
        {
            get { return "image/png"; }
        }

        public override int Size { get; protected set; }

        public override bool ExportIcon(Icon icon, System.Windows.Media.Color color, string exportPath = null)
        {
            //retrieve output boundaries
            int boundaries = GetPlatformSize(icon.Platform);

            string format = "png";
            
            //for selecting a filename before export (save dialog appears)
            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog()
                {
                    FileName = icon.Name + "_" + boundaries + "px",
                    DefaultExt = ".png",
                    Filter = "Png images|*.png"
                };


                // Extra formats are offered only for icons in free categories.
                if (Icons8Core.IsFreeCategory(icon.Category))
                {
                    // Appending to the pipe-separated pairs keeps them aligned, so the dialog
                    // lists PNG first, followed by the five extra types.
                    saveFileDialog.Filter += "|Svg images|*.svg|Pdf files|*.pdf|Eps files|*.eps|Xaml files|*.xaml|Ico files|*.ico";
                }


                if (saveFileDialog.ShowDialog() == true)
                {
                    // The text after the last '.' picks the format: "C:\out\home.pdf" ends in
                    // "pdf" and gives pdf, while an unlisted ending such as "jpg" keeps png. With
                    // no typed extension, the dialog's DefaultExt appends ".png".
                    exportPath = saveFileDialog.FileName;
                    // Compared case-sensitively after the last '.', so "home.SVG" still exports as
                    // png.
                    if (exportPath.Split('.').Last() == "svg")
                        format = "svg";
                    if (exportPath.Split('.').Last() == "pdf")
                        format = "pdf";
                    if (exportPath.Split('.').Last() == "eps")
                        format = "eps";
                    if (exportPath.Split('.').Last() == "ico")
                        format = "ico";
                    if (exportPath.Split('.').Last() == "xaml")
                        format = "xaml";
                }
                else
                {
                    return false;
                }
            } 
            return ExportIcon(exportPath, format, icon, color, boundaries, boundaries);
        }
    }
}
