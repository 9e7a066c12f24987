/*
 * Settings page for temporary execution mode that shows logging and user-access options from a
 * TemporaryExecutionMode object and writes them back on save. The two numeric boxes accept digits
 * only and are held to 1–10 on each edit. They refill with defaults when left empty. A valid edit
 * refreshes a label showing total disk space as file count times file size. Every user change sets
 * ApplyEnabled on the shared policy. LoadConfigSettings and SaveConfigSettings copy values between
 * controls and settings, returning false instead of throwing when a step fails.
 */
using System;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class TemporaryExecutionModeDlg : Form, IAEConfigFormBase
    {
        #region Constructor
        /// <summary>
        /// Source of every value shown on this page and target of SaveConfigSettings.
        /// </summary>
        private TemporaryExecutionMode _TEMSettings;
        /// <summary>
        /// Only its ApplyEnabled flag is used here, and each change handler sets it to true.
        /// </summary>
        private AntiExecutablePolicy _AEPolicy;
        public TemporaryExecutionModeDlg(TemporaryExecutionMode temMode, AntiExecutablePolicy aePolicy)
        {
            _AEPolicy = aePolicy;
            _TEMSettings = temMode;
            InitializeComponent();
            SetLocalizedStrings();
        }

        private void SetLocalizedStrings()
        {
            this.gbTempExeMode.Text = AEResourceManager.GetString("tag_wlv_TEMode");
            this.chkTEM.Text = AEResourceManager.GetString("tag_aeui_TEModePage_chk_LogConfigDesc");
            this.lblRollingLog.Text = AEResourceManager.GetString("tag_aeui_TEModePage_lbl_logfile");
            this.lblMBEach.Text = AEResourceManager.GetString("tag_tempExeModeDlg_lblMBEach");
            this.lblTotalSizeInMB.Text = AEResourceManager.GetString("tag_tempExeModeDlg_lblTotalSizeInMB");
            this.chkAccessTEM.Text = AEResourceManager.GetString("tag_aeui_TEModePage_chk_UsrAccessMode");
            this.cmbExecutionMode.Items.Add(AEResourceManager.GetString("tag_aeui_CmbBox_AllUsers"));
            this.cmbExecutionMode.Items.Add(AEResourceManager.GetString("tag_aeui_CmbBox_AEUsers"));
            this.cmbExecutionMode.Items.Add(AEResourceManager.GetString("tag_aeui_CmbBox_AEAdmin"));
        }
        #endregion

        private void SetTotalSizeFileLimitText(int iNumOfLogFiles, int ilogFileSize)
        {
            // The localized format receives the product as text; for example, 4 files of 10 MB
            // gives "40".
            this.lblTotalSizeInMB.Text = string.Format(AEResourceManager.GetString("tag_tempExeModeDlg_lblTotalSizeInMB"), (iNumOfLogFiles * ilogFileSize).ToString());
        }

        /// <summary>
        /// Setting Text and Checked here fires the change handlers, so values can be clamped and
        /// ApplyEnabled set during load. The combo selection is not restored here, only in
        /// LoadConfigSettings.
        /// </summary>
        private void TemporaryExecutionModeDlg_Load(object sender, System.EventArgs e)
        {
            this.txtTEMRollingFiles.Text = _TEMSettings.RollingFileNumber.ToString();
            this.txtTEMRollingFilesLimit.Text = _TEMSettings.RollingFileSize.ToString();
            this.chkAccessTEM.Checked = _TEMSettings.UserAccessEnabled;
            this.chkTEM.Checked = _TEMSettings.LoggingEnabled;
            this.txtTEMRollingFiles.Enabled = this.chkTEM.Checked ? true : false;
            this.txtTEMRollingFilesLimit.Enabled = this.chkTEM.Checked ? true : false;
            this.cmbExecutionMode.Enabled = this.chkAccessTEM.Checked ? true : false;
        }

        /// <summary>
        /// Handler for the user-access checkbox; the execution-mode combo is usable only while that
        /// box is checked.
        /// </summary>
        private void CheckedChanged(object sender, System.EventArgs e)
        {
            _AEPolicy.ApplyEnabled = true;
            cmbExecutionMode.Enabled = this.chkAccessTEM.Checked ? true : false;
        }

        private void txtTEMRollingFiles_TextChanged(object sender, System.EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTEMRollingFiles.Text))
            {
                int iNumOfLogFiles;
                // Text that does not parse, such as pasted letters, counts as 0 and so takes the
                // out-of-range branch.
                if (!Int32.TryParse(txtTEMRollingFiles.Text, out iNumOfLogFiles)) iNumOfLogFiles = 0;
                // Valid range is 1 to 10, and values such as 0 or 25 become 4. Setting Text
                // re-enters this handler, which then sees 4 and updates the total.
                if (iNumOfLogFiles > 10 || iNumOfLogFiles <= 0)
                {
                    //log file count cannot be more than 10 so overwrite to 4.
                    txtTEMRollingFiles.Text = "4";
                    //Focus will be on the text box if it goes beyond the range.
                    txtTEMRollingFiles.Focus();
                }
                else
                {
                    // An empty size box counts as the default of 10 MB for the total.
                    int ilogFileSize = string.IsNullOrEmpty(txtTEMRollingFilesLimit.Text) ? 10 : Int32.Parse(txtTEMRollingFilesLimit.Text);
                    this.SetTotalSizeFileLimitText(iNumOfLogFiles, ilogFileSize);
                }
            }
            // Set on every edit, including when the box was emptied or reset.
            _AEPolicy.ApplyEnabled = true;
        }

        private void txtTEMRollingFilesLimit_TextChanged(object sender, System.EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTEMRollingFilesLimit.Text))
            {
                int ilogFileSize;
                if (!Int32.TryParse(txtTEMRollingFilesLimit.Text, out ilogFileSize)) ilogFileSize = 0;
                // Same 1–10 rule, but an out-of-range size resets to 10; for example, 12 becomes
                // 10 and the re-entered handler shows file count × 10.
                if (ilogFileSize > 10 || ilogFileSize <= 0)
                {
                    //log file size cannot be more than 10 so overwrite to 10.
                    txtTEMRollingFilesLimit.Text = "10";
                    //Focus will be on the text box if it goes beyond the range.
                    txtTEMRollingFilesLimit.Focus();
                }
                else
                {
                    // An empty count box counts as the default of 4 files.
                    int iNumOfLogFiles = string.IsNullOrEmpty(txtTEMRollingFiles.Text) ? 4 : Int32.Parse(txtTEMRollingFiles.Text);
                    this.SetTotalSizeFileLimitText(iNumOfLogFiles, ilogFileSize);
                }
            }
            _AEPolicy.ApplyEnabled = true;
        }

        private void cmbExecutionMode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _AEPolicy.ApplyEnabled = true;
        }

        private void chkTEM_CheckedChanged(object sender, System.EventArgs e)
        {
            _AEPolicy.ApplyEnabled = true;
            txtTEMRollingFiles.Enabled = this.chkTEM.Checked ? true : false;
            txtTEMRollingFilesLimit.Enabled = this.chkTEM.Checked ? true : false;

        }

        /// <summary>
        /// Shared by both numeric boxes: only digits (codes 48–57) and Backspace get through, and
        /// any other key is marked handled and dropped.
        /// </summary>
        private void txtTEMRollingFiles_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar < (char)48 || e.KeyChar > (char)57)
            {
                if (e.KeyChar != (char)8)       // (char)8 : Backspace
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Leaving the box empty restores 10 MB, which fires TextChanged and refreshes the total.
        /// </summary>
        private void txtTEMRollingFilesLimit_Leave(object sender, System.EventArgs e)
        {
            if(string.IsNullOrEmpty(txtTEMRollingFilesLimit.Text))
            {
                txtTEMRollingFilesLimit.Text = "10";
            }
        }

        /// <summary>
        /// Leaving the box empty restores 4 files, and the total refreshes the same way.
        /// </summary>
        private void txtTEMRollingFiles_Leave(object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(txtTEMRollingFiles.Text))
            {
                txtTEMRollingFiles.Text = "4";
            }
        }

        #region IAEConfigFormBase Interface implementation

        /// <summary>
        /// Copies controls into the settings in order. A failed Parse, for example on an empty box,
        /// returns false, but fields assigned before it keep their new values. UserType gets the
        /// combo index, which is -1 when nothing is selected.
        /// </summary>
        public bool SaveConfigSettings()
        {
            try
            {
                _TEMSettings.LoggingEnabled = chkTEM.Checked;
                _TEMSettings.RollingFileNumber = Int32.Parse(txtTEMRollingFiles.Text);
                _TEMSettings.RollingFileSize = Int32.Parse(txtTEMRollingFilesLimit.Text);
                _TEMSettings.UserAccessEnabled = chkAccessTEM.Checked;
                _TEMSettings.UserType = cmbExecutionMode.SelectedIndex;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reverse of SaveConfigSettings that also sets the combo index and total label directly.
        /// An index outside the three combo items makes the setter throw, so the method returns
        /// false with the earlier controls already updated.
        /// </summary>
        public bool LoadConfigSettings()
        {
            try
            {
                chkTEM.Checked = _TEMSettings.LoggingEnabled;
                txtTEMRollingFiles.Text = _TEMSettings.RollingFileNumber.ToString();
                txtTEMRollingFilesLimit.Text = _TEMSettings.RollingFileSize.ToString();
                chkAccessTEM.Checked = _TEMSettings.UserAccessEnabled;
                cmbExecutionMode.SelectedIndex = _TEMSettings.UserType;
                lblTotalSizeInMB.Text = string.Format(AEResourceManager.GetString("tag_tempExeModeDlg_lblTotalSizeInMB"), (_TEMSettings.RollingFileNumber * _TEMSettings.RollingFileSize).ToString());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts the page whether or not it is being cancelled.
        /// </summary>
        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        public bool IsPageDirty { get { return _IsPageDirty; } set { _IsPageDirty = value; } }

        private bool _IsPageDirty;

        #endregion
    }
}
