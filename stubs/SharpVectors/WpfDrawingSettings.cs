// Stand-in for SharpVectors' WpfDrawingSettings (not its code): the settings the WPF program sets.
// Only IgnoreRootViewbox changes what SvgDrawingBuilder draws; the others are kept as given.
using System.Globalization;

namespace SharpVectors.Renderers.Wpf
{
    public sealed class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; } = true;

        public bool TextAsGeometry { get; set; }

        public bool OptimizePath { get; set; } = true;

        public bool IgnoreRootViewbox { get; set; }

        public int PixelWidth { get; set; } = -1;

        public int PixelHeight { get; set; } = -1;

        public CultureInfo CultureInfo { get; set; } = CultureInfo.InvariantCulture;

        public string DefaultFontName { get; set; } = "Arial";
    }
}
