/*
 * Exports an icon as a PDF file by resolving the icon's platform size, obtaining a path and
 * delegating to the inherited ExportIcon overload with format "pdf" and equal width and height.
 * The result is the base call's, or false when the user cancels the prompt.
 */
using System.Windows.Media;
using Velvotro.Icons.Common.Model;
using Velvotro.Core.Enums;
using Microsoft.Win32;

namespace Elrevo.Exporters
{
    /// <summary>
    /// The resolved platform size is used as both width and height of the PDF.
    /// </summary>
    public class PdfExporter : BaseExporter
    {
        public PdfExporter() { }
        public PdfExporter(int size) { Size = size; }

        public override FormatType Type
        {
            get { return FormatType.Pdf; }
        }

        public override string FileExtension
        {
            get { return ".pdf"; }
        }

        public override string MimeType
        {
            get { return "application/pdf"; }
        }

        public override int Size { get; protected set; }

        public override bool ExportIcon(Icon icon, Color color, string exportPath = null)
        {
            //retrieve output boundaries
            int boundaries = GetPlatformSize(icon.Platform);

            // Only a null or empty path opens the save dialog; any other path is written to as
            // given, whatever its extension.
            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog()
                {
                    FileName = icon.Name,
                    DefaultExt = ".pdf",
                    Filter = "Pdf images (.pdf)|*.pdf"
                };
                // Cancelling the dialog returns false without exporting.
                if (saveFileDialog.ShowDialog() == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;
            }
            return ExportIcon(exportPath, "pdf", icon, color, boundaries, boundaries);
        }
    }
}
