using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

namespace NewElrevo.ViewModels.Assets;

/// <summary>
/// Makes sure an asset is saved with the <c>.png</c> extension it promises: the source is decoded and re-encoded as
/// PNG, whatever it really is (JPEG, WebP, ...). Data that is already PNG passes through.
/// </summary>
public static class PngContent
{
    /// <summary>
    /// The fixed eight-byte signature that begins every PNG file.
    /// </summary>
    private static readonly byte[] Signature = [137, 80, 78, 71, 13, 10, 26, 10];

    public static bool IsPng(ReadOnlySpan<byte> data) => data.StartsWith(Signature);

    /// <summary><paramref name="source"/> when it is already a PNG, undisturbed. Otherwise decoded and re-encoded.</summary>
    public static async Task<Stream> EnsurePng(Stream source, CancellationToken token)
    {
        if (source is null)
            return null;

        // The source is always disposed here, so callers must not reuse it.
        await using (source)
        await using (var buffer = new MemoryStream())
        {
            await source.CopyToAsync(buffer, token);
            // GetBuffer avoids a copy, but its array can be longer than the data, so it is cut to
            // Length.
            var data = buffer.GetBuffer().AsMemory(0, (int)buffer.Length);

            // A PNG is copied out because the buffer is disposed on leaving the block.
            return IsPng(data.Span) ? new MemoryStream(data.ToArray()) : new MemoryStream(Encode(data.Span));
        }
    }

    /// <summary>Re-encodes whatever image the bytes hold as PNG. Throws when it is not an image at all.</summary>
    private static byte[] Encode(ReadOnlySpan<byte> data)
    {
        using var rawData = SKData.CreateCopy(data);
        using var codec = SKCodec.Create(rawData);
        if (codec is null || codec.Info.Width <= 0 || codec.Info.Height <= 0)
            throw new InvalidDataException("The illustration is not an image that can be saved as PNG.");

        // Unpremultiplied alpha keeps the decoded colour values as they are when written to PNG.
        using var bitmap = new SKBitmap(codec.Info.WithAlphaType(SKAlphaType.Unpremul));
        if (codec.GetPixels(bitmap.Info, bitmap.GetPixels()) != SKCodecResult.Success)
            throw new InvalidDataException("The illustration image is damaged.");

        using var image = SKImage.FromBitmap(bitmap);
        // The quality argument does not reduce PNG fidelity, since PNG is lossless.
        using var png = image.Encode(SKEncodedImageFormat.Png, 100);

        return png.ToArray();
    }
}
