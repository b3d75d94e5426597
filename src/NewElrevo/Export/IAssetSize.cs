/*
 * Exposes the integer width and height of an exported asset.
 */
using SkiaSharp;

namespace NewElrevo.Export;

public interface IAssetSize
{
    int Width { get; }
    int Height { get; }
}
