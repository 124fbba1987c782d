/*
 * Tests what rests on the handheld: switching the Bluetooth radio and how the link reacts to a
 * suspend. It also tests the idle-timer reset that PreventDeviceSleep repeats, caught by pointing
 * standard error at a pipe through libc calls. Each test ends with Exit so the power notifications
 * stop.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using RFID.PowerManagement;
using Xunit;

namespace RFID.Tests
{
    /// <summary>
    /// What rests on the handheld itself: its Bluetooth radio, its idle timer and its power events.
    /// </summary>
    public class HandheldTests
    {
        [Fact]
        public void SetBTStateSwitchesTheRadio()
        {
            RFIDModule module = new RFIDModule();
            try
            {
                // Radio off must read back as PowerOff; on may come back connectable or
                // discoverable, so the check only rules out PowerOff.
                Assert.True(module.SetBTState(false));
                Assert.Equal(RFIDModule.BluetoothRadioStates.PowerOff, module.BluetoothRadioState);
                Assert.True(module.SetBTState(true));
                Assert.NotEqual(RFIDModule.BluetoothRadioStates.PowerOff, module.BluetoothRadioState);
            }
            finally
            {
                // In finally, so a failed assertion still ends the power notifications.
                module.Exit();
            }
        }

        [Fact]
        public void SuspendClosesTheLinkAndResumeReportsDisconnected()
        {
            RFIDModule module = new RFIDModule();
            ConnectionStateChangedArgs changed = null;
            ManualResetEvent resumed = new ManualResetEvent(false);
            module.ModuleConnectionStateChangedEvent += delegate(ConnectionStateChangedArgs e) { changed = e; resumed.Set(); };
            using (ReaderLink link = ReaderLink.Open(module))
            {
                module.BeginReceiving();
                PowerManager powerManager = (PowerManager)ReaderLink.Field(module, "powerManager");
                // The PowerManager comes from the module's private field; setting Suspend on it
                // must close the link and raise the state event with Disconnected.
                powerManager.SetPowerState = PowerManager.PowerState.Suspend;

                Assert.True(resumed.WaitOne(ReaderLink.Wait));
                Assert.Equal(RFIDModule.ModuleConnectionState.Disconnected, changed.ConnectionState);
                Assert.False(module.Connected);
                module.Exit();
            }
        }

        [DllImport("libc")]
        private static extern int pipe(int[] fds);
        [DllImport("libc")]
        private static extern int dup(int fd);
        [DllImport("libc")]
        private static extern int dup2(int fd, int target);
        [DllImport("libc")]
        private static extern int close(int fd);
        [DllImport("libc")]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        /// <summary>
        /// The idle timer's reset shows as a line on standard error, caught here through a pipe.
        /// </summary>
        [Fact]
        public void PreventDeviceSleepResetsTheIdleTimerEvery30Seconds()
        {
            RFIDModule module = new RFIDModule();
            int[] fds = new int[2];
            // fds[0] is the read end and fds[1] the write end; fd 2 is saved with dup, then
            // pointed at the write end.
            Assert.Equal(0, pipe(fds));
            int standardError = dup(2);
            dup2(fds[1], 2);
            close(fds[1]);
            try
            {
                module.PreventDeviceSleep();
                // 32 seconds covers one 30-second round of the timer.
                Thread.Sleep(32000);
            }
            finally
            {
                dup2(standardError, 2);
                close(standardError);
                module.Exit();
            }
            byte[] written = new byte[65536];
            // Standard error is restored and the write end is closed, so read returns what was
            // written without waiting for more; a failed read gives -1, which Math.Max turns into
            // 0.
            int count = (int)read(fds[0], written, (IntPtr)written.Length);
            close(fds[0]);
            Assert.Contains("SystemIdleTimerReset", Encoding.ASCII.GetString(written, 0, Math.Max(count, 0)));
        }
    }
}
