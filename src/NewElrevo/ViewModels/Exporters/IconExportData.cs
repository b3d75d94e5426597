/*
 * Export item for one icon that produces the content a file generator needs. GetContent takes the
 * generator from the item itself when it carries one, otherwise from the export info, and returns
 * a downloaded PNG, raw SVG text or a parsed SVG preview accordingly. Both SVG paths read the
 * icon's source stream and dispose it before returning.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.Imaging;
using Lunacy.ViewModels;

using NewElrevo.Export;

namespace NewElrevo.ViewModels.Exporters
{
    public class IconExportData : IExportDataWithModel<IIconSvg>
    {
        private readonly bool _sourceIsSvgText;

        public IIconSvg Model { get; }

        public IconExportData(IIconSvg modelSvg, bool sourceIsSvgText)
        {
            Model = modelSvg;
            _sourceIsSvgText = sourceIsSvgText;
        }

        public string GetName()
        {
            return Model.Title;
        }

        public async Task<object> GetContent(IExportInfo exportInfo, CancellationToken token)
        {
            // Any other export info type yields null content.
            if (exportInfo is not IconsExportInfo iconExportInfo)
            {
                return null;
            }
            // Copies the icon's multicolor flag onto the shared export info, which the generators
            // later read to decide whether to tint.
            iconExportInfo.IsMulticolor = Model.IsMulticolor;

            // Subclasses implementing IExportDataWithInfo replace the export-wide generator with
            // their own.
            var generator = this is IExportDataWithInfo exportWithInfo ? exportWithInfo.FileExportGenerator : exportInfo.FileExportGenerator;

            if (generator is PngExportGenerator pngExportGenerator)
            {
                var pixelSize = pngExportGenerator.GetPixelSize(iconExportInfo);
                return await Model.DownloadPngAsync(pixelSize, iconExportInfo.Color, token);
            }

            // With no generator at all, the constructor flag decides between SVG text and a parsed
            // SVG.
            if (generator is SvgExportGenerator || (generator == null && _sourceIsSvgText))
            {
                return await GetSvgTextAsync(token);
            }
            return await GetSvgAsync(token);
        }

        private async Task<string> GetSvgTextAsync(CancellationToken token)
        {
            var stream = await Model.LoadSource(token);
            try
            {
                // A missing source gives null content; the finally block still runs but has
                // nothing to dispose.
                if (stream == null) return null;
                using var sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                return await sr.ReadToEndAsync(token);
            }
            finally
            {
                if (stream != null)
                {
                    await stream.DisposeAsync();
                }
            }
        }

        private async Task<object> GetSvgAsync(CancellationToken token)
        {
            var stream = await Model.LoadSource(token);
            try
            {
                if (stream == null) return null;
                return IoC.Get<IExtendedImageToolsService>().ParseSvgToRenderPreview(stream);
            }
            finally
            {
                if (stream != null)
                {
                    await stream.DisposeAsync();
                }
            }
        }
    }
}
