/*
 * Renders a vector picture into a transparent bitmap of the requested size, tinting it with one
 * color unless it is multicolor.
 */
using SkiaSharp;

namespace NewElrevo.ViewModels.Exporters
{
    internal static class IconIcoRasterizer
    {
        public static SKImage CreateImage(SKPicture skPicture, SKSizeI size, SKColor color, bool isMulticolor)
        {
            var skPictureBounds = skPicture.CullRect;
            var intSize = new SKSizeI((int)skPictureBounds.Width, (int)skPictureBounds.Height);
            // Each axis is scaled separately, so aspect ratio is not kept; a 24 by 24 picture
            // drawn at 256 by 256 gets a factor of about 10.67. Cull rectangle sizes are truncated
            // to whole pixels first.
            var skMatrix = SKMatrix.CreateScale((float)size.Width / intSize.Width, (float)size.Height / intSize.Height);

            using var surface = SKSurface.Create(new SKImageInfo(size.Width, size.Height));
            var skCanvas = surface.Canvas;
            skCanvas.Clear(SKColors.Transparent);
            skCanvas.SetMatrix(skMatrix);

            if (!isMulticolor)
            {
                using var skPaint = new SKPaint();
                // SrcIn blending with a solid color keeps each pixel's coverage but replaces its
                // color, turning the icon into the requested tint.
                using var skColor = SKColorFilter.CreateBlendMode(color, SKBlendMode.SrcIn);
                skPaint.ColorFilter = skColor;
                skCanvas.DrawPicture(skPicture, skPaint);
            }
            else
            {
                skCanvas.DrawPicture(skPicture, null);
            }

            // The snapshot is taken before the surface is disposed at the end of the method.
            return surface.Snapshot();
        }
    }
}
