/*
 * Binds a policy's general settings (logging, stealth mode, DLL and JAR monitoring, two
 * compatibility flags) to the controls of a borderless settings page. The Load handler and
 * LoadConfigSettings copy values from _Policy.Settings.GeneralSettings into the controls, and
 * SaveConfigSettings writes them back. Each CheckedChanged and TextChanged handler sets
 * _AEPolicy.ApplyEnabled to true, marking that there are changes to apply. The two rolling-log
 * text boxes are kept to 1–10 as the user types, refilled with defaults when left empty, and each
 * valid change refreshes the total-size label.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Obvilix.Core.LoadinServiceExtensions;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class GeneralSettingsDlg : Form, IAEConfigFormBase
    {
        /// <summary>
        /// Source and target of every value shown on this page.
        /// </summary>
        private Policy _Policy;
        /// <summary>
        /// Used here only to raise ApplyEnabled when a control changes.
        /// </summary>
        private AntiExecutablePolicy _AEPolicy;
        /// <summary>
        /// Backing field for IsPageDirty, changed only through its setter.
        /// </summary>
        private bool _IsPageDirty;

        /// <summary>
        /// InitializeComponent must run before SetLocalizedStrings, because it creates the controls
        /// whose text is replaced there.
        /// </summary>
        public GeneralSettingsDlg(Policy policy, AntiExecutablePolicy aePolicy)
        {
            _AEPolicy = aePolicy;
            _Policy = policy;
            InitializeComponent();
            SetLocalizedStrings();
        }

        /// <summary>
        /// lblRollingFilesize is not set here, since SetTotalSizeFileLimitText builds its text from
        /// the current numbers.
        /// </summary>
        private void SetLocalizedStrings()
        {
            gbLogging.Text                              = AEResourceManager.GetString("tag_aeui_NotiPage_grBox_Logging");
            chkLogFile.Text                             = AEResourceManager.GetString("tag_aeui_NotiPage_chk_LogState");
            gbStealthMode.Text                          = AEResourceManager.GetString("tag_aeui_NotiPage_grBox_StealthMode");
            chkHideNotif.Text                           = AEResourceManager.GetString("tag_aeui_NotiPage_chk_HideNotification");
            chkHideIcon.Text                            = AEResourceManager.GetString("tag_aeui_NotiPage_chk_HideIconSystray");
            gbDllExecution.Text                         = AEResourceManager.GetString("tag_aeui_grBox_MonitorDll");
            chkMonDLL.Text                              = AEResourceManager.GetString("tag_aeui_chk_MonitorDll");
            chkMonJAR.Text                              = AEResourceManager.GetString("tag_aeui_chk_MonitorJar");
            gbCompatibilityOpt.Text                     = AEResourceManager.GetString("tag_aeui_NotiPage_grBox_DFCompatibilityMsg");
            chkEnableDeepFreeze.Text                    = AEResourceManager.GetString("tag_aeui_NotiPage_chk_DFCompatibilityMsg");
            chkEnableFaveComp.Text                      = AEResourceManager.GetString("tag_aeui_NotiPage_ChkBox_FAVECompatibilityMsg");
            lblRollingLogFiles.Text                     = AEResourceManager.GetString("tag_aeui_TEModePage_lbl_logfile");
        }

        /// <summary>
        /// The product of the two values goes into the first resource string and the second string
        /// is appended; 4 files of 10 MB each format 40 into the label.
        /// </summary>
        private void SetTotalSizeFileLimitText(int iNumOfLogFiles, int ilogFileSize)
        {
            lblRollingFilesize.Text = string.Format(AEResourceManager.GetString("tag_tempExeModeDlg_lblMBEach"), (iNumOfLogFiles * ilogFileSize)) +
                            AEResourceManager.GetString("tag_tempExeModeDlg_lblTotalSizeInMB");
        }

        /// <summary>
        /// Shared by chkHideIcon, chkHideNotif, chkMonDLL and both compatibility boxes. Setting
        /// Checked from code, as the Load handler does, also raises this when the loaded value
        /// differs, so loading can set ApplyEnabled too.
        /// </summary>
        private void CheckedChanged(object sender, EventArgs e)
        {
            _AEPolicy.ApplyEnabled = true;
        }
        private void chkMonJAR_CheckedChanged(object sender, EventArgs e)
        {
            _AEPolicy.ApplyEnabled = true;
        }

        /// <summary>
        /// MaxLength and the KeyPress handler limit input to two digits, so only 0 and 11–99 fail
        /// the range check. A failing value is replaced by 4 and focus returns to the box; that
        /// assignment re-enters this handler with "4", which passes and updates the label. Example:
        /// typing "12" becomes "4" and the label shows 4 times the file size.
        /// </summary>
        private void txtRollingFileNumber_TextChanged(object sender, EventArgs e)
        {
            // Empty text, as while the user is clearing the box, skips validation but still marks
            // the policy changed.
            if (!string.IsNullOrEmpty(txtRollingFileNumber.Text))
            {
                int iNumOfLogFiles;
                if (!int.TryParse(txtRollingFileNumber.Text, out iNumOfLogFiles)) iNumOfLogFiles = 0;
                if (iNumOfLogFiles  > 10 || iNumOfLogFiles <= 0)
                {
                    txtRollingFileNumber.Text = (4).ToString();
                    txtRollingFileNumber.Focus();
                }
                else
                {
                    // An empty size box counts as 10, the same default its Leave handler restores.
                    int ilogFileSize = string.IsNullOrEmpty(txtRollingFileSize.Text) ? 10 : int.Parse(txtRollingFileSize.Text);
                    SetTotalSizeFileLimitText(iNumOfLogFiles, ilogFileSize);
                }
            }
            _AEPolicy.ApplyEnabled = true;
        }

        /// <summary>
        /// Mirrors the file-number handler, with 10 as the replacement value; with 4 files,
        /// entering "3" gives a total of 12.
        /// </summary>
        private void txtRollingFileSize_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtRollingFileSize.Text))
            {
                int iLogFileSize;
                if (!int.TryParse(txtRollingFileSize.Text, out iLogFileSize)) iLogFileSize = 0;
                if (iLogFileSize > 10 || iLogFileSize <= 0)
                {
                    txtRollingFileSize.Text = (10).ToString();
                    txtRollingFileSize.Focus();
                }
                else
                {
                    int iNumOfLogFiles = string.IsNullOrEmpty(txtRollingFileNumber.Text) ? 4 : int.Parse(txtRollingFileNumber.Text);
                    SetTotalSizeFileLimitText(iNumOfLogFiles, iLogFileSize);
                }
            }
            _AEPolicy.ApplyEnabled = true;
        }

        /// <summary>
        /// The text assignments raise the TextChanged handlers, which clamp stored values outside
        /// 1–10 and build the total-size label. The number box is filled first, while the size box
        /// is still empty, so its handler computes with size 10; the size box's handler then
        /// recomputes with the real size.
        /// </summary>
        private void GeneralSettingsDlg_Load(object sender, EventArgs e)
        {
            chkLogFile.Checked = _Policy.Settings.GeneralSettings.LoggingSettings.Enabled;
            txtRollingFileNumber.Text = _Policy.Settings.GeneralSettings.LoggingSettings.RollingFileNumber.ToString();
            txtRollingFileSize.Text = _Policy.Settings.GeneralSettings.LoggingSettings.RollingFileSize.ToString();
            // chkLogFile_CheckedChanged keeps both boxes' enabled state in step with the checkbox
            // after loading.
            txtRollingFileNumber.Enabled = chkLogFile.Checked;
            txtRollingFileSize.Enabled = chkLogFile.Checked;

            chkHideIcon.Checked = _Policy.Settings.GeneralSettings.StealthModeSettings.HideSysTrayIcon;
            chkHideNotif.Checked = _Policy.Settings.GeneralSettings.StealthModeSettings.HideNotification;

            chkMonDLL.Checked = _Policy.Settings.GeneralSettings.MonitorDllExecution;
            chkMonJAR.Checked = _Policy.Settings.GeneralSettings.MonitorJARExecution;

            chkEnableDeepFreeze.Checked = _Policy.Settings.GeneralSettings.CompatibilitySettings.DFCompatibility;
            chkEnableFaveComp.Checked = _Policy.Settings.GeneralSettings.CompatibilitySettings.FAVECompatibility;
        }

        private void chkLogFile_CheckedChanged(object sender, EventArgs e)
        {
            txtRollingFileNumber.Enabled = chkLogFile.Checked;
            txtRollingFileSize.Enabled = chkLogFile.Checked;
            _AEPolicy.ApplyEnabled = true;
        }

        /// <summary>
        /// Shared by both text boxes; any key other than a digit or backspace is marked handled and
        /// so never reaches the text.
        /// </summary>
        private void txtRollingFileSize_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != '\b')
                e.Handled = true;
        }

        /// <summary>
        /// Without this, a box left empty would be saved as 0 by SaveConfigSettings.
        /// </summary>
        private void txtRollingFileSize_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtRollingFileSize.Text))
            {
                txtRollingFileSize.Text = (10).ToString();
            }
        }

        /// <summary>
        /// Restores the default of 4 for the same reason as the size box's Leave handler.
        /// </summary>
        private void txtRollingFileNumber_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtRollingFileNumber.Text))
            {
                txtRollingFileNumber.Text = (4).ToString();
            }
        }

        #region Interface IAEConfigFormBase methods

        /// <summary>
        /// Any exception returns false; fields assigned before the throw keep their new values in
        /// _Policy.
        /// </summary>
        public bool SaveConfigSettings()
        {
            try
            {
                _Policy.Settings.GeneralSettings.LoggingSettings.Enabled = chkLogFile.Checked;
                // Empty text is stored as 0 rather than a default.
                _Policy.Settings.GeneralSettings.LoggingSettings.RollingFileNumber = string.IsNullOrEmpty(txtRollingFileNumber.Text) ? 0 : int.Parse(txtRollingFileNumber.Text);
                _Policy.Settings.GeneralSettings.LoggingSettings.RollingFileSize = string.IsNullOrEmpty(txtRollingFileSize.Text) ? 0 : int.Parse(txtRollingFileSize.Text);
                
                _Policy.Settings.GeneralSettings.StealthModeSettings.HideNotification = chkHideNotif.Checked;
                _Policy.Settings.GeneralSettings.StealthModeSettings.HideSysTrayIcon = chkHideIcon.Checked;

                _Policy.Settings.GeneralSettings.MonitorDllExecution = chkMonDLL.Checked;
                _Policy.Settings.GeneralSettings.MonitorJARExecution = chkMonJAR.Checked;

                _Policy.Settings.GeneralSettings.CompatibilitySettings.DFCompatibility = chkEnableDeepFreeze.Checked;
                _Policy.Settings.GeneralSettings.CompatibilitySettings.FAVECompatibility = chkEnableFaveComp.Checked;
                
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same copy as the Load handler, except the text boxes' Enabled state is left as it is.
        /// </summary>
        public bool LoadConfigSettings()
        {
            try
            {
                chkLogFile.Checked = _Policy.Settings.GeneralSettings.LoggingSettings.Enabled;
                txtRollingFileNumber.Text = _Policy.Settings.GeneralSettings.LoggingSettings.RollingFileNumber.ToString();
                txtRollingFileSize.Text = _Policy.Settings.GeneralSettings.LoggingSettings.RollingFileSize.ToString();

                chkHideNotif.Checked = _Policy.Settings.GeneralSettings.StealthModeSettings.HideNotification;
                chkHideIcon.Checked = _Policy.Settings.GeneralSettings.StealthModeSettings.HideSysTrayIcon;

                chkMonDLL.Checked = _Policy.Settings.GeneralSettings.MonitorDllExecution;
                chkMonJAR.Checked = _Policy.Settings.GeneralSettings.MonitorJARExecution;

                chkEnableDeepFreeze.Checked = _Policy.Settings.GeneralSettings.CompatibilitySettings.DFCompatibility;
                chkEnableFaveComp.Checked = _Policy.Settings.GeneralSettings.CompatibilitySettings.FAVECompatibility;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts the page whether or not i_bIsCancel is set; range checks happen in the
        /// TextChanged handlers as the user types.
        /// </summary>
        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        public bool IsPageDirty
        {
            get { return _IsPageDirty; }
            set { _IsPageDirty = value; }
        }

        #endregion 
    }
}
