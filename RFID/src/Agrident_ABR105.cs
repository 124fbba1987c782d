namespace RFID
{
    /// <summary>
    /// Agrident_ABR105 builds the frame of each command that RFIDModule sends to the reader module:
    /// STX, broadcast address, length of command and parameters, command, parameters, CRC, ETX.
    /// </summary>
    internal class Agrident_ABR105
    {
        #region Commands
        /// <summary>
        /// Frame that reads one register of the module.
        /// </summary>
        internal byte[] GetConfig(ModuleConstants.Registers register)
        {
            return BuildFrame(ModuleConstants.Commands.GetConfig, (byte)register);
        }

        /// <summary>
        /// Frame that writes one register of the module.
        /// </summary>
        internal byte[] SetConfig(ModuleConstants.Registers register, byte value)
        {
            return BuildFrame(ModuleConstants.Commands.SetConfig, (byte)register, value);
        }

        internal byte[] GetSingleID()
        {
            return BuildFrame(ModuleConstants.Commands.GetSingleID);
        }

        internal byte[] GetLastID()
        {
            return BuildFrame(ModuleConstants.Commands.GetLastID);
        }

        internal byte[] GetVersion()
        {
            return BuildFrame(ModuleConstants.Commands.GetVersion);
        }

        internal byte[] ResetAll()
        {
            return BuildFrame(ModuleConstants.Commands.Reset);
        }

        internal byte[] GetSerialNumber()
        {
            return BuildFrame(ModuleConstants.Commands.GetSerialNumber);
        }

        internal byte[] SaveConfig()
        {
            return BuildFrame(ModuleConstants.Commands.SaveConfig);
        }
        #endregion

        #region Private Methods
        private static byte[] BuildFrame(ModuleConstants.Commands command, params byte[] parameters)
        {
            byte[] frame = new byte[parameters.Length + 6];
            frame[0] = (byte)ModuleConstants.MessageBytes.StartOfMessage;
            frame[1] = (byte)ModuleConstants.MessageBytes.BroadcastAddress;
            frame[2] = (byte)(parameters.Length + 1);
            frame[3] = (byte)command;
            parameters.CopyTo(frame, 4);
            frame[frame.Length - 1] = (byte)ModuleConstants.MessageBytes.EndOfMessage;
            // The CRC covers every byte before it; CalculateCrc shifts the bytes it reads, so it
            // gets a copy.
            frame[frame.Length - 2] = ReceivedMessage.CalculateCrc((byte[])frame.Clone());
            return frame;
        }
        #endregion
    }
}
