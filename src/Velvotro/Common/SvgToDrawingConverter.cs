/*
 * Turns SVG text into a frozen DrawingImage, recolored to the current color unless multiColor is
 * set, using one SharpVectors reader per thread. A cancellation check follows each step. A
 * cancelled request, null input or a parse failure of the caught kinds returns null.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Velvotro.Common
{
	public class SvgToDrawingConverter
	{
		/// <summary>
		/// Readers are keyed by managed thread ID so no two threads share one; entries are never
		/// removed.
		/// </summary>
		private static readonly ConcurrentDictionary<int, FileSvgReader> _readers = new ConcurrentDictionary<int, FileSvgReader>();
		public static readonly WpfDrawingSettings Settings = new WpfDrawingSettings
		                                                     {
		                                                         IncludeRuntime = false,
		                                                         TextAsGeometry = false,
		                                                         OptimizePath = true,
		                                                         IgnoreRootViewbox = true,
		                                                         PixelWidth = 100,
		                                                         PixelHeight = 100
		                                                     };

		public static ImageSource GetDrawingImage(bool multiColor, string svg, CancellationToken token)
		{
			if (svg == null || token.IsCancellationRequested)
			{
				return null;
			}

			try
			{
				int threadId = Thread.CurrentThread.ManagedThreadId;
				FileSvgReader reader = _readers.GetOrAdd(threadId, (x) => new FileSvgReader(Settings));
				if (token.IsCancellationRequested)
				{
					return null;
				}
				DrawingGroup drawingGroup = reader.Read(new StringReader(svg));
				if (token.IsCancellationRequested)
				{
					return null;
				}
				if (!multiColor)
				{
					// Must happen before Freeze, since a frozen drawing can no longer be modified.
					drawingGroup.FillDrawingGroup(Static.CurrentColor);
				}
				if (token.IsCancellationRequested)
				{
					return null;
				}
				DrawingImage drawingImage = new DrawingImage(drawingGroup);
				if (token.IsCancellationRequested)
				{
					return null;
				}
				// Freezing makes the image usable from threads other than the one that built it.
				drawingImage.Freeze();
				if (token.IsCancellationRequested)
				{
					return null;
				}
				return drawingImage;
			}
			catch (NotSupportedException)
			{
			}
			catch (OutOfMemoryException)
			{
			}
			catch (ArgumentException)
			{
			}
			catch (XmlException)
			{
			}
			
			// Other exception types are not caught and reach the caller.
			return null;
		}
	}
}
