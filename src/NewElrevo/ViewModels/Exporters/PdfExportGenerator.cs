/*
 * Writes a parsed SVG into a one-page PDF sized to the export size, tinted with the export color
 * unless the icon is multicolor.
 */
using System;
using System.IO;
using Svg.Skia;

using NewElrevo.Export;
using SkiaSharp;

namespace NewElrevo.ViewModels.Exporters
{
    public class PdfExportGenerator : IFileExportGenerator
    {
        public string FileExtension => ".pdf";

        public Stream Generate(object source, IExportInfo exportInfo)
        {
            // Both checks throw InvalidCastException with the parameter's name, the first one also
            // when the SVG has no picture.
            if (source is not SKSvg skSvg || skSvg.Picture == null)
            {
                throw new InvalidCastException(nameof(source));
            }

            if (exportInfo is not IconsExportInfo iconsExportInfo)
            {
                throw new InvalidCastException(nameof(exportInfo));
            }

            // The SVG is disposed when generation ends, so callers must not reuse it.
            using (skSvg)
            {
                var skSize = iconsExportInfo.Size;

                var width = skSize.Width;
                var height = skSize.Height;
                var skPictureWidth = skSvg.Picture.CullRect.Width;
                var skPictureHeight = skSvg.Picture.CullRect.Height;
                // Stretches the cull rectangle to the page; a 24 by 24 picture on a 512 by 512
                // page is scaled about 21.3 times per axis.
                var skMatrix = SKMatrix.CreateScale(width / skPictureWidth, height / skPictureHeight);
                var stream = new MemoryStream();
                // The metadata sets a raster resolution of 300 DPI and encoding quality 100 for
                // content Skia has to rasterize.
                using var skDocument = SKDocument.CreatePdf(stream, new SKDocumentPdfMetadata(300f, 100));
                using var skCanvas = skDocument.BeginPage(width, height);
                skCanvas.Save();
                if (iconsExportInfo.IsMulticolor)
                {
                    skCanvas.DrawPicture(skSvg.Picture, ref skMatrix);
                }
                else
                {
                    using var skPaint = new SKPaint();
                    skPaint.ColorFilter = SKColorFilter.CreateBlendMode(iconsExportInfo.Color, SKBlendMode.SrcIn);
                    skCanvas.DrawPicture(skSvg.Picture, ref skMatrix, skPaint);
                }
                skCanvas.Restore();
                // Closing finishes writing the PDF into the memory stream, which is then rewound
                // so the caller, who now owns it, reads from the start.
                skDocument.Close();
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
        }
    }
}
