using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class RenamePolicyDlg : CoreForm
    {
        /// <summary>
        /// The name list is kept by reference and must not be null, since OK looks names up in it.
        /// </summary>
        public RenamePolicyDlg(string selectedPolicyName, List<string> listOfPolicyNames)
        {
            m_PolicyNames = listOfPolicyNames;
            m_SelectedPolicyName = selectedPolicyName;
            InitializeComponent();
            SetLocalizedStrings();
            // OK stays disabled until a name with at least one non-space character is typed.
            this.btnOK.Enabled = false;     // default value checking
        }
        
        // Sets localized strings to displaying controls to support multilanguage
        private void SetLocalizedStrings()
        {
            this.Text = AEResourceManager.GetString("tag_RenPolicyDlg_TitleTxt");
            this.lblExistPolicyName.Text = AEResourceManager.GetString("tag_RenPolicyDlg_lblExistPolicyName");
            this.lblPolicyName.Text = m_SelectedPolicyName;
            this.lblNewPolicyName.Text = AEResourceManager.GetString("tag_RenPolicyDlg_lblNewPolicyName");            
            this.btnOK.Text = AEResourceManager.GetString("tag_aeui_Ok");
            this.btnCancel.Text = AEResourceManager.GetString("tag_aeui_Cancel");            
        }
        
        // Click event of OK button
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The trimmed text is both checked and returned by PolicyName, so "A " and "A" count
            // as the same name.
            string currPolicyName = this.txtbxNewPolicyName.Text.Trim();
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

            // The name must be a valid file name. On an invalid character the dialog stays open
            // and keeps the text.
            if(currPolicyName.IndexOfAny(invalidChars) != -1)
            {
                MessageBox.Show(AEResourceManager.GetString("tag_tar_ErrPolicyNameContainsInvalidChar"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            else
            {
                // store the policy name only in case if it doesn't exist in the list of policies. Otherwise alert to the user
                bool exists = m_PolicyNames.Exists(str => str.Equals(currPolicyName, StringComparison.InvariantCultureIgnoreCase));
                // The match ignores case, so "Default" clashes with "default". Clearing the text
                // also disables OK again.
                if (exists)
                {
                    String msg = String.Format(AEResourceManager.GetString("tag_PolicyAlreadyExists"), currPolicyName);
                    MessageBox.Show( this, msg, "Obvilix Anti-Executable", MessageBoxButtons.OK,MessageBoxIcon.Error);
                    this.txtbxNewPolicyName.Text = "";
                    return;
                }

                // This is set only after both checks pass, because btnOK has no DialogResult of
                // its own.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        // Click event of Cancel button
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // Enables the OK button only when a new policy name has been entered
        private void txtbxNewPolicyName_TextChanged(object sender, EventArgs e)
        {
            // Text made only of spaces counts as empty.
            if (this.txtbxNewPolicyName.Text.Trim().Length > 0)
            {
                this.btnOK.Enabled = true;
            }
            else
            {
                this.btnOK.Enabled = false;
            }
        }

        #region Properties
        // Read only property to return the user entered new policy name
        public string PolicyName
        {
            get { return this.txtbxNewPolicyName.Text.Trim(); }
        }
        #endregion
    }
}
