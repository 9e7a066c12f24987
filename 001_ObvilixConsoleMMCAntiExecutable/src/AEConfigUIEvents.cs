/*
 * Runs the configuration form's load and its Status and Users page events. Load builds the tab
 * set, shows the default configuration, starts a retrieval and leaves Apply off. After that, each
 * edit handler calls SetModified so the user's change counts as pending. Adding users runs a
 * picker dialog and merges its semicolon-separated users and groups into the users list view,
 * skipping duplicates. It then selects the last entry added.
 */
using System;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using System.Management;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using Obvilix.Core.LoadinServiceExtensions;
using Microsoft.SqlServer.Management.Smo;
using System.Data.SqlClient;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEConfigUI : CoreForm, ITaskEventSubscriber 
    {       
        private void AEConfigUI_Load(object sender, EventArgs e)
        {
            lbl_ProdName.Focus();
            lbl_Version.Visible = false;
            // Copy of the workstation selection as it stood when the form opened. The Apply
            // handler checks its count to decide whether Retrieve stays enabled after a cancelled
            // task.
            m_PreserveOrgSelectedWorkstations = new TaskWorkstations(m_selectedWorkstations);
            // Pages are cleared and re-added so that in manage-users mode only the Users page
            // exists. Otherwise all five pages are shown, with Status selected.
            tabControl_AE.TabPages.Clear();
            if (_ShowOnlyUsersTabPage)
            {
                tabControl_AE.TabPages.Add(tabPage_Users);
            }
            else
            {
                tabControl_AE.TabPages.Add(tabPage_Status);
                tabControl_AE.TabPages.Add(tabPage_ExecutionControlList);
                tabControl_AE.TabPages.Add(tabPage_Users);
                tabControl_AE.TabPages.Add(tabPage_TEMode);
                tabControl_AE.TabPages.Add(tabPage_Notifications);
                tabControl_AE.SelectedTab = tabPage_Status;
            }
            // Defaults are shown first so the controls hold valid values until RetrieveSettings
            // brings back the workstations' settings.
            UpdateUI(GetDefaultConfigXml(), StatusMessage, false);
            RetrieveSettings();
            // Done last, after the controls are filled, so the freshly loaded state counts as
            // unmodified.
            ApplyEnabled = false;
        }

        private void radbtn_On_Click(object sender, EventArgs e)
        {
            // 1 is passed for On here and 0 for Off in the handler below.
            ShowStatusPageControls(1, false);
            SetModified();
        }

        private void radbtn_Off_Click(object sender, EventArgs e)
        {
            ShowStatusPageControls(0, false);
            SetModified();
        }

        private void chk_Reminder_Click(object sender, EventArgs e)
        {
            OnShowReminderOptions(chk_Reminder.Checked);
            SetModified();
        }

        private void btn_AddUsers_Click(object sender, EventArgs e)
        {
            try
            {
                AddAEUsersDlg dlg = new AddAEUsersDlg(m_console);
                dlg.StartPosition = FormStartPosition.CenterParent;
                if (DialogResult.OK == dlg.ShowDialog())
                {                    
                    // Shared by both fills, so it ends on the last entry added from either the
                    // user or the group list. If nothing new was added it stays 0 and the first
                    // item is selected.
                    int nLastItemIndex = 0;
                    bool bModyfied = FillAE_UserList(dlg.SelectedUsers, true, ref nLastItemIndex);
                    bModyfied |= FillAE_UserList(dlg.SelectedGroup, false, ref nLastItemIndex);

                    // Select the last added user
                    if (lstView_AEUsers.Items.Count > 0)
                    {
                        //Unselect the item(s) selected.
                        foreach (ListViewItem lvItem in lstView_AEUsers.SelectedItems)
                        {
                            lvItem.Selected = false;
                        }
                        lstView_AEUsers.Items[nLastItemIndex].Selected = true;
                        btn_RemoveUser.Enabled = true;
                    }
                    // The index was taken before sorting; the selected item keeps its selection
                    // while the list reorders.
                    lstView_AEUsers.Sort();
                    if (bModyfied)
                    {
                        SetModified();
                    }
                }
            }
            catch (Exception e1)
            {
                m_Tracer.Trace("Failed in AEConfigUI::btn_AddUsers_Click()." + e1.Message);
            }
        }

        /// <summary>
        /// Splits on ';' and drops empty parts, so "alice;;bob" yields alice and bob. Users, but
        /// not groups, go through RemoveMachineNameIfAdmin first, and a name already in the list is
        /// skipped. Each new item gets an empty first column, the name in the second and a "User"
        /// or "Group" tag. Returns true for any non-empty input, even when every name was a
        /// duplicate.
        /// </summary>
        private bool FillAE_UserList(string strUsersOrGroups, bool bUser, ref int nLastItemIndex)
        {
            bool bModified = false;
            char[] cDelimeters = new char[] { ';' };
            if ((strUsersOrGroups != null) && (strUsersOrGroups.Length != 0))
            {
                string []strTemp = strUsersOrGroups.ToString().Split(cDelimeters, StringSplitOptions.RemoveEmptyEntries);
                string strUser;
                for (int nIndex = 0; nIndex < strTemp.Length; nIndex++)
                {
                    strUser = strTemp[nIndex];
                    if (bUser)
                    {
                        RemoveMachineNameIfAdmin(ref strUser);
                    }
                    if (!IsUserInList(strUser))
                    {
                        // The item's image index is its position in the split input, not in the
                        // list.
                        ListViewItem lvItem = new ListViewItem("", nIndex);
                        lvItem.SubItems.Add(strUser);
                        lstView_AEUsers.Items.Add(lvItem);
                        lvItem.Tag = bUser? "User" : "Group";
                        nLastItemIndex = lstView_AEUsers.Items.IndexOf(lvItem);
                    }
                }
                bModified = true;
            }
            return bModified;
        }
        
        private void comBox_Units_SelectionChangeCommitted(object sender, EventArgs e)
        {
            SetModified();
        }

        private void comBox_Interval_SelectionChangeCommitted(object sender, EventArgs e)
        {
            SetModified();
        }

        private void chk_LogState_Click(object sender, EventArgs e)
        {
            SetModified();
        }

        /// <summary>
        /// Fires on every character key, so the form is marked modified even when the text ends up
        /// unchanged.
        /// </summary>
        private void txtBox_WhiteListViolationMsg_KeyPress(object sender, KeyPressEventArgs e)
        {
            SetModified();
        }
    }
}
