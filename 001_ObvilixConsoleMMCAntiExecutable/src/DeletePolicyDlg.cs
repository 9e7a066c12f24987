/*
 * Confirmation dialog for deleting one named policy, with all of its texts taken from localized
 * resources. Yes sets the dialog result to Yes, which closes a modal dialog with that result. No
 * only closes the dialog, so the caller sees a result other than Yes.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class DeletePolicyDlg : Console.SDK.CoreForm
    {
        private string PolicyToBeDeleted = "";

        public DeletePolicyDlg(string strPolName)
        {
            PolicyToBeDeleted = strPolName;
            InitializeComponent();
            SetLocalizedStrings();
        }

        private void SetLocalizedStrings()
        {
            Text = AEResourceManager.GetString("tag_DelPolicyDlg_TitleTxt");
            // The policy name is substituted into the localized confirmation format string.
            lblConfirmation.Text = string.Format(AEResourceManager.GetString("tag_DelPolicyDlg_lblConfirmation"), PolicyToBeDeleted);
            lblWarning.Text = AEResourceManager.GetString("tag_DelPolicyDlg_lblWarning");
            btnYes.Text = AEResourceManager.GetString("tag_DelPolicyDlg_btnYes");
            btnNo.Text = AEResourceManager.GetString("tag_DelPolicyDlg_btnNo");
        }
        
        private void btnYes_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
