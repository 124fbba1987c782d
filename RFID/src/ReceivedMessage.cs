using System;

namespace RFID
{
    /// <summary>
    /// Object used to configure information about the incoming message
    /// </summary>
    public class ReceivedMessage
    {
        /// <summary>
        /// Message types
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// No tag, general command, ask more info.
            /// </summary>
            None,

            /// <summary>
            /// Tag read, information set from a tag read
            /// </summary>
            Tag,

            /// <summary>
            /// Command received. Type in in command, more info probably needed.
            /// </summary>
            Command,
        }

        /// <summary>
        /// Commands
        /// </summary>
        public enum Commands
        {
            /// <summary>
            /// No command, more info required
            /// </summary>
            None,

            /// <summary>
            /// Get configuration
            /// </summary>
            GetConfig,

            /// <summary>
            /// Set configuration
            /// </summary>
            SetConfig,

            /// <summary>
            /// Last tag ID
            /// </summary>
            GetLastID,

            /// <summary>
            /// Single tag ID
            /// </summary>
            GetSingleID,

            /// <summary>
            /// Serial number
            /// </summary>
            GetSerialNumber,

            /// <summary>
            /// Version information
            /// </summary>
            GetVersion,

            /// <summary>
            /// Reset
            /// </summary>
            Reset,

            /// <summary>
            /// Save configuration
            /// </summary>
            SaveConfig,
        }

        #region Fields

        /// <summary>
        /// Propery to determine if message was acknowledged
        /// </summary>
        private bool ack;

        private Commands command;

        private Tag tag;

        private byte[] messageData;

        private MessageType messageType;

        private byte messageCrc;

        private bool crcOk;

        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public ReceivedMessage()
        {
        }

        /// <summary>
        /// Gets status of ack, true if Ack, otherwise false
        /// </summary>
        public bool Ack
        {
            get { return ack; }
        }

        /// <summary>
        /// Returns type of message
        /// </summary>
        public MessageType TypeOfMessage
        {
            get { return messageType; }
        }
        
        /// <summary>
        /// Returns type of command
        /// </summary>
        public Commands Command
        {
            get { return command; }
        }

        /// <summary>
        /// Returns message data read.
        /// </summary>
        public byte[] MessageData
        {
            get { return messageData; }
        }

        /// <summary>
        /// Get the tag, only if read.
        /// </summary>
        public Tag ReadTag
        {
            get { return tag; }
        }

        /// <summary>
        /// Returns if Crc was checked OK
        /// </summary>
        internal bool CrcOk
        {
            get { return crcOk; }
        }

