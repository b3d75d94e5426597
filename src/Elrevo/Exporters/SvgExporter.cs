/*
 * Exports an icon as an SVG file. It resolves the side length from the icon's platform, takes the
 * destination from the caller or a save dialog, and delegates to the inherited ExportIcon overload
 * with format "svg". The constant properties identify the format, with "image/svg+xml" as its MIME
 * type.
 */
using System.Windows.Media;
using Velvotro.Icons.Common.Model;
using Velvotro.Core.Enums;
using Microsoft.Win32;

namespace Elrevo.Exporters
{
    /// <summary>
    /// The SVG is saved at the resolved platform size, applied to the root width and height.
    /// </summary>
    public class SvgExporter : BaseExporter
    {
        public SvgExporter() { }
        public SvgExporter(int size) { Size = size; }

        public override FormatType Type
        {
            get { return FormatType.Svg; }
        }

        public override string FileExtension
        {
            get { return ".svg"; }
        }

        public override string MimeType
        {
            get { return "image/svg+xml"; }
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
                    DefaultExt = ".svg",
                    Filter = "Svg images (.svg)|*.svg"
                };
                // Cancelling the dialog returns false without exporting.
                if (saveFileDialog.ShowDialog() == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;
            }
            // Width and height receive the same value, so the output is always square; the base
            // call's result is returned unchanged.
            return ExportIcon(exportPath, "svg", icon, color, boundaries, boundaries);
        }
    }
}
