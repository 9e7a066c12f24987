using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// The state of the workstation configuration dialog and the page handlers its designer file
    /// wires: pages are filled from the configuration XML by UpdateUI and written back into it by
    /// the Save*Page methods that OnApply calls.
    /// </summary>
    public partial class AEConfigUI
    {
        #region Members

        private Tracing m_Tracer = new Tracing("AntiExecutableLoadin", "AEConfigUI");
        private ICoreConsole m_console;
        private INetworkCommunication m_WmiHelper;
        private TaskWorkstations m_selectedWorkstations;
        private TaskWorkstations m_PreserveOrgSelectedWorkstations;
        private AEXmlHandler m_AEXmlHandler;
        private TaskId m_CurrTaskId;
        private ETaskDialogState m_eCurrDialogState;
        private Thread m_WebUpdateThread;
        private bool m_bLicKeyChanged;
        private bool m_bUIEnabled = true;
        private bool m_bListViewInitialized;
        private bool bIsConfigImported;
        private bool _bTaskCanceled;
        private bool _ShowOnlyUsersTabPage;
        private List<ConfigECLItem> _LocalList = new List<ConfigECLItem>();
        private List<ConfigECLItem> _PolicyList = new List<ConfigECLItem>();
        private Dictionary<string, PolicySettings> _PolicyNameToSettings;
        private string _UserName;
        private string m_strBMPpath;
        private string m_strReleasetype = string.Empty;
        private Image _AllowBitmap = AEResources.Allow.ToBitmap();
        private Image _BlockBitmap = AEResources.Block.ToBitmap();

        /// <summary>
        /// Raised for each policy whose settings were reloaded after files were added to the
        /// central list from this dialog.
        /// </summary>
        public event ListSavedEventHandler DataRetrieved;

        public ProductInfo ProductInfo { get; set; }

        /// <summary>
        /// Timeout of the configuration tasks this dialog starts.
        /// </summary>
        public double TaskTimeOutPeriod { get; set; }

        private ITaskProcessor m_taskProcessor
        {
            get { return m_console.TaskProcessor; }
        }

        private AEDBHandler m_AEDBHandler
        {
            get { return new AEDBHandler(m_console.CreateDataStoreAccessHelper()); }
        }

        #endregion

        /// <summary>
        /// The dialog the loadin keeps for the configure and manage-users actions, as the central
        /// list dialog is made: the console it works through, the policies and the user that
        /// comments added items.
        /// </summary>
        public AEConfigUI(ICoreConsole console, ProductInfo productInfo, Dictionary<string, PolicySettings> policyNameToSettings, string userName)
        {
            InitializeComponent();
            m_console = console;
            ProductInfo = productInfo;
            _PolicyNameToSettings = policyNameToSettings;
            _UserName = userName;
        }

        #region Page filling

        private string GetDefaultConfigXml()
        {
            return AEResourceManager.GetString("AEConfig");
        }

        /// <summary>
        /// Whole days until the licence in the configuration expires; 0 when it has none or it
        /// has passed.
        /// </summary>
        private int GetDaysRemains()
        {
            long expiry = m_AEXmlHandler == null ? 0 : m_AEXmlHandler.ExpiryDate;
            if (expiry <= 0)
            {
                return 0;
            }
            int days = (DateTime.FromFileTimeUtc(expiry) - DateTime.UtcNow).Days;
            return days < 0 ? 0 : days;
        }

        private static DataTable CreateECLTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Item", typeof(ConfigECLItem));
            foreach (string name in new string[] { "Hash", "Name", "AEAction", "Source", "Type", "Path", "Date", "Comment" })
            {
                table.Columns.Add(name, typeof(string));
            }
            return table;
        }

        /// <summary>
        /// Fills every page from the configuration XML.
        /// </summary>
        private void UpdateUI(string strConfigXml, string strStatusMessage, bool bRetrieved)
        {
            m_bListViewInitialized = false;
            if (m_AEXmlHandler == null)
            {
                m_AEXmlHandler = new AEXmlHandler(strConfigXml);
            }
            else
            {
                m_AEXmlHandler.SetConfigXml(strConfigXml);
            }

            ShowStatusPageControls(m_AEXmlHandler.ProtectionState, m_AEXmlHandler.MKbdMouseMode);
            chk_Reminder.Checked = m_AEXmlHandler.ReminderState;
            comBox_Interval.Text = m_AEXmlHandler.Interval;
            comBox_Units.Text = m_AEXmlHandler.Units;
            OnShowReminderOptions(chk_Reminder.Checked);
            txtBox_LicenseKey.Text = m_AEXmlHandler.LicenseKey;
            lbl_Version.Text = m_AEXmlHandler.WksVersion;
            lbl_Version.Visible = bRetrieved;

            // Users: administrators are the checked entries.
            lstView_AEUsers.Items.Clear();
            List<AEUserInfo> admins;
            List<AEUserInfo> trusted;
            m_AEXmlHandler.GetAEAdminUsers(out admins);
            m_AEXmlHandler.GetTrustedUsers(out trusted);
            foreach (AEUserInfo user in (admins ?? new List<AEUserInfo>()).Concat(trusted ?? new List<AEUserInfo>()))
            {
                if (IsUserInList(user._AEUser))
                {
                    continue;
                }
                ListViewItem item = new ListViewItem("");
                item.SubItems.Add(user._AEUser);
                item.Tag = user._bUser ? "User" : "Group";
                item.Checked = admins != null && admins.Contains(user);
                lstView_AEUsers.Items.Add(item);
            }
            chk_AdminPwd.Checked = m_AEXmlHandler.GetUserPwdState(AEConfigXmlTagConstant.AEADMIN);
            chk_TUserPwd.Checked = m_AEXmlHandler.GetUserPwdState(AEConfigXmlTagConstant.AETUSER);
            OnClickedChkAdminPassword();
            OnClickedChkTUserPassword();

            // Temporary execution mode.
            checkbx_UsrAccess.Checked = m_AEXmlHandler.TEAccessMode;
            if (m_AEXmlHandler.TEAccessModeUser >= 0 && m_AEXmlHandler.TEAccessModeUser < comboBox_UserAccess.Items.Count)
            {
                comboBox_UserAccess.SelectedIndex = m_AEXmlHandler.TEAccessModeUser;
            }
            checkbx_LogFiles.Checked = m_AEXmlHandler.TemLogState;
            txtbx_logFiles.Text = m_AEXmlHandler.TemLogFiles.ToString();
            txtbx_logFileSize.Text = m_AEXmlHandler.TemLogFileSize.ToString();

            // Notifications.
            txtBox_WhiteListViolationMsg.Text = m_AEXmlHandler.AlertWLText;
            txtBox_BlackListViolationMsg.Text = m_AEXmlHandler.AlertBLText;
            chk_LogState.Checked = m_AEXmlHandler.LogModeState;
            lbl_LogFilePath.Text = m_AEXmlHandler.LogFilePath;
            checkBox_HideNotification.Checked = m_AEXmlHandler.StealthMode;
            checkBox_HideIconSystray.Checked = m_AEXmlHandler.SysTrayIconMode;
            checkBox_DFreezeCompatibility.Checked = m_AEXmlHandler.DFCompatibilityMODE;
            checkBox_FAVCompatibility.Checked = m_AEXmlHandler.FAVCompatibilityMODE;
            chkbx_MonitorDll.Checked = m_AEXmlHandler.MonitorDllState;
            chkbx_MonitorJAR.Checked = m_AEXmlHandler.MonitorJARState;

            // Execution control list: a fresh table; the local entries are added again.
            List<ConfigECLItem> localItems = new List<ConfigECLItem>(_LocalList);
            _LocalList.Clear();
            BindingSource bs = new BindingSource();
            bs.DataSource = CreateECLTable();
            dgvFiles.DataSource = bs;
            AddECLItemRow(localItems);

            StatusMessage = strStatusMessage;
            m_bListViewInitialized = true;
        }

        /// <summary>
        /// protectionState: 2 on, 0 off, anything else maintenance (AEDBHandler's numbering).
        /// </summary>
        private void ShowStatusPageControls(int protectionState, bool bKbdMouseMode)
        {
            radbtn_On.Checked = protectionState == 2;
            radbtn_Off.Checked = protectionState == 0;
            radBtnMaintenanceMode.Checked = protectionState != 2 && protectionState != 0;
        }

        private void OnShowReminderOptions(bool bShow)
        {
            comBox_Interval.Enabled = bShow;
            comBox_Units.Enabled = bShow;
        }

        private void OnClickedChkAdminPassword()
        {
            txtBox_AdminNewPwd.Enabled = chk_AdminPwd.Checked;
            txtBox_AdminConfirmPwd.Enabled = chk_AdminPwd.Checked;
        }

        private void OnClickedChkTUserPassword()
        {
            txtBox_TUserNewPwd.Enabled = chk_TUserPwd.Checked;
            txtBox_TUserConfirmPwd.Enabled = chk_TUserPwd.Checked;
        }

        private bool IsUserInList(string strUser)
        {
            foreach (ListViewItem item in lstView_AEUsers.Items)
            {
                if (item.SubItems.Count > 1 && string.Equals(item.SubItems[1].Text, strUser, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private void SetModified()
        {
            EnableApplyBtn(true);
        }

        private void UpdateIdentifileButton()
        {
            btnIdentifile.Enabled = dgvFiles.SelectedRows != null && dgvFiles.SelectedRows.Count == 1;
        }

        #endregion

        #region Page saving

        /// <summary>
        /// An enabled password must be typed the same twice.
        /// </summary>
        private bool ValidatePasswords()
        {
            if (chk_AdminPwd.Checked && !txtBox_AdminNewPwd.Text.Equals(txtBox_AdminConfirmPwd.Text))
            {
                m_console.ShowMessageBox(AEResourceManager.GetString("tag_aeui_UsersPage_AdminPwdMismatch"), AEResourceManager.GetString("tag_NoticeMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (chk_TUserPwd.Checked && !txtBox_TUserNewPwd.Text.Equals(txtBox_TUserConfirmPwd.Text))
            {
                m_console.ShowMessageBox(AEResourceManager.GetString("tag_aeui_UsersPage_TUserPwdMismatch"), AEResourceManager.GetString("tag_NoticeMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        private void SaveStatusPage()
        {
            m_AEXmlHandler.ProtectionState = radbtn_On.Checked ? 2 : (radbtn_Off.Checked ? 0 : 1);
            m_AEXmlHandler.ReminderState = chk_Reminder.Checked;
            m_AEXmlHandler.Interval = comBox_Interval.Text;
            m_AEXmlHandler.Units = comBox_Units.Text;
            if (LicenseChanged)
            {
                m_AEXmlHandler.LicenseKey = txtBox_LicenseKey.Text;
            }
        }

        private void SaveUsersPage()
        {
            List<AEUserInfo> admins = new List<AEUserInfo>();
            List<AEUserInfo> trusted = new List<AEUserInfo>();
            foreach (ListViewItem item in lstView_AEUsers.Items)
            {
                AEUserInfo user = new AEUserInfo();
                user._AEUser = item.SubItems.Count > 1 ? item.SubItems[1].Text : item.Text;
                user._bUser = "User".Equals(item.Tag);
                (item.Checked ? admins : trusted).Add(user);
            }
            m_AEXmlHandler.SaveAEAdminUsers(admins);
            m_AEXmlHandler.SaveAETrustedUsers(trusted);

            m_AEXmlHandler.SetUserPwdState(AEConfigXmlTagConstant.AEADMIN, chk_AdminPwd.Checked);
            if (chk_AdminPwd.Checked && txtBox_AdminNewPwd.Text.Length > 0)
            {
                m_AEXmlHandler.UpdateUserPwd(AEConfigXmlTagConstant.AEADMIN, txtBox_AdminNewPwd.Text);
            }
            m_AEXmlHandler.SetUserPwdState(AEConfigXmlTagConstant.AETUSER, chk_TUserPwd.Checked);
            if (chk_TUserPwd.Checked && txtBox_TUserNewPwd.Text.Length > 0)
            {
                m_AEXmlHandler.UpdateUserPwd(AEConfigXmlTagConstant.AETUSER, txtBox_TUserNewPwd.Text);
            }
        }

        private void SaveNotificationsPage()
        {
            m_AEXmlHandler.AlertWLText = ValidateText(txtBox_WhiteListViolationMsg.Text);
            m_AEXmlHandler.AlertBLText = ValidateText(txtBox_BlackListViolationMsg.Text);
            if (m_strBMPpath != null)
            {
                m_AEXmlHandler.AlertBmpPath = m_strBMPpath;
            }
            m_AEXmlHandler.LogModeState = chk_LogState.Checked;
            m_AEXmlHandler.StealthMode = checkBox_HideNotification.Checked;
            m_AEXmlHandler.SysTrayIconMode = checkBox_HideIconSystray.Checked;
            m_AEXmlHandler.DFCompatibilityMODE = checkBox_DFreezeCompatibility.Checked;
            m_AEXmlHandler.FAVCompatibilityMODE = checkBox_FAVCompatibility.Checked;
            m_AEXmlHandler.MonitorDllState = chkbx_MonitorDll.Checked;
            m_AEXmlHandler.MonitorJARState = chkbx_MonitorJAR.Checked;
        }

        #endregion

        #region Designer event handlers

        private void tabControl_AE_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // While a retrieve or apply runs the pages stay where they are.
            if (!m_bUIEnabled)
            {
                e.Cancel = true;
            }
        }

        private void tabControl_AE_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl_AE.SelectedTab == tabPage_ExecutionControlList)
            {
                SetEntriesLabel();
            }
        }

        private void ShowECLView()
        {
            dgvFiles.Visible = !rdbShowPublishers.Checked;
            tvPublishers.Visible = rdbShowPublishers.Checked;
            BindingSource bs = dgvFiles.DataSource as BindingSource;
            if (bs != null)
            {
                string type = rdbFolders.Checked ? AEResourceManager.GetString("tag_column_Folder") : AEResourceManager.GetString("tag_column_File");
                bs.Filter = rdbShowPublishers.Checked ? null : string.Format("[Type] = '{0}'", (type ?? string.Empty).Replace("'", "''"));
            }
            SetEntriesLabel();
            UpdateIdentifileButton();
        }

        private void rdbShowFile_CheckedChanged(object sender, EventArgs e)
        {
            ShowECLView();
        }

        private void rdbFolders_CheckedChanged(object sender, EventArgs e)
        {
            ShowECLView();
        }

        private void rbShowPublishers_CheckedChanged(object sender, EventArgs e)
        {
            ShowECLView();
        }

        private void radBtnMaintenanceMode_Click(object sender, EventArgs e)
        {
            SetModified();
        }

        private void comBox_Units_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetModified();
        }

        private void txtBox_BlackListViolationMsg_KeyPress(object sender, KeyPressEventArgs e)
        {
            SetModified();
        }

        private void picBox_About_Clicked(object sender, EventArgs e)
        {
            lbl_ProdName.Focus();
        }

        private void linkLabel_Update_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            linkLabel_Update.LinkVisited = true;
        }

        private void lbl_LogPath_OnMouseEnter(object sender, EventArgs e)
        {
            // The label is narrow; the full path shows as its tool tip.
            new ToolTip().SetToolTip(lbl_LogFilePath, lbl_LogFilePath.Text);
        }

        private void lstView_AEUsers_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && btn_RemoveUser.Enabled)
            {
                OnRemoveSelected();
                e.Handled = true;
            }
        }

        private void lstView_AEUsers_KeyUp(object sender, KeyEventArgs e)
        {
            btn_RemoveUser.Enabled = lstView_AEUsers.SelectedItems.Count > 0;
        }

        private void lstView_AEUsers_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
            if (e.Item != null && e.Item.SubItems.Count > 1)
            {
                e.Item.ToolTipText = e.Item.SubItems[1].Text;
            }
        }

        private void lstView_AEUsers_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!m_bUIEnabled)
            {
                e.NewValue = e.CurrentValue;
            }
        }

        private void lstView_AEUsers_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void lstView_AEUsers_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void lstView_AEUsers_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            lstView_AEUsers.Sorting = lstView_AEUsers.Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            lstView_AEUsers.Sort();
        }

        private void dgvFiles_SelectionChanged(object sender, EventArgs e)
        {
            SetEntriesLabel();
            UpdateIdentifileButton();
            bool bLocalOnly = OnlySingleSource() && dgvFiles.SelectedRows.Cast<DataGridViewRow>().All(r => AEResourceManager.GetString("tag_Local").Equals(r.Cells["Source"].Value));
            btnRemove.Enabled = bLocalOnly;
            btnAllow.Enabled = bLocalOnly && OnlySingleAction();
            btnBlock.Enabled = btnAllow.Enabled;
        }

        private void dgvFiles_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                DataGridView.HitTestInfo hit = dgvFiles.HitTest(e.X, e.Y);
                if (hit.RowIndex >= 0 && !dgvFiles.Rows[hit.RowIndex].Selected)
                {
                    dgvFiles.ClearSelection();
                    dgvFiles.Rows[hit.RowIndex].Selected = true;
                }
            }
        }

        private void dgvFiles_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            UpdateIdentifileButton();
        }

        private void dgvFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                RemoveFileRow();
                e.Handled = true;
            }
        }

        private void dgvFiles_DataSourceChanged(object sender, EventArgs e)
        {
            if (dgvFiles.Columns.Contains("Item"))
            {
                dgvFiles.Columns["Item"].Visible = false;
            }
        }

        private void dgvFiles_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            SetEntriesLabel();
        }

        private void dgvFiles_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_bListViewInitialized)
            {
                SetModified();
            }
        }

        /// <summary>
        /// The action column shows the allow or block image before its text.
        /// </summary>
        private void dgvFiles_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || dgvFiles.Columns[e.ColumnIndex].Name != "AEAction")
            {
                return;
            }
            e.PaintBackground(e.ClipBounds, true);
            Image image = ImageToDraw(e.RowIndex);
            int size = Math.Min(16, e.CellBounds.Height - 2);
            if (image != null)
            {
                e.Graphics.DrawImage(image, e.CellBounds.Left + 2, e.CellBounds.Top + (e.CellBounds.Height - size) / 2, size, size);
            }
            TextRenderer.DrawText(e.Graphics, StringToDraw(e.RowIndex), e.CellStyle.Font,
                                  new Rectangle(e.CellBounds.Left + size + 4, e.CellBounds.Top, e.CellBounds.Width - size - 4, e.CellBounds.Height),
                                  e.CellStyle.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            e.Handled = true;
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveFileRow();
        }

        private void btnIdentifile_Click(object sender, EventArgs e)
        {
            GoogleSearch_Click(sender, e);
        }

        /// <summary>
        /// Scans the chosen files or folder (AEScanner) and adds the entries as local rows.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            string selection = string.Empty;
            bool bSubFolders = false, bIncludeDlls = false, bAllow = true, bFile = true;
            if (!ShowBrowseFileFolderDlg(ref selection, ref bSubFolders, ref bIncludeDlls, ref bAllow, ref bFile) || string.IsNullOrEmpty(selection))
            {
                return;
            }
            string comment = string.Format(AEResourceManager.GetString("tag_column_Comment"), _UserName, DateTime.Now.ToShortDateString());
            IntPtr outputECL = IntPtr.Zero;
            AELoadinConstants.ScanEcl(selection, bAllow, bSubFolders, bIncludeDlls, 1, comment, ref outputECL);
            string ecl = string.Empty;
            if (outputECL != IntPtr.Zero)
            {
                ecl = Marshal.PtrToStringBSTR(outputECL);
                AELoadinConstants.SysFreeString(outputECL);
            }
            List<ConfigECLItem> items = GetECLItemsFromXML(ecl, bAllow);
            bool bAdded = bFile ? AddECLItemRow(items) : AddNewlyFolderItem(items);
            if (bAdded)
            {
                SetModified();
            }
            SetEntriesLabel();
        }

        #endregion
    }
}
