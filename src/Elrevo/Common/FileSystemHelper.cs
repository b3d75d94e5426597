/*
 * Loads icons from disk. GetIconFromFile checks that an SVG file exists and is at most 1 MiB,
 * converts its text through SvgToDrawingProvider to confirm it parses, and wraps the text in a new
 * custom Icon. GetSvgFilesByDialog lets the user pick several SVG files and returns them as
 * FileInfo objects.
 */
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Elrevo.Common
{
    public static class FileSystemHelper
    {
        public static Icon? GetIconFromFile(string filePath)
        {
            var file = new FileInfo(filePath);

            if (!file.Exists)
            {
                throw new FileNotFoundException("Icon file not found", filePath);
            }

            // The limit is 1048576 bytes; a file of exactly that size passes.
            if (file.Length > 1024 * 1024)
            {
                throw new ArgumentException("Icon is too large in file: " + filePath);
            }

            var svg = File.ReadAllText(filePath);

            var drawing = SvgToDrawingProvider.GetSvgIconDrawing(svg);

            // A null drawing means the SVG failed to convert (the provider logs the error and
            // returns null), so no icon is built.
            if (drawing == null)
            {
                return null;
            }

            // Each call creates a fresh GUID id, so loading the same file twice yields two
            // distinct icons. The name is the text before the first dot, e.g. arrow.left.svg
            // becomes arrow.
            return new Icon
            {
                Id = Guid.NewGuid().ToString(),
                Category = null,
                Platform = IconStyleType.FreeCustom,
                Bitmap = true,
                Vector = true,
                CreatedDate = DateTime.UtcNow,
                Name = file.Name.Split('.')[0],
                Svg = svg,
                Tags = null,
                Popularity = 1000,
            };
        }

        public static IEnumerable<FileInfo> GetSvgFilesByDialog()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "SVG files (*.svg)|*.svg",
                    Multiselect = true
                };

                // ShowDialog returns a nullable bool. Only an explicit true counts as
                // confirmation, so cancelling yields an empty sequence.
                if (dialog.ShowDialog() == true)
                {
                    return dialog.FileNames.Select(f => new FileInfo(f));
                }

                return Array.Empty<FileInfo>();
            }
            catch (Exception)
            {
                // Any exception while showing the dialog also yields an empty sequence instead of
                // propagating.
                return Array.Empty<FileInfo>();
            }
        }
    }
}
