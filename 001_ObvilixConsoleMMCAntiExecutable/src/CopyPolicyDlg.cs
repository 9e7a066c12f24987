using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Picks the policy the selected policy is copied to: one of the offered policies (other than
    /// the source) or a new name that is a valid file name.
    /// </summary>
    public class CopyPolicyDlg : CoreForm
    {
        private readonly string m_SourcePolicy;
        private Label lblSourcePolicy;
        private Label lblDestPolicy;
        private ComboBox cmbDestPolicy;
        private Label lblNote;
        private Button btnCopy;
        private Button btnCancel;

        public CopyPolicyDlg(List<string> policyNames, string sourcePolicyName)
        {
            m_SourcePolicy = sourcePolicyName;
            InitializeComponent();
            foreach (string name in policyNames)
            {
                if (!string.Equals(name, sourcePolicyName, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.cmbDestPolicy.Items.Add(name);
                }
            }
            this.btnCopy.Enabled = false;
        }

        private void InitializeComponent()
        {
            this.lblSourcePolicy = new Label();
            this.lblDestPolicy = new Label();
            this.cmbDestPolicy = new ComboBox();
            this.lblNote = new Label();
            this.btnCopy = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblSourcePolicy.AutoSize = true;
            this.lblSourcePolicy.Location = new Point(12, 15);
            this.lblSourcePolicy.Text = AEResourceManager.GetString("tag_CopyPolicyDlg_lblSourcePolicy") + " " + m_SourcePolicy;
            this.lblDestPolicy.AutoSize = true;
            this.lblDestPolicy.Location = new Point(12, 40);
            this.lblDestPolicy.Text = AEResourceManager.GetString("tag_CopyPolicyDlg_lblDestPolicy");
            this.cmbDestPolicy.Location = new Point(12, 60);
            this.cmbDestPolicy.Size = new Size(300, 21);
            this.cmbDestPolicy.DropDownStyle = ComboBoxStyle.DropDown;
            this.cmbDestPolicy.TextChanged += new EventHandler(this.cmbDestPolicy_TextChanged);
            this.lblNote.Location = new Point(12, 90);
            this.lblNote.Size = new Size(300, 30);
            this.lblNote.Text = AEResourceManager.GetString("tag_CopyPolicyDlg_lblNote");
            this.btnCopy.Location = new Point(156, 125);
            this.btnCopy.Size = new Size(75, 23);
            this.btnCopy.Text = AEResourceManager.GetString("tag_CopyPolicyDlg_btnCopyPolicy");
            this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
            this.btnCancel.Location = new Point(237, 125);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = AEResourceManager.GetString("tag_aeui_Cancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(324, 160);
            this.Controls.AddRange(new Control[] { this.lblSourcePolicy, this.lblDestPolicy, this.cmbDestPolicy, this.lblNote, this.btnCopy, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = AEResourceManager.GetString("tag_CopyPolicyDlg_TitleTxt");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void cmbDestPolicy_TextChanged(object sender, EventArgs e)
        {
            string name = this.DestPolicy;
            this.btnCopy.Enabled = name.Length > 0 && !string.Equals(name, m_SourcePolicy, StringComparison.InvariantCultureIgnoreCase);
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            if (this.DestPolicy.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
            {
                MessageBox.Show(AEResourceManager.GetString("tag_tar_ErrPolicyNameContainsInvalidChar"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The policy to copy to: an existing one picked from the list or a new name.
        /// </summary>
        public string DestPolicy
        {
            get { return this.cmbDestPolicy.Text.Trim(); }
        }
    }
}
