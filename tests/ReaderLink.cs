using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using RFID.PowerManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RFID.Tests
{
    /// <summary>
    /// Replaces only the Bluetooth link of an RFIDModule: after its open has failed (no device is in
    /// range here), one end of a loopback TCP pair goes where Client.Connect puts the Bluetooth
    /// socket, and the test plays the reader at the other end.
    /// </summary>
    internal sealed class ReaderLink : IDisposable
    {
        internal static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        private readonly RFIDModule module;
        private readonly Socket reader;
        internal readonly NetworkStream Reader;

        private ReaderLink(RFIDModule module, Socket reader)
        {
            this.module = module;
            this.reader = reader;
            reader.ReceiveTimeout = (int)Wait.TotalMilliseconds;
            Reader = new NetworkStream(reader, true);
        }

        /// <summary>
        /// BeginOpen, wait for its failed open event, then put in the link.
        /// </summary>
        internal static ReaderLink Open(RFIDModule module)
        {
            ModuleOpenEventArgs opened = OpenAndWait(module);
            Assert.False(opened.Connected);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket near = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            near.Connect(listener.LocalEndpoint);
            Socket far = listener.AcceptSocket();
            listener.Stop();

            object client = Field(module, "btClient");
            SetField(client, "clientsocket", near);
            SetField(client, "stream_copy", new NetworkStream(near, true));
            return new ReaderLink(module, far);
        }

        internal static ModuleOpenEventArgs OpenAndWait(RFIDModule module)
        {
            ModuleOpenEventArgs opened = null;
            ManualResetEvent done = new ManualResetEvent(false);
            RFIDModule.ModuleOpened handler = delegate(object sender, ModuleOpenEventArgs e) { opened = e; done.Set(); };
            module.ModuleOpenedEvent += handler;
            module.BeginOpen();
            Assert.True(done.WaitOne(Wait), "no ModuleOpenedEvent");
            module.ModuleOpenedEvent -= handler;
            return opened;
        }

        /// <summary>
        /// Reads one command frame: STX, address, length, then length + 2 bytes up to ETX.
        /// </summary>
        internal byte[] ReadFrame()
        {
            byte[] header = ReadBytes(3);
            byte[] frame = new byte[header[2] + 5];
            header.CopyTo(frame, 0);
            ReadBytes(frame.Length - 3).CopyTo(frame, 3);
            return frame;
        }

        internal void Send(params byte[] data)
        {
            Reader.Write(data, 0, data.Length);
            Reader.Flush();
        }

        /// <summary>
        /// Ends the link with a reset, so the module's next read fails.
        /// </summary>
        internal void Reset()
        {
            reader.LingerState = new LingerOption(true, 0);
            reader.Close();
        }

        /// <summary>
        /// Also ends the module's power notifications, whose worker would keep the test host
        /// alive after a failed test.
        /// </summary>
        public void Dispose()
        {
            Reader.Dispose();
            ((PowerManager)Field(module, "powerManager")).DisableEvents();
        }

        private byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = Reader.Read(data, read, count - read);
                Assert.True(n > 0, "the link closed");
                read += n;
            }
            return data;
        }

        internal static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);
        }
    }
}
