/*
 * Converts SVG text to a WPF drawing with SharpVectors' stream converter. It discards the
 * converter's written output by targeting Stream.Null and keeps only the resulting Drawing. Any
 * conversion exception is logged and turned into null.
 */
using Lunacy.Logging;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using System;
using System.IO;
using System.Windows.Media;

namespace Elrevo.Common
{
    public static class SvgToDrawingProvider
    {
        public static DrawingImage? GetDrawingImage(string id, string svg)
        {
            // Null SVG text gives no image.
            if (svg == null)
            {
                return null;
            }

            return new DrawingImage(GetSvgIconDrawing(svg));
        }

        public static DrawingGroup? GetSvgIconDrawing(string svg)
        {
            try
            {
                using var stringReader = new StringReader(svg);

                var converter = new StreamSvgConverter(false, false, new WpfDrawingSettings
                {
                    TextAsGeometry = false,
                    OptimizePath = true,
                });
                
                // Convert takes an output stream; Stream.Null throws that output away, and the
                // drawing stays readable on the converter afterwards.
                converter.Convert(stringReader, Stream.Null);
                
                return converter.Drawing;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return null;
            }
        }
    }
}
