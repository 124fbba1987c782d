using System;
using System.Runtime.InteropServices;

namespace RFID
{
    /// <summary>
    /// Small helpers shared by the library's classes.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// Formats bytes for the log, such as "02 FF 01 09".
        /// </summary>
        internal static string ConvertByteToHexString(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", " ");
        }

        /// <summary>
        /// The native error code of the last P/Invoke made with SetLastError.
        /// </summary>
        internal static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }
    }
}
