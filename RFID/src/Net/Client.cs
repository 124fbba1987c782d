/*
 * Manages one Bluetooth RFCOMM client connection. It switches the radio through native calls,
 * finds nearby devices with a Winsock lookup, connects a stream socket, sends through asynchronous
 * writes and receives on a background thread that raises events. Connect must succeed first,
 * because GetNetworkStream, BeginReceive and BeginSend check Connected and throw
 * InvalidOperationException otherwise. The socket, its NetworkStream (stream_copy) and the
 * cleanedUp flag are shared by these methods: Dispose closes and clears both, and Connect uses the
 * flag to build a new socket. StopReceiveThread closes the stream so the blocking read ends, joins
 * the thread and then disposes.
 */
using System;
using System.Net.Sockets;
using System.Net;
using RFID.Logging;
using NativeWrapper;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;

namespace RFID.Net
{
	/// <summary>
	/// The class is used to connect to a Bluetooth Socket. 
	/// Usage example:
	///	Client = new Client();
	///	Client.BeginReceive();
	/// </summary>
	internal class Client : IDisposable
	{
		/// <summary>
		/// Used as the address family both of the socket made in Connect and of the SocketAddress
		/// built in Discover.
		/// </summary>
		public const AddressFamily Bluetooth = (AddressFamily)32;
		/// <summary>
		/// The numeric value of Ggp, 3, is what the socket made in Connect passes as its protocol.
		/// </summary>
		public const ProtocolType RFComm = ProtocolType.Ggp;
		/// <summary>
		/// Each Read fills at most 128 bytes, so a longer message reaches DataReceived handlers
		/// across several events.
		/// </summary>
		private byte[] receivebuffer = new byte[128];
		
		#region Eventhandlers
		public event StreamDataReceived streamDataReceived;
		public event StreamDataSend streamDataSend;
		public event ReceiveThreadExceptionsHandler ReceiveThreadExceptionsEvent;
		#endregion

		#region Constructor
		public Client()
		{
			Log.Write("New instance of Client() is generated", Log.LogType.Debug);
		}

		/// <summary>
		/// An explicit Dispose calls GC.SuppressFinalize, so this finalizer only runs for an
		/// instance that was never disposed.
		/// </summary>
		~Client()
		{
			Log.Write("Calling Dispose method from client class", Log.LogType.Debug);
			Dispose();
		}
		#endregion

		#region RFID.Net.Client API Implementation

		/// <summary>
		/// Returns true at once when the radio already matches the request (connectable for on,
		/// powered off for off). Otherwise it sets the mode, waits three seconds, reads the mode
		/// back and returns whether the mode now matches. A mode that is neither connectable nor
		/// off gives false. Native failures throw RFIDException with the Win32 error code.
		/// </summary>
		public bool SetBTHState(bool on)
		{
			int retVal;
	
			try
			{
				BthUtilDll.BTH_RADIO_MODE curMode = GetBTHState();
				if (curMode == BthUtilDll.BTH_RADIO_MODE.BTH_CONNECTABLE)
					if (on)
						return true;
				if (curMode == BthUtilDll.BTH_RADIO_MODE.BTH_POWER_OFF)
					if (!on)
						return true;
			}
			catch (RFIDException rfidex)
			{
				throw new RFIDException(rfidex.Message);
			}

			if (on)
			{
				//change mode to on
				retVal = BthUtilDll.BthSetMode(BthUtilDll.BTH_RADIO_MODE.BTH_CONNECTABLE);
				if (retVal == -1)
				{
					int lasterror = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
					Log.Write("An error occurred while calling BthSetMode() (native call), Win32 error code: " + lasterror, Log.LogType.Exception);
					throw new RFIDException("An exception occurred while setting bluetooth state, error code: " + lasterror);
				}
			}
			else
			{
				//change mode to off
				retVal = BthUtilDll.BthSetMode(BthUtilDll.BTH_RADIO_MODE.BTH_POWER_OFF);
				if (retVal == -1)
				{
					int lasterror = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
					Log.Write("An error occurred while calling BthSetMode() (native call), Win32 error code: " + lasterror, Log.LogType.Exception);
					throw new RFIDException("An exception occurred while setting bluetooth state, error code: " + lasterror);
				}
			}

			// Every call that actually changes the mode blocks the caller for three seconds.
			Thread.Sleep(3000); //some waiting just to make sure change has been made
			
			BthUtilDll.BTH_RADIO_MODE mode = BthUtilDll.BTH_RADIO_MODE.BTH_CONNECTABLE;
			try
			{
				mode = GetBTHState();
			}
			catch (RFIDException rfidex)
			{
				throw new RFIDException(rfidex.Message);
			}

			// These checks return true only when the mode read back matches the request; every
			// other combination falls through to false.
			if (mode == BthUtilDll.BTH_RADIO_MODE.BTH_CONNECTABLE)
				if (on)
					return true;
			if (mode == BthUtilDll.BTH_RADIO_MODE.BTH_CONNECTABLE && (!on))
				return false;
			if (mode == BthUtilDll.BTH_RADIO_MODE.BTH_POWER_OFF)
				if (!on)
					return true;
			if (mode == BthUtilDll.BTH_RADIO_MODE.BTH_POWER_OFF)
				if (on)
					return false;

			return false;
		}

