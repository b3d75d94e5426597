/*
 * Turns an icon's SVG into an exported file. The protected ExportIcon picks an SVG variant and
 * runs it once through the rsvg-convert tool in Resources\RsvgConvert to normalize it. It then
 * recolors the SVG unless the icon is multicolor, writes it to a temp file and runs rsvg-convert
 * again to render the requested format. SVG output is post-processed before the bytes go to the
 * destination. ApplyColor is a separate in-memory path that rewrites fill, stroke and CSS colors,
 * and GetPlatformSize turns preset size steps into per-platform pixel sizes when Units is
 * PlatformDependent.
 */
using Velvotro.Common;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Velvotro.Exporters
{
    /// <summary>
    /// Concrete exporters supply their format identity, size properties and public ExportIcon; the
    /// shared pipeline here does the conversion, so a subclass only chooses an output format name
    /// and a pixel size.
    /// </summary>
    public abstract class BaseExporter : IIconExporter
    {
        #region Fields

        /// <summary>
        /// Captures the body between the braces of each CSS rule, e.g. '.a{fill:#000000}' yields
        /// 'fill:#000000', so ApplyColor can recolor rule bodies inside style elements while
        /// leaving selectors alone.
        /// </summary>
        private static readonly Regex StyleRegex = new Regex(@"\{([^\}]+)\}",
                                                             RegexOptions.IgnoreCase |
                                                             RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Matches only a whole value that is exactly a six-digit hex color; three-digit forms,
        /// named colors or values with surrounding spaces do not match, so ReplaceColorInStyle
        /// leaves them as they are.
        /// </summary>
        private static readonly Regex ColorRegex = new Regex("^#[a-fA-F0-9]{6}$",
                                                     RegexOptions.IgnoreCase |
                                                     RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Finds rgb() colors written without spaces, each of the three parts being 1 to 15 digits,
        /// dots or percent signs; FixOutSvg rewrites these as hex.
        /// </summary>
        private static Regex BadColorRegex { get; } = new Regex("rgb\\([0-9.%]{1,15},[0-9.%]{1,15},[0-9.%]{1,15}\\)");
        #endregion

        #region Properties

        public abstract FormatType Type { get; }

        public abstract string FileExtension { get; }

        public abstract string MimeType { get; }

        /// <summary>
        /// Size holds the current size step: when Units is PlatformDependent it is a preset such as
        /// 25 or 100 that GetPlatformSize turns into pixels, otherwise it is used as is.
        /// </summary>
        public abstract int Size { get; protected set; }

        public abstract SizeUnits Units { get; protected set; }
        #endregion

        #region Public methods

        public abstract bool ExportIcon(Icon icon, Color color, string exportPath = null);

        public int[] Sizes { get; protected set; }

        /// <summary>
        /// Builds an exporter with its size list and makes the first entry the current Size, so
        /// sizes must hold at least one value or indexing sizes[0] throws.
        /// </summary>
        public static T Create<T>(int[] sizes, SizeUnits sizeUnits) where T : BaseExporter, new()
        {
            T exporter = new T();
            exporter.Sizes = sizes;
            exporter.Size = sizes[0];
            exporter.Units = sizeUnits;
            return exporter;
        }

        public int SizeIndex { get; set; }

        /// <summary>
        /// Recolors the icon's raw Svg in memory and returns it as UTF-8 text bytes; unlike the
        /// export pipeline it does no normalization, no variant selection and no rsvg-convert run.
        /// </summary>
        public byte[] GetIconSvgData(Icon icon, Color color, int size)
        {
            using (var stream = new MemoryStream())
            using (var sw = new StreamWriter(stream))
            {
                sw.Write(ApplyColor(icon.Svg, color));
                // Flush pushes the writer's buffered text into the memory stream before its bytes
                // are copied out.
                sw.Flush();
                stream.Position = 0;
                return stream.ToArray();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Runs the full pipeline: it builds the prepared SVG, writes it to a temp file, has
        /// rsvg-convert render it in outputFormat at width by height (0 leaves that dimension to
        /// the tool), fixes rgb() colors in SVG output and writes the bytes to destPath. It returns
        /// false on empty output or on any exception, which is logged rather than rethrown.
        /// </summary>
        protected virtual bool ExportIcon(string destPath, string outputFormat, Icon icon, Color color, int width = 0, int height = 0)
        {
            try
            {
                var svgData = GetIconSvg(outputFormat, icon, color, width, height);
                byte[] data;

                // rsvg-convert is given a file path, so the SVG text goes to a fresh temp file
                // first.
                var svgFile = Path.GetTempFileName();
                using (var stream = new StreamWriter(svgFile, false))
                {
                    stream.Write(svgData);
                }

                try
                {
                    data = ConvertFromSvg(svgFile, outputFormat, width, height);
                }
                finally
                {
                    // Deleting in finally removes the temp file even when conversion throws.
                    File.Delete(svgFile);
                }

                // Only SVG output passes through FixOutSvg; for other formats the bytes are
                // written as the tool returned them.
                if (outputFormat == "svg")
                {
                    data = FixOutSvg(data);
                }
                // ConvertFromSvg returns null after a failed or timed-out run, so nothing is
                // written and the caller gets false.
                if (data == null || data.Length == 0)
                {
                    return false;
                }

                File.WriteAllBytes(destPath, data);
                return true;
            }
            catch (Exception ex)
            {
                AppCore.Log.Error(ex, "Failed to export icon");
                return false;
            }
        }

        /// <summary>
        /// Rewrites every rgb(r,g,b) found in SVG output as a #RRGGBB hex color. Each part is read
        /// as a percent of 255 and rounded half to even: rgb(100%,50%,0%) gives 255, then 127.5
        /// rounded to 128, then 0, so the text becomes #FF8000.
        /// </summary>
        private byte[] FixOutSvg(byte[] bytes)
        {
            var svg = Encoding.UTF8.GetString(bytes);
            // Duplicates are removed so each distinct color string is converted once;
            // string.Replace then swaps all of its occurrences.
            var colors = BadColorRegex.Matches(svg)
                .Cast<Match>()
                .Select(m => m.Value)
                .GroupBy(v => v)
                .Select(g => g.First())
                .ToArray();
            foreach (var wrongStr in colors)
            {
                // Single-digit hex results get a leading zero so each channel takes two digits,
                // e.g. 0 becomes 00 and 8 becomes 08.
                var color = string.Concat(wrongStr
                    .TrimStart('r', 'g', 'b', '(')
                    .TrimEnd(')')
                    .Split(',')
                    .Select(l => l.TrimEnd('%'))
                    .Select(l => double.Parse(l, CultureInfo.InvariantCulture))
                    .Select(l => l == 0 ? 0 : l / 100)
                    .Select(l => l*255)
                    .Select(l => (int)Math.Round(l, MidpointRounding.ToEven))
                    .Select(l => l.ToString("X"))
                    .Select(l => (l.Length == 1) ? ("0" + l) : l)
                    .ToArray()
                    .Aggregate("#", (a, i) => a += i));
                svg = svg.Replace(wrongStr, color);
                
            }
            return Encoding.UTF8.GetBytes(svg);
        }

        /// <summary>
        /// Picks the SVG source, normalizes it through rsvg-convert and, for single-color icons,
        /// recolors it via SvgCommon. For SVG output the simplified SvgS is used when that setting
        /// is on and SvgS is present; an Office icon then overrides either choice with the
        /// size-specific variant from GetOfficeSvg.
        /// </summary>
        private string GetIconSvg(string outputFormat, Icon icon, Color color, int width, int height)
        {
            var svg = icon.Svg;

            if (outputFormat == "svg" && AppCore.UseSimplifiedSvg && icon.SvgS != null)
            {
                svg = icon.SvgS;
            }
            if (icon.Platform == PlatformType.Office)
            {
                svg = GetOfficeSvg(icon, width, height);
            }

            // Normalizing comes before recoloring, so SvgCommon works on rsvg-convert's rewritten
            // SVG rather than the stored text.
            svg = Normalize(svg);
            if (!icon.IsMulticolor)
            {
                svg = SvgCommon.RecolorSVG(svg);
            }

            return svg;
        }

        /// <summary>
        /// Chooses the Office variant by width: 16 or less uses SvgR16, up to 30 uses SvgR30, up to
        /// 40 uses SvgR40, and anything wider uses SvgR80; e.g. a width of 24 picks SvgR30.
        /// </summary>
        private string GetOfficeSvg(Icon icon, int width, int height)
        {
            if (width <= 16)
            {
                return icon.SvgR16;
            }
            if (width <= 30)
            {
                return icon.SvgR30;
            }
            if (width <= 40)
            {
                return icon.SvgR40;
            }
            return icon.SvgR80;
        }

        /// <summary>
        /// Returns the SVG with its colors replaced by the given color, or returns the input
        /// unparsed and unchanged for black. The color is written as #RRGGBB from its R, G and B
        /// bytes, e.g. R=255, G=128, B=0 gives #FF8000; alpha is dropped.
        /// </summary>
        protected static string ApplyColor(string svg, Color color)
        {
            if (color == Colors.Black)
            {
                return svg;
            }

            // XDocument.Parse throws on malformed SVG, and this method does not catch it.
            var svgDocument = XDocument.Parse(svg);
            var xnm = new XmlNamespaceManager(new NameTable());
            xnm.AddNamespace("svg", "http://www.w3.org/2000/svg");
            var hexColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";

            if (svgDocument.Root == null)
            {
                return svgDocument.ToString();
            }

            // Fill values that are empty or 'none' are kept, so unfilled shapes stay unfilled.
            var rests = from xElement
                in svgDocument.Root.XPathSelectElements("//*[@fill]")
                let fillAttribute = xElement.Attribute("fill")
                where !string.IsNullOrEmpty(fillAttribute.Value) &&
                      string.Compare(fillAttribute.Value, "none", StringComparison.OrdinalIgnoreCase) != 0
                select fillAttribute;

            foreach (var fillAttribute in rests)
            {
                fillAttribute.Value = hexColor;
            }

            // Unlike fill, any non-empty stroke value is replaced, including 'none'.
            var restsStroke = from xElement
                in svgDocument.Root
                .XPathSelectElements("//*[@stroke]")
                              let strokeAttribute = xElement.Attribute("stroke")
                              where !string.IsNullOrEmpty(strokeAttribute.Value)
                              select strokeAttribute;

            foreach (var strokeAttribute in restsStroke)
            {
                strokeAttribute.Value = hexColor;
            }

            // Inline style attributes are rewritten declaration by declaration through
            // ReplaceColorInStyle.
            var restsStyle = from xElement
                in svgDocument.Root
                .XPathSelectElements("//*[@style]")
                             let styleAttribute = xElement.Attribute("style")
                             where !string.IsNullOrEmpty(styleAttribute.Value)
                             select styleAttribute;

            foreach (var styleAttribute in restsStyle)
            {
                styleAttribute.Value = ReplaceColorInStyle(styleAttribute.Value, hexColor);
            }

            // SVG-namespace elements with neither a fill nor a stroke get an explicit fill;
            // without one they would render with the SVG default black fill.
            var elements = svgDocument.Root.XPathSelectElements("//svg:*", xnm);
            foreach (var xElement in elements)
            {
                if (xElement.Name != "style" && xElement.Attribute("fill") == null &&
                    xElement.Attribute("stroke") == null)
                {
                    xElement.SetAttributeValue("fill", hexColor);
                }
            }

            // Embedded CSS in style elements is recolored one rule body at a time through
            // StyleRegex.
            var styleElements = svgDocument.Root.XPathSelectElements("//svg:style", xnm);

            foreach (var xElement in styleElements)
            {
                if (!string.IsNullOrEmpty(xElement.Value))
                {
                    xElement.Value = StyleRegex.Replace(xElement.Value,
                                                        match => "{" + ReplaceColorInStyle(match.Groups[1].Value, hexColor) + "}");
                }
            }

            return svgDocument.ToString();
        }

        /// <summary>
        /// Splits a declaration list on ';' and, for each 'name:value' entry with exactly one
        /// colon, replaces the value only if it is a full six-digit hex color. For example
        /// 'fill:#123456;stroke:red' with #FF8000 becomes 'fill:#FF8000;stroke:red'. Entries with
        /// more or fewer parts pass through unchanged, and empty entries are dropped when the list
        /// is rejoined.
        /// </summary>
        private static string ReplaceColorInStyle(string style, string newColor)
        {
            var splitStyles = style.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < splitStyles.Length; i++)
            {
                var singleStyle = splitStyles[i];
                var s = singleStyle.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                if (s.Length == 2)
                {
                    var styleName = s[0];
                    var styleValue = ColorRegex.Replace(s[1], newColor);
                    splitStyles[i] = styleName + ":" + styleValue;
                }
            }

            return string.Join(";", splitStyles);
        }

        /// <summary>
        /// Renders the temp SVG file via RunProcess and returns null when the tool produced
        /// nothing.
        /// </summary>
        private static byte[] ConvertFromSvg(string svgFile, string outputFormat, int width = 0, int height = 0)
        {
            var pngData = RunProcess(svgFile, outputFormat, width, height);
            if (pngData == null || pngData.Length == 0)
            {
                return null;
            }
            pngData = Replace(pngData, new byte[] { 0x0D, 0x0A }, new byte[] { 0x0A });//fix windows CRLF to file from rsvg-convert and be able to override the original one
            return pngData;
        }
       
        /// <summary>
        /// Runs the bundled rsvg-convert.exe with optional -w and -h and the -f format, and reads
        /// the rendered output from its standard output; e.g. width 48, height 48 and png give the
        /// arguments '-w 48 -h 48 -f png "file"'. It returns the bytes only when the exit code is
        /// 0, otherwise null.
        /// </summary>
        private static byte[] RunProcess(string svgFile, string outputFormat, int width = 0, int height = 0)
        {
           
            AppCore.Log.Debug($"Starting svg export process. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");

            byte[] data = null;
            using (var os = new MemoryStream())
            {
                using (var p = new Process())
                {
                    var sizes = string.Empty;
                    if (width > 0)
                    {
                        sizes = $"-w " + width;
                    }
                    if (height > 0)
                    {
                        sizes = sizes + $" -h " + height;
                    }
                    p.StartInfo.Arguments = sizes + $" -f {outputFormat} \"" + svgFile + "\"";
                    p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                   "Resources", "RsvgConvert", "rsvg-convert.exe");
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    p.Start();
                    // Copying stdout starts before the wait, so the child never blocks on a full
                    // pipe while the parent waits for it to exit.
                    var copyTask = p.StandardOutput.BaseStream.CopyToAsync(os);

                    
                    // The process gets five seconds; one still running after that is killed, and a
                    // failed kill is logged and swallowed.
                    if (!p.WaitForExit(5000))
                    {
                        AppCore.Log.Error($"rsvg-convert.exe process didn't exit after '{5000}' milliseconds. Going to kill it. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");

                        try
                        {
                            p.Kill();
                        }
                        catch (Exception ex)
                        {
                            AppCore.Log.Error(ex, $"Failed to kill rsvg-convert.exe process. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");
                        }
                    }

                    if (p.ExitCode == 0)
                    {
                        // Waiting on the copy ensures all output has reached the memory stream
                        // before its bytes are taken.
                        copyTask.Wait();
                        os.Position = 0;
                        data = os.ToArray();
                        AppCore.Log.Debug($"Succesully exported svg. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");
                    }
                    else
                    {
                        AppCore.Log.Error($"Failed to export svg. ExitCode: '{p.ExitCode}', SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Returns a copy of input with every non-overlapping occurrence of pattern replaced,
        /// scanning left to right; e.g. 41 0D 0A 42 with pattern 0D 0A and replacement 0A gives 41
        /// 0A 42. Null or empty input, pattern or replacement returns input itself, unchanged.
        /// </summary>
        private static byte[] Replace(byte[] input, byte[] pattern, byte[] replacement)
        {
            if (input == null || input.Length == 0)
            {
                return input;
            }
            if (pattern == null || pattern.Length == 0)
            {
                return input;
            }
            if (replacement == null || replacement.Length == 0)
            {
                return input;
            }

            var res = new List<byte>(input.Length);
            int i;
            // The scan stops where a full pattern no longer fits; the trailing loop copies the
            // bytes that remain.
            for (i = 0; i <= input.Length - (pattern.Length); i++)
            {
                var match = true;
                for (var j = 0; j < pattern.Length; j++)
                {
                    if (input[i + j] != pattern[j])
                    {
                        match = false;
                        break;
                    }
                }

                if (match)
                {
                    res.AddRange(replacement);
                    // Skipping the matched bytes, with the loop's own increment covering the last
                    // one, keeps them from being matched a second time.
                    i += pattern.Length - 1;
                }
                else
                {
                    res.Add(input[i]);
                }
            }
            for (; i < input.Length; i++)
            {
                res.Add(input[i]);
            }
            return res.ToArray();
        }


        #endregion
        /// <summary>
        /// Returns Size as pixels unless Units is PlatformDependent. In that case the preset steps
        /// 25, 50, 100, 150, 200, 250 and 500 map to a pixel size per platform; e.g. 100 gives 104
        /// for Windows and 96 for Windows10 and Android. Sizes outside the presets, and platforms
        /// not listed, return Size unchanged.
        /// </summary>
        public virtual int GetPlatformSize(PlatformType platform)
        {
            if (Units != SizeUnits.PlatformDependent)
            {
                return Size;
            }

            switch (platform)
            {
                case PlatformType.Windows10:
                    switch (Size)
                    {
                        case 25:
                            return 32;
                        case 50:
                            return 64;
                        case 100:
                            return 96;
                        case 150:
                            return 128;
                        case 200:
                            return 192;
                        case 250:
                            return 256;
                        case 500:
                            return 512;
                        default:
                            return Size;
                    }
                case PlatformType.Windows:
                    switch (Size)
                    {
                        case 25:
                            return 26;
                        case 50:
                            return 52;
                        case 100:
                            return 104;
                        case 150:
                            return 130;
                        case 200:
                            return 182;
                        case 250:
                            return 260;
                        case 500:
                            return 520;
                        default:
                            return Size;
                    }
                case PlatformType.Android:
                case PlatformType.Android_L:
                case PlatformType.MaterialOutlined:
                case PlatformType.MaterialRounded:
                case PlatformType.MaterialSharp:
                case PlatformType.MaterialTwoTone:
                    switch (Size)
                    {
                        case 25:
                            return 24;
                        case 50:
                            return 48;
                        case 100:
                            return 96;
                        case 150:
                            return 144;
                        case 200:
                            return 192;
                        case 250:
                            return 252;
                        case 500:
                            return 512;
                        default:
                            return Size;
                    }
                case PlatformType.IOS:
                    switch (Size)
                    {
                        case 25:
                            return 25;
                        case 50:
                            return 50;
                        case 100:
                            return 100;
                        case 150:
                            return 150;
                        case 200:
                            return 200;
                        case 250:
                            return 250;
                        case 500:
                            return 500;
                        default:
                            return Size;
                    }
                case PlatformType.Color:
                    switch (Size)
                    {
                        case 25:
                            return 48;
                        case 50:
                            return 48;
                        case 100:
                            return 96;
                        case 150:
                            return 144;
                        case 200:
                            return 192;
                        case 250:
                            return 252;
                        case 500:
                            return 528;
                        default:
                            return Size;
                    }
                // Office has no case for 200, so a Size of 200 falls to the default and stays 200.
                case PlatformType.Office:
                    switch (Size)
                    {
                        case 25:
                            return 16;
                        case 50:
                            return 40;
                        case 100:
                            return 80;
                        case 150:
                            return 160;
                        case 250:
                            return 240;
                        case 500:
                            return 520;
                        default:
                            return Size;
                    }
            }

            return Size;
        }

        #region Static fields

        /// <summary>
        /// Rewrites the SVG through rsvg-convert with SVG output, using GUID-named files in the
        /// application's temp directory. The result replaces the input only if the tool exits
        /// within five seconds and writes non-blank text. Otherwise, or on any exception (which is
        /// logged), the original svg comes back.
        /// </summary>
        private static string Normalize(string svg)
        {
            string inFileName = Guid.NewGuid().ToString();
            string outFileName = Guid.NewGuid().ToString();
            string inFile = Path.Combine(AppCore.FileSystem.GetTempDirectory().FullName, inFileName);
            string outFile = Path.Combine(AppCore.FileSystem.GetTempDirectory().FullName, outFileName);

            try
            {
                File.WriteAllText(inFile, svg);
                var p = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "RsvgConvert", "rsvg-convert"), "-f svg \"" + inFile + "\" -o \"" + outFile + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
                if (p.WaitForExit(5 * 1000))
                {
                    var newSvg = File.ReadAllText(outFile);
                    if (!string.IsNullOrWhiteSpace(newSvg))
                    {
                        return newSvg;
                    }
                }
                return svg;
            }
            catch (Exception e)
            {
                AppCore.Log.Error(e, "Failed to normalize SVG");
                return svg;
            }
            finally
            {
                // Both files are deleted whatever the outcome; File.Delete does not throw for a
                // file that was never created.
                File.Delete(inFile);
                File.Delete(outFile);
            }
        }

        #endregion

        #region Constructors

        #endregion
    }
}
