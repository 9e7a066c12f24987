/*
 * Context actions on the execution control list grid, plus the form's handling when it is hidden.
 * Allow and Block rewrite the action and trusted cells of the selected local rows and update the
 * matching ConfigECLItem; the form is marked modified when an item changed. AddToCCL lets the user
 * pick policies and sends the selected local file rows to the central list through
 * CentralListFileManager. It then reloads each picked policy's settings into _PolicyNameToSettings
 * and raises DataRetrieved. When the form is hidden, a retrieval in progress is cancelled and task
 * event subscriptions end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obvilix.Console.SDK;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEConfigUI : CoreForm, ITaskEventSubscriber 
    {
        /// <summary>
        /// Opens the default browser with a web search for the Name cell of the first selected row;
        /// the value is URL-escaped first. An empty selection does nothing.
        /// </summary>
        private void GoogleSearch_Click(object sender, EventArgs e)
        {
            if ((dgvFiles.SelectedRows != null) && (dgvFiles.SelectedRows.Count > 0))
            {
                System.Diagnostics.Process.Start(string.Format("http://google.com/search?q={0}", Uri.EscapeDataString(dgvFiles.SelectedRows[0].Cells["Name"].Value.ToString())));
            }
        }

        /// <summary>
        /// Row indexes are gathered first and ordered by the grid's sort direction before any row
        /// is changed. Only rows whose Source text is the localized local label change: the action
        /// becomes Allow and Trusted is unchecked but left editable. The row's ConfigECLItem, in
        /// cell 0, is flagged allowed. Rows of other sources are left as they are.
        /// </summary>
        private void Allow_Click(object sender, EventArgs e)
        {
            if ((dgvFiles.SelectedRows != null) && (dgvFiles.SelectedRows.Count > 0))
            {
                List<int> lstSelectedItems = new List<int>();
                for (int selection = 0; selection < dgvFiles.SelectedRows.Count; selection++)
                {
                    lstSelectedItems.Add(dgvFiles.SelectedRows[selection].Index);
                }

                if (dgvFiles.SortOrder == System.Windows.Forms.SortOrder.Descending)
                {
                    var sortedList = from dbl in lstSelectedItems orderby dbl descending select dbl;
                    lstSelectedItems = sortedList.ToList();
                }
                else if (dgvFiles.SortOrder == System.Windows.Forms.SortOrder.Ascending)
                {
                    lstSelectedItems.Sort();
                }

                bool bSet = false;

                foreach (int iNode in lstSelectedItems)
                {
                    if (dgvFiles.Rows[iNode].Cells["Source"].Value.ToString() == AEResourceManager.GetString("tag_Local"))
                    {
                        dgvFiles.Rows[iNode].Cells["AEAction"].Value = AEResourceManager.GetString("tag_common_Allow");
                        // The trusted column is looked up by its localized header text, so the
                        // column's name must equal that resource string.
                        dgvFiles.Rows[iNode].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].Value = false;
                        dgvFiles.Rows[iNode].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].ReadOnly = false;

                        ConfigECLItem item = dgvFiles.Rows[iNode].Cells[0].Value as ConfigECLItem;
                        if (item != null)
                        {
                            item.IsAllowed = true;
                            bSet = true;
                        }
                    }
                }

                // The buttons flip even when none of the selected rows was local.
                btnAllow.Enabled = false;
                btnBlock.Enabled = true;

                if (bSet)
                {
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Mirrors Allow_Click. The action cell, addressed by column index 3 rather than by name,
        /// gets the Block text, and Trusted is unchecked and made read-only. For each sort
        /// direction, the index order is the reverse of Allow_Click's.
        /// </summary>
        private void Block_Click(object sender, EventArgs e)
        {
            if ((dgvFiles.SelectedRows != null) && (dgvFiles.SelectedRows.Count > 0))
            {
                List<int> lstSelectedItems = new List<int>();
                for (int selection = 0; selection < dgvFiles.SelectedRows.Count; selection++)
                {
                    lstSelectedItems.Add(dgvFiles.SelectedRows[selection].Index);
                }

                if (dgvFiles.SortOrder == System.Windows.Forms.SortOrder.Descending)
                {
                    lstSelectedItems.Sort();
                }
                else if (dgvFiles.SortOrder == System.Windows.Forms.SortOrder.Ascending)
                {
                    var sortedList = from dbl in lstSelectedItems orderby dbl descending select dbl;
                    lstSelectedItems = sortedList.ToList();
                }

                bool bSet = false;

                foreach (int iNode in lstSelectedItems)
                {
                    if (dgvFiles.Rows[iNode].Cells["Source"].Value.ToString() == AEResourceManager.GetString("tag_Local"))
                    {
                        dgvFiles.Rows[iNode].Cells[3].Value = AEResourceManager.GetString("tag_common_Block");
                        dgvFiles.Rows[iNode].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].Value = false;
                        dgvFiles.Rows[iNode].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].ReadOnly = true;
                        ConfigECLItem item = dgvFiles.Rows[iNode].Cells[0].Value as ConfigECLItem;
                        if (item != null)
                        {
                            item.IsAllowed = false;
                            bSet = true;
                        }
                    }
                }
                btnAllow.Enabled = true;
                btnBlock.Enabled = false;

                if (bSet)
                {
                    SetModified();
                }
            }
        }

        private void AddToCCL_Click(object sender, EventArgs e)
        {
            // Maps each known policy name to its Id for the picker. It stays empty when no policy
            // settings are loaded, and the dialog is shown either way.
            Dictionary<String, int> dictPolicies = new Dictionary<string, int>();
            if (_PolicyNameToSettings != null)
            {
                dictPolicies = new Dictionary<string, int>();
                foreach (string sPolName in this._PolicyNameToSettings.Keys)
                {
                    dictPolicies.Add(sPolName, this._PolicyNameToSettings[sPolName].Id);
                }
            }
            UpdatePolicyInfo updatePolInfo = null;
            if (dictPolicies != null)
            {
                UpdatePolicy updPolicyDlg = new UpdatePolicy(false, dictPolicies);
                if (m_console.ShowDialog(updPolicyDlg) == DialogResult.OK)
                {
                    // Stays null when the user cancels the picker.
                    updatePolInfo = updPolicyDlg.UpdatePolicyInfo;
                }
            }

            ConfigECLItem selItem = null;

            bool isLocalItem = false, isFile = false;

            List<FileInformation> lstFilesInfo = new List<FileInformation>();
            // Only local rows of type File become FileInformation entries; folder rows and
            // non-local rows are skipped. Publisher info, with PublisherId 0, is attached only
            // when the item names a publisher. The comment records the current user and the short
            // date.
            foreach (DataGridViewRow dr in dgvFiles.SelectedRows)
            {
                selItem = dr.Cells["Item"].Value as ConfigECLItem;
                isLocalItem = dr.Cells["Source"].Value.Equals(AEResourceManager.GetString("tag_Local"));
                isFile = dr.Cells["Type"].Value.Equals(AEResourceManager.GetString("tag_column_File"));

                if (selItem != null)
                {
                    if (isLocalItem)
                    {
                        if (isFile)
                        {

                            FileInformation fileInfo = new FileInformation();
                            fileInfo.Signature = selItem.Signature;
                            fileInfo.FileName = selItem.FileName;
                            if (!string.IsNullOrEmpty(selItem.Publisher))
                            {
                                PublisherInformation pubInfo = new PublisherInformation();
                                pubInfo.PublisherId = 0;
                                pubInfo.Name = selItem.Publisher;
                                pubInfo.SerialNumber = selItem.SerialNumber;
                                fileInfo.PublisherInfo = pubInfo;
                            }
                            fileInfo.ProductName = string.IsNullOrEmpty(selItem.ProductName) ? AEResourceManager.GetString("tag_column_UnknownProduct") : selItem.ProductName;
                            fileInfo.Version = string.IsNullOrEmpty(selItem.FileVersion) ? AEResourceManager.GetString("tag_column_UnknownVersion") : selItem.FileVersion;
                            fileInfo.EntryAddedTime = DateTime.Now;

                            fileInfo.Comment = string.Format(AEResourceManager.GetString("tag_column_Comment"), _UserName, DateTime.Now.ToShortDateString());
                            fileInfo.UserName = _UserName;
                            fileInfo.ComputerName = Environment.MachineName;
                            lstFilesInfo.Add(fileInfo);
                        }
                    }
                }
            }
            // The files are added and the success box is shown whether or not a policy was picked;
            // after a cancel, updatePolInfo is passed as null.
            CentralListFileManager cclManager = new CentralListFileManager(m_console, this.ProductInfo);
            cclManager.AddFilesInfo(lstFilesInfo, updatePolInfo);
            m_console.ShowMessageBox(AEResourceManager.GetString("tag_Msg_SucessAddToCCL"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            PolicyManager polMgr = new PolicyManager(m_console, this.ProductInfo);
            // Each picked policy's settings are read back. Only policies already in the cache are
            // replaced and announced through DataRetrieved.
            if (updatePolInfo != null)
            {
                foreach (int PolicyId in updatePolInfo.PolicyIds)
                {
                    PolicySettings policySettings = polMgr.GetPolicySettings(PolicyId);
                    if (_PolicyNameToSettings.ContainsKey(policySettings.Name))
                    {
                        _PolicyNameToSettings[policySettings.Name] = policySettings;
                        if (this.DataRetrieved != null)
                        {
                            DataRetrieved(policySettings);
                        }
                    }
                }
            }
        }

        private void ProductConfig_VisibleChanged(object sender, EventArgs e)
        {
            // Only hiding is handled. Apply is re-enabled, and a retrieval still running under
            // m_CurrTaskId is cancelled, while an apply is left to run. The dialog state is then
            // cleared and the form stops receiving task events.
            if (!this.Visible)
            {
                this.ApplyEnabled = true;
                if (ETaskDialogState.retrieveInProgress == m_eCurrDialogState && m_CurrTaskId != null && m_taskProcessor != null)
                {
                    m_taskProcessor.CancelTask(m_CurrTaskId);
                }
                ClearDialogState();

                if (m_taskProcessor != null) m_taskProcessor.UnsubscribeFromTaskEvents(null, this);
            }
        }
    }
}
