using Svg.Skia;

namespace Lunacy.Imaging;

/// <summary>
/// Reads an SVG into a picture that the PDF and ICO exporters draw.
/// </summary>
public interface IExtendedImageToolsService
{
    SKSvg ParseSvgToRenderPreview(Stream stream);
}

public class ExtendedImageToolsService : IExtendedImageToolsService
{
    /// <summary>
    /// The caller owns the result; its Picture is null when the stream holds no drawable SVG.
    /// </summary>
    public SKSvg ParseSvgToRenderPreview(Stream stream)
    {
        var svg = new SKSvg();
        svg.Load(stream);
        return svg;
    }
}
