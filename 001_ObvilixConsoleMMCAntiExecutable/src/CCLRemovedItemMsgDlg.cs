/*
 * Message dialog that shows a localized warning and lists the policy names passed in, closing when
 * OK is clicked.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class CCLRemovedItemMsgDlg : CoreForm
    {
        #region Constructor

        public CCLRemovedItemMsgDlg(List<string> policyName)
        {
            // The caller's list is stored as given, not copied, and is read only when the form
            // loads.
            _PolicyName = policyName;
            InitializeComponent();
            SetLocalizedStrings();
        }

        private void SetLocalizedStrings()
        {
            this.Text = AEResourceManager.GetString("tag_ae_ProductMotto");
            this.lblDescription.Text = AEResourceManager.GetString("tag_RemoveItem_Warning_Message");
            this.btnOk.Text = AEResourceManager.GetString("tag_common_btnOk");            
        }

        #endregion

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CCLRemovedItemMsgDlg_Load(object sender, EventArgs e)
        {
            // A null or empty list leaves the list box blank while the localized description still
            // shows.
            if(_PolicyName != null && _PolicyName.Count > 0)
            {
                foreach(string policyName in _PolicyName)
                {
                    this.listBoxPolicyName.Items.Add(policyName);
                }
            }
        }
    }
}
