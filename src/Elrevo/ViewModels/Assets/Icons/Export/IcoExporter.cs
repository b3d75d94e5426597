/*
 * Writes square SKImages into an ICO container: a six-byte header, one sixteen-byte directory
 * entry per image, then each image's bytes. GetSizes picks the pixel sizes to render. Save expects
 * the images in ascending order with the largest last, because the last width decides which
 * entries are stored as PNG and which as 32-bit BMP. The stream must be seekable, since image data
 * is written after all entries by seeking to precomputed offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace Elrevo.ViewModels.Assets.Icons.Export;

/// <summary>
/// Exports icons as .ico container.
/// </summary>
public class IcoExporter
{
    private readonly record struct ImageData(byte[] Data, uint Offset);

    private const int MaxSize = 256; // Use the `0` value to represent `256`.

    /// <summary>
    /// Use 16, 32, 48, 64 and 128 px sizes.
    /// Based on the https://msdn.microsoft.com/en-us/library/windows/desktop/dn742485(v=vs.85).aspx
    /// and https://msdn.microsoft.com/en-us/library/windows/apps/hh965372#icons
    /// </summary>
    private static readonly int[] DefaultIconSize = new[] { 16, 32, 48, 64, 128 };

    public static IEnumerable<int> GetSizes(int maxSize)
    {
        // Clamped to 256, the largest size an ICO entry can describe. GetSizes(500) gives 16, 32,
        // 48, 64, 128, 256. GetSizes(64) gives 16, 32, 48, 64, because Distinct drops the appended
        // duplicate. GetSizes(100) gives 16 to 64 and then 100.
        maxSize = Math.Min(MaxSize, maxSize);

        return DefaultIconSize
            .Where(p => p <= maxSize)
            .Append(maxSize)
            .Distinct();
    }

    public static void Save(SKImage[] images, Stream stream)
    {
        var imagesData = new List<ImageData>();
        var writer = new BinaryWriter(stream);

        // ICONDIR
        writer.Write((ushort)0);        // reserved, must be 0
        writer.Write((ushort)1);        // type, ICO == 1
        writer.Write((ushort)images.Length); // number of entries

        // If the largest image is a default size, no width reaches 256 and every entry is BMP.
        // Otherwise only the largest image, for example 100 or 256, is written as PNG.
        var bigIcon = DefaultIconSize.Contains(images[^1].Width)
            ? MaxSize
            : images[^1].Width;

        // Body.
        var offset = 0u;
        for (uint i = 0; i < images.Length; i++)
        {
            var image = images[i];

            // ICONDIRENTRY
            writer.Write((byte)image.Width);   // width, 16, 32, 48, or 64
            writer.Write((byte)image.Height);  // height, 16, 32, 48, or 64
            writer.Write((byte)0);              // palette, should be 0
            writer.Write((byte)0);              // reserved, should be 0
            writer.Write((ushort)1);            // color planes, should be 1
            writer.Write((ushort)32);           // bit per pixel
            var buffer = image.Width >= bigIcon ?
                CreatePngImageBuffer(image) :
                CreateBmpImageBuffer(image);

            // Data starts after the header and all entries, and each image follows the previous
            // buffer. With five images the first one starts at 6 + 80 = 86.
            var imageOffset = 6u + 16 * (uint)images.Length + offset;
            imagesData.Add(new ImageData(buffer, imageOffset));

            writer.Write((uint)buffer.Length); // image size
            writer.Write(imageOffset);         // image offset

            offset += (uint)buffer.Length;
        }

        foreach (var imageData in imagesData)
        {
            writer.Seek((int)imageData.Offset, SeekOrigin.Begin);
            writer.Write(imageData.Data);
        }

        stream.Seek(0, SeekOrigin.Begin);
    }

    private static byte[] CreatePngImageBuffer(SKImage image)
    {
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
    
    /// <summary>
    /// Builds the BMP form stored inside ICO: a 40-byte BITMAPINFOHEADER with doubled height,
    /// bottom-up 32-bit colour rows, then a 1-bit AND mask. Only the width is read, so the image is
    /// treated as square.
    /// </summary>
    private static byte[] CreateBmpImageBuffer(SKImage image)
    {
        using var bitmap = SKBitmap.FromImage(image);
        using var ms = new MemoryStream();
        using var writer = new BinaryWriter(ms, System.Text.Encoding.UTF8, leaveOpen: true);

        int w = bitmap.Width;
        int andBytes = w * w;
        int z = w / 8; // scan line size of mask
        // Each mask row is w/8 bytes padded up to a multiple of 4. For w = 16 that is 2 bytes
        // rounded up to 4, and for w = 48 it is 6 bytes rounded up to 8.
        if (z % 4 != 0) { //DWORD boundary
            z += (4 - z % 4); // round up to 4 byte boundary
        } 
        writer.Write(40);        // biSize 40 (8)
        writer.Write(w);         // biWidth 32 (12)
        writer.Write(w * 2);     // biHeight 64 (16)
        writer.Write((short)1);  // biPlanes = 1 (18)
        writer.Write((short)32); // biBitCount = 32 (20)
        writer.Write(0);         // biCompression = BI_RGB = 0 (24)
        writer.Write(andBytes * 4 + z * w); // biSizeImage 512=16*16*(32/8) (28)
        writer.Write(new byte[16]); // biXPelsPerMeter, biYPelsPerMeter, biClrUsed, biClrImportant 0

        for (int y = w - 1; y >= 0; y--)
        {
            for (int x = 0; x < w; x++)
            {
                var pixelColor = bitmap.GetPixel(x, y);
                uint color = (uint)pixelColor;
                // The colour is an ARGB uint, and the little-endian write stores it as B, G, R, A
                // bytes. Fully transparent pixels are written as all zeros.
                if (color >> 24 != 0)
                {
                    writer.Write(color);
                }
                else
                {
                    writer.Write(0u);
                }
            }
        }

        for (int y = w - 1; y >= 0; y--)
        {
            for (int x = 0; x < w / 8; x++)
            {
                byte b = 0;
                for (int i = 0; i < 8; i++)
                {
                    // A mask bit is set for each pixel whose alpha is below 128, filling the byte
                    // from the most significant bit first.
                    if (((uint)bitmap.GetPixel(x * 8 + i, y) >> 24) < 128)
                        b |= (byte)(1 << (7 - i));
                }
                writer.Write(b);
            }
            for (int j = 0; j < (4 - w / 8 % 4) % 4; j++)
            {
                writer.Write((byte)0);
            }
        }
        return ms.ToArray();
    }
}
