using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Asks for the name of a new policy. The name must be a valid file name and, ignoring case,
    /// differ from every existing policy name (the rules RenamePolicyDlg applies).
    /// </summary>
    public class NewPolicyDialog : CoreForm
    {
        private readonly List<string> m_PolicyNames;
        private Label lblPolicyName;
        private TextBox txtbxPolicyName;
        private Button btnOK;
        private Button btnCancel;

        public NewPolicyDialog(List<string> existingPolicyNames)
        {
            m_PolicyNames = existingPolicyNames ?? new List<string>();
            InitializeComponent();
            this.btnOK.Enabled = false;
        }

        private void InitializeComponent()
        {
            this.lblPolicyName = new Label();
            this.txtbxPolicyName = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblPolicyName.AutoSize = true;
            this.lblPolicyName.Location = new Point(12, 15);
            this.lblPolicyName.Text = AEResourceManager.GetString("tag_NewPolicyDlg_lblPolicyName");
            this.txtbxPolicyName.Location = new Point(12, 35);
            this.txtbxPolicyName.Size = new Size(300, 20);
            this.txtbxPolicyName.TextChanged += new EventHandler(this.txtbxPolicyName_TextChanged);
            this.btnOK.Location = new Point(156, 70);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = AEResourceManager.GetString("tag_aeui_Ok");
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Location = new Point(237, 70);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = AEResourceManager.GetString("tag_aeui_Cancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(324, 105);
            this.Controls.AddRange(new Control[] { this.lblPolicyName, this.txtbxPolicyName, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = AEResourceManager.GetString("tag_NewPolicyDlg_TitleTxt");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void txtbxPolicyName_TextChanged(object sender, EventArgs e)
        {
            this.btnOK.Enabled = this.txtbxPolicyName.Text.Trim().Length > 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string name = this.PolicyName;
            if (name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
            {
                MessageBox.Show(AEResourceManager.GetString("tag_tar_ErrPolicyNameContainsInvalidChar"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (m_PolicyNames.Exists(str => str.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBox.Show(this, String.Format(AEResourceManager.GetString("tag_PolicyAlreadyExists"), name), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }

        public string PolicyName
        {
            get { return this.txtbxPolicyName.Text.Trim(); }
        }
    }
}
