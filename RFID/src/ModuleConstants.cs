/*
 * Holds the byte values used to talk to the RFID base module as private constants: output formats,
 * operation modes, RF modes, register numbers, command codes and message framing bytes. Some of
 * them are exposed through internal enums so the rest of the assembly can use typed names. Each
 * enum member takes its value straight from a constant, so changing a constant changes the enum
 * member with it.
 */
namespace RFID
{
    /// <summary>
    /// ModuleConstants contains the constants used for communication with 
    /// RFID base module. 
    /// </summary>
	static class ModuleConstants
	{
        #region Output formats
        private const byte OUTPUT_FORMAT_ASCII = 1;
        private const byte OUTPUT_FORMAT_T_B_S = 2;
        private const byte OUTPUT_FORMAT_COMPACT_CODING = 3;
        private const byte OUTPUT_FORMAT_RAW = 6;
        private const byte OUTPUT_FORMAT_ASCII_SHORT = 7;
        private const byte OUTPUT_FORMAT_ASCII_SHORT_EX = 16;
        private const byte OUTPUT_FORMAT_SCP = 32;
        #endregion

        #region Operation modes
        /// <summary>
        /// Master is 0, so it is the value that default(DeviceOpModes) yields.
        /// </summary>
        private const byte OP_MODE_SLAVE_CONTINUOUS = 1;
        private const byte OP_MODE_SLAVE_REQUEST = 2;
        private const byte OP_MODE_MASTER = 0;
        #endregion

        #region RF modes
        /// <summary>
        /// FDX, HDX and H4002 are single bits (2, 4 and 8), and each combined constant is their OR;
        /// for example FDX_HDX 6 = 2 | 4 and ALL 14 = 2 | 4 | 8.
        /// </summary>
        private const byte RF_MODE_FDX = 2;
        private const byte RF_MODE_HDX = 4;
        private const byte RF_MODE_FDX_HDX = 6;
        private const byte RF_MODE_H4002 = 8;
        private const byte RF_MODE_FDX_H4002 = 10;
        private const byte RF_MODE_HDX_H4002 = 12;
        private const byte RF_MODE_ALL = 14;
        #endregion

        #region Registers
        /// <summary>
        /// The register numbers are 49 to 53 and become the values of the Registers enum.
        /// </summary>
        private const byte REGISTER_DELAY_TIME = 53;
        private const byte REGISTER_OUTPUT_FORMAT = 50;
        private const byte REGISTER_OPERATION_MODE = 49;
        private const byte REGISTER_RF_MODE = 51;
        private const byte REGISTER_TIME_OUT = 52;
        #endregion

        /// <summary>
        /// 255 lies outside the 49 to 53 range of the real register numbers.
        /// </summary>
        private const byte REGISTER_NONE = 255;

        #region Commands
        private const byte CONNECTION_RQ = 0x01;
        private const byte GET_AMPLITUDE = 0x83;
        private const byte GET_CONFIG = 0x29;
        private const byte GET_HDX_SAMPLE = 0x91;
        private const byte GET_LAST_ID = 0x24;
        private const byte GET_PHASE = 0x82;
        private const byte GET_RSSI = 0x85;
        private const byte GET_SINGLE_ID = 0x22;
        private const byte GET_SNR = 0x0A;
        private const byte GET_VERSION = 0x09;
        private const byte RESET_ALL = 0x18;
        private const byte RETRANSMIT_REQUEST = 0x30;
        private const byte SAVE_CONFIG = 0x2A;
        private const byte SET_CONFIG = 0x28;
        #endregion

        #region RFID Messages
        /// <summary>
        /// These are the framing bytes whose values MessageBytes reuses.
        /// </summary>
        private const byte STX = 0x02; // Start of message
        private const byte ETX = 0x03; // End of message
        private const byte ID_MESSAGE = 0x23; // ID message
        private const byte BROADCAST_ADDR = 0xFF; // Broadcast address
        #endregion

        private const byte DLE = 0x10; // Extend code

        #region Binary response
        private const byte ACK = 0x06; // Acknowledge
        private const byte NAK = 0x15; // Not acknowledge
        #endregion

        private const byte BUFFER_OFFSET = 4; // Size of reserved bytes at beginning of buffer
        private const byte SIZE_OF_GET_VERSION_MESSAGE = 0x0D; // Size of version message

        /// <summary>
        /// DeviceOpModes - operation modes
        /// </summary>
        internal enum DeviceOpModes
        {
            SlaveContinuous = OP_MODE_SLAVE_CONTINUOUS,
            SlaveRequest = OP_MODE_SLAVE_REQUEST,
            Master = OP_MODE_MASTER,
        }

        internal enum Registers
        {
            RegisterDelayTime = REGISTER_DELAY_TIME,
            RegisterOutPutFormat = REGISTER_OUTPUT_FORMAT,
            RegisterOperationMode = REGISTER_OPERATION_MODE,
            RegisterRFMode = REGISTER_RF_MODE,
            RegisterTimeOut = REGISTER_TIME_OUT,
            RegisterNone = REGISTER_NONE
        }

        /// <summary>
        /// The members are built with bitwise OR, so HDX_FDX equals RF_MODE_FDX_HDX (6) and
        /// FDX_HDX_H4002 equals RF_MODE_ALL (14). No member is 0, so default(RFModes) matches no
        /// mode.
        /// </summary>
        internal enum RFModes
        {
            HDX = RF_MODE_HDX,
            FDX = RF_MODE_FDX,
            H4002 = RF_MODE_H4002,
            HDX_FDX = RF_MODE_HDX | RF_MODE_FDX,
            HDX_H4002 = RF_MODE_HDX | RF_MODE_H4002,
            FDX_H4002 = RF_MODE_FDX | RF_MODE_H4002,
            FDX_HDX_H4002 = RF_MODE_HDX | RF_MODE_FDX | RF_MODE_H4002,
        }

        /// <summary>
        /// Each member's value is the command byte itself, so a member cast to byte gives the code
        /// to send.
        /// </summary>
        internal enum Commands
        {
            GetConfig = GET_CONFIG,
            SetConfig = SET_CONFIG,
            SaveConfig = SAVE_CONFIG,
            GetVersion = GET_VERSION,			// 0x09
            GetSerialNumber = GET_SNR,		// 0x0A
            GetSingleID = GET_SINGLE_ID,		// 0x22
            Reset = RESET_ALL,
            GetLastID = GET_LAST_ID,
        }

        /// <summary>
        /// The underlying type is byte, so every member casts to a byte directly. ID0 to ID15 run
        /// consecutively from 5 to 20, so IDn is 5 + n; for example ID12 is 17. IDOUT has the same
        /// value as EndOfMessage (3).
        /// </summary>
        internal enum MessageBytes : byte
        {
            Escape = DLE,				// DLE 0x10
            StartOfMessage = STX,		// STX 0x02
            EndOfMessage = ETX,			// ETX 0x03
            IDMessage = ID_MESSAGE,	// 0x23
            BroadcastAddress = BROADCAST_ADDR,//0xFF
            ID0 = 5,
            ID1 = 6,
            ID2 = 7,
            ID3 = 8,
            ID4 = 9,
            ID5 = 10,
            ID6 = 11,
            ID7 = 12,
            ID8 = 13,
            ID9 = 14,
            ID10 = 15,
            ID11 = 16,
            ID12 = 17,
            ID13 = 18,
            ID14 = 19,
            ID15 = 20,
            IDOUT = 3,
            ack = ACK,
            nak = NAK
        }
	}
}
