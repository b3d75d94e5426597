/*
 * Builds a Windows .ico file from image files. AddImage decodes each file and keeps its first
 * frame, and Save writes the ICO header, one 16-byte directory entry per image, then each image's
 * data. Images with a Width of 256 or more are stored as PNG, and smaller ones as a 32-bit bitmap
 * followed by an AND mask. Images must be added before Save, and their order is kept in both the
 * directory and the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Velvotro.Exporters
{
    public sealed class IcoEncoder
    {
        #region Fields

        /// <summary>
        /// Frames are kept in insertion order; Save walks the list twice and relies on that order
        /// staying the same.
        /// </summary>
        private readonly List<BitmapSource> _Images = new List<BitmapSource>();

        #endregion

        #region Constructors

        public IcoEncoder()
        {

        }

        #endregion

        #region Public methods

        public void AddImage(string fileName)
        {
            // Only the first frame is kept; a file with no frames adds nothing.
            var bitmap = BitmapDecoder.Create(new Uri(fileName), BitmapCreateOptions.None, BitmapCacheOption.None);

            if (bitmap.Frames.Count > 0)
            {
                var frame = bitmap.Frames[0];
                _Images.Add(frame);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Encodes one image as the payload of an ICO entry, either PNG bytes or a headered bitmap
        /// with its mask.
        /// </summary>
        private static byte[] GetImageData(BitmapSource image)
        {
            byte[] data;

            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);

                if (image.Width >= 256)
                {
                    // If the image is 256x256 then the ICO image has to be PNG.
                    // (Yes, even though the specification does not mention PNG at all.)

                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(stream);
                }
                else
                {
                    // Height is taken equal to width, so images are treated as square; a 32-pixel
                    // image gives a stride of 128 and 4096 pixel bytes.
                    int width = image.PixelWidth;
                    int height = width;
                    int stride = width * 4;
                    int pixelSize = stride * height;

                    // Compute AND bitmap stride (width inverted with 32bpp alignment).

                    int maskStride = width / 8;

                    if (maskStride % 4 != 0)
                    {
                        maskStride += 3 - (maskStride % 4);
                    }

                    writer.Write(40); // Size of this header (40 bytes)
                    writer.Write(width);
                    // Height is written as twice the width because an ICO bitmap header counts the
                    // color rows and the AND mask rows together.
                    writer.Write(width * 2);

                    writer.Write((short)1); // one plane
                    writer.Write((short)32); // 32bpp

                    writer.Write((int)0); // No compression
                    // The image size is the pixel bytes plus the mask rows; for width 32 that is
                    // 4096 + 4 * 32 = 4224.
                    writer.Write(pixelSize + maskStride * height);

                    //
                    // The values below are all unspecified or
                    // otherwise unneeded.
                    //

                    writer.Write((int)0);
                    writer.Write((int)0);
                    writer.Write((int)0);
                    writer.Write((int)0);

                    var pixels = new uint[width * height];
                    // CopyPixels with a 4-byte-per-pixel stride fills one uint per pixel, so the
                    // source is expected to have 32 bits per pixel.
                    image.CopyPixels(pixels, width * 4, 0);

                    // Write in inverse order;

                    for (int y = height - 1; y >= 0; --y)
                    {
                        for (int x = 0; x < width; ++x)
                        {
                            // b8 g8 r8 a8

                            var pixel = pixels[y * width + x];

                            // Pixels with zero alpha are written as all zeros, which drops their
                            // color.
                            if ((pixel >> 24) == 0)
                            {
                                writer.Write((uint)0);
                            }
                            else
                            {
                                writer.Write(pixel);
                            }
                        }
                    }

                    // Write out AND mask

                    for (int y = height - 1; y >= 0; --y)
                    {
                        for (int x = 0; x < width / 8; ++x)
                        {
                            var b = (byte)0;

                            for (int i = 0; i < 8; ++i)
                            {
                                var pixel = pixels[y * width + x * 8 + i];

                                // A mask bit is set, most significant bit first, for each pixel
                                // whose alpha is below 128, marking that pixel transparent.
                                if ((pixel >> 24) < 128)
                                {
                                    b |= (byte)((1 << (7 - i)) & 0xFF);
                                }
                            }

                            writer.Write(b);
                        }

                        // Pads each mask row to a multiple of four bytes; for width 16 a row has 2
                        // mask bytes and 2 zero bytes.
                        for (int i = 0; i < (4 - (width / 8) % 4) % 4; i++)
                        {
                            writer.Write((byte)0);
                        }
                    }
                }

                data = stream.ToArray();
            }

            return data;
        }

        #endregion

        #region Methods

        public void Save(string fileName)
        {
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));

            using (var stream = File.OpenWrite(fileName))
            {
                Save(stream);
            }
        }

        public void Save(Stream stream)
        {
            // Image data begins after the 6-byte header and 16 bytes per directory entry; with
            // three images the first image starts at offset 54.
            var dataOffset = (_Images.Count * 16) + 6;
            
            var writer = new BinaryWriter(stream);
            var imageData = new Dictionary<int, byte[]>();

            #region Writing Header

            // Writes reserved 0, type 1 for an icon, then the image count.
            writer.Write((ushort)0);
            writer.Write((ushort)1);
            writer.Write((ushort)_Images.Count);

            #endregion

            #region Writing data description

            foreach (var i in _Images)
            {
                var data = GetImageData(i);

                // Payloads are keyed by pixel width, so two images of the same width make Add
                // throw.
                imageData.Add(i.PixelWidth, data);

                // Width and height are stored in one byte each; 256 wraps to 0, which ICO readers
                // take to mean 256.
                writer.Write((byte)i.PixelWidth);
                writer.Write((byte)i.PixelHeight);

                writer.Write((byte)0); // No pallete
                writer.Write((byte)0); // must be 0

                writer.Write((ushort)1); // Color planes
                writer.Write((ushort)32); // Bits per pixels

                writer.Write((int)data.Length);
                writer.Write((int)dataOffset);

                // Each entry's offset follows the previous payload, which matches the order the
                // payloads are written below.
                dataOffset += data.Length;
            }

            #endregion

            #region Writing actual data

            foreach (var i in _Images.Select(img => imageData[img.PixelWidth]))
            {
                writer.Write(i);
            }

            #endregion
        }

        #endregion
    }
}
