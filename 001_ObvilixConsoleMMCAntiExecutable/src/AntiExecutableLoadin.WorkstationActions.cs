/*
   This file contains AntiExecutableLoadin class which defines actions and views supported by the AntiExecutable Console for various action performed on
   AntiExecutable workstations.
   Console Loadins are plug-ins to the management console that support specific product features. Each item you select in the Find Workstations tab,
   or each group shown in the Admin tab, is handled by a loadin.
   The job of this loadin is to override the loadin class methods to support various actions by modulation the action, performing actions, handling different
   tabs and notifications from console; so that the console based configuration is applied to the workstations and monitored.
   This class implements IActionHandler interface and following methods :
    >> GetActionProcessor
    >> Initialize
    >> OkToProcessAction
   AEActionLoadin would also perform the ne tcomm intialization i.e. intializing the wmi handler which will be used to pass the actions to the communication
   component.
   Following methods have been overridden from the base class :
    >> PropertyPages
 */

using System;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections.Generic;

using Obvilix.Console.MMC.AntiExecutable;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using Obvilix.Console.SDK.Groups;
using System.Reflection;
using Microsoft.SqlServer;
using Microsoft.SqlServer.Server;
using Microsoft.SqlServer.Management.Smo;
using System.Management;
using System.IO.Pipes;
using Obvilix.Core.LoadinServiceExtensions;
using System.ServiceModel;
namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// This class defines actions and views supported by the AntiExecutable Console for various action performed on
    /// AntiExecutable workstations. It implements IActionHandler interface and provids definition for all the methods
    /// of the interface.
    /// </summary>
    public partial class AntiExecutableLoadin : Loadin, IActionHandler
    {

        #region Members
        /// <summary>
        /// Members
        /// </summary>
        #endregion Members

        /// <summary>
        /// property which gets the productprivileges for the AntiExecutable loadin
        /// </summary>
        public override IList<Privilege> ProductPrivileges
        {
            get
            {
                return m_definedAEPrivileges;
            }
        }

        #region IActionHandler Members

        /// <summary>
        /// Function that handels the different Action that are defined to be supported by the AntiExecutable loadin.
        /// It creates the appropriate task and enqies it or displays the config dialog window based on the action performed.
        /// If appropriate information is not collected, it doesn't do anything.
        /// </summary>
        /// <param name="actionInfo"></param>
        /// <param name="selectedWorkstations"></param>
        /// <param name="tense"></param>
        public override void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense)
        {
            m_tracer.Trace("AntiExecutableLoadin::CreateConfigureAndRunTask for action." + actionInfo.ActionId);
            bool createTask = true;
            TaskActionParams taskActionParams = null;
            double timeOut = 0;

            // returns the created task object to enqueue to the task processor
            Task task = null;

            #region Configure Actions

            // Both action ids open the same shared dialog. The users tab choice, the control state
            // and the retrieve button are set again each time, because the dialog object is reused
            // between calls.
            if (actionInfo.ActionId.Equals(AELoadinConstants.ConfigAntiExecutableActionId) || actionInfo.ActionId.Equals(AELoadinConstants.ManageAEUsersActionId))
            {
                // These actions never enqueue a task here; whatever the dialog applies is sent
                // from inside the dialog itself.
                createTask = false;

                /*
                 * Following calls are made to configure and setup the dialog window except OK and Cancel buttons in the dialog... ApplyEnable,CancelOnly 
                 * SelectedWorkstations, StatusButtonEnabled
                */

                try
                {
                    // If the dialog is null or already visible, nothing happens and no error is
                    // shown. This stops the same dialog from being opened twice.
                    if (m_AEConfigDlg != null && !m_AEConfigDlg.Visible)
                    {
                        m_AEConfigDlg.ShowOnlyUsersTabPage(actionInfo.ActionId.Equals(AELoadinConstants.ManageAEUsersActionId));

                        // Control state is true only when the users tab is shown for more than one
                        // workstation; every other combination sets it false.
                        if (m_AEConfigDlg.ShowUsersTabPage && selectedWorkstations.Count > 1)
                        {
                            m_AEConfigDlg.DialogControlsState = true;
                        }
                        else
                        {
                            m_AEConfigDlg.DialogControlsState = false;
                        }

                        // enabling retrieve only if the number of selected workstations is 1, otherwise disable the button
                        // and display a message on the status bar.
                        if (selectedWorkstations.Count == 1)
                        {
                            m_AEConfigDlg.RetrieveEnabled = true;
                            // The status text names the single workstation by taking the first
                            // entry of WorkstationIds. This is only reached when Count is exactly
                            // 1.
                            m_AEConfigDlg.StatusMessage = String.Format(AEResourceManager.GetString("tag_wlv_RetrieveMsg"), AEResourceManager.GetString("tag_wlv_TaskDialogActionSubStringSettings"), selectedWorkstations[selectedWorkstations.WorkstationIds[0]].WorkstationDisplayName);
                        }
                        else
                        {
                            m_AEConfigDlg.RetrieveEnabled = false;
                            m_AEConfigDlg.StatusMessage = AEResourceManager.GetString("tag_wlv_CantMultiRetr");
                        }

                        // Apply stays disabled until the user changes something in the dialog, so
                        // reopening it never carries over an enabled Apply button from a previous
                        // session.
                        m_AEConfigDlg.ApplyEnabled = false;
                        m_AEConfigDlg.SelectedWorkstations = selectedWorkstations;
                        m_AEConfigDlg.StartPosition = FormStartPosition.CenterScreen;
                        base.OwnerConsole.ShowDialog(m_AEConfigDlg);
                    }
                }
                catch (Exception e)
                {
                    m_tracer.Trace("Exception occurred in CreateConfigureAndRunTask while handling ManageAEUsers or ConfigAntiExecutable Action. Exception : " + e.Message + " StackTrace = " + (e.StackTrace != null ? e.StackTrace.ToString() : ""));
                }


                #endregion Configure Actions

                #region Enable or Disable Keyboard Mouse Action

            }
            else if (actionInfo.ActionId.Equals(AELoadinConstants.EnableKeyboardMouseActionId) ||
                actionInfo.ActionId.Equals(AELoadinConstants.DisableKeyboardMouseActionId))
            {
                timeOut = m_aeServerConfiguration.GeneralTaskTimeOut.TotalMilliseconds;
                taskActionParams = new EnableKeyboardMouseActionParams(actionInfo.ActionId, timeOut);

                taskActionParams.TaskName = actionInfo.ActionId.Equals(AELoadinConstants.EnableKeyboardMouseActionId) ? AEResourceManager.GetString("tag_task_KeyboardMouseEnabled") : AEResourceManager.GetString("tag_task_KeyboardMouseDisabled");

                #endregion Enable or Disable Keyboard Mouse Action

                #region Enable or Disable Protection Action

            }
            else if (actionInfo.ActionId.Equals(AELoadinConstants.EnableProtectionActionId) || actionInfo.ActionId.Equals(AELoadinConstants.DisableProtectionActionId))
            {
                // The maintenance mode warning is shown only for disable protection, and only when
                // at least one selected workstation is in maintenance mode. Cancel stops the task.
                // The params are still built afterwards, but createTask is already false.
                if (actionInfo.ActionId.Equals(AELoadinConstants.DisableProtectionActionId))
                {
                    AEKBMWarningDlg KBMWarningDlg = new AEKBMWarningDlg();
                    KBMWarningDlg.objDataStoreAccessHelper = base.OwnerConsole.CreateDataStoreAccessHelper();
                    KBMWarningDlg.m_SelectedWorkstations = selectedWorkstations;
                    KBMWarningDlg.CheckSelectedWktInMaintenanceMode();
                    if( KBMWarningDlg.nMaintenaceModeWorkStationsCount > 0 )
                    {
                        KBMWarningDlg.SetMaintenanceModeWorkstationWarningMessage( KBMWarningDlg.nMaintenaceModeWorkStationsCount );
                        if( KBMWarningDlg.ShowDialog( ForegroundWindow.Instance ) == DialogResult.Cancel )
                        {
                            createTask = false;
                        }
                    }
                }
                // Keyboard/mouse, protection and TEM tasks use the general timeout. Local scan,
                // uninstall style configuration and policy reassignment use the longer
                // configure/uninstall timeout.
                timeOut = m_aeServerConfiguration.GeneralTaskTimeOut.TotalMilliseconds;
                taskActionParams = new EnableProtectionActionParams(actionInfo.ActionId, timeOut);

                taskActionParams.TaskName = actionInfo.ActionId.Equals(AELoadinConstants.EnableProtectionActionId) ? AEResourceManager.GetString("tag_task_ProtectionEnabled") : AEResourceManager.GetString("tag_task_ProtectionDisabled");

                #endregion Enable or Disable Protection Action

                #region Initiate LCL Scan Action

            }
            else if (actionInfo.ActionId.Equals(AELoadinConstants.InitiateLCLScan))
            {
                InitiateLCLScanDlg dLClScan = new InitiateLCLScanDlg();

                // Cancelling the scan dialog leaves taskActionParams null and createTask false, so
                // CreateTask is never called with null params.
                if (base.OwnerConsole.ShowDialog(dLClScan) == DialogResult.OK)
                {
                    // creating a task for sending down the dll name if selected by the users and LCL Scan action.
                    timeOut = m_aeServerConfiguration.ConfigureAEOrUninstallTimeOut.TotalMilliseconds;

                    // The two zero arguments are passed unchanged; the selected DLL name and the
                    // timeout are the only values taken from the user and configuration.
                    taskActionParams = new LocaScanActionParams(AELoadinConstants.InitiateLCLScan,
                        0, dLClScan.ScanDLL, timeOut, 0);

                    taskActionParams.TaskName = AEResourceManager.GetString("tag_task_InitiateLCL");
                }
                else
                {
                    //User has cancelled the dialog window, so do not create any task.
                    createTask = false;
                }

                #endregion Initiate LCL Scan Action

                #region Set Maintenance Mode Action

            }
            else if (actionInfo.ActionId.Equals(AELoadinConstants.SetMaintenanceActionId))
            {
                try
                {
                    SetMaintenanceActionParams maintenanceActionParams = null;
                    //FW_NEW_TEM - this is in line with TFS 35309.
                    CheckDFreezeWktStatus(ref selectedWorkstations);

                    //So this is a task that is being saved... so tense is not RunNow. In this case we should not check for 'ToggleState'
                    if( selectedWorkstations.Count > 0 || tense == ETaskTense.Saved )
                    {
                        createTask = EnableMaintenanceMode( selectedWorkstations , out maintenanceActionParams );
                        // A null out parameter overrides whatever EnableMaintenanceMode returned,
                        // so a true result with no params never reaches CreateTask.
                        if (maintenanceActionParams == null)
                        {
                            createTask = false;
                        }
                        else
                        {
                            taskActionParams = maintenanceActionParams;
                        }
                    }
                    else
                    {
                        createTask = false;
                    }
                }
                catch (Exception e)
                {
                    m_tracer.Trace("Exception occurred in CreateConfigureAndRunTask while handling SetMaintenance Action. Exception : " + e.Message + " StackTrace = " + (e.StackTrace != null ? e.StackTrace.ToString() : ""));
                }

                #endregion Set Maintenance Mode Action

                #region Uninstall Anti Executable Action
            }
            else if (actionInfo.ActionId.Equals(AELoadinConstants.UninstallAntiExecutableActionId))
            {

                UninstallAEActionParams uninstallActionParams = null;
                createTask = UninstallAntiExecutableWks(selectedWorkstations, out uninstallActionParams);
                // Same rule as for maintenance mode: no params means no task, regardless of the
                // returned flag.
                if (uninstallActionParams == null)
                {
                    createTask = false;
                }
                else
                {
                    taskActionParams = uninstallActionParams;
                }
                #endregion Uninstall Anti Executable Action

                #region Upgrade Anti Executable Action
            }
            else if (actionInfo.ActionId.Equals(AELoadinConstants.UpgradeAntiExecutableActionId))
            {
                bool rebootRequired = false;
                UpgradeAEActionParams upgradeActionParams = null;

                createTask = UpgradeOrInstallAntiExecutableWks(selectedWorkstations, out upgradeActionParams, out rebootRequired);
                if (upgradeActionParams == null)
                {
                    createTask = false;
                }
                else
                {
                    taskActionParams = upgradeActionParams;
                }

                // The OK/Cancel prompt is shown only when a task would otherwise be created. Any
                // answer other than OK drops the task.
                if (createTask && !rebootRequired)
                {
                    DialogResult restartWarningResult = base.OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_tar_InstallWks_RebootRequired"), AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

                    //if user doesn't confirm, then not goin to create task
                    if (restartWarningResult != DialogResult.OK)
                        createTask = false;
                }

                #endregion Upgrade Anti Executable Action

                #region Reassign Policy
            }
            else if (actionInfo.ActionId.Equals(AELoadinConstants.ReassignPolicy))
            {
                // The reassign dialog is built once and kept. Its timeout and configuration are
                // captured at that first call, while the policy list and the workstations are
                // refreshed on every open.
                if (m_ReassignPolicyDlg == null)
                {
                    // For activateing installed AE workstations
                    timeOut = m_aeServerConfiguration.ConfigureAEOrUninstallTimeOut.TotalMilliseconds;
                    m_ReassignPolicyDlg = new ReassignPolicyDlg(base.OwnerConsole, ProductInfo, timeOut,
                                            m_aeServerConfiguration, Actions);
                }

                if (m_ReassignPolicyDlg != null && !m_ReassignPolicyDlg.Visible)
                {
                    m_ReassignPolicyDlg.InitPolicyList(_PolicyNameToSettings);
                    m_ReassignPolicyDlg.SelectedWorkstations = selectedWorkstations;
                    base.OwnerConsole.ShowDialog(m_ReassignPolicyDlg);
                    // Reassignment never enqueues a task from this method; the dialog does the
                    // work. If the dialog is already visible, createTask stays true with null
                    // params.
                    createTask = false;
                }
                #endregion Reassign Policy
                #region Change System Mode Action
            }
            else if (actionInfo.ActionId.Equals(AELoadinConstants.CustomEnableTEMActionId) ||
                actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM5ActionId) || 
                actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM15ActionId) ||
                actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM30ActionId) ||
                actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM45ActionId) ||
                actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM60ActionId) ||
                actionInfo.ActionId.Equals(AELoadinConstants.DisableTEMActionId))
			{
				// This flag only covers the warning dialog. Cancelling it leaves temActionParams
				// null, and that null is what stops the task at the end of the branch.
				bool continueCreatingTask = true;
                TEMActionParams temActionParams = null;
                int temDuration = 0;
                timeOut = m_aeServerConfiguration.GeneralTaskTimeOut.TotalMilliseconds;
                /// If action is not disable TEM  
                if (!actionInfo.ActionId.Equals(AELoadinConstants.DisableTEMActionId))
                {
                    AEDBHandler dbHandler = new AEDBHandler(base.OwnerConsole.CreateDataStoreAccessHelper());
                    int iWksCount = 0;
                    // The warning appears only when some selected workstations are off or in
                    // maintenance mode. Its wording changes when only part of the selection is
                    // affected, for example 2 of 5.
                    dbHandler.GetAEOffOrMaintenaceWksCount(selectedWorkstations, out iWksCount);
                    if (iWksCount > 0)
                    {
                        TEMEnabledWarningDlg temWarningDlg = new TEMEnabledWarningDlg();
                        // Once the user ticks the option not to show it again, this warning is
                        // skipped for the rest of the loadin's lifetime, because the flag is
                        // stored in a member rather than per call.
                        if (m_bShowTEMWarningDlg)
                        {
                            if (iWksCount < selectedWorkstations.Count)
                            {
                                temWarningDlg.SetWarningMessage(true);
                            }

                            if (temWarningDlg.ShowDialog(ForegroundWindow.Instance) == DialogResult.Cancel)
                                continueCreatingTask = false;

                            m_bShowTEMWarningDlg = temWarningDlg.ShowDlg;
                        }
                    }

                    if (continueCreatingTask)
                    {
                        if (actionInfo.ActionId.Equals(AELoadinConstants.CustomEnableTEMActionId))
                        {
                            TEModeDlg tEModeDlg = new TEModeDlg();
                            // If the custom dialog is cancelled, the duration stays 0. No params
                            // are built and the task is dropped.
                            if (tEModeDlg.ShowDialog(ForegroundWindow.Instance) == DialogResult.OK)
                            {
                                temDuration = tEModeDlg.AETEMTimeDuration;
                            }
                        }
                        /// Calculating TEM Time Duration
                        else if (actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM5ActionId))
                        {
                            // The preset durations are passed as the bare numbers 5, 15, 30, 45
                            // and 60; the unit is set by TEMActionParams and the task name format.
                            temDuration = 5;
                        }
                        else if (actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM15ActionId))
                        {
                            temDuration = 15;
                        }
                        else if (actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM30ActionId))
                        {
                            temDuration = 30;
                        }
                        else if (actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM45ActionId))
                        {
                            temDuration = 45;                        
                        }
                        else if (actionInfo.ActionId.Equals(AELoadinConstants.EnableTEM60ActionId))
                        {
                            temDuration = 60;
                        }

                        /// If Select TEM Duration Valid.
                        if (temDuration > 0)
                        {
                            TEModeToDoDlg temextendDlg = new TEModeToDoDlg();
                            if (m_bShowTEMToDoDlg)
                            {
                                // Cancelling the to-do dialog clears createTask, but the params
                                // are still built. It is createTask that keeps the task from being
                                // enqueued.
                                if (temextendDlg.ShowDialog(ForegroundWindow.Instance) == DialogResult.Cancel)
                                    createTask = false;

                                m_bShowTEMToDoDlg = temextendDlg.ShowDlg;
                            }
                            temActionParams = new TEMActionParams(temDuration, actionInfo.ActionId, timeOut);
                            if (tense.Equals(ETaskTense.RunNow))
                            {
                                temActionParams.TaskName = AEResourceManager.GetString("tag_task_TEMEnabled");
                            }
                            else
                            {
                                // Scheduled tasks carry the duration in their name, for example 15
                                // for the 15 preset; RunNow tasks use a fixed name.
                                temActionParams.TaskName = string.Format(AEResourceManager.GetString("tag_task_TEMScheduleEnabled"), temDuration);
                            }
                        }
                    }
                }
                else
                {
                    // Disable always builds params with a zero duration and skips both warning
                    // dialogs.
                    temActionParams = new TEMActionParams(0, actionInfo.ActionId, timeOut);
                    if (tense.Equals(ETaskTense.RunNow))
                    {
                        temActionParams.TaskName = AEResourceManager.GetString("tag_task_TEMDisabled");
                    }
                    else
                    {
                        temActionParams.TaskName = AEResourceManager.GetString("tag_task_TEMScheduleDisabled");
                    }
                }
                // A null here means one of the dialogs was cancelled or no valid duration was
                // chosen.
                if (temActionParams == null)
                {
                    createTask = false;
                }
                else
                {
                    taskActionParams = temActionParams;
                }
                #endregion Change System Mode Action
            }
            else
            {
                // Unrecognised action ids are ignored silently. No task is created and nothing is
                // traced.
                createTask = false;
            }
            #region Create Send Data Task

            //If action is set to not create task, then do not go with the rest of the task
            //creation procedure
            if (createTask)
            {
                try
                {
                    // Failures in creating or enqueueing the task are only traced, so the user
                    // gets no message when this step fails.
                    task = base.OwnerConsole.TaskProcessor.Factory.CreateTask(taskActionParams, selectedWorkstations, tense);

                    // A null task from the factory is skipped without being traced.
                    if (task != null)
                    {
                        base.OwnerConsole.TaskProcessor.EnqueueTask(task);
                    }
                }
                catch (Exception e)
                {
                    m_tracer.Trace("Exception occurred in CreateConfigureAndRunTask while creating task. Exception : " + e.Message + " StackTrace = " + (e.StackTrace != null ? e.StackTrace.ToString() : ""));
                }
            }
            #endregion Create Send Data Task
        }

        /// <summary>
        /// function which gets the action processor for the various actions supported by the AntiExecutable loadin
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public ActionProcessor GetActionProcessor(ActionId actionId)
        {
            m_tracer.Trace("AntiExecutableLoadin::GetActionProcessor");
            if (actionId.Equals(AELoadinConstants.GetAEConfigActionId) || actionId.Equals(AELoadinConstants.SetAEConfigActionId))
            {

                //Providing configure AE Workstation Processor..

                return new ConfigAEActionProcessor(m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.EnableKeyboardMouseActionId) ||
                actionId.Equals(AELoadinConstants.DisableKeyboardMouseActionId) )
            {

                //Providing Enable or Disable Keyboard Mouse Action Processor..
                return new EnableKeyboardMouseActionProcessor(actionId, m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.SetMaintenanceActionId))
            {

                //Providing Set Maintenance Mode Action Processor..

                return new SetMaintenanceModeActionProcessor(actionId, m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.EnableProtectionActionId) ||
                actionId.Equals(AELoadinConstants.DisableProtectionActionId))
            {

                //Providing Enable or Disable Protection Action Processor..

                return new EnableProtectionActionProcessor(actionId, m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.SetLicenseActionId))
            {

                //Providing Set License Action Processor..

                return new SetLicesnseActionProcessor(actionId, m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.UninstallAntiExecutableActionId))
            {

                //Providing Uninstall Anti-Executable Action Processor..

                return new UninstallAEActionProcessor(m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.UpgradeAntiExecutableActionId))
            {

                //Providing Upgrade Anti-Executable Action Processor..

                return new UpgradeAEActionProcessor(m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.InitiateLCLScan))
            {

                //Providing Initiate LCL Scan Action Processor..
                return new LocalScanActionProcessor(actionId, m_WmiHelper, base.OwnerServer);
            }
            else if (actionId.Equals(AELoadinConstants.CustomEnableTEMActionId) ||
                actionId.Equals(AELoadinConstants.EnableTEM5ActionId) || 
                actionId.Equals(AELoadinConstants.EnableTEM15ActionId) ||
                actionId.Equals(AELoadinConstants.EnableTEM30ActionId) ||
                actionId.Equals(AELoadinConstants.EnableTEM45ActionId) ||
                actionId.Equals(AELoadinConstants.EnableTEM60ActionId) ||
                actionId.Equals(AELoadinConstants.DisableTEMActionId))
            {
                //Providing Change System Mode Action Processor..
                return new TEMActionProcessor(actionId, m_WmiHelper, base.OwnerServer);
            }
            else if (actionId.Equals(AELoadinConstants.AEReportActionId))
            {

                //Providing GetAEReports Action Processor..

                return new ReportActionProcessor(actionId, m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.ReassignPolicy) || actionId.Equals(AELoadinConstants.SyncWksPolicy))
            {

                //Providing Reassign Policy Action Processor..

                return new ReassignPolicyActionProcessor(actionId, m_WmiHelper, base.OwnerServer);

            }
            else if (actionId.Equals(AELoadinConstants.InitializeAEClient))
            {

                //Providing InitializeAEClient Action Processor..

                return new InitializeAEClientActionProcessor(actionId, m_WmiHelper, base.OwnerServer);

            }
            else
            {
                m_tracer.Error("Incorrect ActionId in AntiExecutableLoadin::GetActionProcessor");
                m_tracer.Error("GetActionProcessor() cannot handle actionid: " + actionId.ToString());
                // Callers receive null for any action id not listed above, including the configure
                // and user management ids, which are handled only through the dialog.
                return null;
            }
        }

        /// <summary>
        /// function which gets the actiontask result message constructed from the action result code
        /// </summary>
        /// <param name="taskResultCode"></param>
        /// <returns></returns>
        public string GetTaskResultMessage(int taskResultCode)
        {
            m_tracer.Trace("AntiExecutableLoadin::GetTaskResultMessage");
            // The same fixed text is returned for every result code.
            return "No message";
        }

        /// <summary>
        /// function to initialize the AntiExecutable loadin. this function initializes the wmi helper object...
        /// </summary>
        /// <param name="localeInfo"></param>
        /// <param name="wmiHelper"></param>
        public void Initialize(CultureInfo localeInfo, INetworkCommunication wmiHelper)
        {
            m_tracer.Trace("AntiExecutableLoadin::Initialize");
            // The communication helper is stored for every processor created later. Processors
            // built before this call get whatever value the field held at that time.
            m_WmiHelper = wmiHelper;

        }

        /// <summary>
        /// The actions will not be processed on workstations if their AntiExecutable is not in ON mode..
        /// </summary>
        /// <param name="taskActionParams"></param>
        /// <param name="workstationId"></param>
        /// <param name="workstationLKS"></param>
        /// <param name="failureResult"></param>
        /// <returns></returns>
        public bool OkToProcessAction(TaskActionParams taskActionParams,
            WorkstationId workstationId, WorkstationStatus workstationLKS, out TaskActionResult failureResult)
        {
            // The action's attribute flags decide every check below, so an action with no flags
            // set passes straight through to the final return true.
            ActionAttributes aa = taskActionParams.ActionInfo.Attributes;
            failureResult = null;

            // Always allow DataRetrieval actions...
            if ((aa & ActionAttributes.DataRetrieval) == ActionAttributes.DataRetrieval)
            {
                return true;
            }

            //get AntiExecutable protection state, so that we can check against this
            int antiexecProtectionState = 1101;
            foreach (StatusItem statusItem in workstationLKS.StatusItems)
            {
                if (statusItem.StatusItemId.Equals(m_sidAeProtection) && statusItem.Value != null)
                {
                    // The status value is unboxed straight to Int32, so a protection item stored
                    // as any other type throws here rather than being skipped.
                    antiexecProtectionState = (Int32)statusItem.Value;
                    // Only the first matching protection item with a value counts; later
                    // duplicates are ignored.
                    break;
                }
            }

            // 'RestartRequired'
            //If AE is in this state, allow only UninstallAE
            if (antiexecProtectionState == 1800 &&
                taskActionParams.ActionId.ProductId.Equals(AELoadinConstants.AEProductId) &&
                !taskActionParams.ActionId.Equals(AELoadinConstants.UninstallAntiExecutableActionId))
            {
                failureResult = new AELoadinActionResult(EAELoadinActionFailureCode.Error_RestartRequired_ActionNotAllowed);
                return false;
            }
            // 'NotInstalled'
            else if (antiexecProtectionState == 1100)
            {
                //If AE is in this state, allow only InstallAE
                if ((aa & ActionAttributes.RequireAEInstalled) == ActionAttributes.RequireAEInstalled)
                {
                    failureResult = new AELoadinActionResult(EAELoadinActionFailureCode.Error_InstallNotAllowed);
                    return false;
                }
                //or if action is enable/disable protection, enable/disable kbm... this action is not allowed
                if ((aa & ActionAttributes.RequireAEUnInstalled) == ActionAttributes.RequireAEUnInstalled)
                {
                    failureResult = new AELoadinActionResult(EAELoadinActionFailureCode.Error_UnInstallNotAllowed);
                    return false;
                }
            }
            // Reached for every state other than 1800 and 1100, and for 1100 when neither install
            // attribute is set.
            m_tracer.Trace("AntiExecutableLoadin::OkToProcessAction");
            return true;
        }
        #endregion IActionHandler Members

        /// <summary>
        /// function to populate and create the propertypages for the AntiExecutable loadin. it takes
        /// relevant privileges and the workstation column summary as inputs and create appropriate
        /// propertypages and returns them back to the caller.
        /// </summary>
        protected override IList<CorePropertyPage> PropertyPages
        {
            get
            {
                m_tracer.Trace("AntiExecutableLoadin::PropertyPages");
                // A new list and new page object are built on every property read, so pages are
                // never shared between reads.
                List<CorePropertyPage> propPages = new List<CorePropertyPage>();

                List<Privilege> viewPrivs = new List<Privilege>();
                viewPrivs.Add(m_privCanViewProperties);

                List<Privilege> editPrivs = new List<Privilege>();
                editPrivs.Add(m_privCanEditProperties);

                propPages.Add(new AEWksInstallPropPage(OwnerConsole, AELoadinConstants.AssemblyVersion.ToString(), m_aeServerConfiguration, viewPrivs, editPrivs));

                return propPages;
            }
        }
    }



    /// <summary>
    /// This class creates a new group clause, by overridding the clause class of the product. This class checks for the policy existence in the RDB
    /// </summary>
    [Serializable]
    class PolicyExistenceClause : Clause
    {
        private string _rdbConnString;
        /// <summary>
        /// Constructor.
        /// </summary>
        public PolicyExistenceClause(StatusItemId statusItem, string i_rdbConnString)
            : base(statusItem, EClauseOperations.NotEqualTo, "")
        {
            _rdbConnString = i_rdbConnString;
        }

        /// <summary>
        /// function to evaluate the workstation status of the workstation containg this clause...
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public override bool Evaluate(WorkstationStatus status)
        {
            // A workstation with no policy id value never matches this clause.
            object objPolicyId = base.GetValue(status);
            if (objPolicyId == null)
                return false;
            ReportingDatabaseHandler DbHandler = new ReportingDatabaseHandler(_rdbConnString);
            // The clause matches when the policy is NOT found in the reporting database. The value
            // is unboxed to int, so any other stored type throws. A new handler, and so a database
            // lookup, is made on every evaluation.
            return (!DbHandler.IsPolicyExist((int)objPolicyId));
        }
    }
}
