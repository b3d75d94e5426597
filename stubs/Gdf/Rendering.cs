// A stand-in for the design editor's document and render engine (not its code): the members NewElrevo's services touch, and nothing drawn.
using SkiaSharp;

namespace Lunacy.Imaging
{
    public enum ImageSourceType
    {
        CLIPBOARD
    }

    public class CachedImage;

    public interface IImageCacheService
    {
        CachedImage Add(ImageSourceType sourceType, Stream stream, string? extension);
    }
}

namespace Lunacy.RenderBase
{
    public interface IGL
    {
        void EnsureContext();
    }

    public static class RenderConfig
    {
        /// <summary>
        /// No scaling: nothing is drawn by the engine here.
        /// </summary>
        public static float AppScaleFactor => 1f;

        public static long TotalRamOnPcGb => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 30;
    }
}

namespace Lunacy.Stubs
{
    /// <summary>
    /// Runs the work on the calling thread; there is no GL thread here.
    /// </summary>
    public static class GlThread
    {
        public static Task<T> InvokeAsync<T>(Func<T> work) => Task.FromResult(work());
    }
}

namespace Lunacy.Style
{
    public class GdfBorder(SKColor color, float thickness)
    {
        public SKColor Color { get; set; } = color;

        public float Thickness { get; set; } = thickness;
    }

    public class GdfStyle(params GdfBorder[] borders)
    {
        public List<GdfBorder> Borders { get; } = [.. borders];
    }
}

namespace Lunacy.Canvas
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour with its alpha set to a fraction from 0 to 1.
        /// </summary>
        public static SKColor WithA(this SKColor color, float alpha) => color.WithAlpha((byte)Math.Round(alpha * 255));

        public static SKColor WithAlpha(this SKColor color, float alpha) => color.WithA(alpha);
    }
}
