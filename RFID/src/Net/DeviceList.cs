using System.Collections.Generic;

namespace RFID.Net
{
	/// <summary>
	/// The devices that Client.Discover found.
	/// </summary>
	internal class DeviceList : List<Device>
	{
	}
}
