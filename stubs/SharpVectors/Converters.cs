// Stand-in for SharpVectors' converters (not its code): FileSvgReader reads an SVG into a WPF
// DrawingGroup, StreamSvgConverter does the same and writes the drawing as XAML when asked to.
using System;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Converters
{
    public sealed class FileSvgReader : IDisposable
    {
        private readonly WpfDrawingSettings _settings;

        public FileSvgReader(WpfDrawingSettings settings) => _settings = settings ?? new WpfDrawingSettings();

        public DrawingGroup Drawing { get; private set; }

        public DrawingGroup Read(TextReader reader) => Drawing = SvgDrawingBuilder.Build(reader, _settings);

        public DrawingGroup Read(Stream stream)
        {
            using var reader = new StreamReader(stream);
            return Read(reader);
        }

        public void Dispose()
        {
        }
    }

    public sealed class StreamSvgConverter
    {
        private readonly bool _saveXaml;
        private readonly WpfDrawingSettings _settings;

        /// <summary>
        /// saveXaml writes the drawing as XAML to the output stream; compressed output (saveZaml)
        /// is not made by this stand-in.
        /// </summary>
        public StreamSvgConverter(bool saveXaml, bool saveZaml, WpfDrawingSettings settings)
        {
            _saveXaml = saveXaml;
            _settings = settings ?? new WpfDrawingSettings();
        }

        public DrawingGroup Drawing { get; private set; }

        public bool Convert(TextReader reader, Stream output)
        {
            Drawing = SvgDrawingBuilder.Build(reader, _settings);
            if (_saveXaml && output != null && output != Stream.Null)
                XamlWriter.Save(Drawing, output);
            return true;
        }
    }
}
