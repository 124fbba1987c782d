/*
 * Declares the native Winsock and Bluetooth calls and constants used to find nearby Bluetooth
 * devices and open RFCOMM stream sockets. Under the Winsock contract, WSAStartup comes first and
 * WSACleanup last. A lookup is opened with WSALookupServiceBegin, read one result at a time with
 * WSALookupServiceNext until that call fails with WSA_E_NO_MORE, and then closed with
 * WSALookupServiceEnd. MAKEWORD builds the version word that WSAStartup expects.
 */
using System;
using System.Runtime.InteropServices;


namespace NativeWrapper
{
    class WS2Dll
    {
        #region Constants
        /// <summary>
        /// Constant for addressing family
        /// </summary>
        public const int NS_BTH = 16;

        /// <summary>
        /// Constants for control flags
        /// </summary>
        public const uint LUP_CONTAINERS = 0x00000002;
        /// <summary>
        /// These lookup flags are bit values, so they are ORed together into the dwControlFlags
        /// argument to ask for names, addresses and blobs in one lookup.
        /// </summary>
        public const uint LUP_RETURN_NAME = 0x00000010;
        public const uint LUP_RETURN_ADDR = 0x00000100;
        public const uint LUP_RETURN_BLOB = 0x00000200;

        /// <summary>
        /// Constants for Bluetooth sockets
        /// </summary>
        public const uint AF_BTH = 32;
        public const uint SOCK_STREAM = 1;
        public const uint BTHPROTO_RFCOMM = 3;

        /// <summary>
        /// The error with which WSALookupServiceNext ends a lookup that has no more results.
        /// </summary>
        public const int WSA_E_NO_MORE = 10110;

        #endregion


        #region Native Methods

        [DllImport("ws2.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WSAStartup(short wVersionRequested, IntPtr wsaData);

        [DllImport("ws2.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WSACleanup();

        [DllImport("ws2.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WSALookupServiceBegin(byte[] lpqsRestrictions, uint dwControlFlags,
                            out IntPtr lphLookup);

        [DllImport("ws2.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WSALookupServiceNext(IntPtr hLookup, uint dwControlFlags, 
                            ref int lpdwBufferLength, byte[] pResults);

        [DllImport("ws2.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WSAGetLastError();


        [DllImport("ws2.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WSALookupServiceEnd(IntPtr hLookup);

        /// <summary>
        /// This call fills szString with a remote device's name from its address bytes; pcRequired
        /// reports the buffer size the name needs.
        /// </summary>
        [DllImport("btdrt.dll")]
        public static extern int BthRemoteNameQuery(byte[] pba, int cBuffer, out int pcRequired, byte[] szString);

        #endregion

        #region Macro-like Methods

        public static short MAKEWORD(byte low, byte high)
        {
            // The shift binds tighter than the OR, so this is low | (high << 8); MAKEWORD(2, 2)
            // gives 2 | 512 = 514 (0x0202).
            return (short)(low | high << 8);
        }

        #endregion

    }
}
