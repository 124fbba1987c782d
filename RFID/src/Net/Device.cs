namespace RFID.Net
{
	/// <summary>
	/// A Bluetooth device found by discovery or stored in the registry.
	/// </summary>
	internal class Device
	{
		private BTAddress _address;
		private string _deviceName;

		public Device(BTAddress address, string deviceName)
		{
			_address = address;
			_deviceName = deviceName;
		}

		public BTAddress Address
		{
			get
			{
				return _address;
			}
		}

		public string DeviceName
		{
			get
			{
				return _deviceName;
			}
		}
	}
}
