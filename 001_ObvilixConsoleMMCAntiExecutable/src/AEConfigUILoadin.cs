/*
 * Handles the form's commands: removing users, OK, Apply, Retrieve, Help and closing, and keeps
 * the Apply and Remove buttons in step. OK and Apply both call OnApply to collect the edited
 * configuration as XML. They wrap it in a SetAEConfigActionParams task aimed at the selected
 * workstations and enqueue it on the task processor. Apply also freezes the dialog and subscribes
 * for progress and terminal events, while OK just closes. Closing asks before discarding pending
 * changes, then resets the form's per-session state and stops the web update thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.ServiceModel.Configuration;
using Obvilix.Core.LoadinServiceExtensions;
using System.Drawing.Imaging;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEConfigUI : CoreForm, ITaskEventSubscriber
    {
        private void btn_RemoveUser_Click(object sender, EventArgs e)
        {
            try
            {
                OnRemoveSelected();
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEConfigUI::btn_RemoveUser_Click()." + ex.Message);
            }
        }

        /// <summary>
        /// Asks once for confirmation, then removes every selected item and selects the one just
        /// before the last removed position. Example: removing index 3 of 5 leaves origIndex 3 and
        /// selects Items[2]. Removing index 0 bumps origIndex to 1, so the new first item,
        /// Items[0], is selected.
        /// </summary>
        private void OnRemoveSelected()
        {
            int origIndex = 0;

            if (lstView_AEUsers.SelectedItems.Count > 0)
            {
                if (DialogResult.Cancel == Console.ShowMessageBox(AEResourceManager.GetString("tag_Msg_Warning_UserRemove"), AEResourceManager.GetString("tag_NoticeMsgBoxTitle"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning))
                    return;

                foreach (ListViewItem eclItem in lstView_AEUsers.SelectedItems)
                {
                    origIndex = eclItem.Index;
                    if (eclItem.Index == 0 && lstView_AEUsers.Items.Count > 0)
                    {
                        origIndex++;
                    }
                    eclItem.Remove();
                }

                // With the list emptied there is nothing left to remove, so the button is turned
                // off.
                if (lstView_AEUsers.Items.Count == 0)
                {
                    btn_RemoveUser.Enabled = false;
                }
                else
                {
                     lstView_AEUsers.Items[(origIndex-1)].Selected = true;
                }
                SetModified();
            }
        }

        private void chk_AdminPwd_Click(object sender, EventArgs e)
        {
            OnClickedChkAdminPassword();
            SetModified();
        }

        private void chk_TUserPwd_Click(object sender, EventArgs e)
        {
            OnClickedChkTUserPassword();
            SetModified();
        }

        private void btn_Ok_Click(object sender, EventArgs e)
        {
            try
            {
                string strGetRequestData = "";
                // Apply disabled means there are no pending edits, so the dialog just closes.
                if (this.ApplyEnabled == true)
                {                    
                    // OnApply fills strGetRequestData with the configuration XML; a false result
                    // keeps the dialog open.
                    if (!OnApply(ref strGetRequestData))
                    {
                        return;
                    }
                    if (m_selectedWorkstations.Count > 0)
                    {
                        SetAEConfigActionParams parms = new SetAEConfigActionParams(TaskTimeOutPeriod);
                        parms.m_AEConfiguration.FromXmlString(strGetRequestData);
                        // Flags whether the task carries only the user list (manage-users mode) or
                        // the full configuration; the task name follows the same mode.
                        parms.m_AEConfiguration.IsManageAEUsers = _ShowOnlyUsersTabPage;
                        if(this._ShowOnlyUsersTabPage)
                            parms.TaskName = AEResourceManager.GetString("tag_cl_TaskManageAE");
                        else
                            parms.TaskName = AEResourceManager.GetString("tag_cl_TaskConfigAE");
                        // The OK path queues the task without subscribing to its events, because
                        // the form closes right after.
                        Task task = m_console.TaskProcessor.Factory.CreateTask(parms, m_selectedWorkstations, ETaskTense.Future);
                        m_taskProcessor.EnqueueTask(task);
                        ApplyEnabled = false;
                    }
                    else
                    {
                        // With no workstations selected no task is built; the status text is set
                        // and the form still closes.
                        lbl_ActionsStatusMessage.Text = AEResourceManager.GetString("tag_ae_StatusMsgApplyingDFSupportSettings");
                    }
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // On an exception the Close call is skipped and the form stays open.
                m_Tracer.Trace("Failed in AEConfigUI::btn_Ok_Click(). " + ex.Message);
            }
        }

        private void btn_Apply_Click(object sender, EventArgs e)
        {
            try
            {
                string strGetRequestData = "";
                if (!OnApply(ref strGetRequestData))
                {
                    return;
                }

                if (m_selectedWorkstations.Count > 0)
                {
                    SetAEConfigActionParams parms = new SetAEConfigActionParams(TaskTimeOutPeriod);
                    parms.m_AEConfiguration.IsManageAEUsers = this._ShowOnlyUsersTabPage;
                    parms.m_AEConfiguration.FromXmlString(strGetRequestData);
                    if (this._ShowOnlyUsersTabPage)
                        parms.TaskName = AEResourceManager.GetString("tag_cl_TaskManageAE");
                    else
                        parms.TaskName = AEResourceManager.GetString("tag_cl_TaskConfigAE");
                    
                    Task task = m_console.TaskProcessor.Factory.CreateTask(parms, m_selectedWorkstations, ETaskTense.Future);
                    // Records the apply as the dialog's current operation, with this task id,
                    // before any event for it can arrive.
                    SetDialogState(ETaskDialogState.applyInProgress, task.Id);
                    SetDialogFrozenState(true, string.Format(AEResourceManager.GetString("tag_ae_StatusMsgApplyingSettings"), m_selectedWorkstations.Count));
                    this.UnfreezeDialog(true, null);
                    // Subscribing before EnqueueTask lets progress and terminal events raised as
                    // soon as the task starts reach this form.
                    m_taskProcessor.SubscribeToTaskEvents(task.Id, ETaskEventType.All_Task_Terminated_States | ETaskEventType.Task_Progress_Changed, this);
                    m_taskProcessor.EnqueueTask(task);
                    if (m_taskProcessor.GetTaskStatus(task.Id) == null)//Task might have finished already, or got cancelled. Rarely happens!
                    {
                        SetDialogFrozenState(false, AEResourceManager.GetString("tag_tar_taskCancelled"));
                        this.UnfreezeDialog(false, task.Id);
                        // After a cancelled apply, Retrieve stays off when the form was opened for
                        // more than one workstation.
                        if (m_PreserveOrgSelectedWorkstations.Count > 1)
                        {
                            RetrieveEnabled = false;
                        }
                        ApplyEnabled = true;
                    }
                    else
                    {
                        // Apply stays off while the task is in flight.
                        ApplyEnabled = false;
                    }
                }
                else
                {
                    lbl_ActionsStatusMessage.Text = AEResourceManager.GetString("tag_ae_StatusMsgApplyingDFSupportSettings");
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEConfigUI::btn_Apply_Click(). " + ex.Message);
            }
        }
      
        /// <summary>
        /// Opens the help file from a language subfolder next to this assembly, chosen by the UI's
        /// two-letter language name. Any language outside the listed seven leaves sHelpPath null
        /// and nothing happens. Example: language "de" opens the .chm inside the assembly folder's
        /// de subfolder.
        /// </summary>
        private void btn_Help_Click(object sender, EventArgs e)
        {
            string sHelpPath = null;
            string sDisplayMessage = null;
            string sCurrentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
            switch (AEResourceManager.TwoLetterLanguageName)
            {
                case "en":
                    sHelpPath = sCurrentPath + "en\\Obvilix_Anti-Executable_Enterprise.chm";
                    break;
                case "de":
                    sHelpPath = sCurrentPath + "de\\Obvilix_Anti-Executable_Enterprise.chm";
                    break;
                case "es":
                    sHelpPath = sCurrentPath + "es\\Obvilix_Anti-Executable_Enterprise.chm";
                    break;
                case "fr":
                    sHelpPath = sCurrentPath + "fr\\Obvilix_Anti-Executable_Enterprise.chm";
                    break;
                case "ja":
                    sHelpPath = sCurrentPath + "ja\\Obvilix_Anti-Executable_Enterprise.chm";
                    break;
                case "zh":
                    sHelpPath = sCurrentPath + "zh\\Obvilix_Anti-Executable_Enterprise.chm";
                    break;
                case "pt":
                    sHelpPath = sCurrentPath + "pt\\Obvilix_Anti-Executable_Enterprise.chm";
                    break;
                default:
                    break;
            } 
            if (sHelpPath != null)
            {
                try
                {
                    Process.Start(sHelpPath);
                }
                catch (Exception exp)
                {
                    // Failures that are not Win32 exceptions keep -1 and fall through to the
                    // unknown-error message.
                    int nErrCode = -1;
                    if (exp.GetType() == typeof(System.ComponentModel.Win32Exception))
                    {
                        nErrCode = ((System.ComponentModel.Win32Exception)exp).NativeErrorCode;
                    }
                    // 2 is the Win32 file-not-found code; 1155 means no application is associated
                    // with the file type.
                    if (2 == nErrCode)
                    {
                        sDisplayMessage = AEResourceManager.GetString("tag_Msg_Help_Not_Found"); 
                    }
                    else if (1155 == nErrCode)
                    {
                        sDisplayMessage = AEResourceManager.GetString("tag_Msg_Help_Not_Associated");
                    }
                    else
                    {
                        sDisplayMessage = AEResourceManager.GetString("tag_Msg_Help_Unknown_Err");
                    }
                    if (sDisplayMessage != null)
                    {
                        this.Console.ShowMessageBox(sDisplayMessage, AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }


        /// <summary>
        /// May be called from a worker thread. When the button needs invoking, the method re-enters
        /// itself on the UI thread through Invoke, which waits until the button has been set.
        /// </summary>
        private void EnableApplyBtn(bool i_bVal)
        {
            if (btn_Apply.InvokeRequired == true)
            {
                EnableApplyBtnState delObj = EnableApplyBtn;
                this.Invoke(delObj, new object[] { i_bVal });
            }
            else
            {
                btn_Apply.Enabled = i_bVal;
            }
        }

        private void btn_Retrieve_Click(object sender, EventArgs e)
        {
            RetrieveSettings();
        }

        /// <summary>
        /// Closing with Apply enabled means there are unsaved edits; any answer but Yes cancels the
        /// close.
        /// </summary>
        private void AEConfigUI_Closing(object sender, FormClosingEventArgs e)
        {
            DialogResult dlgResult;

            if (this.ApplyEnabled)
            {
                dlgResult = MessageBox.Show(this, AEResourceManager.GetString("tag_aeui_CancelMsg"),
                            AEResourceManager.GetString("tag_aeui_CancelMsgCaption"), MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning);
                if (DialogResult.Yes != dlgResult)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // The rest resets the form so a later showing starts from defaults. Controls are
            // re-enabled and the default configuration XML goes into the XML handler. The version
            // and update labels are cleared and hidden, and the release type and bitmap path are
            // cleared.
            tabControl_AE.Enabled = true;
            this.DialogControlsState = true;

            string strNewConfigXml = GetDefaultConfigXml();
            m_AEXmlHandler.SetConfigXml(strNewConfigXml);
            linkLabel_Update.Visible = false;
            lbl_ValidUntil.Text = "";
            lbl_Version.Text = "";
            lbl_NewVersion.Visible = false;
            lbl_ValidUntil.Visible = false;
            lbl_Version.Visible = false;
            m_strReleasetype = "";
            m_strBMPpath = null;
            // Cleared so check events raised while the list is refilled later are not taken as
            // user edits.
            m_bListViewInitialized = false;
            ApplyEnabled = false;
            if (m_WebUpdateThread != null && m_WebUpdateThread.IsAlive)
            {
                m_WebUpdateThread.Abort();
                m_WebUpdateThread = null;
            }
            lbl_ProdName.Focus();          
        }

        private void AEAdminCol_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Checks made while the list is being filled arrive before the flag is set and are
            // ignored; only later checks mark the form modified.
            if (m_bListViewInitialized == true)
            {
                SetModified();
            }
        }

        private void lstView_AEUsers_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {

            // Remove is enabled exactly while at least one user is selected.
            if (lstView_AEUsers.SelectedItems.Count == 0)
            {
                btn_RemoveUser.Enabled = false;
                return;
            }
            btn_RemoveUser.Enabled = true;
            

        }

        private void btn_Preview_Click(object sender, EventArgs e)
        {
        }
    }
}
