/*
 * Declares the Windows CE coredll.dll entry points this program calls for power management,
 * message queues, events and waits, along with the constants, structs and enums whose layouts and
 * values must match the native side. The types plug into the signatures: MsgQOptions feeds
 * CreateMsgQueue, whose handle goes to RequestPowerNotifications. The request handle that returns
 * goes to StopPowerNotifications. Wait values are compared with the wait results, and
 * SetPowerRequirement's handle goes to ReleasePowerRequirement. Several functions are declared
 * twice with different parameter types, so the argument types a caller passes pick the overload.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using RFID.PowerManagement;

namespace RFID
{
    /*
     * PowerManager.cs for a full featured power manager based in OpenNetCF
     */
    internal class CoreDll
    {

        #region Contants
        /// <summary>
        /// All 32 bits are set, so every notification type is requested; it fits the uint overload
        /// of RequestPowerNotifications, while the int overload would need an unchecked cast giving
        /// -1.
        /// </summary>
        public const uint POWER_NOTIFY_ALL = 0xFFFFFFFF;

        public const uint PBT_TRANSITION = 0x00000001;

        public const uint PBT_RESUME = 0x00000002;
        /// <summary>
        /// Passed as the int timeout to WaitForSingleObject, WaitForMultipleObjects or
        /// ReadMsgQueue, it means wait with no time limit.
        /// </summary>
        public const int INFINITE = -1;
        public const int MSQQUEUE_NOPRECOMMIT = 0x00000001;
        #endregion

        #region P/Invokes
        /*
         * Here are the list of P/Invokes for the whole class CoreDll.  
         */

        /*
         * Resets the system idle timer, keeping the device from going into sleep mode.
         */
        [DllImport("coredll.dll")]
        public static extern void SystemIdleTimerReset();


        /// <summary>
        /// Two overloads differ only in the flags type; a uint argument such as POWER_NOTIFY_ALL
        /// binds here, and an int argument binds to the later one.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, uint flags);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint SetDevicePower(string device, uint dwDeviceFlags, uint deviceState);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint GetDevicePower(string device, uint dwDeviceFlags, out uint deviceState);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint DevicePowerNotify(string device, uint deviceState, uint flags);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint SetSystemPowerState(IntPtr sState, uint stateFlags, uint options);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint GetSystemPowerState(StringBuilder buffer, uint length, out SystemPowerStates flags);

        /// <summary>
        /// Options go by ref so the native side reads the caller's struct in place; the returned
        /// handle is later closed with CloseMsgQueue.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateMsgQueue(string name, ref MsgQOptions options);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CloseMsgQueue(IntPtr hMsgQ);

        /// <summary>
        /// Declared without SetLastError, so Marshal.GetLastWin32Error is not reliable after a
        /// failed read; lpNumRead receives the byte count actually read into lpBuffer.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool ReadMsgQueue(IntPtr hMsgQ, Byte[] lpBuffer, uint cbBufSize, ref uint lpNumRead, int dwTimeout, ref uint pdwFlags);

        /// <summary>
        /// The uint result is meant to be compared against the Wait enum values.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, int wait);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool fWaitAll, int dwMilliseconds);

        [DllImport("coredll.dll")]
        public static extern IntPtr CreateEvent(int dwReserved1, bool bManualReset, bool bInitialState, string Name);

        [DllImport("coredll.dll")]
        public static extern int EventModify(IntPtr hEvent, EventModification modification);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int CloseHandle(IntPtr h);

        #endregion

        #region Structs
        /// <summary>
        /// Same five-field, 20-byte shape as MsgQOptions but with ReadAccess as a plain uint; no
        /// signature here takes this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MessageQueueOptions
        {
            public uint size;
            public uint flags;
            public uint MaxMessages;
            public uint MaxMessage;
            public uint ReadAccess;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MsgQOptions
        {
            public uint dwSize;
            public uint dwFlags;
            public uint dwMaxMessages;
            public uint cbMaxMessage;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL, keeping the struct at five 4-byte fields.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool bReadAccess;
        }

        /// <summary>
        /// Field order is the wire layout: seven 4-byte fields take 28 bytes, then five single
        /// bytes bring it to 33, so Marshal.SizeOf reports 36 after padding to 4-byte alignment.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PowerInfo
        {
            public MessageTypes Message;
            public SystemPowerStates flags;
            public uint length;
            public uint numLevels;

            public uint batteryLifeTime;
            public uint batteryFullLifeTime;
            public uint backupBatteryFullLifeTime;

            public ACLineStatus ACLineStatus;
            public BatteryFlags batteryFlags;
            public byte batteryLifePercent;
            public byte backupBatteryFlag;
            public byte backupBatteryLifePercent;
        }

        #endregion

        #region Enumerations
        public enum ACLineStatus : byte
        {
            Offline = 0x00,
            Online = 0x01,
            Unknown = 0xFF,
        }

        [Flags]
        public enum BatteryFlags : byte
        {
            High = 0x01,
            Low = 0x02,
            Critical = 0x04,
            Charging = 0x08,
            Reserved1 = 0x10,
            Reserved2 = 0x20,
            Reserved3 = 0x40,
            NoBattery = 0x80,
            /// <summary>
            /// Unknown covers every bit, so (flags &amp; Unknown) == Unknown holds only for 0xFF;
            /// for example, High|Charging is 0x09, which fails that test.
            /// </summary>
            Unknown = 0xFF,
        }

        /// <summary>
        /// Each named state shares its value with a D-alias, so FullOn and D0 are both 0 and a
        /// value cannot be turned back into one distinct name; PowerDeviceMaximum is one past the
        /// last real state.
        /// </summary>
        public enum DevicePowerStates : int
        {
            PwrDeviceUnspecified = -1,
            FullOn = (0),
            D0 = (0),
            LowOn = (1),
            D1 = (1),
            StandBy = (2),
            D2 = (2),
            Sleep = (3),
            D3 = (3),
            Off = (4),
            D4 = (4),
            PowerDeviceMaximum = (5)
        }

        public enum EventModification : int
        {
            EventPulse = 0x01,
            EventReset = 0x02,
            EventSet = 0x03
        }

        /// <summary>
        /// Transition and Resume reuse the PBT constants, so the flag values and constants cannot
        /// drift apart.
        /// </summary>
        [Flags]
        public enum MessageTypes : uint
        {
            Transition = CoreDll.PBT_TRANSITION,
            Resume = CoreDll.PBT_RESUME,
            Change = 0x00000004,
            Status = 0x00000008,
        }

        public enum PowerReqFlags : uint
        {
            POWER_NAME = 0x00000001,
            POWER_FORCE = 0x00001000,
        }

        public enum SystemPowerStates : uint
        {
            On = 0x00010000,
            Off = 0x00020000,
            Critical = 0x00040000,
            Boot = 0x00080000,
            Idle = 0x00100000,
            Suspend = 0x00200000,
            Reset = 0x00800000,
        }

        /// <summary>
        /// WaitForMultipleObjects returns int, so its -1 result must be cast to uint to equal
        /// Failed (0xFFFFFFFF).
        /// </summary>
        public enum Wait : uint
        {
            Object = 0x00000000,
            Abandoned = 0x00000080,
            Failed = 0xFFFFFFFF
        }

        #endregion


        #region Added P/Invokes from OpenNetCF PowerManagement

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int GetSystemPowerState(string psState, uint dwLength, out PowerManager.PowerState flags);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int SetSystemPowerState(string psState, PowerManager.PowerState flags, PowerManager.PowerOptions options);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr RequestPowerNotifications(IntPtr messageQueueHandle, int flags);

        /// <summary>
        /// Takes the handle returned by RequestPowerNotifications, not the message queue handle.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool StopPowerNotifications(IntPtr requestHandle);

        /// <summary>
        /// The returned handle identifies this requirement and is what ReleasePowerRequirement
        /// expects.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr SetPowerRequirement(string pvDevice, CEDevicePowerState DeviceState, uint DeviceFlags, string pvSystemState, uint StateFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int ReleasePowerRequirement(IntPtr powerRequirementHandle);

        #endregion

    }
}
