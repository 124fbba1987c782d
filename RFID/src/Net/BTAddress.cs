using System;

namespace RFID.Net
{
	/// <summary>
	/// A Bluetooth device address, held as the 8-byte little-endian BT_ADDR.
	/// </summary>
	internal class BTAddress
	{
		private byte[] _address = new byte[8];

		/// <summary>
		/// Takes the BT_ADDR bytes, lowest byte first, such as BitConverter.GetBytes of the stored long.
		/// </summary>
		public BTAddress(byte[] address)
		{
			Array.Copy(address, _address, Math.Min(address.Length, _address.Length));
		}

		/// <summary>
		/// The address as the number stored in the registry.
		/// </summary>
		public long ToInt64()
		{
			return BitConverter.ToInt64(_address, 0);
		}

		public byte[] ToByteArray()
		{
			return (byte[])_address.Clone();
		}
	}
}
