namespace RFID
{
	/// <summary>
	/// Carries one message received from the module, raw and decoded.
	/// </summary>
	public class DataEventArgs
	{
		private byte[] _rawData;
		private ReceivedMessage _message;

		public DataEventArgs(byte[] rawData, ReceivedMessage message)
		{
			_rawData = rawData;
			_message = message;
		}

		/// <summary>
		/// The message's bytes as they came from the module, STX to ETX.
		/// </summary>
		public byte[] RawData
		{
			get
			{
				return _rawData;
			}
		}

		/// <summary>
		/// The decoded message: a tag, or the reply to a command.
		/// </summary>
		public ReceivedMessage Message
		{
			get
			{
				return _message;
			}
		}
	}
}
