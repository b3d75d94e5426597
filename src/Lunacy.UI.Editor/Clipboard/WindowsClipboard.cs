using System.Runtime.InteropServices;
using Avalonia.Media.Imaging;
using SkiaSharp;

namespace Lunacy.Clipboard.Windows;

/// <summary>
/// Turns the clipboard's device-independent bitmap, as a BMP file, into an image of one toolkit.
/// </summary>
public abstract class ClipboardHandleBase<TImage>
{
    public abstract TImage FromBmp(byte[] bmp);
}

/// <summary>The clipboard's bitmap as an Avalonia bitmap.</summary>
public sealed class ClipboardHandleAvalonia : ClipboardHandleBase<Bitmap>
{
    public override Bitmap FromBmp(byte[] bmp) => new(new MemoryStream(bmp));
}

/// <summary>
/// Reads the Windows clipboard's bitmap (CF_DIBV5, else CF_DIB) through the Win32 clipboard, which
/// Avalonia's data transfer does not expose. Null when the clipboard holds no bitmap or cannot be opened.
/// </summary>
public static class ClipboardStaticBase<THandle, TImage> where THandle : ClipboardHandleBase<TImage>, new()
{
    public static Task<TImage?> GetImageAsync() => Task.Run(() =>
    {
        var dib = WindowsClipboard.Read(WindowsClipboard.CF_DIBV5) ?? WindowsClipboard.Read(WindowsClipboard.CF_DIB);
        return dib is null ? default : new THandle().FromBmp(WindowsClipboard.DibToBmp(dib));
    });
}

/// <summary>Puts an image on the Windows clipboard as a bitmap (CF_DIB) and as PNG.</summary>
public static class WindowsBitmapSupport
{
    public static Task SetBitmapToClipboard(byte[] png) => Task.Run(() =>
    {
        using var bitmap = SKBitmap.Decode(png);
        if (bitmap is null)
            return;
        WindowsClipboard.Write((WindowsClipboard.CF_DIB, WindowsClipboard.ToDib(bitmap)),
            (WindowsClipboard.RegisterClipboardFormat("PNG"), png));
    });
}

internal static class WindowsClipboard
{
    public const uint CF_DIB = 8;
    public const uint CF_DIBV5 = 17;
    private const uint GMEM_MOVEABLE = 2;

    /// <summary>The data of a clipboard format, or null.</summary>
    public static byte[]? Read(uint format)
    {
        if (!Open())
            return null;
        try
        {
            var handle = GetClipboardData(format);
            if (handle == IntPtr.Zero)
                return null;
            var pointer = GlobalLock(handle);
            try
            {
                var data = new byte[(int)GlobalSize(handle)];
                Marshal.Copy(pointer, data, 0, data.Length);
                return data;
            }
            finally
            {
                GlobalUnlock(handle);
            }
        }
        finally
        {
            CloseClipboard();
        }
    }

    /// <summary>Replaces the clipboard's content with the given formats.</summary>
    public static void Write(params (uint Format, byte[] Data)[] items)
    {
        if (!Open())
            return;
        try
        {
            EmptyClipboard();
            foreach (var (format, data) in items)
            {
                var handle = GlobalAlloc(GMEM_MOVEABLE, (UIntPtr)data.Length);
                Marshal.Copy(data, 0, GlobalLock(handle), data.Length);
                GlobalUnlock(handle);
                // The clipboard owns the memory once it is set.
                if (SetClipboardData(format, handle) == IntPtr.Zero)
                    GlobalFree(handle);
            }
        }
        finally
        {
            CloseClipboard();
        }
    }

    /// <summary>A BMP file: the DIB behind a file header that says where its pixels start.</summary>
    public static byte[] DibToBmp(byte[] dib)
    {
        var headerSize = BitConverter.ToInt32(dib, 0);
        var bitCount = BitConverter.ToInt16(dib, 14);
        var compression = BitConverter.ToInt32(dib, 16);
        var colors = BitConverter.ToInt32(dib, 32);
        if (colors == 0 && bitCount <= 8)
            colors = 1 << bitCount;
        // BI_BITFIELDS after a plain info header: three colour masks follow it.
        var masks = compression == 3 && headerSize == 40 ? 12 : 0;
        var bmp = new byte[14 + dib.Length];
        bmp[0] = (byte)'B';
        bmp[1] = (byte)'M';
        BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
        BitConverter.GetBytes(14 + headerSize + masks + colors * 4).CopyTo(bmp, 10);
        dib.CopyTo(bmp, 14);
        return bmp;
    }

    /// <summary>A 32-bit bottom-up DIB (BITMAPINFOHEADER, BI_RGB) of the bitmap.</summary>
    public static byte[] ToDib(SKBitmap bitmap)
    {
        using var bgra = bitmap.Copy(SKColorType.Bgra8888);
        int width = bgra.Width, height = bgra.Height, stride = width * 4;
        var dib = new byte[40 + stride * height];
        BitConverter.GetBytes(40).CopyTo(dib, 0);
        BitConverter.GetBytes(width).CopyTo(dib, 4);
        BitConverter.GetBytes(height).CopyTo(dib, 8);
        BitConverter.GetBytes((short)1).CopyTo(dib, 12);
        BitConverter.GetBytes((short)32).CopyTo(dib, 14);
        BitConverter.GetBytes(stride * height).CopyTo(dib, 20);
        var pixels = bgra.Bytes;
        for (var y = 0; y < height; y++)
            Array.Copy(pixels, y * bgra.RowBytes, dib, 40 + (height - 1 - y) * stride, stride);
        return dib;
    }

    /// <summary>Opens the clipboard, trying again for a moment while another program holds it.</summary>
    private static bool Open()
    {
        for (var i = 0; i < 10; i++)
        {
            if (OpenClipboard(IntPtr.Zero))
                return true;
            Thread.Sleep(20);
        }

        return false;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool OpenClipboard(IntPtr owner);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseClipboard();

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool EmptyClipboard();

    [DllImport("user32.dll")]
    private static extern IntPtr GetClipboardData(uint format);

    [DllImport("user32.dll")]
    private static extern IntPtr SetClipboardData(uint format, IntPtr memory);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern uint RegisterClipboardFormat(string name);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalAlloc(uint flags, UIntPtr bytes);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalFree(IntPtr memory);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GlobalLock(IntPtr memory);

    [DllImport("kernel32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalUnlock(IntPtr memory);

    [DllImport("kernel32.dll")]
    private static extern UIntPtr GlobalSize(IntPtr memory);
}