		/// <summary>
		/// Any exception from the registry helper is logged and rethrown as an RFIDException that
		/// carries the original message.
		/// </summary>
		public void WriteRegistryKey(long devAddr, string devName)
		{
			try
			{
				RegistryHandler.WriteRegistryKey(devAddr, devName);
			}
			catch (Exception ex)
			{
				Log.Write("An unknown exception occurred while calling WriteRegistryKey(), exception details " + ex.Message, Log.LogType.Exception);
				throw new RFIDException("An exception occurred while writing to registery: " + ex.Message);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns>DeviceList object</returns>
		public DeviceList Discover()
		{ 
			// Every exception in this method, including the ones it throws itself, is caught by
			// the outer handler, which logs it and returns null. A failed lookup therefore gives
			// null, while finding no devices gives an empty list.
			try
			{
				DeviceList deviceList = new DeviceList();
				WSAData wsaData = new WSAData();
				int err;
				GCHandle hWSAData;

				// MAKEWORD(2, 2) requests Winsock version 2.2.
				short wVersionRequested = WS2Dll.MAKEWORD(2, 2);

				// The object is pinned so the native call gets a fixed address; the handle is
				// freed right after WSAStartup returns.
				hWSAData = GCHandle.Alloc(wsaData, GCHandleType.Pinned);
				IntPtr pwsaData = hWSAData.AddrOfPinnedObject();

				err = WS2Dll.WSAStartup(wVersionRequested, pwsaData);
				hWSAData.Free();
				if (err != 0)
				{
					int lasterror = Helper.GetLastError();
					throw new RFIDException("Ane exception occurred while calling WSAStartup, error code: " + lasterror);
				}

				IntPtr hLookup = IntPtr.Zero;

				// This buffer holds a WSAQUERYSET structure. Offset 0 is its size (60 bytes),
				// offset 20 is the namespace (the Bluetooth namespace), and the 1024 bytes
				// leave room for the results that WSALookupServiceNext writes back.
				byte[] querySetBuffer = new byte[1024];
				BitConverter.GetBytes(60).CopyTo(querySetBuffer, 0);
				BitConverter.GetBytes(WS2Dll.NS_BTH).CopyTo(querySetBuffer, 20);

				// LUP_CONTAINERS asks for nearby devices rather than for the services on one
				// device.
				err = WS2Dll.WSALookupServiceBegin(querySetBuffer, WS2Dll.LUP_CONTAINERS, out hLookup);
				if (err != 0)
				{
					int lasterror = Helper.GetLastError();
					Log.Write("An error occurred while calling WSALookupServiceBegin() (native call), Win32 error code: " + lasterror, Log.LogType.Error);
					WS2Dll.WSACleanup();
					throw new RFIDException("An exception occurred while calling WSALookupServiceBegin, error code: " + lasterror);
				}

				do
				{
					int size = querySetBuffer.Length;
					Log.Write("inside discover loop", Log.LogType.Debug);
					// The size is reset on every pass because the native call changes it.
					err = WS2Dll.WSALookupServiceNext(hLookup, WS2Dll.LUP_RETURN_ADDR, ref size, querySetBuffer);
					if (err == 0)
					{
						// In the 32-bit WSAQUERYSET layout, offset 48 is lpcsaBuffer, the pointer
						// to the first CSADDR_INFO result.
						int servInfoPtrVal = BitConverter.ToInt32(querySetBuffer, 48);

						IntPtr ptrServicePtr = new IntPtr(servInfoPtrVal);

						/* Get the service data buffer */
						int servicebuf = Marshal.ReadInt32(ptrServicePtr, 2 * IntPtr.Size);
						IntPtr ptrServiceBuf = new IntPtr(servicebuf);

						/* Get the address data length */
						int addressLength = Marshal.ReadInt32(ptrServicePtr, 12);

						/* Read the address data */
						SocketAddress socketAddress = new SocketAddress(RFID.Net.Client.Bluetooth, addressLength);
						// The raw sockaddr bytes are copied one by one into the SocketAddress, and
						// BTEndpoint.Create then turns them into the endpoint whose Address names
						// the device.
						for (int i = 0; i < addressLength; i++)
							socketAddress[i] = Marshal.ReadByte(ptrServiceBuf, i);
						BTEndpoint endpoint = new BTEndpoint(null, Guid.Empty);
						endpoint = (BTEndpoint)endpoint.Create(socketAddress);

						// Each device found costs one further native name query through
						// DeviceName.
						Device dev = new Device(endpoint.Address, DeviceName(endpoint.Address));
						Log.Write("Device found, name: " + dev.DeviceName, Log.LogType.Debug);
						deviceList.Add(dev);
					}
					else
					{
						// Any nonzero err ends the loop. WSA_E_NO_MORE is only logged, and code 6
						// passes silently. Any other code throws only if a device was already
						// found; the throw goes to the outer catch, so the method returns null.
						// With no device found yet, the method returns the empty list instead.
						int lasterror = Helper.GetLastError();
						if (lasterror != 0)
						{
							if (lasterror == WS2Dll.WSA_E_NO_MORE)
								Log.Write("No more devices found, exiting discover()", Log.LogType.Debug);
							else if (lasterror != 6)
							{
								if (deviceList.Count > 0)
								{
									WS2Dll.WSALookupServiceEnd(hLookup);
									WS2Dll.WSACleanup();
									Log.Write("An error occurred while calling WSALookupServiceNext() (native call), Win32 error code: " + lasterror, Log.LogType.Error);
									throw new Exception("An exception occurred while calling WSALookupServiceNext, error code: " + lasterror);
								}
							}
						}
						
					}
				} while (err == 0);

				// This is reached whenever the loop ends without throwing, so the lookup handle
				// and Winsock are released both on a normal end and on the errors that are passed
				// over.
				WS2Dll.WSALookupServiceEnd(hLookup);
				WS2Dll.WSACleanup();

				return deviceList;
			}
			catch (Exception e)
			{
				Log.Write("An exception occurred in Discover(), details: " + e.Message, Log.LogType.Exception);
				return null;
			}
		}

		/// <summary>
		/// Returns 0 on success, -1 on a socket error, -2 if the socket was disposed and -3 on any
		/// other error. A new socket is made after Dispose, before the first connect and in place of
		/// one that has been connected.
		/// </summary>
		public int Connect(BTEndpoint endpoint)
		{
			try
			{
				// cleanedUp is cleared with the new socket so that a later Dispose closes this
				// one.
				if (cleanedUp || clientsocket == null)
				{
					ClientSocket = new System.Net.Sockets.Socket(RFID.Net.Client.Bluetooth, SocketType.Stream, RFComm);
					cleanedUp = false;
				}
				Log.Write("Connection state: " + ClientSocket.Connected, Log.LogType.Debug);
				// Calling Connect on a live connection first shuts the link down here. Because
				// stream_copy is then non-null, the Dispose(true) below clears both references,
				// and the recursive call builds and connects a fresh socket; the recursion goes
				// only one level deep.
				if (ClientSocket.Connected)
				{
					LingerOption lo = new LingerOption(false, 0);
					clientsocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);
					clientsocket.Shutdown(SocketShutdown.Both);
				}
				// A socket that has been connected cannot connect again, even after its link
				// dropped, so it is closed and the connect starts over with a new one.
				if (stream_copy != null)
				{
					Dispose(true);
					return Connect(endpoint);
				}
				Log.Write("Calling socket.connect()", Log.LogType.Debug);
				
				ClientSocket.Connect(endpoint);
				Log.Write("Connection made successful", Log.LogType.Debug);
				connected = ClientSocket.Connected;

				Log.Write("Getting networkstream", Log.LogType.Debug);
				// The stream owns the socket, so disposing stream_copy also closes ClientSocket.
				stream_copy = GetNetworkStream();
				Log.Write("Network stream successfully created", Log.LogType.Debug);

				return 0;
			}
			catch (SocketException sex)
			{
				Log.Write("Socket exception occurred: " + sex.Message + " - Windows32 error code: " + sex.ErrorCode, Log.LogType.Exception);
				connected = false;
				return -1;
			}
			catch (ObjectDisposedException odex)
			{
				Log.Write("Object Disposed exception in Connect(): " + odex.Message, Log.LogType.Exception);
				connected = false;
				return -2;
			}
			catch (Exception ex)
			{
				Log.Write("An unknown exception occurred in Connect(): " + ex.Message + " Aditional info: " + ex.InnerException, Log.LogType.Exception);
				connected = false;
				return -3;
			}
		}

		/// <summary>
		/// Each call wraps the same socket in a new NetworkStream that owns it, so closing any of
		/// these streams closes the socket.
		/// </summary>
		public NetworkStream GetNetworkStream()
		{
			if (!Connected)
			{
				Log.Write("An InvalidOperationException occurred while calling GetNetworkStream(), socket is not opened yet", Log.LogType.Exception);
				throw new InvalidOperationException("Socket not open so no networkstream can be made");
			}
			else
			{
				return new NetworkStream(ClientSocket, true);
			}
		}
 
		/// <summary>
		/// The reader thread is a background thread, so it does not keep the process alive, and
		/// every event it raises runs on that thread.
		/// </summary>
		public void BeginReceive()
		{
			if (Connected) 
			{
				Log.Write("Calling BeginReceive()", Log.LogType.Debug);
				try
				{
					receiveThread = new Thread(new ThreadStart(delegate { ReceiveData(); })); 
					receiveThread.IsBackground = true;
					receiveThread.Name = "RFIDReadThread";
					receiveThread.Priority = ThreadPriority.AboveNormal;
					receiveThread.Start();
				}
				catch (Exception ex)
				{
					Log.Write("An unknown error occurred while calling BeginReceive(), exception details: " + ex.Message, Log.LogType.Exception);
					throw new RFIDException("An exception occurred while opening a new thread, reason: " + ex.Message);
				}
			}
			else
			{
				Log.Write("An InvalidOperationException occurred while calling BeginReceive(), socket is not open yet", Log.LogType.Exception);
				throw new InvalidOperationException("Socket is not open for reception of data");
			}
		}

		/// <summary>
		/// Completion is reported later by SendCallBack through streamDataSend, and the 100 ms
		/// sleep blocks the caller on every send. When the socket is not connected, the
		/// InvalidOperationException thrown here is caught by the matching handler below, logged a
		/// second time and rethrown as a new InvalidOperationException.
		/// </summary>
		public void BeginSend(byte[] data)
		{
			// sendbuffer is the caller's array itself, so changing data before the write
			// completes changes what is sent.
			sendbuffer = data;

			try
			{
				if (Connected)
				{
				    stream_copy.BeginWrite(sendbuffer, 0, sendbuffer.Length, SendCallBack, stream_copy);
					Thread.Sleep(100);
				}
				else
				{
					Log.Write("An InvalidOperationException occurred while calling BeginSend(), socket is not open yet", Log.LogType.Exception);
					throw new InvalidOperationException("Socket is not open for sending of data");
				}
			}
			catch (ArgumentNullException ex)
			{
				// Each handler logs the exception and rethrows a new exception of the same type
				// with the same message; any type not listed becomes an RFIDException.
				Log.Write("An ArgumentNullException occurred while calling BeginSend(), exception details: " + ex.Message, Log.LogType.Exception);
				throw new ArgumentNullException(ex.Message, ex);
			}
			catch (ArgumentOutOfRangeException ex)
			{
				Log.Write("An ArgumentOutOfRangeException occurred while calling BeginSend(), exception details: " + ex.Message, Log.LogType.Exception);
				throw new ArgumentOutOfRangeException(ex.Message, ex);
			}
			catch (System.IO.IOException ex)
			{
				Log.Write("An System.IO.IOException occurred while calling BeginSend(), exception details: " + ex.Message, Log.LogType.Exception);
				throw new System.IO.IOException(ex.Message);
			}
			catch (ObjectDisposedException ex)
			{
				Log.Write("An ObjectDisposedException occurred while calling BeginSend(), exception details: " + ex.Message, Log.LogType.Exception);
				throw new ObjectDisposedException(ex.Message, ex);
			}
			catch (InvalidOperationException ex)
			{
				Log.Write("An InvalidOperationException occurred while calling BeginSend(), exception details: " + ex.Message, Log.LogType.Exception);
				throw new InvalidOperationException(ex.Message);
			}
			catch (Exception ex)
			{
				Log.Write("An unknown exception occurred while calling BeginSend(), exception details: " + ex.Message, Log.LogType.Exception);
				throw new RFIDException(ex.Message);
			}
		}

		/// <summary>
		/// Needs a prior Connect and BeginReceive, because it uses stream_copy and receiveThread
		/// directly. Closing the stream makes the blocking Read in ReceiveData end, which lets Join
		/// return.
		/// </summary>
		public void StopReceiveThread()
		{
			stream_copy.Close();
			receiveThread.Join();
			Log.Write("Joined threads", Log.LogType.Debug);
			Dispose();
		}
		#endregion

		#region RFID.net.Client variables and handlers

		private const int WAIT_OBJECT_0 = 0;
		
		//eventhandler that is called when DataReceived event occurs
		public delegate void StreamDataReceived(object sender, DataReceivedEventArgs e);

		//eventhandler that is called when StreamDataSent event occurs
		public delegate void StreamDataSend(object sender, DataSendEventArgs e);

		//eventhandler that is called when ReceiveThreadExceptions event occurs
		public delegate void ReceiveThreadExceptionsHandler(object sender, ReceiveThreadExceptionsEventargs e);

		/// <summary>
		/// Written by Connect, by the Connected getter and by SendCallBack, while the Connected
		/// getter reports the socket's own flag.
		/// </summary>
		private bool connected = false;
		/// <summary>
		/// This is null until Connect succeeds and again after Dispose; a non-null value is what
		/// makes Connect rebuild the socket.
		/// </summary>
		private NetworkStream stream_copy = null;
		private Socket clientsocket = null;
		private byte[] sendbuffer;
		private Thread receiveThread;
		/// <summary>
		/// Set by Dispose(true) and cleared when Connect makes a new socket, so Dispose does its
		/// work at most once per socket.
		/// </summary>
		private bool cleanedUp;

		#endregion

		#region RFID.Net.Client private variables and member functions

		/// <summary>
		/// The getter follows ClientSocket.Connected, which reflects the last socket operation; the
		/// setter writes only the connected field.
		/// </summary>
		internal bool Connected 
		{ 
			get 
			{
				if (ClientSocket != null) 
				{
					if (ClientSocket.Connected) 
					{
						connected = ClientSocket.Connected;
						return connected;
					}
					else 
						return false;
				}
				else 
					return false;
			} set 
			{
				connected = value;
			} 
		}

		protected Socket ClientSocket
		{
			get 
			{
				return clientsocket; 
			} set 
			{
				clientsocket = value;
			}
		}

		/// <summary>
		/// A native result of -1 becomes an RFIDException carrying the Win32 error code.
		/// </summary>
		internal BthUtilDll.BTH_RADIO_MODE GetBTHState()
		{
			BthUtilDll.BTH_RADIO_MODE mode = BthUtilDll.BTH_RADIO_MODE.BTH_CONNECTABLE;

			int retVal = BthUtilDll.BthGetMode(ref mode);
			if (retVal == -1)
			{
				int lasterror = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				Log.Write("An error occured while calling GetBTHState() (native call), Win32 error code: " + lasterror, Log.LogType.Error);
				throw new RFIDException("An exception occurred while getting bluetooth state, error code: " + lasterror);
			}
			return mode;
		}

		/// <summary>
		/// The buffer holds 256 UTF-16 characters at 2 bytes each. The return value of the native
		/// query is ignored, and a nameLength of zero or less gives an empty name.
		/// </summary>
		private string DeviceName(BTAddress address)
		{
			int localNameSize = 256;
			byte[] localName = new byte[localNameSize * 2];
			int nameLength = 0;

			WS2Dll.BthRemoteNameQuery(address.ToByteArray(), localNameSize, out nameLength, localName);

			// nameLength counts the UTF-16 characters including the terminating null, which is why
			// one is subtracted. For example, nameLength 5 gives 4 characters, which is 8 bytes.
			if (nameLength > 0)
				return Encoding.Unicode.GetString(localName, 0, (nameLength - 1) * 2);

			else
				return String.Empty;
		}

		/// <summary>
		/// Runs when the asynchronous write finishes. A failed EndWrite sets connected to false and
		/// raises streamDataSend with false instead of true.
		/// </summary>
		private void SendCallBack(IAsyncResult ia)
		{		
			try
			{
				stream_copy.EndWrite(ia);
				OnStreamDataSend(new DataSendEventArgs(true));
			}
			catch(Exception e) 
			{
				connected = false;
				Log.Write("An exception occured while calling SendCallback(), exception details: " + e.Message, Log.LogType.Exception);  
				OnStreamDataSend(new DataSendEventArgs(false));
			}					
		}

		/// <summary>
		/// Reads until Read returns 0 or throws. Each chunk is copied into a new array sized to the
		/// bytes read, so every handler receives its own array. A caught exception raises
		/// ReceiveThreadExceptionsEvent and ends the thread, but ending because Read returned 0
		/// raises no event.
		/// </summary>
		public void ReceiveData()
		{
			int lasterror;
			int numberOfBytesRead = 0;
			
			Log.Write("Entering receivedata", Log.LogType.Debug); 

			try
			{
				while ((numberOfBytesRead = stream_copy.Read(receivebuffer, 0, receivebuffer.Length)) != 0)
				{
					// Handlers run inside this lock on the reader thread, so a slow handler delays
					// the next Read.
					lock(receivebuffer)  //lock data so it won't be overwritten while checksumming, or being used in eventhandler
					{
						if (receivebuffer != null) 
						{
							byte[] receivedbytes;
							receivedbytes = new byte[numberOfBytesRead];					
							Array.Copy(receivebuffer, 0, receivedbytes, 0, numberOfBytesRead);
							OnStreamDataReceived(new DataReceivedEventArgs(receivedbytes));
						}
					}
					Thread.Sleep(10);
				}

			}
			catch (System.IO.IOException ex)
			{
				lasterror = Helper.GetLastError();
				// Error codes 10004, 6 and 10101 are not logged, but the event is raised for every
				// caught exception.
				if (lasterror != 10004 && lasterror != 6 && lasterror != 10101)
				    Log.Write("An exception (errorcode " + lasterror + ") occurred while calling ReceiveData(), details: " + ex.Message, Log.LogType.Exception);
                OnReceiveThreadExceptions(new ReceiveThreadExceptionsEventargs(ex.Message, lasterror));
			}
			catch (Exception e)
			{
				lasterror = Helper.GetLastError();
				// A ThreadAbortException is not logged, but it is still reported through the
				// event.
				if (!(e is ThreadAbortException))
				{
					Log.Write("An unknown exception occurred, exception details: " + e.Message, Log.LogType.Exception);
				}
                OnReceiveThreadExceptions(new ReceiveThreadExceptionsEventargs(e.Message, lasterror));
			}

			Log.Write("Receive thread closed", Log.LogType.Debug); 
		}

		/// <summary>
		/// Raises the event on the calling thread; with no subscribers it does nothing.
		/// </summary>
		public virtual void OnStreamDataReceived(DataReceivedEventArgs e)
		{
			if (streamDataReceived != null)
				streamDataReceived(this, e);
		}

		public virtual void OnStreamDataSend(DataSendEventArgs e)
		{
			if (streamDataSend != null)
				streamDataSend(this, e);
		}

		public virtual void OnReceiveThreadExceptions(ReceiveThreadExceptionsEventargs e)
		{
			if (ReceiveThreadExceptionsEvent != null)
				ReceiveThreadExceptionsEvent(this, e);
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Clears the stream and the socket, and suppresses the finalizer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Acts only when dispose is true and cleanup has not yet run. Dispose(false) therefore
		/// changes nothing, and a second Dispose(true) is a no-op until Connect makes a new socket.
		/// </summary>
		protected virtual void Dispose(bool dispose)
		{
			if (!cleanedUp)
			{
				if (dispose)
				{
					if (stream_copy != null)
					{
						// Disposing the stream also closes the socket, because the stream owns it.
						// The socket is then closed again and both references are cleared so that
						// Connect will make a new socket.
						stream_copy.Dispose();
						stream_copy = null;
						ClientSocket.Close();
						ClientSocket = null; 
					}
					else
					{
						if (ClientSocket != null)
						{
							ClientSocket.Close();
							ClientSocket = null;
						}
					}
					cleanedUp = true;
				}
			}
		}
		#endregion
	}
}