        /// <summary>
        /// Private method to fill message based on data withheld in byte[] data strean
        /// </summary>
        /// <param name="data">byte[] buffer used to store received data</param>
        internal void FillMessage(byte[] data)
        {

            // CheckCrc shifts the bytes it reads in place, so it gets this copy and data stays
            // intact for Tag and messageData.
            byte[] copiedMessage = new byte[data.Length];
            Array.Copy(data, copiedMessage, data.Length);

            // Case tag read
            if (data[3] == (byte)ModuleConstants.MessageBytes.IDMessage)
            {


                // Deserialize byte array into tag data
                tag = new Tag(data);

                messageType = MessageType.Tag;

                // The checksum byte is second from the end; the last byte is the end marker.
                messageCrc = data[data.Length - 2];

                if (CheckCrc(copiedMessage, messageCrc))
                {
                    crcOk = true;
                }
                else
                {
                    crcOk = false;
                }

            }

            // Case command read a read
            else
            {
                messageType = MessageType.Command;

                // In a command reply the command code is at index 4.
                byte commandByte = data[4];

                switch (commandByte)
                {

                    #region GetConfig
                    case (byte)ModuleConstants.Commands.GetConfig:
                        command = Commands.GetConfig;
                        break;
                    #endregion

                    #region GetLastTagID
                    case (byte)ModuleConstants.Commands.GetLastID:
                        command = Commands.GetLastID;
                        break;
                    #endregion

                    #region GetSerialNumber
                    case (byte)ModuleConstants.Commands.GetSerialNumber:
                        command = Commands.GetSerialNumber;
                        break;
                    #endregion

                    #region GetSingleTagID
                    case (byte)ModuleConstants.Commands.GetSingleID:
                        command = Commands.GetSingleID;
                        break;
                    #endregion

                    #region GetVersion
                    case (byte)ModuleConstants.Commands.GetVersion:
                        command = Commands.GetVersion;
                        break;
                    #endregion

                    #region Reset
                    case (byte)ModuleConstants.Commands.Reset:
                        command = Commands.Reset;
                        break;
                    #endregion

                    #region SaveConfig
                    case (byte)ModuleConstants.Commands.SaveConfig:
                        command = Commands.SaveConfig;
                        break;
                    #endregion

                    #region SetConfig
                    case (byte)ModuleConstants.Commands.SetConfig:
                        command = Commands.SetConfig;
                        break;
                    #endregion

                    #region Error
                    // Error codes 35, 37, 38 and 39 leave command unchanged, so it keeps its
                    // previous value or None.
                    case 35:
                        break;
                    #endregion

                    #region FatalError
                    case 37:
                        break;
                    #endregion

                    #region ModuleNotReady
                    case 38:
                        break;
                    #endregion

                    #region CommandError
                    case 39:
                        break;
                    #endregion
                }
                // Data length is total minus 7; a 10-byte reply gives 3 data bytes copied from
                // index 5, right after the command code.
                int lengthOfArgument = data.Length - 3;
                int lengthOfData = lengthOfArgument - 4;

                // Code to determine how many bytes of data have been passed back.

                if (lengthOfData > 0)
                {
                    // store into data variable.
                    messageData = new byte[lengthOfData];
                    for (int i = 0; i < lengthOfData; i++)
                    {
                        messageData[i] = data[i + 5];
                    }
                }
                else
                {
                    messageData = null;
                }

                // Assign ack value, if ACK then Ack was transmitted.
                if (data[3] == (byte)ModuleConstants.MessageBytes.ack)
                {
                    ack = true;
                }
                else
                {
                    ack = false;
                }

                messageCrc = data[data.Length - 2];

                if (CheckCrc(copiedMessage, messageCrc))
                {
                    crcOk = true;
                }
                else
                {
                    crcOk = false;
                }

            }
        }

        /// <summary>
        /// Method to recalculate the CRC based on data received
        /// </summary>
        /// <param name="crcdata">data received - 2</param>
        /// <param name="messageCrc">crc in the message sent</param>
        /// <returns>true if all is well, false upon failure</returns>
        internal bool CheckCrc(byte[] crcdata, byte messageCrc)
        {
            byte crc = CalculateCrc(crcdata);

            if (crc == messageCrc)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to calculate the CRC of a message, the same for replies and commands
        /// </summary>
        /// <param name="crcdata">whole message; its last two bytes are left out</param>
        /// <returns>the CRC</returns>
        internal static byte CalculateCrc(byte[] crcdata)
        {
            byte crc = 0;

            // The last two bytes, checksum and end marker, are left out of the calculation.
            for (int i = 0; i < crcdata.Length - 2; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Bitwise CRC-8 processed least significant bit first; each input byte is
                    // shifted right once per bit.
                    if (((crc & 0x01) ^ (crcdata[i] & 0x01)) != 0)
                    {
                        crc ^= 0x70;
                        crc >>= 1;
                        crc |= 0x80;
                    }
                    else
                    {
                        crc >>= 1;
                        crc &= 0x7F;
                    }
                    // This shift changes the caller's array, which is why FillMessage passes a
                    // copy.
                    crcdata[i] >>= 1;
                }
            }

            return crc;
        }
    }
}
