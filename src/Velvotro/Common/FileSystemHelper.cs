/*
 * Turns an SVG file into a new user-owned Icon, and lets the user pick SVG files with a Windows
 * Forms open dialog. GetIconFromFile rejects missing files and files over 1 MiB with exceptions.
 * It returns null when SvgToDrawingProvider cannot build a drawing from the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Core.Model;
using Velvotro.Messages;
using Icon = Velvotro.Core.Model.Icon;

namespace Velvotro.Common
{
    public static class FileSystemHelper
    {
        public static Icon GetIconFromFile(string filePath, IUserRepository repo)
        {
            var file = new FileInfo(filePath);
            if (!file.Exists)
            {
                throw new FileNotFoundException("Icon file not found", filePath);
            }

            // The limit is 1,048,576 bytes, so a file of exactly that size passes.
            if (file.Length > 1024 * 1024)
            {
                throw new ArgumentException("Icon is too large in file: " + filePath);
            }

            string svg = File.ReadAllText(filePath);
            if (SvgToDrawingProvider.GetSvgIconDrawing(svg) == null)
            {
                return null;
            }

            var icon = new Icon();
            icon.Id = repo.GetNewIndex();
            icon.Category = null;
            icon.Platform = PlatformType.My;
            icon.Bitmap = true;
            icon.Vector = true;
            icon.CreatedDate = DateTime.UtcNow;
            // The name is the text before the first dot, so "arrow.left.svg" gives "arrow".
            icon.Name = file.Name.Split('.')[0];
            icon.Svg = svg;
            icon.Tags = null;
            icon.Popularity = 1000;
            return icon;
        }

        public static IEnumerable<FileInfo> GetSvgFilesByDialog()
        {
            try
            {
                var open = new System.Windows.Forms.OpenFileDialog { Filter = "SVG files (*.svg)|*.svg", Multiselect = true };
                if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Select is lazy, so each FileInfo is built when the caller enumerates the
                    // result.
                    return open.FileNames.Select(f => new FileInfo(f));
                }
                return new FileInfo[] { };
            }
            catch (Exception)
            {
                // A failure to create or show the dialog gives the same empty result as Cancel.
                return new FileInfo[] { };
            }
        }
    }
}
