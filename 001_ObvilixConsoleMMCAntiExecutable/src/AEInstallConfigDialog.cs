using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Install options of the Anti-Executable workstation agent: the administrator and trusted
    /// user passwords (each typed twice), the whitelist scan, DLL scan, compatibility and
    /// deferred reboot options. Workstations whose protection is on cannot take an install; they
    /// are listed in InvalidWksIdList.
    /// </summary>
    public class AEInstallConfigDialog : CoreForm
    {
        private readonly TaskWorkstations m_selectedWorkstations;
        private readonly DataStoreAccessHelper m_dsah;
        private readonly List<WorkstationId> m_invalidWksIds = new List<WorkstationId>();
        private Label lblAdminPwd, lblAdminConfirm, lblTUserPwd, lblTUserConfirm;
        private TextBox txtAdminPwd, txtAdminConfirm, txtTUserPwd, txtTUserConfirm;
        private CheckBox chkScanWhiteList, chkScanDll, chkFaveCompatibility, chkDeferReboot;
        private Button btnOK, btnCancel;

        public AEInstallConfigDialog(DataStoreAccessHelper dsah, ref TaskWorkstations selectedWorkstations, bool bIsWksAgentInstallable)
        {
            m_dsah = dsah;
            m_selectedWorkstations = selectedWorkstations;
            InitializeComponent();
            // The compatibility option needs the other product's agent on the console.
            this.chkFaveCompatibility.Enabled = bIsWksAgentInstallable;
        }

        private static Label NewLabel(string text, int y)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(12, y + 3);
            label.Text = text;
            return label;
        }

        private static TextBox NewPasswordBox(int y)
        {
            TextBox box = new TextBox();
            box.Location = new Point(180, y);
            box.Size = new Size(170, 20);
            box.UseSystemPasswordChar = true;
            return box;
        }

        private static CheckBox NewCheckBox(string text, int y)
        {
            CheckBox box = new CheckBox();
            box.AutoSize = true;
            box.Location = new Point(12, y);
            box.Text = text;
            return box;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.lblAdminPwd = NewLabel(AEResourceManager.GetString("tag_aeui_UsersPage_lblAdminNewPWD"), 12);
            this.txtAdminPwd = NewPasswordBox(12);
            this.lblAdminConfirm = NewLabel(AEResourceManager.GetString("tag_aeui_UsersPage_lblAdminConfirmPWD"), 38);
            this.txtAdminConfirm = NewPasswordBox(38);
            this.lblTUserPwd = NewLabel(AEResourceManager.GetString("tag_aeui_UsersPage_lblTUserNewPWD"), 70);
            this.txtTUserPwd = NewPasswordBox(70);
            this.lblTUserConfirm = NewLabel(AEResourceManager.GetString("tag_aeui_UsersPage_lblTUserConfirmPWD"), 96);
            this.txtTUserConfirm = NewPasswordBox(96);
            this.chkScanWhiteList = NewCheckBox(AEResourceManager.GetString("tag_aeWhitelistScanDecs"), 130);
            this.chkScanDll = NewCheckBox(AEResourceManager.GetString("tag_aeconfigui_Scandllchkbox"), 154);
            this.chkFaveCompatibility = NewCheckBox(AEResourceManager.GetString("tag_aeconfigui_FaveCompatibility"), 178);
            this.chkDeferReboot = NewCheckBox(AEResourceManager.GetString("tag_aeconfigui_DeferWksReboot"), 202);
            this.chkScanWhiteList.Checked = true;
            this.btnOK = new Button();
            this.btnOK.Location = new Point(194, 235);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = AEResourceManager.GetString("tag_aeui_Ok");
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel = new Button();
            this.btnCancel.Location = new Point(275, 235);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = AEResourceManager.GetString("tag_aeui_Cancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(362, 270);
            this.Controls.AddRange(new Control[] { this.lblAdminPwd, this.txtAdminPwd, this.lblAdminConfirm, this.txtAdminConfirm,
                this.lblTUserPwd, this.txtTUserPwd, this.lblTUserConfirm, this.txtTUserConfirm,
                this.chkScanWhiteList, this.chkScanDll, this.chkFaveCompatibility, this.chkDeferReboot, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = AEResourceManager.GetString("tag_aeconfigui_InstallationOptions");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.txtAdminPwd.Text != this.txtAdminConfirm.Text)
            {
                MessageBox.Show(this, AEResourceManager.GetString("tag_aeui_UsersPage_AdminPwdMismatch"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (this.txtTUserPwd.Text != this.txtTUserConfirm.Text)
            {
                MessageBox.Show(this, AEResourceManager.GetString("tag_aeui_UsersPage_TUserPwdMismatch"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            m_invalidWksIds.Clear();
            if (m_dsah != null && m_selectedWorkstations != null)
            {
                AEDBHandler dbHandler = new AEDBHandler(m_dsah);
                foreach (WorkstationId wksId in m_selectedWorkstations.WorkstationIds)
                {
                    // 2 is "secured": the agent refuses an install while protection is on.
                    if (dbHandler.GetWktProtectionState(new List<WorkstationId> { wksId }) == 2)
                    {
                        m_invalidWksIds.Add(wksId);
                    }
                }
                if (m_invalidWksIds.Count > 0 && m_invalidWksIds.Count == m_selectedWorkstations.WorkstationIds.Count)
                {
                    MessageBox.Show(this, AEResourceManager.GetString("tag_tar_InstallNotAllowed_ProtectionIsEnabled"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            this.DialogResult = DialogResult.OK;
        }

        public List<WorkstationId> InvalidWksIdList { get { return m_invalidWksIds; } }
        public string AEAdminPassword { get { return this.txtAdminPwd.Text; } }
        public string AETrustedPassword { get { return this.txtTUserPwd.Text; } }
        public bool AEScanWhiteListEnabled { get { return this.chkScanWhiteList.Checked; } }
        /// <summary>
        /// No file attributes beyond the agent's own are added to the whitelist entries.
        /// </summary>
        public int FileAttributesToAdd { get { return 0; } }
        public bool AEScanDLLEnabled { get { return this.chkScanDll.Checked; } }
        public bool AEbFavCompatibilityEnabled { get { return this.chkFaveCompatibility.Checked; } }
        public bool DeferWksRebootEnabled { get { return this.chkDeferReboot.Checked; } }
    }
}
