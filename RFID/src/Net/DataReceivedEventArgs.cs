namespace RFID.Net
{
	/// <summary>
	/// Carries the bytes of one read of the link.
	/// </summary>
	internal class DataReceivedEventArgs
	{
		private byte[] _receivedData;

		public DataReceivedEventArgs(byte[] receivedData)
		{
			_receivedData = receivedData;
		}

		public byte[] ReceivedData
		{
			get
			{
				return _receivedData;
			}
		}

		public int DataSize
		{
			get
			{
				return _receivedData.Length;
			}
		}
	}
}
