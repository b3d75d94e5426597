/*
 * Icon export item that carries its own generator: SVG output when the source is SVG text and PNG
 * otherwise, each built with the given size constraint.
 */
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Exporters
{
    public class IconExportDataWithInfo : IconExportData, IExportDataWithInfo
    {
        public IFileExportGenerator FileExportGenerator { get; }

        public IconExportDataWithInfo(Lunacy.ViewModels.IIconSvg iconSvg, bool sourceIsSvgText, int iconSizeConstrain)
            : base(iconSvg, sourceIsSvgText)
        {
            FileExportGenerator = sourceIsSvgText ? new SvgExportGenerator(iconSizeConstrain) : new PngExportGenerator(iconSizeConstrain);
        }
    }
}
