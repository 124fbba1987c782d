using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RFID;

namespace GuiTestApi
{
	/// <summary>
	/// Form for viewing and editing the RFID module settings.
	/// </summary>
	public class Settings : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button ID_BUTTON_OK;
		private System.Windows.Forms.Button ID_BUTTON_CANCEL;
		private System.Windows.Forms.TextBox ID_TEXTBOX_SINGLEID_TIMEOUT;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox ID_TEXTBOX_READTAG_TIMEOUT;
		private System.Windows.Forms.Label ID_LABEL_SETTINGS;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox ID_TEXTBOX_APIVER;
		private RFIDModule _rfidModule; // The RFID Sdk module;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.ID_BUTTON_OK = new System.Windows.Forms.Button();
			this.ID_BUTTON_CANCEL = new System.Windows.Forms.Button();
			this.ID_TEXTBOX_SINGLEID_TIMEOUT = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.ID_TEXTBOX_READTAG_TIMEOUT = new System.Windows.Forms.TextBox();
			this.ID_LABEL_SETTINGS = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.ID_TEXTBOX_APIVER = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// ID_BUTTON_OK
			// 
			this.ID_BUTTON_OK.Location = new System.Drawing.Point(165, 297);
			this.ID_BUTTON_OK.Name = "ID_BUTTON_OK";
			this.ID_BUTTON_OK.Size = new System.Drawing.Size(72, 20);
			this.ID_BUTTON_OK.TabIndex = 1;
			this.ID_BUTTON_OK.Text = "OK";
			this.ID_BUTTON_OK.Click += new System.EventHandler(this.ID_BUTTON_OK_Click);
			// 
			// ID_BUTTON_CANCEL
			// 
			this.ID_BUTTON_CANCEL.Location = new System.Drawing.Point(87, 297);
			this.ID_BUTTON_CANCEL.Name = "ID_BUTTON_CANCEL";
			this.ID_BUTTON_CANCEL.Size = new System.Drawing.Size(72, 20);
			this.ID_BUTTON_CANCEL.TabIndex = 2;
			this.ID_BUTTON_CANCEL.Text = "Cancel";
			this.ID_BUTTON_CANCEL.Click += new System.EventHandler(this.ID_BUTTON_CANCEL_Click);
			// 
			// ID_TEXTBOX_SINGLEID_TIMEOUT
			// 
			this.ID_TEXTBOX_SINGLEID_TIMEOUT.Location = new System.Drawing.Point(152, 69);
			this.ID_TEXTBOX_SINGLEID_TIMEOUT.Name = "ID_TEXTBOX_SINGLEID_TIMEOUT";
			this.ID_TEXTBOX_SINGLEID_TIMEOUT.Size = new System.Drawing.Size(85, 21);
			this.ID_TEXTBOX_SINGLEID_TIMEOUT.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 59);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(143, 38);
			this.label1.Text = "Read Single ID timeout(sec):";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(3, 97);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(143, 20);
			this.label4.Text = "Read Tag timeout(min):";
			// 
			// ID_TEXTBOX_READTAG_TIMEOUT
			// 
			this.ID_TEXTBOX_READTAG_TIMEOUT.Location = new System.Drawing.Point(152, 96);
			this.ID_TEXTBOX_READTAG_TIMEOUT.Name = "ID_TEXTBOX_READTAG_TIMEOUT";
			this.ID_TEXTBOX_READTAG_TIMEOUT.Size = new System.Drawing.Size(85, 21);
			this.ID_TEXTBOX_READTAG_TIMEOUT.TabIndex = 6;
			// 
			// ID_LABEL_SETTINGS
			// 
			this.ID_LABEL_SETTINGS.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ID_LABEL_SETTINGS.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Italic);
			this.ID_LABEL_SETTINGS.Location = new System.Drawing.Point(3, 8);
			this.ID_LABEL_SETTINGS.Name = "ID_LABEL_SETTINGS";
			this.ID_LABEL_SETTINGS.Size = new System.Drawing.Size(234, 20);
			this.ID_LABEL_SETTINGS.Text = "Settings:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(3, 32);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 20);
			this.label3.Text = "API Version:";
			// 
			// ID_TEXTBOX_APIVER
			// 
			this.ID_TEXTBOX_APIVER.Location = new System.Drawing.Point(152, 31);
			this.ID_TEXTBOX_APIVER.Name = "ID_TEXTBOX_APIVER";
			this.ID_TEXTBOX_APIVER.ReadOnly = true;
			this.ID_TEXTBOX_APIVER.Size = new System.Drawing.Size(85, 21);
			this.ID_TEXTBOX_APIVER.TabIndex = 10;
			// 
			// Settings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.SystemColors.GrayText;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.ID_TEXTBOX_APIVER);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.ID_LABEL_SETTINGS);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.ID_TEXTBOX_READTAG_TIMEOUT);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ID_TEXTBOX_SINGLEID_TIMEOUT);
			this.Controls.Add(this.ID_BUTTON_CANCEL);
			this.Controls.Add(this.ID_BUTTON_OK);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "Settings";
			this.Text = "Settings";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.Settings_Load);
			this.ResumeLayout(false);

		}

		public Settings(RFIDModule rfidmodule)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// With a null module the form still opens, but Settings_Load leaves it empty and OK
			// only closes it.
			if (rfidmodule != null)
				_rfidModule = rfidmodule;
			else
				MessageBox.Show("No rfid module object detected",
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button1);
		}

		private void GetRFIDPropertiesValues() {
			ID_TEXTBOX_APIVER.Text = _rfidModule.APIVersion; // the Reader APIVersion;

			ID_TEXTBOX_SINGLEID_TIMEOUT.Text = _rfidModule.RFIDModuleSingleIDReadTimeout.ToString(); // the Single Id read timeout;
			ID_TEXTBOX_READTAG_TIMEOUT.Text = _rfidModule.RFIDModuleTimeout.ToString(); // the tag read timeout;
		}

		// this Method will change the text property of the Ok button from 'OK', to 'Save'.
		private void TextBox_TextChanged(object sender, System.EventArgs e) {
			// Settings_Load gives this handler to the timeout boxes once it has filled them, so
			// only the user's edits turn the button to Save.
			ID_BUTTON_OK.Text = "Save";
		}

		private void ID_BUTTON_OK_Click(object sender, System.EventArgs e)
		{
			if (ID_BUTTON_OK.Text.Equals("Save")) { // if the Ok button text is set to 'Save', when it is clicked will save the values in the RFID module;
				// The tag timeout is given in minutes; RFIDModuleTimeout stores it in seconds. It is
				// written even when no reader is connected or the single-ID value is later rejected.
				_rfidModule.RFIDModuleTimeout = Convert.ToInt32(ID_TEXTBOX_READTAG_TIMEOUT.Text); // Sets the tag read timeout;

				// The single-ID timeout is only sent when a reader is connected, because it also
				// goes to the reader through SetTimeout.
				if (_rfidModule.Connected) {
					if (Convert.ToInt32(ID_TEXTBOX_SINGLEID_TIMEOUT.Text) > 0 && Convert.ToInt32(ID_TEXTBOX_SINGLEID_TIMEOUT.Text) <= 25) {
						// The single-ID timeout is stored in tenths of a second; 25 seconds
						// becomes 250, so 25 is the largest value accepted.
						_rfidModule.RFIDModuleSingleIDReadTimeout = Convert.ToInt32(ID_TEXTBOX_SINGLEID_TIMEOUT.Text) * 10;
						_rfidModule.SetTimeout(Convert.ToInt32(ID_TEXTBOX_SINGLEID_TIMEOUT.Text) * 10);// Sets the Single Id read timeout for the RFID reader module;
					} else {
						MessageBox.Show("Single ID timeout must be from 1 to 25 seconds",
							"Input Error",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1);
						// Returning keeps the dialog open so the value can be corrected; the tag
						// timeout set above stays saved.
						return;
					}
				} else {
					MessageBox.Show("Cannot save the Single Read Timeout since there is no connection with the RFID module",
						"Warning",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button1);
				}

				Close();
			} else
				Close();
		}

		private void ID_BUTTON_CANCEL_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Integer division drops remainders: a stored 254 tenths of a second shows as 25 seconds.
		/// </summary>
		private void Settings_Load(object sender, System.EventArgs e) {
			if (_rfidModule == null)
				return;
			ID_TEXTBOX_APIVER.Text = _rfidModule.APIVersion; // the Reader APIVersion;

			// the tag read timeout, in minutes;
			ID_TEXTBOX_READTAG_TIMEOUT.Text = Convert.ToString(_rfidModule.RFIDModuleTimeout);
			// converts the stored timeout to seconds;
			ID_TEXTBOX_SINGLEID_TIMEOUT.Text = Convert.ToString(_rfidModule.RFIDModuleSingleIDReadTimeout / 10);

			ID_TEXTBOX_SINGLEID_TIMEOUT.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
			ID_TEXTBOX_READTAG_TIMEOUT.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
		}
	} //class
} //namespace
