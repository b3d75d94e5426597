/*
 * Exports an icon to PDF. It sizes the icon for its platform, asks for a destination through a
 * save dialog when no path is passed, and renders through the shared rsvg-convert pipeline with
 * the pdf format.
 */
using System.Windows.Media;
using Velvotro.Core.Enums;
using Velvotro.Core.Model;
using Microsoft.Win32;

namespace Velvotro.Exporters
{
    public class PdfExporter : BaseExporter
    {
        #region Properties

        public override FormatType Type => FormatType.Pdf;        

        public override string FileExtension => ".pdf";

        public override string MimeType => "application/pdf";

        public override int Size { get; protected set; }

        public override SizeUnits Units { get; protected set; }

        #endregion

        #region Constructors

        public PdfExporter()
        {
            
        }

        /// <summary>
        /// Used for direct construction with a fixed size and unit; Create&lt;T&gt; instead uses
        /// the parameterless constructor and also sets Sizes.
        /// </summary>
        public PdfExporter(int size, SizeUnits sizeUnits)
        {
            Size = size;
            Units = sizeUnits;
        }

        #endregion        

        #region Public methods              

        public override bool ExportIcon(Icon icon, Color color, string exportPath = null)
        {
            var size = GetPlatformSize(icon.Platform);

            // If the user cancels the dialog, the method returns false and nothing is written.
            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = icon.Name,
                    DefaultExt = ".pdf",
                    Filter = "Pdf images (.pdf)|*.pdf"
                };

                // Show save file dialog box
                var result = saveFileDialog.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    // Save document
                    exportPath = saveFileDialog.FileName;                    
                }
                else
                {
                    return false;
                }
            }

            // Passes the platform size as both width and height.
            return ExportIcon(exportPath, "pdf", icon, color, size, size);
        }
        #endregion
    }
}
