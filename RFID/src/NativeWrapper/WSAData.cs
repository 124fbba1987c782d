using System.Runtime.InteropServices;

namespace NativeWrapper
{
    /// <summary>
    /// The WSADATA structure that WSAStartup fills: 400 bytes on 32-bit Windows CE. Only the
    /// version words are named; the description, status and vendor fields follow them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 400)]
    struct WSAData
    {
        public short wVersion;
        public short wHighVersion;
    }
}
