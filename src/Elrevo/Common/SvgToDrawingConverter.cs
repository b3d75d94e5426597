/*
 * Turns SVG into frozen WPF images using shared SharpVectors settings, reading from either a
 * caller's text reader or an icon's stream from IconsApp.Repo. Both overloads read the SVG into a
 * drawing group, recolor it with the current color unless the source is multicolor, wrap it in a
 * DrawingImage and freeze it. They check the cancellation token between steps, so a cancelled
 * request returns null. Unsupported, out-of-memory or malformed-XML failures yield null; any other
 * exception is retried recursively, up to five calls in total, and then rethrown.
 */
using Velvotro.Core;
using Velvotro.Icons.Common.Model;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Xml;

namespace Elrevo.Common
{
    public class SvgToDrawingConverter
    {
        /// <summary>
        /// One settings object is shared by every reader created here, so changing it affects all
        /// later conversions.
        /// </summary>
        public static readonly WpfDrawingSettings Settings = new WpfDrawingSettings()
        {
            IncludeRuntime = false,
            TextAsGeometry = false,
            OptimizePath = true,
            IgnoreRootViewbox = false,
            PixelWidth = 100,
            PixelHeight = 100,
            CultureInfo = CultureInfo.InvariantCulture,
            DefaultFontName = "Arial"
        };

        /// <summary>
        /// The passed reader is disposed by the using block, so the caller gives up ownership of
        /// it.
        /// </summary>
        public static ImageSource? GetDrawingImage(bool multiColor, TextReader stream, CancellationToken token = default, int attempt = 0)
        {
            try
            {
                using (var reader = new FileSvgReader(Settings))
                {
                    using (stream)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        // Cancellation is checked before and after each costly step; a null result
                        // means cancelled or not convertible, never an empty image.
                        var drawingGroup = reader.Read(stream);

                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (!multiColor)
                        {
                            drawingGroup.FillDrawingGroup(Icons8Core.CurrentColor);
                        }

                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        var drawingImage = new DrawingImage(drawingGroup);

                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        // Freezing makes the image immutable, so it can be used from threads other
                        // than the one that built it.
                        drawingImage.Freeze();

                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        return drawingImage;
                    }
                }
            }
            catch (NotSupportedException)
            {
            }
            catch (OutOfMemoryException)
            {
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
                // attempt starts at 0, so the calls with attempts 0 through 4 run, and the fifth
                // failure is rethrown.
                attempt++;

                if (attempt < 5)
                {
                    return GetDrawingImage(multiColor, stream, token, attempt);
                }
                
                throw;
            }

            // Reached only after one of the three silent catches; those failures return null
            // without logging.
            return null;
        }

        /// <summary>
        /// Follows the same steps as the reader overload. Here the stream is opened from the
        /// repository for the icon, and the icon's IsMulticolor flag decides whether to recolor.
        /// </summary>
        public static ImageSource? GetDrawingImage(Icon icon, CancellationToken token = default, int attempt = 0)
        {
            try
            {
                using (var reader = new FileSvgReader(Settings))
                {
                    using (var stream = IconsApp.Repo.GetIconStream(icon, false))
                    {
                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        var drawingGroup = reader.Read(stream);

                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (!icon.IsMulticolor)
                        {
                            drawingGroup.FillDrawingGroup(Icons8Core.CurrentColor);
                        }

                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        var drawingImage = new DrawingImage(drawingGroup);

                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        drawingImage.Freeze();

                        if (token.IsCancellationRequested)
                        {
                            return null;
                        }

                        return drawingImage;
                    }
                }
            }
            catch (NotSupportedException)
            {
            }
            catch (OutOfMemoryException)
            {
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
                // A retry starts the call over, so the icon stream is opened again on each
                // attempt.
                attempt++;

                if (attempt < 5)
                {
                    return GetDrawingImage(icon, token, attempt);
                }
                
                throw;
            }

            return null;
        }
    }
}
