/*
 * Turns an SVG into an .ico stream. The source must be an SKSvg with a loaded picture and the
 * export info must be IconsExportInfo, otherwise InvalidCastException is thrown. One raster image
 * is made for each size IcoExporter.GetSizes returns, IcoExporter.Save writes them all, and then
 * they are disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using Svg.Skia;
using NewElrevo.Export;
using NewElrevo.ViewModels.Assets;
using System.Linq;
using NewElrevo.ViewModels.Exporters;

namespace Elrevo.ViewModels.Assets.Icons.Export;

public class IcoExportGenerator : IFileExportGenerator
{
    public string FileExtension => ".ico";

    public Stream Generate(object source, IExportInfo exportInfo)
    {
        if (source is not SKSvg { Picture: { } } skSvg)
            throw new InvalidCastException(nameof(source));

        if (exportInfo is not IconsExportInfo iconsExportInfo)
            throw new InvalidCastException(nameof(exportInfo));

        using (skSvg)
        {
            var stream = new MemoryStream();
            // ToArray creates every image before saving, so the finally block can dispose each one
            // even when Save throws.
            var images = CreateImages(skSvg.Picture!, iconsExportInfo).ToArray();

            try
            {
                IcoExporter.Save(images, stream);
            }
            finally
            {
                foreach (var img in images)
                    img.Dispose();
            }

            // Save has already rewound the stream to position 0, so the caller can read it
            // straight away.
            return stream;
        }
    }

    private static IEnumerable<SKImage> CreateImages(SKPicture skPicture, IconsExportInfo iconsExportInfo)
    {
        var sizes = IcoExporter.GetSizes(iconsExportInfo.Size.Width).ToArray();
        foreach (var size in sizes)
        {
            var image = IconIcoRasterizer.CreateImage(skPicture, new SKSizeI(size, size), iconsExportInfo.Color, iconsExportInfo.IsMulticolor);
            yield return image;
        }
    }
}
