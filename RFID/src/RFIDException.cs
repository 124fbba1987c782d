/*
 * Exception type that Client throws for Bluetooth, registry and native call failures; it carries
 * only a message.
 */
using System;
using System.Security.Permissions;

namespace RFID
{
	public class RFIDException : Exception
	{
        public RFIDException() : base() { }
        public RFIDException(string exceptionString) : base(exceptionString) { }
	}
}
