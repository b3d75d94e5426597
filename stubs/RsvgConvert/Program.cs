// A stand-in for the rsvg-convert SVG converter (not its code), built as "rsvg-convert": it takes
// the arguments the WPF program's BaseExporter gives it, "[-w W] [-h H] -f png|pdf|eps file.svg",
// and writes the converted file to standard output, exiting with 0 on success and 1 otherwise.
// PNG and PDF are drawn by Svg.Skia over SkiaSharp; Skia writes no EPS, so the EPS is a small
// PostScript page drawing the rendered image on white. The output goes out as the Windows converter
// writes it, in text mode (each LF byte as CR LF), which BaseExporter.ConvertFromSvg turns back.
using System.Globalization;
using System.Text;
using SkiaSharp;
using Svg.Skia;

int width = 0, height = 0;
string? format = null, file = null;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "-w" when i + 1 < args.Length: width = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
        case "-h" when i + 1 < args.Length: height = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
        case "-f" when i + 1 < args.Length: format = args[++i]; break;
        default: file = args[i]; break;
    }
}

if (format is not ("png" or "pdf" or "eps") || file == null || !File.Exists(file))
{
    Console.Error.WriteLine("usage: rsvg-convert [-w W] [-h H] -f png|pdf|eps file.svg");
    return 1;
}

using var svg = new SKSvg();
SKPicture? picture;
try { picture = svg.Load(file); }
catch (Exception) { picture = null; }
if (picture == null || picture.CullRect.Width <= 0 || picture.CullRect.Height <= 0)
{
    Console.Error.WriteLine("rsvg-convert: not an SVG: " + file);
    return 1;
}

// Both sizes given: the picture is stretched to them; one: the other follows the aspect; none: its own size.
var bounds = picture.CullRect;
if (width <= 0 && height <= 0) (width, height) = ((int)Math.Ceiling(bounds.Width), (int)Math.Ceiling(bounds.Height));
else if (width <= 0) width = (int)Math.Round(height * bounds.Width / bounds.Height);
else if (height <= 0) height = (int)Math.Round(width * bounds.Height / bounds.Width);

var output = new MemoryStream();
if (format == "pdf")
{
    using var document = SKDocument.CreatePdf(output);
    Draw(document.BeginPage(width, height), width, height);
    document.EndPage();
    document.Close();
}
else if (format == "png")
{
    using var image = Render(width, height, SKColors.Transparent);
    image.Encode(SKEncodedImageFormat.Png, 100).SaveTo(output);
}
else
{
    // The image is rendered at four pixels a point, so that it stays sharp when the page is enlarged.
    const int PixelsPerPoint = 4;
    int pixelWidth = width * PixelsPerPoint, pixelHeight = height * PixelsPerPoint;
    using var rendered = Render(pixelWidth, pixelHeight, SKColors.White);
    using var bitmap = SKBitmap.FromImage(rendered);
    var eps = new StringBuilder()
        .Append("%!PS-Adobe-3.0 EPSF-3.0\n")
        .Append($"%%BoundingBox: 0 0 {width} {height}\n")
        .Append("%%LanguageLevel: 2\n%%Pages: 1\n%%EndComments\n")
        .Append($"gsave\n{width} {height} scale\n")
        .Append($"{pixelWidth} {pixelHeight} 8 [{pixelWidth} 0 0 -{pixelHeight} 0 {pixelHeight}]\n")
        .Append("currentfile /ASCIIHexDecode filter false 3 colorimage\n");
    for (var y = 0; y < pixelHeight; y++)
    {
        for (var x = 0; x < pixelWidth; x++)
        {
            var pixel = bitmap.GetPixel(x, y);
            eps.Append(pixel.Red.ToString("X2")).Append(pixel.Green.ToString("X2")).Append(pixel.Blue.ToString("X2"));
        }
        eps.Append('\n');
    }
    eps.Append(">\ngrestore\nshowpage\n%%EOF\n");
    output.Write(Encoding.ASCII.GetBytes(eps.ToString()));
}

var textMode = new MemoryStream();
foreach (var b in output.ToArray())
{
    if (b == '\n') textMode.WriteByte((byte)'\r');
    textMode.WriteByte(b);
}
using var stdout = Console.OpenStandardOutput();
textMode.WriteTo(stdout);
return 0;

void Draw(SKCanvas canvas, int w, int h)
{
    canvas.Scale(w / bounds.Width, h / bounds.Height);
    canvas.Translate(-bounds.Left, -bounds.Top);
    canvas.DrawPicture(picture);
}

SKImage Render(int w, int h, SKColor background)
{
    using var surface = SKSurface.Create(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul));
    surface.Canvas.Clear(background);
    Draw(surface.Canvas, w, h);
    return surface.Snapshot();
}
