/*
 * Builds and applies an executable allow/block configuration for the selected workstations, and
 * tracks the console tasks that retrieve or apply it. OnApply checks the passwords and may warn
 * about workstations in maintenance or frozen mode. It then has each tab write its controls into
 * m_AEXmlHandler and returns that handler's XML. RetrieveSettings enqueues a get-configuration
 * task for a single workstation and freezes the dialog; ITaskEventSubscriber.OnTaskEvent matches
 * incoming events against m_CurrTaskId, set by SetDialogState, and unfreezes the dialog through
 * SetDialogFrozenState and UnfreezeDialog, which loads retrieved XML with UpdateUI. Both entry
 * points first rebuild m_selectedWorkstations from m_PreserveOrgSelectedWorkstations so each run
 * starts from the original selection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Management;
using System.Xml;
using System.Security;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Obvilix.Console.ActiveDirectoryHelper;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEConfigUI : CoreForm, ITaskEventSubscriber
    {
		/// <summary>
		/// Fills strConfigXml and returns true when the configuration may be applied. It returns
		/// false, with strConfigXml untouched, when password validation fails or the user cancels
		/// the maintenance-mode warning. It also returns false, after tracing, when any step
		/// throws.
		/// </summary>
		private bool OnApply(ref string strConfigXml)
        {
            try
            {
				// The copy is taken before the current set is emptied and then swapped in. Any
				// change made to the working selection by an earlier pass, such as the frozen-mode
				// check below, is therefore discarded.
				TaskWorkstations taskTemp = new TaskWorkstations(m_PreserveOrgSelectedWorkstations);
				m_selectedWorkstations.removeWorkstations(m_selectedWorkstations.WorkstationIds);
				m_selectedWorkstations = taskTemp;

                // On failure, focus moves to one password box, chosen by which checkbox is ticked
                // and whether the other pair's two entries match. If neither condition holds,
                // focus stays where it is; either way the apply stops.
                if (!ValidatePasswords())
                {
                    if (chk_TUserPwd.Checked && txtBox_AdminNewPwd.Text.Equals(txtBox_AdminConfirmPwd.Text))
                    {
                        this.txtBox_TUserNewPwd.Focus();
                    }
                    else if (chk_AdminPwd.Checked && txtBox_TUserNewPwd.Text.Equals(txtBox_TUserConfirmPwd.Text))
                    {
                        this.txtBox_AdminNewPwd.Focus();
                    }
                    return false;
                }
                // In users-only mode only the Users page is saved, and the XML comes from
                // GetUserUpdatedXml; the other tabs are not read.
                if (_ShowOnlyUsersTabPage)
                {
                    SaveUsersPage();
                    // Parse the sattus page and API updated xmls
                    strConfigXml = m_AEXmlHandler.GetUserUpdatedXml();
                }
                else
                {                    
					// When AEKBM is OFF
					if (radbtn_Off.Checked)
					{
						// Turning protection off asks for confirmation only when
						// CheckSelectedWktInMaintenanceMode counts at least one selected
						// workstation in maintenance mode. If the user cancels, the status page is
						// redrawn with protection state 2 and the apply is abandoned.
						AEKBMWarningDlg aeKBMOffWarningDlg = new AEKBMWarningDlg();
						aeKBMOffWarningDlg.objDataStoreAccessHelper = m_console.CreateDataStoreAccessHelper();
						aeKBMOffWarningDlg.m_SelectedWorkstations = this.m_selectedWorkstations;
						aeKBMOffWarningDlg.CheckSelectedWktInMaintenanceMode();

						if (aeKBMOffWarningDlg.nMaintenaceModeWorkStationsCount > 0)
						{
							aeKBMOffWarningDlg.SetMaintenanceModeWorkstationWarningMessage(aeKBMOffWarningDlg.nMaintenaceModeWorkStationsCount);
							if (DialogResult.Cancel == aeKBMOffWarningDlg.ShowDialog(ForegroundWindow.Instance))
							{
								ShowStatusPageControls(2, m_AEXmlHandler.MKbdMouseMode);
								return false;
							}
						}
						
					}


                    // The multi-workstation flag is passed to HandleMergeNode. It also forces the
                    // following block to run, together with an imported configuration or any
                    // protection state other than 2.
                    bool bMultiWorkstations = (m_selectedWorkstations.Count > 1);
                    m_AEXmlHandler.HandleMergeNode(bMultiWorkstations);
                    if ((!m_AEXmlHandler.ProtectionState.Equals(2)) || bMultiWorkstations || bIsConfigImported)
                    {
                        if (bIsConfigImported)
                        {
                            // For an imported configuration applied to a single workstation, the
                            // protection state is reloaded from the database and the import flag
                            // is cleared. This makes the reload happen once per import.
                            if (m_PreserveOrgSelectedWorkstations.Count == 1)
                            {
                                m_AEXmlHandler.ProtectionState = m_AEDBHandler.GetWktProtectionState(m_selectedWorkstations.WorkstationIds);
                                bIsConfigImported = false;
                            }
                        }
                        // check whether DeepFreeze compatibility checkBox state has been changed or not
                        if (this.checkBox_DFreezeCompatibility.Checked == true && this.radBtnMaintenanceMode.Checked == true
                            && CheckDFreezeWktStatus(ref this.m_selectedWorkstations) == false)
                        {
                            // CheckDFreezeWktStatus returns false after warning about frozen-mode
                            // workstations. The status controls are then reset to the handler's
                            // current state only for a single original selection, or when the
                            // check left the working set empty. For a larger set the apply goes on
                            // with whatever m_selectedWorkstations now holds.
                            if (m_PreserveOrgSelectedWorkstations.Count == 1 || this.m_selectedWorkstations.Count == 0)
                            {
                                ShowStatusPageControls(m_AEXmlHandler.ProtectionState, m_AEXmlHandler.MKbdMouseMode);
                            }
                        }
                    }
                    // Each page writes its controls into m_AEXmlHandler before GetOuterXML
                    // serializes it, and LicenseChanged is cleared between the status and ECL
                    // pages. SaveTEModePage parses text boxes, so invalid numbers throw there and
                    // OnApply returns false.
                    SaveStatusPage();
                    LicenseChanged = false;
                    SaveECLPage();
                    SaveUsersPage();
                    SaveNotificationsPage();
                    SaveTEModePage();
                    // Parse the sattus page and API updated xmls
                    strConfigXml = m_AEXmlHandler.GetOuterXML();
                }
                // Apply is disabled after a successful build of the XML. If an exception is
                // thrown, it is traced and the method returns false, so nothing is applied.
                ApplyEnabled = false;
            }
            catch (Exception E)
            {
                m_Tracer.Trace("Failed in AEConfigUI::OnApply(). " + E.Message);
                return false;
            }
            return true;
        }

        //save ECL Page
        private void SaveECLPage()
        {
            // Warns, without stopping, when protection is on and both the local and the policy
            // lists are empty. It then replaces the handler's local ECL with XML rebuilt from
            // _LocalList. Exceptions are traced and swallowed, so OnApply continues with the next
            // page.
            m_Tracer.Trace("AEConfigUI::SaveECLPage");
            try
            {
                if (IsECLEmpty() && radbtn_On.Checked == true)
                {
                    m_console.ShowMessageBox(AEResourceManager.GetString("tag_Msg_Warning_Empty_ECL"), AEResourceManager.GetString("tag_NoticeMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                m_AEXmlHandler.UpdateLocalECL(PrepareLocalECLItemsNode());
            }
            catch (Exception E)
            {
                m_Tracer.Trace("Failed in AEConfigUI::SaveStatusPage(). " + E.Message);
            }
        }

        /// <summary>
        /// True only when _LocalList and _PolicyList both have no entries; the merged list exists
        /// only to count them together.
        /// </summary>
        private bool IsECLEmpty()
        {
            bool isEmpty = false;
            List<ConfigECLItem> lstItems = new List<ConfigECLItem>();
            lstItems.AddRange(this._LocalList);
            lstItems.AddRange(this._PolicyList);
            if (lstItems.Count == 0)
            {
                isEmpty = true;
            }

            return isEmpty;
        }

        /// <summary>
        /// Sorts _LocalList into four buckets by IsAllowed and IsDLL and wraps them in one LOCALECL
        /// element. Allowed items go under the whitelist and blocked ones under the blacklist, each
        /// with separate ITEMS and DLLITEMS children. For example, one allowed DLL and one blocked
        /// program give one ITEM under whitelist DLLITEMS and one under blacklist ITEMS. An empty
        /// list still yields all four containers, empty.
        /// </summary>
        private string PrepareLocalECLItemsNode()
        {
            string strItemNode = "";
            string strDllItemNode = "";
            string strBlackListItemNode = "";
            string strDllBlackListNode = "";

            foreach (ConfigECLItem item in this._LocalList)
            {
                if(item.IsAllowed)
                {
                    if (item.IsDLL)
                    {
                        // Path, comment, publisher, product, file name and version are escaped
                        // with SecurityElement.Escape. Trusted, Signature, DateAdded, Type and
                        // SerialNumber are inserted as their plain string form.
                        strDllItemNode += string.Format("<ITEM><TRUSTED>{0}</TRUSTED><SIGNATURE>{1}</SIGNATURE><PATHNAME>{2}</PATHNAME><DATE>{3}</DATE><COMMENT>{4}</COMMENT><TYPE>{5}</TYPE><PUBLISHER>{6}</PUBLISHER><SERIALNO>{7}</SERIALNO><PRODUCTNAME>{8}</PRODUCTNAME><FILENAME>{9}</FILENAME><FILEVERSION>{10}</FILEVERSION></ITEM>",
                                item.Trusted, item.Signature, SecurityElement.Escape(item.PathName), item.DateAdded, SecurityElement.Escape(item.Comment), item.Type, SecurityElement.Escape(item.Publisher), item.SerialNumber, SecurityElement.Escape(item.ProductName), SecurityElement.Escape(item.FileName), SecurityElement.Escape(item.FileVersion));
                    }
                    else
                    {
                        strItemNode += string.Format("<ITEM><TRUSTED>{0}</TRUSTED><SIGNATURE>{1}</SIGNATURE><PATHNAME>{2}</PATHNAME><DATE>{3}</DATE><COMMENT>{4}</COMMENT><TYPE>{5}</TYPE><PUBLISHER>{6}</PUBLISHER><SERIALNO>{7}</SERIALNO><PRODUCTNAME>{8}</PRODUCTNAME><FILENAME>{9}</FILENAME><FILEVERSION>{10}</FILEVERSION></ITEM>",
                                item.Trusted, item.Signature, SecurityElement.Escape(item.PathName), item.DateAdded, SecurityElement.Escape(item.Comment), item.Type, SecurityElement.Escape(item.Publisher), item.SerialNumber, SecurityElement.Escape(item.ProductName), SecurityElement.Escape(item.FileName), SecurityElement.Escape(item.FileVersion));

                    }
                }
                else
                {
                    if (item.IsDLL)
                    {
                        strDllBlackListNode += string.Format("<ITEM><TRUSTED>{0}</TRUSTED><SIGNATURE>{1}</SIGNATURE><PATHNAME>{2}</PATHNAME><DATE>{3}</DATE><COMMENT>{4}</COMMENT><TYPE>{5}</TYPE><PUBLISHER>{6}</PUBLISHER><SERIALNO>{7}</SERIALNO><PRODUCTNAME>{8}</PRODUCTNAME><FILENAME>{9}</FILENAME><FILEVERSION>{10}</FILEVERSION></ITEM>",
                                item.Trusted, item.Signature, SecurityElement.Escape(item.PathName), item.DateAdded, SecurityElement.Escape(item.Comment), item.Type, SecurityElement.Escape(item.Publisher), item.SerialNumber, SecurityElement.Escape(item.ProductName), SecurityElement.Escape(item.FileName), SecurityElement.Escape(item.FileVersion));
                    }
                    else
                    {

                        strBlackListItemNode += string.Format("<ITEM><TRUSTED>{0}</TRUSTED><SIGNATURE>{1}</SIGNATURE><PATHNAME>{2}</PATHNAME><DATE>{3}</DATE><COMMENT>{4}</COMMENT><TYPE>{5}</TYPE><PUBLISHER>{6}</PUBLISHER><SERIALNO>{7}</SERIALNO><PRODUCTNAME>{8}</PRODUCTNAME><FILENAME>{9}</FILENAME><FILEVERSION>{10}</FILEVERSION></ITEM>",
                                 item.Trusted, item.Signature, SecurityElement.Escape(item.PathName), item.DateAdded, SecurityElement.Escape(item.Comment), item.Type, SecurityElement.Escape(item.Publisher), item.SerialNumber, SecurityElement.Escape(item.ProductName), SecurityElement.Escape(item.FileName), SecurityElement.Escape(item.FileVersion));
                    }
                }
            }
            return string.Format("<LOCALECL><ANTIEXECUTABLEWHITELIST><ITEMS>{0}</ITEMS><DLLITEMS>{1}</DLLITEMS></ANTIEXECUTABLEWHITELIST><ANTIEXECUTABLEBLACKLIST><ITEMS>{2}</ITEMS><DLLITEMS>{3}</DLLITEMS></ANTIEXECUTABLEBLACKLIST></LOCALECL>", strItemNode, strDllItemNode, strBlackListItemNode, strDllBlackListNode);
        }

        /// <summary>
        /// Replaces only angle brackets, so "a&lt;b" becomes "a&amp;lt;b"; ampersands and quotes
        /// pass through unchanged.
        /// </summary>
        private string ValidateText(string nodeText)
        {
            nodeText = nodeText.Replace("<", "&lt;");
            nodeText = nodeText.Replace(">", "&gt;");
            return nodeText;
        }

        /// <summary>
        /// TEAccessModeUser stores the combo box index, which is -1 when nothing is selected. The
        /// two counts go through Int32.Parse, so empty, non-numeric or out-of-range text throws,
        /// and OnApply's catch turns that into a failed apply.
        /// </summary>
        private void SaveTEModePage()
        {
            m_AEXmlHandler.TEAccessMode = checkbx_UsrAccess.Checked;
            m_AEXmlHandler.TEAccessModeUser = comboBox_UserAccess.SelectedIndex;
            m_AEXmlHandler.TemLogState = checkbx_LogFiles.Checked;
            m_AEXmlHandler.TemLogFiles = Int32.Parse(txtbx_logFiles.Text);
            m_AEXmlHandler.TemLogFileSize = Int32.Parse(txtbx_logFileSize.Text);
        }

        /// <summary>
        /// Returns false after showing the dialog's warning when frozen-mode workstations are found
        /// in the selection, and true otherwise. The dialog's result is not examined. The selection
        /// is passed by reference, so CheckSelectedWktInFrozenMode can change the caller's
        /// m_selectedWorkstations.
        /// </summary>
        private bool CheckDFreezeWktStatus(ref TaskWorkstations i_selectedWorkstations)
        {
            bool bDoNotContinue = true;
            bool bCheckSelectedWkts = true; // true: to check only the workstations in i_selectedWorkstations param

            AEEnableDFreezeMModeCompDlg dFreezeCompDlgInst = new AEEnableDFreezeMModeCompDlg();
            dFreezeCompDlgInst.objDataStoreAccessHelper = m_console.CreateDataStoreAccessHelper();

            dFreezeCompDlgInst.CheckSelectedWktInFrozenMode(bCheckSelectedWkts, ref i_selectedWorkstations);

            if (dFreezeCompDlgInst.nDFFrozenModeWorkStationsCount > 0)
            {
                dFreezeCompDlgInst.SetDFreezeWktWarningMessage(dFreezeCompDlgInst.nDFFrozenModeWorkStationsCount);
                dFreezeCompDlgInst.ShowDialog(ForegroundWindow.Instance);
                bDoNotContinue = false;
            }
            return bDoNotContinue;
        }

        /// <summary>
        /// Drops a leading machine prefix only when it matches the local machine name, ignoring
        /// case. With machine name PC1, "pc1\admin" becomes "admin", while "DOMAIN\admin" and names
        /// without a backslash stay as they are. Only the first backslash is considered.
        /// </summary>
        private void RemoveMachineNameIfAdmin(ref string i_strUserName)
        {
            if (i_strUserName.IndexOf('\\') != -1)
            {
                string strMachineTemp = i_strUserName.Substring(0, i_strUserName.IndexOf('\\'));
                if (strMachineTemp.Equals(System.Environment.MachineName, StringComparison.CurrentCultureIgnoreCase))
                {
                    i_strUserName = i_strUserName.Substring(i_strUserName.IndexOf('\\') + 1);
                }
            }
        }

        //implemantaion of ItaskEvent interface.
        void ITaskEventSubscriber.OnTaskEvent(TaskId taskId, Obvilix.Console.SDK.Task task, ETaskEventType taskEventType)
        {
            // Events are handled only for the task stored in m_CurrTaskId; with no tracked task
            // the event is just traced.
            if (null != m_CurrTaskId)
            {
                // Event types are tested as flags, so a combined value still matches. If the
                // cancel-request branch below already cancelled this task, its completion only
                // clears _bTaskCanceled and leaves the dialog as that branch set it.
                if ((m_CurrTaskId == taskId) && (ETaskEventType.TaskCompleted == (ETaskEventType.TaskCompleted & taskEventType)))
                {
                    // If task is cancelled, don't want to execute following code.
                    // Retrieve will further subscribe to this task once old one is finished/cancelled.
                    if (false == _bTaskCanceled)
                    {
                        // The dialog is unfrozen with an empty status, then UnfreezeDialog writes
                        // the outcome message and, for a retrieve, loads the settings. For a set
                        // of workstations Retrieve stays disabled afterwards.
                        SetDialogFrozenState(false, "");
                        UnfreezeDialog(false, taskId);

						//we are setting the workststions to our own copy and disabling controls only if its not a set. 
						if (m_PreserveOrgSelectedWorkstations.Count > 1)
						{
							RetrieveEnabled = false;
						}
					}
                    else
                        _bTaskCanceled = false;
                        
                }
                // Check if the task is still being executed by an other thread or cancelled due to expiration/other reason
                else if ((m_CurrTaskId == taskId) && 
                        ((ETaskEventType.TaskCurrExpiryTimeUpdate == ( ETaskEventType.TaskCurrExpiryTimeUpdate & taskEventType))
                        || (ETaskEventType.TaskCancelRequested == (ETaskEventType.TaskCancelRequested & taskEventType))))
                {
                    // Expiry updates and cancel requests both arrive here. A cancel request for a
                    // get-configuration task cancels it, flags it cancelled and disables the
                    // controls. Any other case picks a message from the workstation summary: total
                    // 1 means that workstation is offline, pending equal to total means all are
                    // offline, and otherwise the online ones finished. For example, 5 total with 5
                    // pending gives the all-offline text, and 5 total with 2 pending gives the
                    // online-completed text.
                    Obvilix.Console.SDK.TaskStatus taskStatus = m_taskProcessor.GetTaskStatus(m_CurrTaskId);
                    string statusMessage="";
                    if (taskStatus.TaskActionParams.ActionId.Equals(AELoadinConstants.GetAEConfigActionId)
                        && (ETaskEventType.TaskCancelRequested == (ETaskEventType.TaskCancelRequested & taskEventType)))
                    {
                        m_taskProcessor.CancelTask(m_CurrTaskId);
                        _bTaskCanceled = true;
                        DialogControlsState = false;
                        statusMessage = AEResourceManager.GetString("tag_tar_WorkstationExecutingAnotherTask");
                    }
                    else if (taskStatus.WorkstationsSummary.TotalWorkstations == 1)
                    {
                        statusMessage = String.Format(AEResourceManager.GetString("tag_ae_selectedWorkstationOffline"), taskStatus.ExpiryTime);
                    }
                    else if (taskStatus.WorkstationsSummary.PendingWorkstations == taskStatus.WorkstationsSummary.TotalWorkstations)
                    {
                        statusMessage = String.Format(AEResourceManager.GetString("tag_ae_allWorkstationsOffline"), taskStatus.ExpiryTime);
                    }
                    else
                    {
                        statusMessage = String.Format(AEResourceManager.GetString("tag_ae_allOnlineWorkstationsCompleted"), taskStatus.ExpiryTime);
                    }
                    SetDialogFrozenState(false, statusMessage);
                    return;
				}
                else
                {
                    // Events for other tasks, or other event types for the current task, are only
                    // logged.
                    m_Tracer.Warning("got an unexpected OnTaskEvent for task: " + taskId.ToString());
                    return;
                }
            
            }
            else
            {
                m_Tracer.Trace("got task finished event, but currtask in null so ignoring task: " + taskId.ToString());
            }
        }

        //Dialog task methods
        private void SetDialogState(ETaskDialogState newState, TaskId tid)
        {
            // Records which operation is running and which task its events belong to; OnTaskEvent
            // ignores every TaskId that differs from m_CurrTaskId.
            m_eCurrDialogState = newState;
            m_CurrTaskId = tid;
        }
        private void ClearDialogState()
        {
            // After this reset no task is tracked, and OnTaskEvent only traces events it receives.
            m_eCurrDialogState = ETaskDialogState.invalid;
            m_CurrTaskId = null;
        }

        private void UnfreezeDialog(bool bDoFreezeDialog, TaskId tid)
        {
            // Does nothing when bDoFreezeDialog is true, which is how RetrieveSettings calls it
            // with a null task. Otherwise it reads the task status and returns the dialog to idle.
            // A missing status only sets idle, and an action id it does not recognise leaves the
            // state unchanged.
            m_Tracer.Trace("AEConfigUI::UnfreezeDialog");
            if (false == bDoFreezeDialog)
            {
                Obvilix.Console.SDK.TaskStatus taskStatus = m_taskProcessor.GetTaskStatus(tid);
                if (taskStatus != null)
                {
                    // A failed retrieve reports the first workstation's name and failure message
                    // and loads nothing.
                    if (taskStatus.TaskActionParams.ActionId.Equals(AELoadinConstants.GetAEConfigActionId))
                    {
                        m_eCurrDialogState = ETaskDialogState.idle;
                        if (false == taskStatus.Workstations.AllWorkstationsSucceeded)
                        {
                            StatusMessage = String.Format(AEResourceManager.GetString("tag_ae_StatusMsgFailedToRetrieveSettingsFor"),taskStatus.Workstations.All[0].WorkstationDisplayName) + "\n" + AEResourceManager.GetString("tag_ae_Reason") + taskStatus.Workstations.All[0].ActionResult.FailureMessage;
                            return;
                        }
                        else
                        {
                            // The first workstation's result is cast to GetAEConfigActionResult
                            // because retrieval runs for a single workstation. Its XML replaces
                            // the UI, and the status names the workstation only when exactly one
                            // succeeded; otherwise it is empty.
                            GetAEConfigActionResult rslt = (GetAEConfigActionResult)taskStatus.Workstations.All[0].ActionResult;
                            String state = "";
                            WorkstationTaskStatus[] succeededWorkstations = taskStatus.Workstations.Succeeded;
                            if (succeededWorkstations.Length == 1)
                            {
                                state = String.Format(AEResourceManager.GetString("tag_ae_StatusMsgRetrievedConfigFor"), succeededWorkstations[0].WorkstationDisplayName);
                            }
                            string strRetrievedConfigXml = rslt.m_AEConfiguration.ToXml();
                            this.UpdateUI(strRetrievedConfigXml, state, true);
                            DialogControlsState = true;

                            // Since this is a fresh user interface, set Modified to false
                            ApplyEnabled = false;
                        }
                    }
                    else if (taskStatus.TaskActionParams.ActionId.Equals(AELoadinConstants.SetAEConfigActionId))
                    {
                        // For an apply task the message separates three cases: all succeeded, all
                        // failed, and partial failure. When all failed and there is a single
                        // workstation, it is named along with its reason.
                        m_eCurrDialogState = ETaskDialogState.idle;
                        if (taskStatus.Workstations.AllWorkstationsSucceeded)
                        {
                            StatusMessage = AEResourceManager.GetString("tag_ae_StatusMsgApplyConfigSucceeded");
                        }
                        else if (taskStatus.Workstations.AllWorkstationsFailed)
                        {
                            if (taskStatus.Workstations.Count == 1)
                            {
                                StatusMessage = String.Format(AEResourceManager.GetString("tag_ae_StatusMsgFailedToApplyConfigFor"), taskStatus.Workstations.All[0].WorkstationDisplayName) + "\n" + AEResourceManager.GetString("tag_ae_Reason") + taskStatus.Workstations.All[0].ActionResult.FailureMessage;
                            }
                            else
                            {
                                StatusMessage = AEResourceManager.GetString("tag_ae_StatusMsgFailedToApplyConfigForAll");
                            }
                        }
                        else
                        {
                            StatusMessage = AEResourceManager.GetString("tag_ae_StatusMsgFailedToApplyConfigForSome");
                        }
                    }
                }
                else
                {
                    m_eCurrDialogState = ETaskDialogState.idle;
                }
            }
       }

       private void SetDialogFrozenState(bool bDoFreezeDialog, String statusMessage)
        {
            // Freezing disables the tabs and Retrieve, sets the users list to a fixed RGB
            // background and deselects its items. Unfreezing re-enables the tabs, and re-enables
            // Retrieve and restores a white list only for a single workstation. Apply is disabled
            // in both cases, and the status line is always replaced; an empty string clears it.
            m_Tracer.Trace("AEConfigUI::SetDialogFrozenState");
            // Default value should be false
            ApplyEnabled = false;
            if (true == bDoFreezeDialog)
            {
                tabControl_AE.Enabled = false;
                RetrieveEnabled = false;
                lstView_AEUsers.BackColor = Color.FromArgb(212, 208, 200);
                
                foreach (ListViewItem item in this.lstView_AEUsers.SelectedItems)
                {
                    item.Selected = false;
                }

            }
            else
            {
                if (1 == m_selectedWorkstations.Count)
                {
                    tabControl_AE.Enabled = true;
					RetrieveEnabled = true;
                    lstView_AEUsers.BackColor = Color.White;
                }
                else
                {
                    tabControl_AE.Enabled = true;
                    RetrieveEnabled = false;
                }
            }
            StatusMessage = statusMessage;
        }

        private bool IsUpdateAvailable()
        {
            // Posts a UTF-16 XML request describing the product code, release type, workstation
            // version and days remaining. It returns true only when the reply's result element
            // reads Update, compared case-insensitively. Latest and Unknown are only traced. Any
            // other reply, an unaccepted content type, or any exception returns false.
            bool isUpdateAvailable = false;
            try
            {
                int nDaysRemain = 0;
                nDaysRemain = GetDaysRemains();

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://upd.vendorlabs.example/CheckFileXml.aspx");

                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-16";
                StreamWriter writer = new StreamWriter(request.GetRequestStream(), Encoding.Unicode);

                writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-16\"?>");
                writer.WriteLine("<OBVILIXUPDATE VERSION=\"1\">");
                writer.WriteLine("<RESPONSE>XML</RESPONSE>");
                writer.WriteLine("<TESTING>LIVE</TESTING>");
                writer.WriteLine("<EMAIL>developer@vendor.example</EMAIL>");
                writer.WriteLine("<LANGUAGE>en</LANGUAGE>");
                writer.WriteLine("<PRODUCT>");
                writer.WriteLine("<PRODUCTCODE>" + m_AEXmlHandler.ProductTypeCode + "</PRODUCTCODE>");
                writer.WriteLine("<RELEASETYPE>" + m_strReleasetype + "</RELEASETYPE>");
                string[] strVersion = m_AEXmlHandler.WksVersion.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                writer.WriteLine("<MAJORVERSION>" + strVersion[0] + "</MAJORVERSION>");
                writer.WriteLine("<MINORVERSION>" + strVersion[1] + "</MINORVERSION>");
                writer.WriteLine("<HOTFIXVERSION>" + strVersion[2] + "</HOTFIXVERSION>");
                writer.WriteLine("<BUILD>" + strVersion[3] + "</BUILD>");
                writer.WriteLine("<VERSIONNUMBER>" + m_AEXmlHandler.WksVersion + "</VERSIONNUMBER>");
                writer.WriteLine("<DAYSREMAIN>" + nDaysRemain.ToString() + "</DAYSREMAIN>");	
                writer.WriteLine("</PRODUCT>");
                writer.WriteLine("</OBVILIXUPDATE>");
                // Closing the writer flushes and ends the request body, which has to happen before
                // GetResponse sends the request.
                writer.Close();

                WebResponse webResponse = request.GetResponse();
                // Only these two exact HTML content type strings are accepted, even though the
                // body is then parsed as XML. Any other spelling of the header is treated as an
                // error.
                if (webResponse.ContentType.Equals("text/html; charset=utf-16") || webResponse.ContentType.Equals("text/html; charset=utf-8"))
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    string xmlResponse = reader.ReadToEnd();

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlResponse);
                    XmlNode rootNode = xmlDoc.DocumentElement;

                    // The result element is looked up as a direct child of the root; if it is
                    // absent, result stays null and nothing is reported.
                    XmlNode resultNode = rootNode.SelectSingleNode("result");
                    String result = null;
                    if (resultNode != null)
                    {
                        result = resultNode.InnerText;
                    }

                    if (!String.IsNullOrEmpty(result))
                    {
                        if (result.Equals("Update", StringComparison.InvariantCultureIgnoreCase))
                        {
                            isUpdateAvailable = true;
                        }
                        if (result.Equals("Latest", StringComparison.InvariantCultureIgnoreCase))
                        {
                            m_Tracer.Trace("User has latest version of Workstation.");
                        }
                        if (result.Equals("Unknown", StringComparison.InvariantCultureIgnoreCase))
                        {
                            m_Tracer.Trace("Workstation's update is not known.");
                        }
                    }
                }
                else
                {
                    m_Tracer.Trace("Error occured to get response in IsUpdateAvailable");
                }
            }
            catch (Exception E)
            {
                m_Tracer.Trace("Failed in AEXmlHandler:: IsUpdateAvailable. " + E.Message);
            }

            return isUpdateAvailable;
        }

		private void PasswordChanged(object sender, EventArgs e)
		{
			// On any change, all four password boxes are rewritten: leading and trailing
			// whitespace is trimmed, every remaining space is removed, and the dialog is marked
			// modified.
			this.txtBox_TUserNewPwd.Text = this.txtBox_TUserNewPwd.Text.Trim().Replace(" ", "");
			this.txtBox_TUserConfirmPwd.Text = this.txtBox_TUserConfirmPwd.Text.Trim().Replace(" ", "");
			this.txtBox_AdminNewPwd.Text = this.txtBox_AdminNewPwd.Text.Trim().Replace(" ", "");
			this.txtBox_AdminConfirmPwd.Text = this.txtBox_AdminConfirmPwd.Text.Trim().Replace(" ", "");
			SetModified();
		}

		/// <summary>
		/// Blocks the space key as it is typed; spaces arriving any other way are not stopped here.
		/// </summary>
		private void PasswordChanged_Keypress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == ' ')
				e.Handled = true;
		}

        /// <summary>
        /// Deselects the users list items one by one, by their selected indices.
        /// </summary>
        private void RemoveAllItemsSelection()
        {
            ListView.SelectedIndexCollection selItems;
            selItems = lstView_AEUsers.SelectedIndices;

            foreach (int idx in selItems)
            {
                lstView_AEUsers.Items[idx].Selected = false;
            }
        }

        /// <summary>
        /// Suppresses every key except Backspace and digits. char.IsDigit accepts any Unicode
        /// decimal digit, not only 0 to 9.
        /// </summary>
        private void AllowSpaceAndDigit(KeyPressEventArgs e)
        {
            if (e.KeyChar == (int)Keys.Back)
                return;
            if (!char.IsDigit(e.KeyChar))
                e.Handled = true;
        }

        /// <summary>
        /// Marks every key except Delete as handled, so only Delete is left for further processing.
        /// </summary>
        private void AllowDelKey(KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete)
                e.Handled = true;
        }

        /// <summary>
        /// Colours the node and then every descendant, depth first; a leaf has an empty Nodes
        /// collection, so the recursion ends there.
        /// </summary>
        private void ChangeNodeAndChildNodeColor(TreeNode node, Color color)
        {
            node.ForeColor = color;

            if (node.Nodes.Count >= 0)
            {
                foreach (TreeNode n in node.Nodes)
                {
                    ChangeNodeAndChildNodeColor(n, color);
                }
            }

        }

        /// <summary>
        /// Sets the users-only flag read by OnApply and RetrieveSettings, and
        /// m_bListViewInitialized, to the same value.
        /// </summary>
        public void ShowOnlyUsersTabPage(bool bShowOnlyUsersTabPage)
        {
            m_bListViewInitialized = _ShowOnlyUsersTabPage = bShowOnlyUsersTabPage;
        }

		/// <summary>
		/// Returns the AEAction cell's text for the given grid row; the cell must hold a value, or
		/// ToString fails.
		/// </summary>
		private string StringToDraw(int index)
		{
			return dgvFiles.Rows[index].Cells["AEAction"].Value.ToString();
		}

		/// <summary>
		/// Uses the allow bitmap only when the cell equals the localized Allow text. Any other
		/// text, including the Block text, draws with the block bitmap.
		/// </summary>
		private Image ImageToDraw(int index)
		{
			Image imageToDraw = null;
			if (dgvFiles.Rows[index].Cells["AEAction"].Value.ToString().Equals(AEResourceManager.GetString("tag_common_Allow")))
			{
				imageToDraw = _AllowBitmap;
			}
			else
			{
				imageToDraw = _BlockBitmap;
			}

			return imageToDraw;
		}

        /// <summary>
        /// Wraps the native folder browser: the comment goes in as a BSTR and may come back
        /// changed, and the chosen path comes back as a BSTR. Each non-zero pointer is copied into
        /// a managed string and then freed with SysFreeString. When a pointer comes back zero, the
        /// matching out value keeps what it had; o_bAllow is passed straight through.
        /// </summary>
        private bool ShowBrowseFoldersDlg(ref String o_Selection, ref String o_comment, ref bool o_bAllow)
        {

            IntPtr ptrRetVal = IntPtr.Zero;
            IntPtr ptrComment = Marshal.StringToBSTR(o_comment);

            
            bool bRetVal = AELoadinConstants.BrowseFolders(ref ptrRetVal, ref ptrComment, ref o_bAllow);

            if (ptrRetVal != IntPtr.Zero)
            {
                o_Selection = Marshal.PtrToStringBSTR(ptrRetVal);
                AELoadinConstants.SysFreeString(ptrRetVal);
            }

            if (ptrComment != IntPtr.Zero)
            {
                o_comment = Marshal.PtrToStringBSTR(ptrComment);
                AELoadinConstants.SysFreeString(ptrComment);
            }
            
            return bRetVal;
        }

        private void RetrieveSettings()
        {
            try
            {
				// Resets the working selection the same way OnApply does, then retrieves only when
				// exactly one workstation is selected.
				TaskWorkstations taskTemp = new TaskWorkstations(m_PreserveOrgSelectedWorkstations);
				m_selectedWorkstations.removeWorkstations(m_selectedWorkstations.WorkstationIds);
				m_selectedWorkstations = taskTemp;
                // Only if you have selected ONE workstation, do the retrieve operation
                if (m_selectedWorkstations.Count == 1)
                {
                    GetAEConfigActionParams aetTaskActionParams = new GetAEConfigActionParams();
                    aetTaskActionParams.TaskName = AEResourceManager.GetString("tag_ae_RetrieveSettingsTaskName");
                    Obvilix.Console.SDK.Task getConfigTask = m_console.TaskProcessor.Factory.CreateTask(aetTaskActionParams,
                        SelectedWorkstations, ETaskTense.Present);

                    // Setting status to show progress of workstation in percentage instead of sequence numbers
                    getConfigTask.DisplayOptions = EDisplayOptions.WorkstationsPercentComplete;

                    // The task id is recorded before subscribing and enqueuing, so a completion
                    // event arriving right away already matches m_CurrTaskId. The dialog is frozen
                    // with the workstation's name until that event unfreezes it.
                    SetDialogState(ETaskDialogState.retrieveInProgress, getConfigTask.Id);
                    SetDialogFrozenState(true, String.Format(AEResourceManager.GetString("tag_ae_StatusMsgRetrievingSettingsFor"),m_selectedWorkstations[m_selectedWorkstations.WorkstationIds[0]].WorkstationDisplayName));
                    // With true this call returns at once; the real unfreeze happens in
                    // OnTaskEvent.
                    UnfreezeDialog(true, null);

                    m_taskProcessor.SubscribeToTaskEvents(getConfigTask.Id,
                        ETaskEventType.TaskCompleted | ETaskEventType.TaskCancelRequested, this);
                    m_taskProcessor.EnqueueTask(getConfigTask);

                }
                else if (_ShowOnlyUsersTabPage == true)
                {
                    // With several workstations, only users-only mode shows the cannot-retrieve
                    // message; otherwise nothing is started or shown.
                    SetDialogFrozenState(false, AEResourceManager.GetString("tag_wlv_CantMultiRetr"));
                }

            }
            catch (Exception E)
            {
                m_Tracer.Trace("Exception in RetrieveSettings. Exception :" + E.Message);
            }
        }

        /// <summary>
        /// Appends a backslash unless the path already ends with one, so "C:\Temp" becomes
        /// "C:\Temp\"; null or empty input is returned unchanged.
        /// </summary>
        private string AddSlashInPath(string path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                int len = path.Length;
                if ((len >= 1) && !(path.Substring(len - 1, 1).Equals(@"\")))
                {
                    path += @"\";
                }
            }
            return path;
        }

        /// <summary>
        /// Adds a grid row for each item whose signature has no row yet, or has rows whose column 4
        /// is not the localized Local text. An item already present as a local row is skipped.
        /// Returns true if at least one row was added, and each added item is also appended to
        /// _LocalList.
        /// </summary>
        private bool AddECLItemRow(List<ConfigECLItem> eclItemList)
        {
            bool hasNewItems = false;

            BindingSource bs = dgvFiles.DataSource as BindingSource;
            DataTable dt = bs.DataSource as DataTable;

            foreach (ConfigECLItem item in eclItemList)
            {
                // Single quotes in the signature are doubled so the DataTable.Select filter
                // expression stays well formed.
                string hashFilter = string.Format("[{0}] = '{1}'", "Hash", item.Signature.Trim().Replace("'", "''"));
                DataRow[] existingRows = dt.Select(hashFilter);
                bool bLocalItemFound = false;
                foreach(DataRow row in existingRows)
                {
                    bLocalItemFound |= row.ItemArray[4].Equals(AEResourceManager.GetString("tag_Local"));
                }
                if (existingRows.Length <= 0 || !bLocalItemFound)
                {
                    hasNewItems = true;
                    // The shown name is the last path segment, so "C:\Tools\a.exe" gives "a.exe".
                    // When the path yields no name, the item's own FileName is shown; otherwise
                    // FileName is overwritten with the derived name.
                    string path = GetFileNameFromPath(item.PathName);
                    if (string.IsNullOrEmpty(path))
                    {
                        path = item.FileName;
                    }
                    else
                    {
                        item.FileName = path;
                    }

                    string tag_type = (item.Type.Equals("File") ? AEResourceManager.GetString("tag_column_File") : AEResourceManager.GetString("tag_column_Folder"));
                    // The value order must match the table's columns: item, hash, name, action,
                    // source, type, path, date and comment. Column 4, the source, is the one
                    // checked above.
                    object[] rowValues = new object[]
						{
							item, item.Signature, path, //columns: 0, 1, 2
							item.IsAllowed == true? AEResourceManager.GetString("tag_common_Allow") : AEResourceManager.GetString("tag_common_Block"),
							AEResourceManager.GetString("tag_Local"), tag_type,item.PathName, item.DateAdded, item.Comment //columns: 3 => ...
						};

                    dt.Rows.Add(rowValues);
                    _LocalList.Add(item);
                }
            }

            return hasNewItems;
        }

        /// <summary>
        /// Adds every item without checking for duplicates, so the result is true whenever the list
        /// is non-empty. A three-character path such as "D:\" is treated as a drive root and shown
        /// as "D:", because GetFileNameFromPath would return an empty name for it. Longer paths
        /// show their last segment: "C:\Data\" gives "Data".
        /// </summary>
        private bool AddNewlyFolderItem(List<ConfigECLItem> eclItemList)
        {
            bool hasNewItems = false;

            BindingSource bs = dgvFiles.DataSource as BindingSource;
            DataTable dt = bs.DataSource as DataTable;

            foreach (ConfigECLItem item in eclItemList)
            {
                hasNewItems = true;
                
                string folderName = "";

                if (item.PathName.Length == 3)
                {
                    folderName = RemoveSlashFromPath(item.PathName);                                                      
                }
                else
                {
                    folderName = GetFileNameFromPath(item.PathName);
                }

                string tag_type = (item.Type.Equals("File") ? AEResourceManager.GetString("tag_column_File") : AEResourceManager.GetString("tag_column_Folder"));
              
                object[] rowValues = new object[]{item, item.Signature, folderName,
                        item.IsAllowed == true? AEResourceManager.GetString("tag_common_Allow") : AEResourceManager.GetString("tag_common_Block"),  
                        AEResourceManager.GetString("tag_Local"),tag_type,item.PathName, item.DateAdded, item.Comment};

                dt.Rows.Add(rowValues);
                _LocalList.Add(item);
                
            }

            return hasNewItems;
        }

        private String GetFileNameFromPath(string strPath)
        {
            // One trailing backslash is removed first, so Path.GetFileName returns the last folder
            // name: "C:\Data\" gives "Data" instead of an empty string.
            strPath = RemoveSlashFromPath(strPath);
            return Path.GetFileName(strPath);
        }

        /// <summary>
        /// Removes the slash from path that ends in a slash.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns> Input path without slash</returns>
        private string RemoveSlashFromPath(string path)
        {
            
            // Only one trailing backslash is removed: "C:\a\\" becomes "C:\a\", and a path without
            // one is returned unchanged.
            if (String.IsNullOrEmpty(path))
            {
                return path;
            }

            int len = path.Length;
            if ((len >= 1) && (path.Substring(len - 1, 1).Equals(@"\")))
            {
                path = path.Remove(path.Length - 1, 1);
            }

            return path;
        }

    }
}
