/*
 * Plays the reader at the far end of a ReaderLink to test what the module does with a live link.
 * The tests cover joining and checking received messages, sending commands, the read timeout,
 * Close and Exit, the keep-alive probe and receive errors. Events raised on the module's threads
 * reach the test through BlockingCollection or ManualResetEvent. The test waits for them for at
 * most ReaderLink.Wait.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

namespace RFID.Tests
{
    /// <summary>
    /// What needs a link to the reader, played by the test at the other end of a ReaderLink.
    /// </summary>
    public class LinkTests
    {
        /// <summary>
        /// The same bytes that CommandFrameTests expects from GetVersion and GetSerialNumber.
        /// </summary>
        private static readonly byte[] GetVersionFrame = { 0x02, 0xFF, 0x01, 0x09, 0x1D, 0x03 };
        private static readonly byte[] GetSerialNumberFrame = { 0x02, 0xFF, 0x01, 0x0A, 0xB1, 0x03 };

        /// <summary>
        /// A tag message: country code "0528" at 5-8, tag number "000000012345" at 9-20.
        /// </summary>
        private static readonly byte[] TagMessage =
        {
            0x02, 0xFF, 0x1A, 0x23, 0x30, 0x30, 0x35, 0x32, 0x38, 0x30, 0x30, 0x30, 0x30, 0x30,
            0x30, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0xEC, 0x03
        };

        /// <summary>
        /// Waits up to ReaderLink.Wait, 20 seconds, for the next event and fails the test if none
        /// comes.
        /// </summary>
        private static T Take<T>(BlockingCollection<T> events)
        {
            T taken;
            Assert.True(events.TryTake(out taken, ReaderLink.Wait), "no event");
            return taken;
        }

        [Fact]
        public void TagsAndRepliesAreFramedDecodedAndChecked()
        {
            RFIDModule module = new RFIDModule();
            BlockingCollection<DataEventArgs> received = new BlockingCollection<DataEventArgs>();
            module.ModuleDataReceivedEvent += delegate(object sender, DataEventArgs e) { received.Add(e); };
            using (ReaderLink link = ReaderLink.Open(module))
            {
                module.BeginReceiving();
                // The tag comes in two writes 200 ms apart, 12 bytes and then the other 17, so the
                // module must join separate reads into one message.
                link.Send(TagMessage.Take(12).ToArray());
                Thread.Sleep(200);
                link.Send(TagMessage.Skip(12).ToArray());
                byte[] badChecksum = (byte[])TagMessage.Clone();
                // Index 27 is the checksum byte, so changing 0xEC to 0xED makes this copy fail its
                // check; it goes out in one write together with a valid GetVersion reply.
                badChecksum[27] = 0xED;
                byte[] versionReply = { 0x02, 0xFF, 0x05, 0x06, 0x09, 0x01, 0x02, 0x03, 0x4E, 0x03 };
                link.Send(badChecksum.Concat(versionReply).ToArray());

                DataEventArgs tag = Take(received);
                Assert.Equal(TagMessage, tag.RawData);
                Assert.Equal(ReceivedMessage.MessageType.Tag, tag.Message.TypeOfMessage);
                Assert.Equal("0528", tag.Message.ReadTag.CountryCode);
                Assert.Equal("000000012345", tag.Message.ReadTag.TagID);

                // The second event is the reply, so the message with the bad checksum raised no
                // event and did not block the reply behind it in the same read.
                DataEventArgs reply = Take(received);
                Assert.Equal(ReceivedMessage.Commands.GetVersion, reply.Message.Command);
                Assert.True(reply.Message.Ack);
                // In versionReply, 0x09 is the GetVersion command, and the three bytes between it
                // and the checksum 0x4E come back as MessageData.
                Assert.Equal(new byte[] { 0x01, 0x02, 0x03 }, reply.Message.MessageData);
                module.Exit();
            }
        }

        [Fact]
        public void ACommandGoesToTheReaderAndItsSendIsReported()
        {
            RFIDModule module = new RFIDModule();
            // With no link yet, a command throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => module.GetVersion());
            BlockingCollection<DataSendEventArgs> sent = new BlockingCollection<DataSendEventArgs>();
            module.ModuleDataSendEvent += delegate(object sender, DataSendEventArgs e) { sent.Add(e); };
            using (ReaderLink link = ReaderLink.Open(module))
            {
                module.BeginReceiving();
                module.GetVersion();
                Assert.Equal(GetVersionFrame, link.ReadFrame());
                Assert.True(Take(sent).SendSuccesfull);

                // A mode change writes the register, then reads it back.
                module.SetOperationMode(RFIDModule.OperationModes.SlaveRequest);
                // SetConfig of register 0x31 with value 0x02 for SlaveRequest, followed by
                // GetConfig of register 0x31.
                Assert.Equal(new byte[] { 0x02, 0xFF, 0x03, 0x28, 0x31, 0x02, 0xB5, 0x03 }, link.ReadFrame());
                Assert.Equal(new byte[] { 0x02, 0xFF, 0x02, 0x29, 0x31, 0xCD, 0x03 }, link.ReadFrame());
                module.Exit();
            }
        }

        /// <summary>
        /// Starts receiving and a read timeout shortened to 2 seconds; the event is set when it runs out.
        /// </summary>
        private static ManualResetEvent StartShortReadTimeOut(RFIDModule module)
        {
            ManualResetEvent timedOut = new ManualResetEvent(false);
            module.ModulePowerStateChangedEvent += delegate { timedOut.Set(); };
            module.BeginReceiving();
            // Writes 2 straight into the private field that the Settings test shows holding 300
            // after a timeout of 5 is saved.
            ReaderLink.SetField(module, "rfidModuleTimeout", 2);
            module.StartReadTimeOut();
            return timedOut;
        }

        [Fact]
        public void WithNoTagTheReadTimeoutRaisesThePowerStateEvent()
        {
            RFIDModule module = new RFIDModule();
            using (ReaderLink link = ReaderLink.Open(module))
            {
                ManualResetEvent timedOut = StartShortReadTimeOut(module);
                // A second start while one is running throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => module.StartReadTimeOut());
                Assert.True(timedOut.WaitOne(ReaderLink.Wait));
                module.Exit();
            }
        }

        [Fact]
        public void CloseStopsReceivingAndTheReadTimeoutAndExitEndsPowerNotifications()
        {
            RFIDModule module = new RFIDModule();
            using (ReaderLink link = ReaderLink.Open(module))
            {
                ManualResetEvent timedOut = StartShortReadTimeOut(module);
                module.Close();
                Assert.False(module.Connected);
                // Three seconds outlast the 2-second timeout, so no event here means Close stopped
                // it.
                Assert.False(timedOut.WaitOne(3000));

                module.Exit();
                Assert.False(((PowerManagement.PowerManager)ReaderLink.Field(module, "powerManager")).NotificationsEnabled);

                // Once the link is open again, the read timeout starts again.
                using (ReaderLink again = ReaderLink.Open(module))
                {
                    // timedOut has stayed unset since Close, so this wait sees only the run
                    // started on the reopened link.
                    module.StartReadTimeOut();
                    Assert.True(timedOut.WaitOne(ReaderLink.Wait));
                }
            }
        }

        [Fact]
        public void KeepAliveProbesAndReportsASilentReaderAsDisconnected()
        {
            RFIDModule module = new RFIDModule();
            // SendAliveMessages also needs a link.
            Assert.Throws<InvalidOperationException>(() => module.SendAliveMessages());
            module.Exit();
            ManualResetEvent disconnected = new ManualResetEvent(false);
            module.ModuleConnectionStateChangedEvent += delegate(ConnectionStateChangedArgs e)
            {
                if (e.ConnectionState == RFIDModule.ModuleConnectionState.Disconnected)
                    disconnected.Set();
            };
            using (ReaderLink link = ReaderLink.Open(module))
            {
                // Receiving is not started and the test never replies, so both GetSerialNumber
                // probes go unanswered and the module reports Disconnected.
                module.SendAliveMessages();
                Assert.Equal(GetSerialNumberFrame, link.ReadFrame());
                Assert.Equal(GetSerialNumberFrame, link.ReadFrame());
                Assert.True(disconnected.WaitOne(ReaderLink.Wait));

                // On a broken link the probe cannot be sent, and that counts as no reply too.
                disconnected.Reset();
                ManualResetEvent broken = new ManualResetEvent(false);
                module.ModuleReceiveThreadExceptionOccurredEvent += delegate { broken.Set(); };
                module.BeginReceiving();
                // The reset makes the pending read fail, which raises the receive exception event
                // before the next probe is sent.
                link.Reset();
                Assert.True(broken.WaitOne(ReaderLink.Wait));
                module.SendAliveMessages();
                Assert.True(disconnected.WaitOne(ReaderLink.Wait));
            }
        }

        [Fact]
        public void AFailedReceiveIsReportedWithItsMessage()
        {
            RFIDModule module = new RFIDModule();
            BlockingCollection<ReceiveThreadExceptionsEventargs> errors = new BlockingCollection<ReceiveThreadExceptionsEventargs>();
            module.ModuleReceiveThreadExceptionOccurredEvent += delegate(ReceiveThreadExceptionsEventargs e) { errors.Add(e); };
            using (ReaderLink link = ReaderLink.Open(module))
            {
                module.BeginReceiving();
                link.Reset();
                // The error text of the reset connection reaches ErrorMessage.
                Assert.Contains("reset", Take(errors).ErrorMessage);
                module.Exit();
            }
        }
    }
}
