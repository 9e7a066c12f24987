using System;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Confirms a local control list scan; ScanDLL is 1 when DLLs are to be scanned too (the
    /// value LocaScanActionParams takes), else 0.
    /// </summary>
    public class InitiateLCLScanDlg : CoreForm
    {
        private Label lblDescription;
        private CheckBox chkAddDll;
        private Button btnOK;
        private Button btnCancel;

        public InitiateLCLScanDlg()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblDescription = new Label();
            this.chkAddDll = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblDescription.Location = new Point(12, 12);
            this.lblDescription.Size = new Size(330, 50);
            this.lblDescription.Text = AEResourceManager.GetString("tag_InitiateLCLDlg_lblDescription");
            this.chkAddDll.AutoSize = true;
            this.chkAddDll.Location = new Point(12, 70);
            this.chkAddDll.Text = AEResourceManager.GetString("tag_InitiateLCLDlg_chkAddDll");
            this.btnOK.Location = new Point(186, 100);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = AEResourceManager.GetString("tag_aeui_Ok");
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnCancel.Location = new Point(267, 100);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = AEResourceManager.GetString("tag_aeui_Cancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(354, 135);
            this.Controls.AddRange(new Control[] { this.lblDescription, this.chkAddDll, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = AEResourceManager.GetString("tag_InitiateLCL");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public int ScanDLL
        {
            get { return this.chkAddDll.Checked ? 1 : 0; }
        }
    }
}
