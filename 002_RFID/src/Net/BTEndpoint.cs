using System;
using System.Net;
using System.Net.Sockets;

namespace RFID.Net
{
	/// <summary>
	/// A Bluetooth endpoint: a device address and the service to connect to, serialized as the
	/// Windows CE SOCKADDR_BTH (40 bytes: family at 0, BT_ADDR at 8, service GUID at 16, port at 32).
	/// </summary>
	internal class BTEndpoint : EndPoint
	{
		private const int SockAddrBthSize = 40;
		private const int AddressOffset = 8;
		private const int ServiceOffset = 16;

		private BTAddress _address;
		private Guid _service;

		public BTEndpoint(BTAddress address, Guid service)
		{
			_address = address;
			_service = service;
		}

		public BTAddress Address
		{
			get
			{
				return _address;
			}
		}

		public override AddressFamily AddressFamily
		{
			get
			{
				return Client.Bluetooth;
			}
		}

		/// <summary>
		/// The port stays 0, so the stack finds the service's channel by its GUID.
		/// </summary>
		public override SocketAddress Serialize()
		{
			SocketAddress socketAddress = new SocketAddress(Client.Bluetooth, SockAddrBthSize);
			byte[] address = _address.ToByteArray();
			for (int i = 0; i < address.Length; i++)
				socketAddress[AddressOffset + i] = address[i];
			byte[] service = _service.ToByteArray();
			for (int i = 0; i < service.Length; i++)
				socketAddress[ServiceOffset + i] = service[i];
			return socketAddress;
		}

		public override EndPoint Create(SocketAddress socketAddress)
		{
			byte[] address = new byte[8];
			for (int i = 0; i < address.Length; i++)
				address[i] = socketAddress[AddressOffset + i];
			byte[] service = new byte[16];
			for (int i = 0; i < service.Length; i++)
				service[i] = socketAddress[ServiceOffset + i];
			return new BTEndpoint(new BTAddress(address), new Guid(service));
		}
	}
}
