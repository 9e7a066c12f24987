/*
 * Collects the credentials for a workstation account: whether it is a local or a domain account,
 * the domain name, and the user name. On OK, the dialog trims both text boxes and requires a
 * domain when the domain option is checked. It then validates the user name. Only when every check
 * passes does it build a WksConnectionInfo, store it in m_objConninfo, and close with OK. Callers
 * read the result through GetWksConnInfo after the dialog closes. The two radio handlers keep the
 * domain box usable only in domain mode.
 */
#region "Using Directives"

using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

#endregion


namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Represents the windows form dialog for Anti-Executable 
    /// Workstation account creds credentials.
    /// </summary>
    public partial class AEWksUserCredentialDlg : CoreForm
    {
        Tracing m_Tracer = new Tracing("AntiExecutableLoadin", "AEWksUserCredentialDlg");

        /// <summary>
        /// Starts as a new instance, so GetWksConnInfo returns a non-null object even when the user
        /// cancels.
        /// </summary>
        WksConnectionInfo m_objConninfo = new WksConnectionInfo();

        #region " Constructor "

        /// <summary>
        /// Public constructor
        /// </summary>
        public AEWksUserCredentialDlg()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the controls it writes to are created
            // there.
            SetLocalisedString();

            //set maxlength of text boxes
            textBox_Domain.MaxLength = 255;
            textBox_UserName.MaxLength = 20;

            //set the rad buttons
            radBtn_DomainAcc.Checked = true;
            // Checking the domain option above fires radBtn_DomainAcc_CheckedChanged, which
            // enables the domain box, so the dialog opens in domain mode.
            radBtn_LocalWksAcc.Checked = false;
        }

        #endregion

        #region " Private Functions "

        /// <summary>
        /// Sets Localized strings onto the UI controls
        /// </summary>
        private void SetLocalisedString()
        {
            this.Text = AEResourceManager.GetString("tag_aeUserCredui_Title");
            this.lbl_AEWksUserCredentialDlgDesc.Text = AEResourceManager.GetString("tag_aeUserCredui_lblUserCredDescription");
            this.grBox_AEWksUserCredentialDlgDesc.Text = AEResourceManager.GetString("tag_aeUserCredui_grboxDescription");

            this.radBtn_LocalWksAcc.Text = AEResourceManager.GetString("tag_aeUserCredui_radbtn_LocalWksAcc");
            this.radBtn_DomainAcc.Text = AEResourceManager.GetString("tag_aeUserCredui_radbtnDomainAcc");

            this.lbl_Domain.Text = AEResourceManager.GetString("tag_aeUserCredui_lblDomain");
            this.lbl_UserName.Text = AEResourceManager.GetString("tag_aeUserCredui_lblUserName");

            this.btn_OK.Text = AEResourceManager.GetString("tag_aeUserCredui_btnOk");
            this.btn_Cancel.Text = AEResourceManager.GetString("tag_aeUserCredui_btnCancel");
        }

        /// <summary>
        /// OK button click handler for vaiidating and returning the data
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            //trim it
            this.textBox_Domain.Text = this.textBox_Domain.Text.ToString().Trim();
            // The trimmed text is written back into the boxes, so the checks below and
            // GetWksCredentialInfo all see it. For example, "  CORP  " becomes "CORP".
            this.textBox_UserName.Text = this.textBox_UserName.Text.ToString().Trim();

            // A domain is required only for domain accounts. In local mode the box has been
            // cleared and disabled, so an empty domain is expected there.
            if (radBtn_DomainAcc.Checked && string.IsNullOrEmpty(this.textBox_Domain.Text))
            {
                MessageBox.Show(AEResourceManager.GetString("tag_aeUserCredui_DomainEmpty"),
                                AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                this.textBox_Domain.Focus();

                return;
            }

            // On failure the dialog stays open; ValidateUserName has already shown the error and
            // focused the user name box.
            if (ValidateUserName())
            {
                m_objConninfo = GetWksCredentialInfo();

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Returns false for an empty name, for a name containing any character in
        /// AE_WKT_USER_NAME_INVALID_CHAR, or for a name made only of spaces and dots. Each
        /// rejection first shows an error box and focuses the user name field.
        /// </summary>
        private bool ValidateUserName()
        {
            string sUserName = this.textBox_UserName.Text.ToString();

            if (string.IsNullOrEmpty(sUserName))
            {
                MessageBox.Show(AEResourceManager.GetString("tag_aeUserCredui_UserEmpty"),
                                AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                this.textBox_UserName.Focus();

                return false;
            }

            // The pattern matches names such as "..." or ". .". A name like "a.b" passes. Because
            // the text was already trimmed, an all-space name is caught earlier as empty.
            if ((sUserName.IndexOfAny(AELoadinConstants.AE_WKT_USER_NAME_INVALID_CHAR) >= 0) ||
                (Regex.IsMatch(sUserName, "^([ .]*)$")))
            {
                MessageBox.Show(AEResourceManager.GetString("tag_aeUserCredui_InvalidUser"),
                                AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                this.textBox_UserName.Focus();

                return false;
            }

            return true;
        }

        private WksConnectionInfo GetWksCredentialInfo()
        {
            // DomainName keeps only the text before the first dot, so "corp.example.com" becomes
            // "corp". A name with no dot is kept whole, and an empty box gives "".
            return new WksConnectionInfo()
                    {
                        IsLocalAccount = this.radBtn_LocalWksAcc.Checked,

                        DomainName = this.textBox_Domain.Text.ToString().Split('.')[0],

                        WksUserName = this.textBox_UserName.Text.ToString()
                    };
        }

        /// <summary>
        /// Cancel button click handler
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Rad button chauge event handler
        /// </summary>
        private void radBtn_DomainAcc_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radBtn_DomainAcc.Checked)
            {
                // This handler only enables the box; disabling it is left to
                // radBtn_LocalWksAcc_CheckedChanged.
                this.textBox_Domain.Enabled = true;
            }
        }

        /// <summary>
        /// Rad button chauge event handler
        /// </summary>
        private void radBtn_LocalWksAcc_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radBtn_LocalWksAcc.Checked)
            {
                // Clearing the box stops a domain typed earlier from being carried into
                // local-account credentials, because GetWksCredentialInfo reads the box in either
                // mode.
                this.textBox_Domain.Text = "";
                this.textBox_Domain.Enabled = false;
            }
        }

        #endregion

        #region " Public Properties "

        /// <summary>
        /// Return Workstation credential
        /// </summary>
        public WksConnectionInfo GetWksConnInfo
        {
            get
            {
                // Holds the credentials built by the last OK; after Cancel it is the instance the
                // field started with.
                return m_objConninfo;
            }
        }
        #endregion
    }
}
