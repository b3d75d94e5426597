/*
 * Icon export settings, adding the multicolor flag and tint color read by the generators.
 */
using SkiaSharp;

using NewElrevo.Export;

namespace NewElrevo.ViewModels.Exporters
{
    public sealed class IconsExportInfo : ExportInfo
    {
        public bool IsMulticolor { get; set; }
        public SKColor Color { get; set; }
    }
}
