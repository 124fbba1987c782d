namespace RFID
{
	/// <summary>
	/// Tells whether a frame was written to the module.
	/// </summary>
	public class DataSendEventArgs
	{
		private bool _sendSuccesfull;

		public DataSendEventArgs(bool sendSuccesfull)
		{
			_sendSuccesfull = sendSuccesfull;
		}

		public bool SendSuccesfull
		{
			get
			{
				return _sendSuccesfull;
			}
		}
	}
}
