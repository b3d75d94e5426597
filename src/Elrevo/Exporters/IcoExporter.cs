/*
 * Builds a multi-resolution .ico file from one icon. A PNG is rendered for each entry in Sizes
 * through the base class converter, and then these PNGs are packed by a small ICO encoder. The
 * encoder keeps the first frame of each added PNG and writes the ICO header and directory. It
 * stores each image as PNG data at 256 pixels wide and above, or as a 32-bit bitmap with an AND
 * mask below that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Velvotro;
using Velvotro.Icons.Common.Model;
using Velvotro.Core.Enums;
using Lunacy.Logging;
using Microsoft.Win32;

namespace Elrevo.Exporters
{
    public class IcoExporter : BaseExporter
    {
        public override FormatType Type => FormatType.Ico;

        public override string FileExtension => ".ico";

        public override string MimeType => "image/x-icon";

        public override int Size { get; protected set; }

        public IcoExporter()
        {
        }

        /// <summary>
        /// Mirrors BaseExporter.Create: Size is the first entry, so sizes must not be empty.
        /// </summary>
        public IcoExporter(int[] sizes)
        {
            Size = sizes[0];
            Sizes = sizes;
        }

        /// <summary>
        /// Without a path, the user picks one in a save dialog, and cancelling returns false.
        /// </summary>
        public override bool ExportIcon(Icon icon, System.Windows.Media.Color color, string exportPath = null)
        {
            if (string.IsNullOrEmpty(exportPath))
            {
                var iconName = icon.Name.Replace(' ', '_');
                var saveFileDialog = new SaveFileDialog()
                {
                    FileName = "iconpack_" + iconName,
                    DefaultExt = ".ico",
                    Filter = "ICO files (.ico)|*.ico",
                };
                if (saveFileDialog.ShowDialog() == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;
            }

            // Derives a base name for the intermediate PNGs. For example, "C:\out\My
            // Icon_32px.ico" with Size 32 gives "My Icon", then "My_Icon". That yields
            // "C:\out\My_Icon_16.png" and "C:\out\My_Icon_32.png" for Sizes {16,32}.
            var fullFileName = exportPath.Split('\\').Last();
            var fileName = fullFileName;

            fileName = fileName.Replace($"_{Size}px.ico", "");
            fileName = fileName.Replace(".ico", "");
            fileName = fileName.Replace(" ", "_");

            string pngPath = exportPath.Replace(fullFileName, fileName);

            // Keys are PNG paths and values are pixel sizes. Duplicate sizes would throw here,
            // because they produce duplicate keys.
            Dictionary<string, int> output =
                Sizes.ToDictionary(s => $"{pngPath}_{s}.png", s => s);

            //generate files in parallel
            output.AsParallel().ToDictionary(f => f, f =>
                    ExportIcon(f.Key, "png", icon, color, f.Value, f.Value));


            //compress output to .ico
            return RunProcess(output.Keys.ToArray(), exportPath);
        }

        /// <summary>
        /// Adds the PNGs in Sizes order and writes the .ico, returning true once Save completes.
        /// </summary>
        private static bool RunProcess(string[] pngFiles, string icoFile)
        {
            var encoder = new IcoEncoder();
            foreach (var pngFile in pngFiles)
                encoder.AddImage(pngFile);
            encoder.Save(icoFile);
            return true;
        }
    }

    /// <summary>
    /// Encode multiple PNG images to an .ICO file.
    /// </summary>
    public sealed class IcoEncoder
    {
        /// <summary>
        /// Frames in the order they were added. This order decides the directory entry order in
        /// Save.
        /// </summary>
        private readonly List<BitmapSource> _Images = new List<BitmapSource>();

        /// <summary>
        /// Add PNG frame to image.
        /// </summary>
        /// <param name="fileName">Path of the file to add to image.</param>
        public void AddImage(string fileName)
        {
            // OnLoad reads the whole image during decoding, so the file is not held open
            // afterwards. Only the first frame of each file is kept.
            var decoder = BitmapDecoder.Create(
                new Uri(fileName),
                BitmapCreateOptions.None,
                BitmapCacheOption.OnLoad);

            if (decoder.Frames.Count > 0)
            {
                var frame = decoder.Frames[0];
                _Images.Add(frame);
            }
        }

        private static byte[] GetImageData(BitmapSource image)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                // Images 256 or more wide are stored as embedded PNG data, and smaller ones as a
                // headerless DIB. The DIB height is taken to equal the width, so frames are
                // expected to be square.
                if (image.Width >= 256)
                {
                    // Write the image as PNG.
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(stream);
                }
                else
                {
                    // Write the image as BMP.
                    int w = image.PixelWidth;
                    int h = w;

                    int stride = w * 4;
                    int pixelsSize = stride * h;

                    int maskStride = w / 8;
                    if (maskStride % 4 != 0)
                        maskStride += 3 - maskStride % 4;
                    int maskSize = maskStride * h;

                    // Write a BITMAPINFOHEADER structure.
                    writer.Write(40);
                    writer.Write(w);
                    // The height is doubled because the DIB holds the color rows followed by the
                    // AND mask rows, as ICO bitmaps expect.
                    writer.Write(h * 2);
                    writer.Write((short)1);
                    writer.Write((short)32);
                    writer.Write(0);
                    writer.Write(pixelsSize + maskSize);
                    // Zeroes the remaining four header fields: the two resolution fields and the
                    // two color table counts.
                    writer.Write(new byte[16]);

                    // Write the pixmap and mask from bottom to top.
                    // Icon will break if mask is not written 32bit aligned.
                    // Not sure if it's bug or undocumented requirement.
                    var pixels = new uint[w * h];
                    // Pixels are read as 32-bit values, so the top byte (pixel >> 24) is alpha in
                    // the BGRA layout. Rows are then written bottom-up, as DIBs store them.
                    image.CopyPixels(pixels, stride, 0);
                    for (int y = h - 1; y >= 0; --y)
                    {
                        for (int x = 0; x < w; ++x)
                        {
                            // mask bits  7  6  5  4  3  2  1  0: 0 or 1 = pixels opacity (0 = opaque | 1 = transparent)
                            var pixel = pixels[y * w + x];

                            // if pixel is fully transparent, write zero instead of its color data.
                            if (pixel >> 24 == 0)
                                writer.Write(0);
                            else
                                writer.Write(pixel);
                        }
                    }
                    // In the AND mask, one bit is set per pixel whose alpha is below 128, with the
                    // most significant bit holding the leftmost pixel of each group of eight.
                    for (int y = h - 1; y >= 0; --y)
                    {
                        for (int x = 0; x < w / 8; ++x)
                        {
                            byte b = 0;
                            for (int i = 0; i < 8; ++i)
                                if (pixels[y * w + x * 8 + i] >> 24 < 128)
                                    b |= (byte)(1 << (7 - i & 0x1f));
                            writer.Write(b);
                        }

                        // Pads each mask row to a multiple of 4 bytes. For example, width 16 gives
                        // 2 mask bytes plus 2 padding bytes, width 24 gives 3 plus 1, and width 32
                        // needs no padding.
                        for (int i = 0; i < (4 - (w / 8) % 4) % 4; i++) writer.Write((byte)0);
                    }
                }
                data = stream.ToArray();
            }
            return data;
        }

        /// <summary>
        /// Generate ICO file.
        /// </summary>
        /// <param name="fileName">Name of file to write to.</param>
        public void Save(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            // ReSharper disable once AssignNullToNotNullAttribute
            using (var stream = File.OpenWrite(fileName))
                Save(stream);
        }

        /// <summary>
        /// Generate ICO file.
        /// </summary>
        /// <param name="stream">
        /// Stream to write to (no need for buffering).
        /// </param>
        public void Save(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            var _Data = new Dictionary<int, byte[]>();
            // Image data begins after the 6-byte header and one 16-byte directory entry per image.
            // With three images, the first offset is 54.
            int offset = _Images.Count * 16 + 6;

            // Write ICO header.
            writer.Write((ushort)0);
            // Type 1 marks the file as an icon rather than a cursor.
            writer.Write((ushort)1);
            writer.Write((ushort)_Images.Count);

            // Write image headers and construct image data array.
            foreach (var image in _Images)
            {
                var data = GetImageData(image);
                // Keyed by pixel width, so two images of the same width throw here.
                _Data.Add(image.PixelWidth, data);

                // A width or height of 256 wraps to 0 in the byte cast, which ICO readers take to
                // mean 256.
                writer.Write((byte)image.PixelWidth);
                writer.Write((byte)image.PixelHeight);
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((ushort)1);
                writer.Write((ushort)32);
                writer.Write(data.Length);
                writer.Write(offset);

                // Offsets follow the add order while data is written below in ascending width, so
                // images are expected to be added smallest first for each offset to point at its
                // own data.
                offset += data.Length;
            }

            // Write image data.
            foreach (var data in _Data.OrderBy(i => i.Key).Select(i => i.Value))
                writer.Write(data);
        }
    }
}
