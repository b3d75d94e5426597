/*
 * Converts SVG text into DrawingImages through SharpVectors and caches them by ID. GetDrawingImage
 * returns a cached image if there is one. Otherwise it converts through GetSvgIconDrawing, which
 * writes the text to a memory stream and reads back the converter's drawing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Media;
using Velvotro.Core;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Velvotro.Common
{
    public static class SvgToDrawingProvider
    {
        private static readonly ConcurrentDictionary<string, DrawingImage> _imagesCache = new ConcurrentDictionary<string, DrawingImage>();

        public static DrawingImage GetDrawingImage(string id, string svg)
        {
            // A cache hit ignores svg, so a changed SVG for an existing ID is not picked up.
            if (_imagesCache.TryGetValue(id, out DrawingImage drawingImage))
            {
                return drawingImage;
            }
            if (svg == null)
            {
                return null;
            }
            drawingImage = new DrawingImage(GetSvgIconDrawing(svg));
            // A failed conversion is cached too, as an image with a null drawing; concurrent first
            // calls may both convert, and the last write wins.
            _imagesCache[id] = drawingImage;
            return drawingImage;
        }

        public static DrawingGroup GetSvgIconDrawing(string svg)
        {
            try
            {
                using (Stream stream = GenerateStreamFromString(svg))
                {
                    StreamSvgConverter converter = new StreamSvgConverter(false, false, new WpfDrawingSettings { TextAsGeometry = false, OptimizePath = true }); 
                    converter.Convert(stream, Stream.Null);
                    return converter.Drawing;
                }
            }
            catch (Exception e)
            {
                AppCore.Log.Error(e, "Failed to get icon from svg string");
                return null;
            }
        }

        private static Stream GenerateStreamFromString(string svg)
        {
            MemoryStream stream = new MemoryStream();
            // The writer is not disposed, because disposing it would close the stream being
            // returned.
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(svg);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
