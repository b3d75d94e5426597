/*
 * Recolors WPF drawings and copies an image to the clipboard. FillDrawingGroup walks a drawing
 * tree recursively to recolor it. CopyToClipboard lays out an Image inside a white Border
 * off-screen, renders it to a bitmap and puts that bitmap on the clipboard.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Velvotro.Common
{
    public static class DrawingExtensions
	{
		public static void FillDrawingGroup(this DrawingGroup drawingGroup, Color color)
		{
			if (drawingGroup == null)
			{
				return;
			}

			foreach (Drawing drawingGroupChild in drawingGroup.Children)
			{
				FillDrawing(drawingGroupChild, color);
			}
		}

		private static void FillDrawing(Drawing drawing, Color color)
		{
			// Only groups and geometry drawings are recolored; image, glyph run and video drawings
			// are left as they are.
			switch (drawing)
			{
				case DrawingGroup group:
					FillDrawingGroup(group, color);
					break;

				case GeometryDrawing geometryDrawing:
					FillGeometryDrawing(geometryDrawing, color);
					break;
			}
		}

		private static void FillGeometryDrawing(GeometryDrawing geometryDrawing, Color color)
		{
			// Gradient and image brushes are kept; a solid brush is replaced rather than changed,
			// and it keeps its opacity.
			if (geometryDrawing.Brush != null && geometryDrawing.Brush is SolidColorBrush)
			{
				geometryDrawing.Brush = new SolidColorBrush(color)
				{
					Opacity = geometryDrawing.Brush.Opacity
				};
			}

			if (geometryDrawing.Pen != null)
			{
				// Every pen gets a solid brush of the color, keeping the old brush's opacity or 1
				// if it had none; only the thickness is carried over.
				geometryDrawing.Pen = new Pen(new SolidColorBrush(color)
				{
					Opacity = geometryDrawing.Pen.Brush?.Opacity ?? 1d
				}, geometryDrawing.Pen.Thickness);
			}
		}

		#region BMP convertion

		private static RenderTargetBitmap ToBitmap(this Visual visual, BitmapEncoder encoder, int width, int height)
		{
			// At 96 DPI the bitmap's pixel size equals the given width and height.
			var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			var frame = BitmapFrame.Create(bitmap);
			encoder.Frames.Add(frame);
			return bitmap;
		}

		private static Image CreateImage(this ImageSource imageSource, int width, int height)
		{
			Image image = new Image();
			image.BeginInit();
			image.SnapsToDevicePixels = true;
			image.Stretch = Stretch.Uniform;
			image.Source = imageSource;
			image.Width = width;
			image.Height = height;
			image.HorizontalAlignment = HorizontalAlignment.Center;
			image.VerticalAlignment = VerticalAlignment.Center;
			image.EndInit();
			// The element is not in a visual tree, so it must be measured and arranged by hand, or
			// it would render with no size.
			image.Measure(new Size(width, height));
			image.Arrange(new Rect(new Size(width, height)));
			image.UpdateLayout();
			return image;
		}

		public static void CopyToClipboard(this ImageSource imageSource, int width, int height)
		{
			Image image = CreateImage(imageSource, width, height);

			Border border = new Border();
			border.BeginInit();
			border.SnapsToDevicePixels = true;
			border.Background = new SolidColorBrush(Colors.White);
			border.Child = image;
			border.Width = width;
			border.Height = height;
			image.HorizontalAlignment = HorizontalAlignment.Center;
			image.VerticalAlignment = VerticalAlignment.Center;
			border.EndInit();
			border.Measure(new Size(width, height));
			border.Arrange(new Rect(new Size(width, height)));
			border.UpdateLayout();
			
			Clipboard.SetImage(border.ToBitmap(new PngBitmapEncoder(), width, height));
		}
		#endregion

	}
}
