// Stand-in for SharpVectors' WPF renderer (not its code): builds a DrawingGroup of
// GeometryDrawings from an SVG's paths and basic shapes (rect, circle, ellipse, line, polyline,
// polygon), with their fills, strokes, opacity and transforms. Gradients are drawn in their first
// stop's colour; text, images, masks, clip paths, filters and <use> are not drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Converters
{
    internal static class SvgDrawingBuilder
    {
        /// <summary>
        /// Rules in &lt;style&gt; elements are skipped here, so class and id selectors style
        /// nothing in this stub, unlike SharpVectors, which applies an SVG's style sheets.
        /// </summary>
        private static readonly HashSet<string> Skipped = new() { "defs", "title", "desc", "metadata", "style", "symbol", "clipPath", "mask", "linearGradient", "radialGradient", "pattern", "filter", "text", "image", "use" };
        private static readonly string[] Inherited = { "fill", "fill-opacity", "fill-rule", "stroke", "stroke-width", "stroke-opacity", "stroke-linecap", "stroke-linejoin", "color", "visibility" };

        public static DrawingGroup Build(TextReader reader, WpfDrawingSettings settings)
        {
            var root = XDocument.Load(reader).Root ?? throw new InvalidDataException("empty SVG");
            var ids = root.DescendantsAndSelf().Where(e => e.Attribute("id") != null)
                .GroupBy(e => (string)e.Attribute("id")).ToDictionary(g => g.Key, g => g.First());
            var style = new Dictionary<string, string> { ["fill"] = "black" };
            var content = new DrawingGroup();
            AddChildren(content, root, style, ids);

            var result = new DrawingGroup();
            var viewBox = ParseNumbers(Attr(root, "viewBox"));
            double width = Length(Attr(root, "width")), height = Length(Attr(root, "height"));
            if (viewBox.Length == 4 && viewBox[2] > 0 && viewBox[3] > 0)
            {
                if (width <= 0) width = viewBox[2];
                if (height <= 0) height = viewBox[3];
                var box = new Rect(0, 0, width, height);
                if (!settings.IgnoreRootViewbox)
                {
                    // The viewBox is scaled uniformly into width x height and centred (xMidYMid meet).
                    var scale = Math.Min(width / viewBox[2], height / viewBox[3]);
                    var group = new TransformGroup();
                    group.Children.Add(new TranslateTransform(-viewBox[0], -viewBox[1]));
                    group.Children.Add(new ScaleTransform(scale, scale));
                    group.Children.Add(new TranslateTransform((width - viewBox[2] * scale) / 2, (height - viewBox[3] * scale) / 2));
                    content.Transform = group;
                }
                else
                    box = new Rect(viewBox[0], viewBox[1], viewBox[2], viewBox[3]);
                // An invisible rectangle keeps the drawing's bounds at the whole canvas, so icons keep their margins.
                result.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(box)));
                result.ClipGeometry = new RectangleGeometry(box);
            }
            result.Children.Add(content);
            return result;
        }

        private static void AddChildren(DrawingGroup parent, XElement element, Dictionary<string, string> style, Dictionary<string, XElement> ids)
        {
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                if (Skipped.Contains(name))
                    continue;
                var own = Styles(child);
                if (own.TryGetValue("display", out var display) && display == "none")
                    continue;
                var inherited = new Dictionary<string, string>(style);
                foreach (var key in Inherited.Where(own.ContainsKey))
                    inherited[key] = own[key];

                var group = new DrawingGroup();
                if (own.TryGetValue("opacity", out var opacity))
                    group.Opacity = Number(opacity);
                if (child.Attribute("transform") is { } transform)
                    group.Transform = ParseTransform(transform.Value);

                if (name is "g" or "svg" or "a" or "switch")
                    AddChildren(group, child, inherited, ids);
                else if (ShapeGeometry(child, inherited) is { } geometry && inherited.GetValueOrDefault("visibility") != "hidden")
                    group.Children.Add(new GeometryDrawing(FillBrush(inherited, ids), StrokePen(inherited, ids), geometry));

                if (group.Children.Count > 0)
                    parent.Children.Add(group);
            }
        }

        private static Geometry ShapeGeometry(XElement e, Dictionary<string, string> style)
        {
            double N(string attribute) => Length(Attr(e, attribute));
            var evenOdd = style.GetValueOrDefault("fill-rule") == "evenodd";
            switch (e.Name.LocalName)
            {
                case "path":
                    var data = Attr(e, "d");
                    return string.IsNullOrWhiteSpace(data) ? null : Geometry.Parse((evenOdd ? "F0 " : "F1 ") + NormalizePathData(data));
                case "rect":
                    var rx = N("rx") > 0 ? N("rx") : N("ry");
                    var ry = N("ry") > 0 ? N("ry") : rx;
                    return N("width") <= 0 || N("height") <= 0 ? null : new RectangleGeometry(new Rect(N("x"), N("y"), N("width"), N("height")), rx, ry);
                case "circle":
                    return new EllipseGeometry(new Point(N("cx"), N("cy")), N("r"), N("r"));
                case "ellipse":
                    return new EllipseGeometry(new Point(N("cx"), N("cy")), N("rx"), N("ry"));
                case "line":
                    return new LineGeometry(new Point(N("x1"), N("y1")), new Point(N("x2"), N("y2")));
                case "polyline":
                case "polygon":
                    var p = ParseNumbers(Attr(e, "points"));
                    if (p.Length < 4)
                        return null;
                    var figure = new PathFigure { StartPoint = new Point(p[0], p[1]), IsClosed = e.Name.LocalName == "polygon" };
                    figure.Segments.Add(new PolyLineSegment(Enumerable.Range(1, p.Length / 2 - 1).Select(i => new Point(p[2 * i], p[2 * i + 1])), true));
                    return new PathGeometry(new[] { figure }) { FillRule = evenOdd ? FillRule.EvenOdd : FillRule.Nonzero };
                default:
                    return null;
            }
        }

        private static Brush FillBrush(Dictionary<string, string> style, Dictionary<string, XElement> ids)
            => Paint(style.GetValueOrDefault("fill"), style.GetValueOrDefault("fill-opacity"), style, ids);

        private static Pen StrokePen(Dictionary<string, string> style, Dictionary<string, XElement> ids)
        {
            var brush = Paint(style.GetValueOrDefault("stroke"), style.GetValueOrDefault("stroke-opacity"), style, ids);
            if (brush == null)
                return null;
            // stroke-dasharray, stroke-dashoffset and stroke-miterlimit are not read in this stub,
            // so every stroke is solid, unlike SharpVectors, which draws dashed strokes.
            var pen = new Pen(brush, style.TryGetValue("stroke-width", out var w) ? Length(w) : 1);
            pen.StartLineCap = pen.EndLineCap = style.GetValueOrDefault("stroke-linecap") switch
            {
                "round" => PenLineCap.Round,
                "square" => PenLineCap.Square,
                _ => PenLineCap.Flat
            };
            pen.LineJoin = style.GetValueOrDefault("stroke-linejoin") switch
            {
                "round" => PenLineJoin.Round,
                "bevel" => PenLineJoin.Bevel,
                _ => PenLineJoin.Miter
            };
            return pen;
        }

        private static Brush Paint(string value, string opacity, Dictionary<string, string> style, Dictionary<string, XElement> ids)
        {
            if (string.IsNullOrWhiteSpace(value) || value == "none" || value == "transparent")
                return null;
            value = value.Trim();
            if (value == "currentColor")
                value = style.GetValueOrDefault("color") ?? "black";
            if (value.StartsWith("url(", StringComparison.Ordinal))
            {
                // A gradient or pattern is drawn in the colour of its first stop.
                var id = value.Substring(4).TrimEnd(')').Trim().TrimStart('#');
                var stop = ids.GetValueOrDefault(id)?.Descendants().FirstOrDefault(x => x.Name.LocalName == "stop");
                value = stop == null ? "black" : Styles(stop).GetValueOrDefault("stop-color") ?? "black";
            }
            var brush = new SolidColorBrush(ParseColor(value));
            if (opacity != null)
                brush.Opacity = Number(opacity);
            return brush;
        }

        private static Color ParseColor(string value)
        {
            if (value.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                var parts = value.Substring(value.IndexOf('(') + 1).TrimEnd(')').Split(',')
                    .Select(x => x.Trim().EndsWith("%") ? Number(x.TrimEnd('%')) * 2.55 : Number(x)).ToArray();
                return Color.FromArgb(parts.Length > 3 ? (byte)(parts[3] * 255) : (byte)255, (byte)parts[0], (byte)parts[1], (byte)parts[2]);
            }
            // Hex (#rgb, #rrggbb) and the named colours.
            return (Color)ColorConverter.ConvertFromString(value);
        }

        /// <summary>
        /// The element's presentation attributes, overridden by its style attribute.
        /// </summary>
        private static Dictionary<string, string> Styles(XElement e)
        {
            var result = e.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value.Trim());
            foreach (var declaration in (Attr(e, "style") ?? "").Split(';'))
            {
                var colon = declaration.IndexOf(':');
                if (colon > 0)
                    result[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Trim();
            }
            return result;
        }

        private static Transform ParseTransform(string value)
        {
            var group = new TransformGroup();
            foreach (var part in value.Split(')').Where(x => x.Contains('(')))
            {
                var name = part.Substring(0, part.IndexOf('(')).Trim().TrimStart(',').Trim();
                var a = ParseNumbers(part.Substring(part.IndexOf('(') + 1));
                double At(int i, double fallback = 0) => a.Length > i ? a[i] : fallback;
                Transform t = name switch
                {
                    "matrix" when a.Length == 6 => new MatrixTransform(a[0], a[1], a[2], a[3], a[4], a[5]),
                    "translate" => new TranslateTransform(At(0), At(1)),
                    "scale" => new ScaleTransform(At(0, 1), At(1, At(0, 1))),
                    "rotate" => new RotateTransform(At(0), At(1), At(2)),
                    "skewX" => new SkewTransform(At(0), 0),
                    "skewY" => new SkewTransform(0, At(0)),
                    _ => null
                };
                // SVG applies the list right to left: the first one named is the outermost.
                if (t != null)
                    group.Children.Insert(0, t);
            }
            return group;
        }

        /// <summary>
        /// Rewrites SVG path data with every command and number apart, which WPF's path syntax
        /// needs: "M1.5.5l2-1a1 1 0 011 1" becomes "M 1.5 .5 l 2 -1 a 1 1 0 0 1 1 1".
        /// </summary>
        internal static string NormalizePathData(string data)
        {
            var result = new StringBuilder();
            char command = ' ';
            int argument = 0;
            for (int i = 0; i < data.Length;)
            {
                var c = data[i];
                if (char.IsWhiteSpace(c) || c == ',')
                {
                    i++;
                }
                else if (char.IsLetter(c) && c != 'e' && c != 'E')
                {
                    command = c;
                    argument = 0;
                    result.Append(c).Append(' ');
                    i++;
                }
                else if ((command == 'a' || command == 'A') && (argument % 7 == 3 || argument % 7 == 4))
                {
                    // An arc's two flags are single digits and may stand without a separator.
                    result.Append(c).Append(' ');
                    argument++;
                    i++;
                }
                else
                {
                    int start = i++;
                    bool dot = c == '.';
                    while (i < data.Length)
                    {
                        var d = data[i];
                        if (char.IsDigit(d)) i++;
                        else if (d == '.' && !dot) { dot = true; i++; }
                        else if ((d == 'e' || d == 'E') && i + 1 < data.Length) { i += data[i + 1] is '-' or '+' ? 2 : 1; }
                        else break;
                    }
                    result.Append(data, start, i - start).Append(' ');
                    argument++;
                }
            }
            return result.ToString().TrimEnd();
        }

        private static double[] ParseNumbers(string value)
            => string.IsNullOrWhiteSpace(value) ? Array.Empty<double>() : NormalizePathData(value).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();

        /// <summary>
        /// Percentages give 0 here, and a unit other than px (such as mm, pt or em) fails to parse,
        /// which also gives 0. SharpVectors, unlike this stub, converts units and resolves
        /// percentages.
        /// </summary>
        private static double Length(string value)
            => string.IsNullOrWhiteSpace(value) || value.EndsWith("%") ? 0 : Number(value.Trim().Replace("px", ""));

        private static double Number(string value)
            => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : 0;

        private static string Attr(XElement e, string name) => (string)e.Attribute(name);
    }
}
