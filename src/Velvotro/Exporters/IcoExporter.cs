/*
 * Exports an icon as a multi-size .ico. It renders one PNG per entry in Sizes through the shared
 * pipeline, then packs those PNG files into the chosen .ico with IcoEncoder.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Velvotro.Core.Enums;
using Velvotro.Core.Model;
using Microsoft.Win32;

namespace Velvotro.Exporters
{
    public class IcoExporter : BaseExporter
    {
        #region Constructors

        public IcoExporter()
        {
            
        }

        /// <summary>
        /// The first size becomes Size, and ExportIcon strips a '_{Size}px.ico' suffix from the
        /// file name.
        /// </summary>
        public IcoExporter(int[] sizes)
        {
            Size = sizes[0];
            Sizes = sizes;
        }

        #endregion

        #region Properties

        public override FormatType Type => FormatType.Ico;

        public override string FileExtension => ".ico";

        public override string MimeType => "image/x-icon";

        public override int Size { get; protected set; }

        public override SizeUnits Units { get; protected set; }

        #endregion
                        

        #region Public methods

        public override bool ExportIcon(Icon icon, Color color, string exportPath = null)
        {           

            if (string.IsNullOrEmpty(exportPath))
            {
                var name = icon.Name.Replace(' ', '_');             

                var saveFileDialog = new SaveFileDialog
                {
                    FileName = "velvotro_" + name,
                    DefaultExt = ".ico",
                    Filter = "ICO files (.ico)|*.ico"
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

            // Derives the PNG path prefix from the chosen path, split on backslashes: with Size
            // 32, 'out\home_32px.ico' becomes 'out\home', and size 16 then gets 'out\home_16.png'.
            var fileName = exportPath.Split('\\').Last();
            var fullFileName = fileName;
            fileName = fileName.Replace($"_{Size}px.ico", "");
            fileName = fileName.Replace(".ico", "");
            fileName = fileName.Replace(" ", "_");
            var pngPath = exportPath.Replace(fullFileName, fileName);
            // Duplicate values in Sizes make ToDictionary throw.
            var output = Sizes.ToDictionary(s => $"{pngPath}_{s}.png", s => s);
            // Each size is rendered to its PNG in parallel, and ToDictionary waits for every
            // render before encoding starts.
            output.AsParallel().ToDictionary(f => f, f => ExportIcon(f.Key, "png", icon, color, f.Value, f.Value));
            return RunProcess(output.Keys.ToArray(), exportPath);
        }

        /// <summary>
        /// Adds the PNG files in the order given and saves the .ico; it returns true whenever Save
        /// finishes without throwing.
        /// </summary>
        private static bool RunProcess(string[] pngFiles, string icoFile)
        {
            IcoEncoder icoEncoder = new IcoEncoder();
            foreach (var pngFile in pngFiles)
            {
                icoEncoder.AddImage(pngFile);
            }
            icoEncoder.Save(icoFile);
            return true;
        }

        #endregion
    }
}
