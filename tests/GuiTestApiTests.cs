/*
 * Tests GuiTestApi's Settings dialog on real windows. Without a module the dialog only warns. With
 * a ReaderLink it shows the API version and the module's timeouts, and it writes changed timeouts
 * to the module and the reader. The last test runs GuiTestApi's Main on its own STA thread and
 * checks that closing the dialog lets Main end.
 */
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GuiTestApi;
using Xunit;

namespace RFID.Tests
{
    /// <summary>
    /// GuiTestApi's Settings dialog and start, in real windows (the test command runs under Xvfb).
    /// </summary>
    public class GuiTestApiTests
    {
        /// <summary>
        /// A name that is not on the form gives null from the Controls indexer, and the test then
        /// fails with an exception.
        /// </summary>
        private static string Text(Form form, string name)
        {
            return form.Controls[name].Text;
        }

        /// <summary>
        /// Closes the first open form with this caption, such as a message box, once it is shown.
        /// </summary>
        private static void CloseWhenShown(string caption)
        {
            // Polls every 100 ms, about 20 seconds in all, and closes through Invoke because the
            // form belongs to the thread that showed it.
            new Thread(delegate()
            {
                for (int tries = 0; tries < 200; tries++)
                {
                    Thread.Sleep(100);
                    foreach (Form form in Application.OpenForms)
                        if (form.Text == caption)
                        {
                            form.Invoke(new MethodInvoker(form.Close));
                            return;
                        }
                }
            }).Start();
        }

        [Fact]
        public void SettingsShowsTheValuesAndSavesTheTimeouts()
        {
            // Without a module the dialog warns, then opens empty, and OK only closes it.
            CloseWhenShown("Error");
            // The Error window comes up while this dialog is made and shown, so the watcher has to
            // be started before these calls.
            Settings without = new Settings(null);
            without.Show();
            without.Controls["ID_TEXTBOX_READTAG_TIMEOUT"].Text = "5";
            ((Button)without.Controls["ID_BUTTON_OK"]).PerformClick();
            Assert.True(without.IsDisposed);

            RFIDModule module = new RFIDModule();
            using (ReaderLink link = ReaderLink.Open(module))
            {
                module.BeginReceiving();
                Settings settings = new Settings(module);
                settings.Show();
                Assert.Equal("v1.2.4.0", Text(settings, "ID_TEXTBOX_APIVER"));
                Assert.Equal("25", Text(settings, "ID_TEXTBOX_SINGLEID_TIMEOUT"));
                Assert.Equal("10", Text(settings, "ID_TEXTBOX_READTAG_TIMEOUT"));

                settings.Controls["ID_TEXTBOX_READTAG_TIMEOUT"].Text = "5";
                settings.Controls["ID_TEXTBOX_SINGLEID_TIMEOUT"].Text = "20";
                ((Button)settings.Controls["ID_BUTTON_OK"]).PerformClick();
                // The property gives back 5 while the private field holds 300. The 20 entered
                // becomes 200 (0xC8), the value in the SetConfig frame the reader receives.
                Assert.Equal(5, module.RFIDModuleTimeout);
                Assert.Equal(300, ReaderLink.Field(module, "rfidModuleTimeout"));
                Assert.Equal(200, module.RFIDModuleSingleIDReadTimeout);
                Assert.Equal(new byte[] { 0x02, 0xFF, 0x03, 0x28, 0x34, 0xC8, 0x17, 0x03 }, link.ReadFrame());

                Settings again = new Settings(module);
                again.Show();
                Assert.Equal("20", Text(again, "ID_TEXTBOX_SINGLEID_TIMEOUT"));
                Assert.Equal("5", Text(again, "ID_TEXTBOX_READTAG_TIMEOUT"));
                again.Close();
                module.Exit();
            }
        }

        [Fact]
        public void GuiTestApiShowsSettingsAndEndsWhenItIsClosed()
        {
            // EntryPoint is GuiTestApi's Main; the thread is set to STA by hand because Windows
            // Forms needs it.
            MethodInfo main = typeof(Settings).Assembly.EntryPoint;
            Thread program = new Thread(delegate() { main.Invoke(null, null); });
            program.SetApartmentState(ApartmentState.STA);
            program.Start();

            Form settings = null;
            for (int tries = 0; settings == null && tries < 200; tries++)
            {
                Thread.Sleep(100);
                settings = Application.OpenForms["Settings"];
            }
            Assert.NotNull(settings);
            // Runs on the dialog's own thread; Cancel closes the dialog, so Application.Run
            // returns and Main goes on to Exit.
            settings.Invoke(new MethodInvoker(delegate
            {
                Assert.Equal("v1.2.4.0", Text(settings, "ID_TEXTBOX_APIVER"));
                ((Button)settings.Controls["ID_BUTTON_CANCEL"]).PerformClick();
            }));
            // Join waits up to ReaderLink.Wait, 20 seconds, for Main to return.
            Assert.True(program.Join(ReaderLink.Wait), "GuiTestApi did not end");
        }
    }
}
