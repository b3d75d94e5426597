/*
 * WPF drawing helpers. FillDrawingGroup walks a drawing tree recursively through nested groups and
 * recolors, in place, solid-brush fills and every pen with one color. CopyToClipboard places an
 * image of the source inside a white-backed border and forces a measure and arrange pass so the
 * detached visuals get a layout. It then renders the border into a 96-DPI bitmap and puts that
 * bitmap on the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Elrevo.Common
{
    public static class DrawingExtensions
    {
        /// <summary>
        /// A null group is ignored, so callers can pass a conversion result without checking it
        /// first.
        /// </summary>
        public static void FillDrawingGroup(this DrawingGroup? drawingGroup, Color color)
        {
            if (drawingGroup == null)
            {
                return;
            }

            foreach (var d in drawingGroup.Children)
            {
                FillDrawing(d, color);
            }
        }

        private static void FillDrawing(Drawing drawing, Color color)
        {
            // Only groups and geometry drawings are recolored; other drawing kinds fall through
            // the switch unchanged.
            switch (drawing)
            {
                case DrawingGroup group:
                    FillDrawingGroup(group, color);
                    break;
                case GeometryDrawing geometry:
                    FillGeometryDrawing(geometry, color);
                    break;
            }
        }

        private static void FillGeometryDrawing(GeometryDrawing geometryDrawing, Color color)
        {
            // Only solid brushes are replaced, so gradient or image fills keep their paint. The
            // new brush keeps the old opacity, e.g. a fill at 0.5 stays at 0.5 in the new color.
            if (geometryDrawing.Brush is SolidColorBrush brush)
            {
                geometryDrawing.Brush = new SolidColorBrush(color)
                {
                    Opacity = geometryDrawing.Brush?.Opacity ?? 1.0
                };
            }

            // The pen is rebuilt with the same thickness. Its opacity is read from the drawing's
            // brush as it stands after the fill step, or 1.0 when there is no brush.
            if (geometryDrawing.Pen != null)
            {
                geometryDrawing.Pen = new Pen(new SolidColorBrush(color) { Opacity = geometryDrawing.Brush?.Opacity ?? 1.0 }, geometryDrawing.Pen.Thickness);
            }
        }

        /// <summary>
        /// Renders the visual at 96 DPI, so one device-independent unit maps to one pixel. The
        /// bitmap is added as a frame to the given encoder and also returned.
        /// </summary>
        private static RenderTargetBitmap ToBitmap(this Visual visual, BitmapEncoder encoder, int width, int height)
        {
            var image = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            image.Render(visual);
            var frame = BitmapFrame.Create(image);
            encoder.Frames.Add(frame);
            return image;
        }

        private static Image CreateImage(this ImageSource? imageSource, int width, int height)
        {
            var image = new Image();

            image.BeginInit();
            image.SnapsToDevicePixels = true;
            image.Stretch = Stretch.Uniform;
            image.Source = imageSource;
            image.Width = width;
            image.Height = height;
            image.HorizontalAlignment = HorizontalAlignment.Center;
            image.VerticalAlignment = VerticalAlignment.Center;
            image.EndInit();

            // Measure, Arrange and UpdateLayout give the detached image a real size at the
            // requested width and height; without a layout pass it would have no size to render
            // at.
            image.Measure(new Size(width, height));
            image.Arrange(new Rect(new Size(width, height)));
            image.UpdateLayout();

            return image;
        }

        public static void CopyToClipboard(this ImageSource imageSource, int width, int height)
        {
            var image = imageSource.CreateImage(width, height);

            var border = new Border();

            border.BeginInit();
            border.SnapsToDevicePixels = true;

            // The white background fills the transparent areas of the icon in the copied bitmap.
            border.Background = new SolidColorBrush(Colors.White);

            border.Child = image;
            border.Width = width;
            border.Height = height;

            image.HorizontalAlignment = HorizontalAlignment.Center;
            image.VerticalAlignment = VerticalAlignment.Center;

            border.EndInit();

            // The border needs its own layout pass at the target size before rendering, for the
            // same reason as the image.
            border.Measure(new Size(width, height));
            border.Arrange(new Rect(new Size(width, height)));
            border.UpdateLayout();

            Clipboard.SetImage(border.ToBitmap(new PngBitmapEncoder(), width, height));
        }
    }
}
