using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Warns that some or all of the selected workstations are off or in maintenance mode before
    /// a temporary execution mode task is created. ShowDlg is false once the user asks not to
    /// see the warning again.
    /// </summary>
    public class TEMEnabledWarningDlg : Form
    {
        private Label lblWarningMsg;
        private CheckBox chkDontShow;
        private Button btnContinue;
        private Button btnCancel;

        public TEMEnabledWarningDlg()
        {
            InitializeComponent();
            SetWarningMessage(false);
        }

        private void InitializeComponent()
        {
            this.lblWarningMsg = new Label();
            this.chkDontShow = new CheckBox();
            this.btnContinue = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblWarningMsg.Location = new Point(12, 12);
            this.lblWarningMsg.Size = new Size(330, 60);
            this.chkDontShow.AutoSize = true;
            this.chkDontShow.Location = new Point(12, 80);
            this.chkDontShow.Text = AEResourceManager.GetString("tag_CentralListEmptyInfoDlg_EmptyDlgChkbox");
            this.btnContinue.Location = new Point(186, 110);
            this.btnContinue.Size = new Size(75, 23);
            this.btnContinue.Text = AEResourceManager.GetString("tag_aeMWarningdlg_btnContinue");
            this.btnContinue.DialogResult = DialogResult.OK;
            this.btnCancel.Location = new Point(267, 110);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = AEResourceManager.GetString("tag_aeMWarningdlg_btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.btnContinue;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(354, 145);
            this.Controls.AddRange(new Control[] { this.lblWarningMsg, this.chkDontShow, this.btnContinue, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = AEResourceManager.GetString("tag_wlv_TEMode");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// bSomeWorkstations: only part of the selection is off or in maintenance mode.
        /// </summary>
        public void SetWarningMessage(bool bSomeWorkstations)
        {
            this.lblWarningMsg.Text = AEResourceManager.GetString(bSomeWorkstations ? "tag_aeTEModedlgSomeWks_lblMsg" : "tag_aeTEModedlgAllWks_lblMsg");
        }

        public bool ShowDlg
        {
            get { return !this.chkDontShow.Checked; }
        }
    }
}
