/*
 * Carries the message and the last native error code of an exception that ended Client's receive
 * thread; this is what ReceiveThreadExceptionsEvent subscribers receive.
 */
namespace RFID
{
	/// <summary>
	/// Description of ReceiveThreadExceptionsEventargs.
	/// </summary>
	public class ReceiveThreadExceptionsEventargs
	{
		private string _errorMessage;
		private int _errorcode;
		
		public ReceiveThreadExceptionsEventargs(string errorMessage, int errorCode)
		{
			_errorMessage = errorMessage;
			_errorcode = errorCode;
		}
		
		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
		}
		
		public int ErrorCode
		{
			get
			{
				return _errorcode;
			}
		}
	}
}
