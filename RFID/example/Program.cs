/*
 * Drives the library from a console. Handlers are attached before BeginOpen, and Main blocks until
 * the open result arrives. Only a successful open starts receiving and sends GetVersion and
 * GetSingleID, whose replies and tags print from the handlers until Enter is pressed. Exit runs
 * whether or not the open succeeded.
 */
using System;
using System.Threading;
using RFID;

namespace RFIDExample
{
    /// <summary>
    /// A short caller of the RFID library: opens the link to the reader, asks for its version and
    /// one tag, and prints each message received until Enter is pressed.
    /// </summary>
    class Program
    {
        static void Main()
        {
            RFIDModule rfidModule = new RFIDModule();
            // The open handler sets this, so WaitOne below returns once BeginOpen has reported,
            // whether it connected or not.
            ManualResetEvent opened = new ManualResetEvent(false);
            bool connected = false;

            rfidModule.ModuleOpenedEvent += delegate(object sender, ModuleOpenEventArgs e)
            {
                Console.WriteLine((e.Connected ? "Opened: " : "Open failed: ") + e.ConnectionError);
                connected = e.Connected;
                opened.Set();
            };
            rfidModule.ModuleDataReceivedEvent += delegate(object sender, DataEventArgs e)
            {
                if (e.Message.TypeOfMessage == ReceivedMessage.MessageType.Tag)
                    Console.WriteLine("Tag: country " + e.Message.ReadTag.CountryCode + ", ID " + e.Message.ReadTag.TagID);
                else
                    Console.WriteLine("Reply to " + e.Message.Command + ": " + (e.Message.MessageData == null ? "no data" : BitConverter.ToString(e.Message.MessageData)));
            };
            rfidModule.ModuleConnectionStateChangedEvent += delegate(ConnectionStateChangedArgs e)
            {
                Console.WriteLine("Connection: " + e.ConnectionState);
            };

            rfidModule.BeginOpen();
            opened.WaitOne();
            // Commands need a link: the tests show GetVersion throwing InvalidOperationException
            // on a module that has none.
            if (connected)
            {
                rfidModule.BeginReceiving();
                rfidModule.GetVersion();
                rfidModule.GetSingleID();
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
            rfidModule.Exit();
        }
    }
}
