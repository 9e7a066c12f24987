/*
 * Shows a dialog telling the connected user that the central list is empty, with a link to manage
 * it and a checkbox to stop the reminder. The constructor loads this product's console
 * configuration, or creates a new one if none is stored. Closing the form, whether from the link
 * or the Close button, goes through FormClosing. There, if the checkbox is ticked, the user name
 * is recorded under the server IP in ServerNameToUserNames, and the configuration is then locked,
 * saved and unlocked. After the dialog returns, callers read ManageCentralList to learn whether
 * the link was used.
 */
using Obvilix.Console.SDK;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class CentralListEmptyInfoDlg : CoreForm
    {
        /// <summary>
        /// Only the link click sets this; closing with the Close button or the window frame leaves
        /// it false.
        /// </summary>
        bool _ManageCentralList = false;

        public CentralListEmptyInfoDlg(ICoreConsole console, string connectedUserName, string connectedServerIp)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes text into controls that
            // InitializeComponent creates.
            SetLocalizedStrings();
            m_console = console;
            // A null or empty name becomes "Unknown User", so the name recorded on closing is
            // never empty.
            _ConnectedUserName = string.IsNullOrEmpty(connectedUserName) ? "Unknown User" : connectedUserName;
            _ConnectedServerIP = connectedServerIp;
            _AEConsoleConfiguration = (AEConsoleConfiguration)m_console.GetConsoleLoadinConfiguration(AELoadinConstants.AEProductId);
            // Null means no configuration is stored for this product; a fresh object lets
            // FormClosing still record and save.
            if (_AEConsoleConfiguration == null)
            {
                _AEConsoleConfiguration = new AEConsoleConfiguration();
            }
        }

        public bool ManageCentralList
        {
            get { return _ManageCentralList; }
        }

        private void SetLocalizedStrings()
        {
            this.Text = AEResourceManager.GetString("tag_CentralListEmptyInfoDlg_EmptyDlgTitle");
            this.lblDescription.Text = AEResourceManager.GetString("tag_CentralListEmptyInfoDlg_EmptyDlgMessage");
            this.linklblManageCl.Text = AEResourceManager.GetString("tag_afpd_linklblManageCentralList");
            this.chkDontRemind.Text = AEResourceManager.GetString("tag_CentralListEmptyInfoDlg_EmptyDlgChkbox");
            this.btnClose.Text = AEResourceManager.GetString("tag_common_btnClose");
        }

        private void linklblManageCl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The flag is set before Close, so it is already true when the caller checks it after
            // the dialog returns.
            _ManageCentralList = true;
            Close();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox gbDescription;
        private System.Windows.Forms.Label lblDescription;
        private LinkLabel linklblManageCl;
        private CheckBox chkDontRemind;
        private Button btnClose;
        private Obvilix.Console.SDK.ICoreConsole m_console = null;
        private AEConsoleConfiguration _AEConsoleConfiguration;
        string _ConnectedServerIP = "";
        string _ConnectedUserName = "";

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CentralListEmptyInfoDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (chkDontRemind.Checked)
            {
                // If the server IP is already a key, the name is appended to its list; otherwise a
                // one-name list is created for that key.
                if (_AEConsoleConfiguration.ServerNameToUserNames.ContainsKey(_ConnectedServerIP))
                {
                    _AEConsoleConfiguration.ServerNameToUserNames[_ConnectedServerIP].Add(_ConnectedUserName);
                }
                else
                {
                    System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                    list.Add(_ConnectedUserName);
                    _AEConsoleConfiguration.ServerNameToUserNames.Add(_ConnectedServerIP, list);
                }
            }
            // The configuration is saved on every close, ticked or not; when Lock returns null,
            // nothing is saved and any change stays only in memory.
            Obvilix.Console.Common.LockId lockId = m_console.Lock(_AEConsoleConfiguration);
            if (lockId != null)
            {
                m_console.SaveConfiguration(lockId, _AEConsoleConfiguration);
                m_console.Unlock(lockId, _AEConsoleConfiguration);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CentralListEmptyInfoDlg));
            this.gbDescription = new System.Windows.Forms.GroupBox();
            this.linklblManageCl = new LinkLabel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.chkDontRemind = new CheckBox();
            this.btnClose = new Button();
            this.gbDescription.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbDescription
            // 
            this.gbDescription.Controls.Add(this.linklblManageCl);
            this.gbDescription.Controls.Add(this.lblDescription);
            this.gbDescription.Location = new Point(13, 4);
            this.gbDescription.Name = "gbDescription";
            this.gbDescription.Size = new Size(390, 129);
            this.gbDescription.TabIndex = 1;
            this.gbDescription.TabStop = false;
            // 
            // linklblManageCl
            // 
            this.linklblManageCl.AutoSize = true;
            this.linklblManageCl.Location = new Point(11, 107);
            this.linklblManageCl.Name = "linklblManageCl";
            this.linklblManageCl.Size = new Size(137, 13);
            this.linklblManageCl.TabIndex = 2;
            this.linklblManageCl.TabStop = true;
            this.linklblManageCl.Text = "Manage Central Control List";
            this.linklblManageCl.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linklblManageCl_LinkClicked);
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new Point(11, 16);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(370, 87);
            this.lblDescription.TabIndex = 1;
            this.lblDescription.Text = resources.GetString("lblDescription.Text");
            // 
            // chkDontRemind
            // 
            this.chkDontRemind.CheckAlign = ContentAlignment.TopLeft;
            this.chkDontRemind.Location = new Point(13, 146);
            this.chkDontRemind.Name = "chkDontRemind";
            this.chkDontRemind.Size = new Size(310, 30);
            this.chkDontRemind.TabIndex = 2;
            this.chkDontRemind.Text = "Don't remind me about empty Central Control List\r\n";
            this.chkDontRemind.TextAlign = ContentAlignment.TopLeft;
            this.chkDontRemind.UseVisualStyleBackColor = true;
            // 
            // btnClose
            // 
            this.btnClose.Location = new Point(329, 146);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // CentralListEmptyInfoDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(416, 181);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.chkDontRemind);
            this.Controls.Add(this.gbDescription);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CentralListEmptyInfoDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Let's Populate the Central List\r\n";
            this.FormClosing += new FormClosingEventHandler(this.CentralListEmptyInfoDlg_FormClosing);
            this.gbDescription.ResumeLayout(false);
            this.gbDescription.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
