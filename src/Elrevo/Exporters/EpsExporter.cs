/*
 * Exports an icon as an EPS file. The side length is looked up from the icon's platform, and the
 * destination comes either from the caller or from a save dialog. Both are passed with the fixed
 * format "eps" to the inherited ExportIcon overload, whose result is returned. Type, FileExtension
 * and MimeType are constants describing the format.
 */
using System.Windows.Media;
using Velvotro.Icons.Common.Model;
using Velvotro.Core.Enums;
using Microsoft.Win32;

namespace Elrevo.Exporters
{
    /// <summary>
    /// The resolved platform size is used as both width and height of the EPS.
    /// </summary>
    public class EpsExporter : BaseExporter
    {
        public EpsExporter() { }
        /// <summary>
        /// Size has a protected setter, so outside code can only set it here; the parameterless
        /// constructor leaves it at 0.
        /// </summary>
        public EpsExporter(int size) { Size = size; }

        public override FormatType Type
        {
            get { return FormatType.Eps; }
        }

        public override string FileExtension
        {
            get { return ".eps"; }
        }

        public override string MimeType
        {
            get { return "application/eps"; }
        }

        public override int Size { get; protected set; }

        public override bool ExportIcon(Icon icon, Color color, string exportPath = null)
        {
            //retrieve output boundaries
            int boundaries = GetPlatformSize(icon.Platform);

            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog()
                {
                    FileName = icon.Name,
                    DefaultExt = ".eps",
                    Filter = "Eps images (.eps)|*.eps",
                };
                // Cancelling the dialog returns false without exporting.
                if (saveFileDialog.ShowDialog() == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;

            }
            return ExportIcon(exportPath, "eps", icon, color, boundaries, boundaries);
        }
    }
}
