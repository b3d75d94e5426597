/*
 * Fits a WPF window's maximized bounds to the work area of the monitor it is on. Enable installs
 * WindowProc as a hook on the window's HwndSource. For the message it handles, WmGetMinMaxInfo
 * reads the MINMAXINFO structure that lParam points to, asks Win32Helper's MonitorFromWindow and
 * GetMonitorInfo for the monitor and work rectangles, and writes the changed structure back to the
 * same memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Elrevo.Utils
{
    internal class Win32Helper
    {
        #region Structures

        public struct POINT
        {
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }

            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// GetMonitorInfo needs cbSize set to the structure size, and this initializer sets it
            /// on every new instance.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct RECT
        {
            public static readonly RECT Empty = new RECT();

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public int left;
            public int top;
            public int right;
            public int bottom;

            /// <summary>
            /// Two RECTs are equal when all four edges match, through the == operator.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RECT))
                    return false;
                return this == (RECT)obj;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom;
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        /// <summary>
        /// The field order follows the native layout, because WmGetMinMaxInfo copies this structure
        /// to and from unmanaged memory.
        /// </summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        #endregion

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("User32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);
    }

    public class WindowMaximizingUtil
    {
        public static void Enable(IntPtr hwnd)
        {
            HwndSource hwndSource = HwndSource.FromHwnd(hwnd);
            // If the handle has no HwndSource, no hook is installed and nothing is reported.
            hwndSource?.AddHook(WindowProc);
        }

        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    // handled stays false, so the message still goes on to default processing,
                    // which then reads the values written back to lParam.
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }

        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            Win32Helper.MINMAXINFO mmi = (Win32Helper.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(Win32Helper.MINMAXINFO));
            IntPtr monitor = Win32Helper.MonitorFromWindow(hwnd, 0x0000002);

            // A zero handle means no monitor was found, and the structure is then written back
            // unchanged.
            if (monitor != IntPtr.Zero)
            {
                Win32Helper.MONITORINFO monitorInfo = new Win32Helper.MONITORINFO();
                Win32Helper.GetMonitorInfo(monitor, monitorInfo);
                Win32Helper.RECT rcWorkArea = monitorInfo.rcWork;
                Win32Helper.RECT rcMonitorArea = monitorInfo.rcMonitor;

                // Position is the work area's offset inside the monitor, and size is the work
                // area's extent. With a 40-pixel taskbar on the left of a 1920x1080 monitor, the
                // work area is 40,0,1920,1080, which gives position 40,0 and size 1880,1080.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }
    }
}
