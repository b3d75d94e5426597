/*
 * Passes downloaded PNG bytes through as a read-only stream and decides the pixel size to request
 * for the download.
 */
using System;
using System.Drawing;
using System.IO;
using Svg.Skia;

using NewElrevo.Export;
using SkiaSharp;

namespace NewElrevo.ViewModels.Exporters
{
    public class PngExportGenerator : IFileExportGenerator
    {
        public string FileExtension => ".png";

        private readonly int _exportSize;

        public PngExportGenerator()
        {

        }

        public PngExportGenerator(int exportSize)
        {
            _exportSize = exportSize;
        }

        public int GetPixelSize(IconsExportInfo exportInfo)
        {
            // A constraint of zero or less, as left by the parameterless constructor, falls back
            // to the larger export dimension, so 128 by 96 gives 128; otherwise the constraint
            // wins.
            return _exportSize <= 0 ? Math.Max(exportInfo.Size.Width, exportInfo.Size.Height) : _exportSize;
        }

        public Stream Generate(object source, IExportInfo exportInfo)
        {
            // No rendering happens here, so any source other than a byte array is rejected.
            if (source is not byte[] png)
            {
                throw new InvalidCastException("PNG export requires a downloaded PNG source.");
            }
            return new MemoryStream(png, false);
        }
    }
}
