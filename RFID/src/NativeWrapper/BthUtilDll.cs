using System.Runtime.InteropServices;

namespace NativeWrapper
{
    /// <summary>
    /// The Bluetooth radio calls of BthUtil.dll.
    /// </summary>
    class BthUtilDll
    {
        #region Enumerations
        /// <summary>
        /// Modes of the Bluetooth radio.
        /// </summary>
        public enum BTH_RADIO_MODE
        {
            BTH_POWER_OFF = 0,
            BTH_CONNECTABLE = 1,
            BTH_DISCOVERABLE = 2
        }
        #endregion

        #region Native Methods

        /// <summary>
        /// Returns 0 on success; Client takes -1 as failure.
        /// </summary>
        [DllImport("BthUtil.dll", SetLastError = true)]
        public static extern int BthGetMode(ref BTH_RADIO_MODE dwMode);

        [DllImport("BthUtil.dll", SetLastError = true)]
        public static extern int BthSetMode(BTH_RADIO_MODE dwMode);

        #endregion
    }
}
