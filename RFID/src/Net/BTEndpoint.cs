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
			Write(socketAddress, AddressOffset, _address.ToByteArray());
			Write(socketAddress, ServiceOffset, _service.ToByteArray());
			return socketAddress;
		}

		public override EndPoint Create(SocketAddress socketAddress)
		{
			return new BTEndpoint(new BTAddress(Read(socketAddress, AddressOffset, 8)), new Guid(Read(socketAddress, ServiceOffset, 16)));
		}

		private static void Write(SocketAddress socketAddress, int offset, byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
				socketAddress[offset + i] = data[i];
		}

		private static byte[] Read(SocketAddress socketAddress, int offset, int count)
		{
			byte[] data = new byte[count];
			for (int i = 0; i < count; i++)
				data[i] = socketAddress[offset + i];
			return data;
		}
	}
}
