/*
 * Preferences dialog over the plug-in's user-scoped Settings.Default. Each time it becomes
 * visible, it loads the four stored values into its fields. OK writes the fields back and saves
 * them, while Cancel or closing writes nothing. The read-only properties read the store, never the
 * fields.
 */
using System;
using System.Windows.Forms;
using TGPlugin.Properties;

namespace TGPlugin
{
    /// <summary>
    /// Dialog that edits the stored preferences: the target's host name and TG port, server mode
    /// and auto-connect. OK stores the shown values, Cancel leaves the stored ones as they were.
    /// </summary>
    public class PreferencesForm : Form
    {
        private void InitializeComponent()
        {
            this.lblHostname = new System.Windows.Forms.Label();
            this.txtHostname = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.numPort = new System.Windows.Forms.NumericUpDown();
            this.chkServer = new System.Windows.Forms.CheckBox();
            this.chkAutoConnect = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHostname
            // 
            this.lblHostname.AutoSize = true;
            this.lblHostname.Location = new System.Drawing.Point(12, 15);
            this.lblHostname.Name = "lblHostname";
            this.lblHostname.Size = new System.Drawing.Size(80, 13);
            this.lblHostname.Text = "Host name";
            // 
            // txtHostname
            // 
            this.txtHostname.Location = new System.Drawing.Point(98, 12);
            this.txtHostname.Name = "txtHostname";
            this.txtHostname.Size = new System.Drawing.Size(160, 20);
            this.txtHostname.TabIndex = 0;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(12, 41);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(80, 13);
            this.lblPort.Text = "Port";
            // 
            // numPort
            // 
            this.numPort.Location = new System.Drawing.Point(98, 38);
            this.numPort.Maximum = 65535;
            this.numPort.Name = "numPort";
            this.numPort.Size = new System.Drawing.Size(80, 20);
            this.numPort.TabIndex = 1;
            // 
            // chkServer
            // 
            this.chkServer.Location = new System.Drawing.Point(98, 64);
            this.chkServer.Name = "chkServer";
            this.chkServer.Size = new System.Drawing.Size(160, 17);
            this.chkServer.TabIndex = 2;
            this.chkServer.Text = "Server mode";
            // 
            // chkAutoConnect
            // 
            this.chkAutoConnect.Location = new System.Drawing.Point(98, 87);
            this.chkAutoConnect.Name = "chkAutoConnect";
            this.chkAutoConnect.Size = new System.Drawing.Size(160, 17);
            this.chkAutoConnect.TabIndex = 3;
            this.chkAutoConnect.Text = "Auto connect";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(102, 116);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(183, 116);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            // 
            // PreferencesForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(270, 151);
            this.Controls.Add(this.lblHostname);
            this.Controls.Add(this.txtHostname);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.numPort);
            this.Controls.Add(this.chkServer);
            this.Controls.Add(this.chkAutoConnect);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PreferencesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Preferences";
            this.VisibleChanged += new System.EventHandler(this.PreferencesForm_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblHostname;
        private System.Windows.Forms.TextBox txtHostname;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.NumericUpDown numPort;
        private System.Windows.Forms.CheckBox chkServer;
        private System.Windows.Forms.CheckBox chkAutoConnect;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public PreferencesForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These properties read the stored settings, not the edit fields, so after a Cancel they
        /// still give the values from the last OK.
        /// </summary>
        public string Hostname
        {
            get { return (Settings.Default.Hostname); }
        }

        public int Port
        {
            get { return (Settings.Default.Port); }
        }

        public bool Server
        {
            get { return (Settings.Default.Server); }
        }

        public bool AutoConnect
        {
            get { return (Settings.Default.AutoConnect); }
        }

        /// <summary>
        /// Each time the dialog is shown it starts from the stored values, so whatever a cancelled
        /// edit left in the fields is gone.
        /// </summary>
        private void PreferencesForm_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                this.txtHostname.Text = Settings.Default.Hostname;
                // NumericUpDown throws ArgumentOutOfRangeException when the stored port lies
                // outside its range of 0 to 65535.
                this.numPort.Value = Settings.Default.Port;
                this.chkServer.Checked = Settings.Default.Server;
                this.chkAutoConnect.Checked = Settings.Default.AutoConnect;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Settings.Default.Hostname = this.txtHostname.Text;
            Settings.Default.Port = (int)this.numPort.Value;
            Settings.Default.Server = this.chkServer.Checked;
            Settings.Default.AutoConnect = this.chkAutoConnect.Checked;
            // Save writes the user-scoped values to disk. Without it they would last only in
            // memory, and Settings.Reload would bring back the earlier ones.
            Settings.Default.Save();
        }
    }
}
