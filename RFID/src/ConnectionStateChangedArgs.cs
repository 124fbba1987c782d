/*
 * Immutable event data carrying one RFIDModule.ModuleConnectionState value, which is fixed in the
 * constructor and read back through ConnectionState.
 */
namespace RFID
{
	/// <summary>
	/// Description of RFIDModuleConnectionState.
	/// </summary>
	public class ConnectionStateChangedArgs
	{
		private RFIDModule.ModuleConnectionState _connectionState;
		public ConnectionStateChangedArgs(RFIDModule.ModuleConnectionState connectionState)
		{
			_connectionState = connectionState;
		}

		public RFIDModule.ModuleConnectionState ConnectionState
		{
			get
			{
				return _connectionState;
			}
		}
	}
}
