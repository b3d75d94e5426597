/*
 * Copies a SecureString into an ordinary managed string through an unmanaged Unicode buffer, which
 * the finally block zeroes and frees even if the copy throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Velvotro.Common
{
    public static class SecureStringExtensions
    {
        public static string SecureStringToString(this SecureString value)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
    }
}
