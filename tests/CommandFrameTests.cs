/*
 * Checks each Agrident_ABR105 command frame byte for byte, then checks that ReceivedMessage
 * accepts its CRC and that CircularBuffer gives it back whole as one message.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RFID.Tests
{
    public class CommandFrameTests
    {
        public static IEnumerable<object[]> Frames()
        {
            Agrident_ABR105 module = new Agrident_ABR105();
            // Length byte 0x02 counts the command 0x29 and one register byte; SetConfig below adds
            // the value, so 200 (0xC8) gives length 0x03 and eight bytes.
            yield return new object[] { module.GetConfig(ModuleConstants.Registers.RegisterTimeOut), new byte[] { 0x02, 0xFF, 0x02, 0x29, 0x34, 0x48, 0x03 } };
            yield return new object[] { module.SetConfig(ModuleConstants.Registers.RegisterTimeOut, 200), new byte[] { 0x02, 0xFF, 0x03, 0x28, 0x34, 0xC8, 0x17, 0x03 } };
            yield return new object[] { module.GetSingleID(), new byte[] { 0x02, 0xFF, 0x01, 0x22, 0x2C, 0x03 } };
            yield return new object[] { module.GetLastID(), new byte[] { 0x02, 0xFF, 0x01, 0x24, 0x05, 0x03 } };
            yield return new object[] { module.GetVersion(), new byte[] { 0x02, 0xFF, 0x01, 0x09, 0x1D, 0x03 } };
            yield return new object[] { module.ResetAll(), new byte[] { 0x02, 0xFF, 0x01, 0x18, 0x6E, 0x03 } };
            yield return new object[] { module.GetSerialNumber(), new byte[] { 0x02, 0xFF, 0x01, 0x0A, 0xB1, 0x03 } };
            yield return new object[] { module.SaveConfig(), new byte[] { 0x02, 0xFF, 0x01, 0x2A, 0x9F, 0x03 } };
        }

        [Theory]
        [MemberData(nameof(Frames))]
        public void EachCommandFramePassesTheChecksumAndTheRingBuffer(byte[] frame, byte[] expected)
        {
            Assert.Equal(expected, frame);
            // Gets a copy, as BuildFrame gives CalculateCrc one because that shifts the bytes it
            // reads; frame stays whole for the buffer check.
            Assert.True(new ReceivedMessage().CheckCrc((byte[])frame.Clone(), frame[frame.Length - 2]));

            CircularBuffer ring = new CircularBuffer(290);
            ring.Insert(frame);
            byte[] buffer = new byte[50];
            int length = 0;
            // The longest frame here is eight bytes, so 50 is room enough; length comes back as
            // the size of the message from STX to ETX.
            Assert.True(ring.ReadMessage(ref buffer, ref length));
            Assert.Equal(frame, buffer.Take(length).ToArray());
        }
    }
}
