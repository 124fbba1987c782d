using System;
using System.Windows.Forms;
using RFID;

namespace GuiTestApi
{
	/// <summary>
	/// Starts GuiTestApi: opens the link to the RFID module and shows the Settings dialog.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			RFIDModule rfidModule = new RFIDModule();
			// Receiving starts once the open thread reports a link, so Exit has a receive thread to stop.
			rfidModule.ModuleOpenedEvent += delegate(object sender, ModuleOpenEventArgs e)
			{
				if (e.Connected)
					rfidModule.BeginReceiving();
			};
			rfidModule.BeginOpen();
			Application.Run(new Settings(rfidModule));
			// Exit ends the power notifications, whose worker thread would keep the process alive.
			rfidModule.Exit();
		}
	}
}
