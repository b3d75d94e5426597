/*
 * Turns an icon's SVG markup into exported files or bytes. The markup is picked and recolored
 * first, then either written straight out as SVG or sent through the bundled rsvg-convert process
 * for other formats. Derived exporters supply the format identity and their own public ExportIcon,
 * and build on the protected ExportIcon overload. Every successful protected export bumps a shared
 * settings counter. On every twentieth export, a rate-us message is posted on the UI dispatcher.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows.Media;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Velvotro;
using Lunacy.Logging;
using Elrevo.Messages.FUE;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Enums;
using Lunacy.Base;
using Velvotro.Repository;
using System.Xml.Linq;
using System.Linq;
using Velvotro.Core;
using System.Xml.XPath;
using System.Xml;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lunacy.Mvvm;

namespace Elrevo.Exporters
{
    public abstract class BaseExporter : IIconExporter
    {

        /// <summary>
        /// Captures the body between each pair of braces in a style element's text, so that each
        /// CSS rule block can have its declarations recolored on their own.
        /// </summary>
        private static readonly Regex StyleRegex = new Regex(@"\{([^\}]+)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        // style="fill:#e7e7e7" should be the only thing matching
        //language=regex
        private static readonly Regex ColorRegex = new Regex(@"^#[a-fA-F0-9]{6}$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        public abstract FormatType Type { get; }

        public abstract string FileExtension { get; }

        public abstract string MimeType { get; }

        /// <summary>
        /// Holds either a pixel size or a small index into a platform's export sizes, as
        /// GetPlatformSize tells apart.
        /// </summary>
        public abstract int Size { get; protected set; }

        public abstract bool ExportIcon(Icon icon, Color color, string exportPath = null);

        public int[] Sizes
        {
            get; protected set;
        }

        /// <summary>
        /// Builds an exporter whose current Size is the first entry of sizes, so the array must
        /// have at least one element.
        /// </summary>
        public static T Create<T>(int[] sizes)
            where T : BaseExporter, new()
        {
            T result = new T();
            result.Sizes = sizes;
            result.Size = sizes[0];
            return result;
        }

        public int SizeIndex { get; set; }

        /// <summary>
        /// Returns the prepared SVG text as UTF-8 bytes, using the StreamWriter default encoding.
        /// The writer is flushed before ToArray because it buffers the text until then.
        /// </summary>
        public byte[] GetIconSvgData(Icon icon, Color color, int size)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter textWriter = new StreamWriter(stream))
                {
                    var svg = GetIconSvg("svg", icon, color);
                    textWriter.Write(svg);
                    textWriter.Flush();

                    return stream.ToArray();
                }
            }
        }


        /// <summary>
        /// Produces one exported file at destPath and returns true on success. Any exception is
        /// logged and turned into false rather than thrown, and a converter that yields no bytes
        /// also gives false.
        /// </summary>
        protected virtual bool ExportIcon(string destPath, string outputFormat, Icon icon, Color color, int width = 0, int height = 0)
        {

            try
            {
                string svg = GetIconSvg(outputFormat, icon, color);

                if (outputFormat == "svg")
                {
                    // The markup is only reparsed when the requested width differs from the
                    // platform's first export size. In that case the root width and height are
                    // both set to width.
                    if (IconStyleTypeExtensions.GetExportSizes(icon.Platform)[0] != width)
                    {
                        var doc = XDocument.Load(new MemoryStream(Encoding.UTF8.GetBytes(svg)));
                        doc.Root.SetAttributeValue("width", width);
                        doc.Root.SetAttributeValue("height", width);
                        MemoryStream ms = new MemoryStream();
                        doc.Save(ms);
                        ms.Position = 0;
                        svg = Encoding.UTF8.GetString(ms.ToArray());
                    }
                    File.WriteAllText(destPath, svg);
                    return true;
                }
                else
                {
                    // Non-SVG formats need the external converter, so a missing executable is
                    // reported to the user through the messenger instead of failing later.
                    var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources","RsvgConvert", "rsvg-convert.exe");
                    if (!File.Exists(path))
                    {
                        Messenger.Default.Send(new ErrorMessage("Export Failed", "Export component not found. Antiviruses usually block it.", "Add rsvg-convert.exe to the white list and reinstall Elrevo."));
                        return false;
                    }

                    // rsvg-convert reads from a file path, so the markup goes to a temp file, and
                    // the finally block removes it whether conversion succeeds or throws.
                    string tempSvgPath = Path.GetTempFileName();
                    using (StreamWriter sw = new StreamWriter(tempSvgPath, false))
                    {
                        sw.Write(svg);
                    }

                    byte[] exportedIconData;
                    try
                    {
                        exportedIconData = ConvertFromSvg(tempSvgPath, outputFormat, width, height);
                    }
                    finally
                    {
                        File.Delete(tempSvgPath);
                    }
                    
                    
                    if (exportedIconData == null || exportedIconData.Length == 0) { return false; }
                    File.WriteAllBytes(destPath, exportedIconData);
                }

                Logger.Log(outputFormat + " " + width.ToString(), LogStatus.Success, "Export");
                Logger.Log(icon.Platform.ToString(), LogStatus.Success, "Export");

                // Reached only after a non-SVG file is written, because the SVG branch returns
                // earlier.
                TryShowRateUsDialogAfterExport();

                return true;

            }
            catch (Exception e)
            {
                Logger.Log(e, "Export");
            }
            return false;
        }

        /// <summary>
        /// Runs on the thread pool so the export call does not wait. The counter is incremented on
        /// every call, and at multiples of 20 the dialog message is sent after a two second delay
        /// through the dispatcher, so that UI work stays on the UI thread.
        /// </summary>
        private static void TryShowRateUsDialogAfterExport()
        {
            Task.Run(async () =>
            {
                var settings = IoC.Get<IMainSettings>();
                settings.RateUsCounter++;
                if (settings.RateUsCounter % 20 == 0)
                {
                    await Task.Delay(2000);
                    Logger.Log("rateus", LogStatus.Success);
                    await DispatcherHelper.RunAsync(() =>
                    {
                        Messenger.Default.Send(new RateUsMessage());
                    });

                }
            });
        }

        /// <summary>
        /// Prefers the simplified markup (SvgS) for SVG output when the SimplifiedSvg setting is
        /// on, and the full markup otherwise. If nothing is loaded on the icon, the markup is
        /// fetched from the repository, passing false in the simplified case and true otherwise.
        /// </summary>
        private string GetIconSvg(string outputFormat, Icon icon, Color color)
        {
            var settings = IoC.Get<IMainSettings>();
            var svg = icon.Svg;
            if (outputFormat == "svg" && settings.SimplifiedSvg && icon.SvgS != null)
            {
                svg = icon.SvgS;
            }

            if (svg == null)
            {
                if (outputFormat == "svg" && settings.SimplifiedSvg && icon.IconIndex.SvgSLength > 0)
                {
                    svg = IconsApp.Repo.GetIconString(icon, false);
                }
                else
                {
                    svg = IconsApp.Repo.GetIconString(icon, true);
                }
            }

            
            // Multicolor icons keep their own colors, and only single-color icons are recolored.
            if(!icon.IsMulticolor) 
                svg = ApplyColor(svg, color);

            // Adds the SVG namespace to the root tag when it is absent, which the XML handling in
            // the SVG branch and external renderers rely on.
            if (!svg.Contains("xmlns=\"http://www.w3.org/2000/svg"))
            {
                svg = svg.Replace("<svg ", "<svg xmlns=\"http://www.w3.org/2000/svg\" ");
            }
            return svg;
        }

        /// <summary>
        /// Recolors every painted part of the markup to one color and returns the reserialized
        /// document. Black returns the input untouched, so the original markup and formatting are
        /// kept for the default color.
        /// </summary>
        protected static string ApplyColor(string svg, Color color)
        {
            if (color == Colors.Black) { return svg; } // don't change id it's black

            XDocument doc = XDocument.Parse(svg);
            XmlNamespaceManager ns = new XmlNamespaceManager(new NameTable());
            ns.AddNamespace("svg", "http://www.w3.org/2000/svg");

            // Alpha is dropped. For example, R=255, G=128, B=0 gives "#FF8000".
            string hexColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";

            if (doc.Root == null) return doc.ToString();

            // Find all elements with a fill attribute and set its value to the new color
            var fillElements = doc.Root.XPathSelectElements("//*[@fill]");
            foreach (XElement element in fillElements)
            {
                XAttribute fill = element.Attribute("fill");
                // there may be empty fills (we don't want/care to change those)
                if (!string.IsNullOrEmpty(fill.Value) && string.Compare(fill.Value, "none", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    fill.Value = hexColor;
                }
            }

            // Find all elements with a stroke attribute and set its value to the new color
            var strokeElements = doc.Root.XPathSelectElements("//*[@stroke]");
            foreach (XElement element in strokeElements)
            {
                XAttribute stroke = element.Attribute("stroke");
                // Any non-empty stroke value is replaced, unlike fill, where "none" is kept.
                if (!string.IsNullOrEmpty(stroke.Value))
                {
                    stroke.Value = hexColor;
                }
            }

            // Find all elements with a style attribute and set its value to the new color
            var haveStyles = doc.Root.XPathSelectElements("//*[@style]");
            foreach (XElement element in haveStyles)
            {
                XAttribute style = element.Attribute("style");
                if (!string.IsNullOrEmpty(style.Value))
                {
                    // Only declarations whose value is exactly a hex color change. See
                    // ReplaceColorInStyle.
                    style.Value = ReplaceColorInStyle(style.Value, hexColor);
                }
            }

            // set the fill color for any elements that don't have fill attribute set, and don't use CSS styles
            var plainElements = doc.Root.XPathSelectElements("//*", ns);
            foreach (XElement element in plainElements)
            {
                // for svg group, we don't need to set the fill color, it will inherit the fill color from the parent element
                if (element.Name == "style" || // style element is handled above
                    element.Name == "g" ||
                    element.Name == "svg") continue;

                // Elements that already carry their own color, through attributes or inline fill
                // and stroke declarations, are skipped so they are not overridden.
                if (element.Attribute("fill") != null || //fill elements is already handled above
                    element.Attribute("stroke") != null || //stroke elements is already handled above
                    (element.Attribute("style")?.Value?.Contains("fill:") ?? false) ||
                    (element.Attribute("style")?.Value?.Contains("stroke:") ?? false)
                ) continue;

                element.SetAttributeValue("fill", hexColor);
            }

            // for svg, if we have a "style" XML element, set the fill color in the style element.
            var styleElements = doc.Root.XPathSelectElements("//svg:style", ns);
            foreach (XElement element in styleElements)
            {
                if (!string.IsNullOrEmpty(element.Value))
                {
                    // Only the text inside each brace pair is rewritten, and the selectors and
                    // braces are kept.
                    element.Value = StyleRegex.Replace(element.Value, match => "{" + ReplaceColorInStyle(match.Groups[1].Value, hexColor) + "}");
                }
            }

            return doc.ToString();
        }

        /// <summary>
        /// Splits a CSS declaration list on ';' and rewrites the value of each "prop:value" pair
        /// whose value is a whole hex color. For example, "fill:#e7e7e7;stroke:none" becomes
        /// "fill:#FF8000;stroke:none". Empty pieces are dropped, so a trailing ';' is lost. Pieces
        /// with more than one ':' are kept unchanged.
        /// </summary>
        private static string ReplaceColorInStyle(string style, string newColor)
        {
            var pieces = style.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int index = 0; index < pieces.Length; index++)
            {
                var str = pieces[index];

                var split = str.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length == 2)
                {
                    string prop = split[0];
                    var val = split[1];
                    var newVal = ColorRegex.Replace(val, newColor);
                    pieces[index] = prop + ":" + newVal;
                }
            }

            return string.Join(";", pieces);
        }

        private static byte[] ConvertFromSvg(string svgFile, string outputFormat, int width = 0, int height = 0)
        {

            byte[] exportedIconData = RunProcess(svgFile, outputFormat, width, height);

            if (exportedIconData == null || exportedIconData.Length == 0) return null;

            // Every CRLF byte pair in the converter output becomes a single LF. For example, bytes
            // 65,13,10,66 become 65,10,66.
            exportedIconData = Replace(exportedIconData, new byte[] { 13, 10 }, new byte[] { 10 });

            return exportedIconData;
        }

        /// <summary>
        /// Runs rsvg-convert on svgFile and returns its standard output when the exit code is 0, or
        /// null otherwise.
        /// </summary>
        private static byte[] RunProcess(string svgFile, string outputFormat, int width = 0, int height = 0)
        {
            Logger.Log($"Starting svg export process. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'", LogStatus.Checkpoint, "Export");

            byte[] result = null;

            using (MemoryStream outputStream = new MemoryStream())
            {
                using (var proc = new Process())
                {
                    string sizeStr = string.Empty;
                    if (width > 0) sizeStr = "-w " + width.ToString();
                    if (height > 0) sizeStr = sizeStr + " -h " + height.ToString();
                    // For example, width 32, height 32 and format png give "-w 32 -h 32 -f png
                    // "path"". With width 0, only the " -h" part is added.
                    proc.StartInfo.Arguments = $"{sizeStr} -f {outputFormat} \"{svgFile}\"";
                    proc.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources","RsvgConvert", "rsvg-convert.exe");
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.Start();
                    // Standard output is drained fully before waiting, since waiting first could
                    // block on a full pipe while the child waits for a reader.
                    proc.StandardOutput.BaseStream.CopyTo(outputStream);

                    // The five second limit starts only after output has been read to its end.
                    var waitingResult = proc.WaitForExit(5000); // wait 5 sec and then kill it if no response
                    if (!waitingResult)
                    {
                        Logger.Log($"rsvg-convert.exe process didn't exit after '{5000}' milliseconds. Going to kill it. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'", LogStatus.Warning, "Export");
                        try { proc.Kill(); }
                        catch (Exception e)
                        {
                            Logger.Log(e, "Export");
                        }
                    }

                    if (proc.ExitCode == 0)
                    {
                        outputStream.Position = 0;
                        result = outputStream.ToArray();
                        Logger.Log($"Succesully exported svg. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'", LogStatus.Success, "Export");
                    }
                    else
                    {
                        Logger.Log($"Failed to export svg. ExitCode: '{proc.ExitCode}', SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'", LogStatus.Warning, "Export");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies input into a new array with each non-overlapping occurrence of pattern replaced,
        /// scanning left to right. A null or empty input, pattern or replacement returns input as
        /// is.
        /// </summary>
        private static byte[] Replace(byte[] input, byte[] pattern, byte[] replacement)
        {
            if (input == null || input.Length == 0)
                return input;

            if (pattern == null || pattern.Length == 0)
                return input;

            if (replacement == null || replacement.Length == 0)
                return input;

            var buffer = new List<byte>(input.Length);

            int inputLength = input.Length;
            int patternLength = pattern.Length;

            int i = 0;
            for (; i <= inputLength - patternLength; i++)
            {
                bool matches = true;

                for (int j = 0; j < patternLength; j++)
                {
                    if (input[i + j] != pattern[j])
                    {
                        matches = false;
                        break;
                    }
                }

                if (matches)
                {
                    buffer.AddRange(replacement);
                    // Together with the loop's i++, this jumps past the whole matched pattern.
                    i += patternLength - 1;
                    continue;
                }

                buffer.Add(input[i]);
            }

            // The main loop stops patternLength-1 bytes before the end, because no match can start
            // there. These trailing bytes are copied unchanged.
            for (; i < inputLength; i++)
            {
                buffer.Add(input[i]);
            }

            return buffer.ToArray();
        }

        /// <summary>
        /// Values of Size below 9 are read as a 1-based index into the platform's export sizes, and
        /// any index past the end takes the largest entry. With sizes {16,24,32}, Size 2 gives 24,
        /// and Size 3 or 5 gives 32. Sizes of 9 or more are returned as pixels.
        /// </summary>
        public int GetPlatformSize(IconStyleType platform)
        {
            if (Size < 9)
            {
                // then it is index, take one of platform sizes;
                int[] platformSizes = platform.GetExportSizes();
                return platformSizes.Length <= Size ? platformSizes.Last() : platformSizes[Size - 1];
            }
            return this.Size;
        }
    }
}
