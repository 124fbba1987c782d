/*
 * Immutable event data reporting whether opening the module connected, plus an error text; both
 * values are fixed by the constructor.
 */
namespace RFID
{
	/// <summary>
	/// Description of RFIDModuleOpenEventArgs.
	/// </summary>
	public class ModuleOpenEventArgs
	{
		private bool _connected;
		private string _connectionError;
		public ModuleOpenEventArgs(bool connected, string connectionError)
		{
			_connected = connected;
			_connectionError = connectionError;
		}
		
		public bool Connected
		{
			get
			{
				return _connected;
			}
		}
		
		public string ConnectionError
		{
			get
			{
				return _connectionError;
			}
		}
	}
}
