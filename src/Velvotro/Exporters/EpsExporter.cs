/*
 * Exports an icon as EPS. It takes the pixel size from GetPlatformSize for the icon's platform,
 * asks for a path through a save dialog when none is given, and renders through the shared
 * rsvg-convert pipeline with the eps format.
 */
using System.Windows.Media;
using Velvotro.Core.Enums;
using Velvotro.Core.Model;
using Microsoft.Win32;

namespace Velvotro.Exporters
{
    public class EpsExporter : BaseExporter
    {
        #region Properties

        public override FormatType Type => FormatType.Eps;          

        public override string FileExtension => ".eps";

        public override string MimeType => "application/eps";

        public override int Size { get; protected set; }

        public override SizeUnits Units { get; protected set; }

        #endregion

        #region Constructors

        public EpsExporter()
        {
            
        }

        /// <summary>
        /// Sets Size and Units directly; Create&lt;T&gt; uses the parameterless constructor
        /// instead.
        /// </summary>
        public EpsExporter(int size, SizeUnits sizeUnits)
        {
            Size = size;
            Units = sizeUnits;
        }

        #endregion               

        #region Public methods                

        public override bool ExportIcon(Icon icon, Color color, string exportPath = null)
        {
            var size = GetPlatformSize(icon.Platform);

            // A cancelled dialog returns false without exporting anything.
            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = icon.Name,
                    DefaultExt = ".eps",
                    Filter = "Eps images (.eps)|*.eps"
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

            // Width and height are both the platform size, so the output is square.
            return ExportIcon(exportPath, "eps", icon, color, size, size);
        }
        #endregion
    }
}
