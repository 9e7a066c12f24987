/*
 * Sits between the console UI and the remote task processor, adding a per-task status cache and
 * the dialogs a user goes through to enqueue or reschedule a task. EnqueueTask and
 * EditScheduledTask use action attributes and action ids to decide whether to show the
 * schedule-or-run-now dialog. GetScheduleOrImmediateDialogResult moves that dialog onto the
 * console's UI thread and adds shutdown and restart confirmations; the task is then enqueued, or
 * updated while a server lock is held. Status reads go through a dictionary guarded by one lock
 * object. Its entries are marked dirty when workstations change or task events arrive, and are
 * replaced with server data on the next read. SynchronizeTaskCache walks the server's current task
 * list, compares each task with the cache to build event flags, and notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;

using Obvilix.Console.SDK;
using Obvilix.Console.MMC;
using Obvilix.Console.Common;

using Obvilix.CoreServer.CommunicationProvider;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using ETaskDisplayOptions = Obvilix.Console.SDK.EDisplayOptions;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Proxy client that overrides several base calls, so that it can keep the local status cache
    /// in step with workstation changes and task events before those calls reach the server or
    /// listeners.
    /// </summary>
    public class TaskProcessorHelper : TaskProcessorProxyClient, ITaskProcessor
    {
        /// <summary>
        /// One cache slot per task id. The status and workstation list are stored separately,
        /// because they are fetched by different calls and either one may still be null.
        /// </summary>
        private class TaskStatusCacheEntry
        {
            public TaskStatus taskStatus = null;
            public TaskWorkstations taskWorkstations = null;
            public Boolean bDirty;

            /// <summary>
            /// Placeholder entry with no status. It starts dirty, so the next GetTaskStatus for
            /// this id goes to the server instead of returning the null status.
            /// </summary>
            public TaskStatusCacheEntry()
            {
                bDirty = true;
            }

            /// <summary>
            /// Wraps the server status in a ConsoleTaskStatus bound to this processor and marks the
            /// entry clean. Callers of GetTaskStatus receive this wrapper, not the object the
            /// server returned.
            /// </summary>
            public TaskStatusCacheEntry(TaskStatus ts, ITaskProcessor taskProcessor)
            {
                taskStatus = new ConsoleTaskStatus(ts, taskProcessor);
                bDirty = false;
            }
        }

        private ICoreConsole m_OwnerConsole;
        /// <summary>
        /// Set only through SetHelpContexts and passed to every schedule dialog, so it is null
        /// until that method has been called.
        /// </summary>
        private HelpContexts m_coreHelpContexts;
        /// <summary>
        /// The same factory that was handed to the base class. It is kept here so that the
        /// privilege check can reflect over its runtime type.
        /// </summary>
        private WcfObjectFactory m_CoreClient;

        /// <summary>
        /// Keyed by task id; every read and write of this dictionary is wrapped in a lock on
        /// m_lockTaskStatusCache.
        /// </summary>
        private Dictionary<TaskId, TaskStatusCacheEntry> m_TaskStatusCache =
            new Dictionary<TaskId, TaskStatusCacheEntry>();
        private Object m_lockTaskStatusCache = new Object();

        private Obvilix.Console.Common.Tracing m_tracer =
            new Obvilix.Console.Common.Tracing("CoreConsole", "TProcHelper");

        /// <summary>
        /// Protected, so instances come from derived types. The base class receives the WCF factory
        /// for its remote calls, and this class keeps a reference to it as well.
        /// </summary>
        protected TaskProcessorHelper(WcfObjectFactory wcfServiceFactory, ICoreConsole console)
            : base(wcfServiceFactory)
        {
            m_CoreClient = wcfServiceFactory;
            m_OwnerConsole = console;
            // Starts with a default factory; derived classes can replace it through the protected
            // setter, and Factory then returns whatever is stored.
            RealTaskFactory = new TaskFactoryBase();
        }

        protected TaskFactoryBase RealTaskFactory { get; set; }

        public virtual TaskFactory Factory
        {
            get
            {
                return RealTaskFactory;
            }
        }

        //Check the CPriv - will return true if not present.
        private bool DoesCurrentUserHavePrivilegeEditActionBehaviour
        {
            get
            {
                try
                {
                    // Looks the method up on the runtime type of the factory, so the result
                    // depends on which factory subclass was passed in. The privilege name is
                    // passed as the only argument.
                    MethodInfo boolMethod = m_CoreClient.GetType().GetMethod("DoesCurrentUserHaveCorePrivilege");
                    if (null != boolMethod)
                    {
                        return (bool)boolMethod.Invoke(
                            m_CoreClient, new object[] { "canEditPropertiesServer" });
                    }
                }
                catch (Exception) 
                {
                    // The catch exists only to deny the privilege.
                    return false;
                }
                // Reached only when no such method exists, so a factory without the check grants
                // the privilege; a call that throws denies it instead.
                return true;
            }
        }
       
        /// <summary>
        /// Edits the schedule of a currently scheduled task.
        /// </summary>
        /// <param name="task">Task that is being edited.</param>
        /// <param name="actionInfo">ActionInfo object passed by DeploymentManager in order to check if
        /// confirmation is requested before acting</param>
        public void EditScheduledTask(Task task, ActionInfo actionInfo)
        {
            // The assert only traces; the null check below is what actually stops a null task.
            m_tracer.Assert(null != task, "Task to edit schedule is null");

            if (null == task)
            {
                return;
            }

            //Check to see if the task has been cancelled, if so, show an error message
            TaskStatus taskStatus = GetTaskStatus(task.Id);

            // Reads through the local cache, so a clean cached entry is used without a server
            // round trip.
            if (null == taskStatus)
            {
                m_tracer.Error("Attempted to edit a task that doesn't exist");
                return;
            }

            // Only tasks whose tense is Scheduled can have their schedule edited; running and
            // handled tasks are rejected here, and only an error is traced.
            if (ETaskTense.Scheduled != taskStatus.Tense)
            {
                m_tracer.Error("Task is not scheduled");
                return;
            }

            if (null == taskStatus.Schedule)
            {
                m_tracer.Error("Scheduled task has a null schedule");
                return;
            }

            // Lock the task for editing
            LockId lockId = Lock(task.Id);

            // Error - Someone is already editing this task
            try
            {
                // A null lock id means the server refused the lock, which is presumably another
                // editor holding it. The finally block skips Unlock in that case, because there is
                // nothing to release.
                if (null == lockId)
                {
                    string msg = string.Format(ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessage"),
                        taskStatus.Name);

                    string title = ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessageTitle");
                    m_OwnerConsole.ShowMessageBox(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    m_tracer.Warning("Cannot edit scheduled task with id: " + task.Id +
                        " because someone else is already editing that task");
                    return;
                }

                bool bRequestConfirmationBeforeActing = false;

                if (null != actionInfo)
                {
                    bRequestConfirmationBeforeActing =
                        (actionInfo.Attributes & ActionAttributes.DisplayConfirmationBeforeActing) ==
                        ActionAttributes.DisplayConfirmationBeforeActing;
                }

                bool bScheduled = false;

                TaskSchedule schedule = null;
                // Passed by ref to the dialog, which can change the behaviour, but only the
                // schedule is written back to the task below.
                ActionBehaviour actionBehaviour = task.Behaviour;

                // Show schedule task dialog
                if (!GetScheduleOrImmediateDialogResult(task.Name,
                    bRequestConfirmationBeforeActing,
                    DoesCurrentUserHavePrivilegeEditActionBehaviour,
                    out bScheduled, out schedule, ref actionBehaviour, true, taskStatus, false))
                    return;
            
                // A null schedule means the dialog returned no schedule; the task is then left
                // unchanged on the server.
                if (null != schedule)
                {
                    // Update schedule and task
                    task.Schedule = schedule;
                    UpdateTask(lockId, task);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("In TaskProcessorHelper.EnqueueTask(): Editing scheduled task", ex);
            }
            finally
            {
                // Unlock so someone else can edit the task schedule
                if (null != lockId)
                {
                    // Runs on every exit path after the lock attempt, including the early return
                    // when the dialog is cancelled and any exception, so a successful lock is
                    // always released.
                    Unlock(lockId, task.Id);
                }
            }
        }

        /// <summary>
        /// Returns true for exactly four core actions: push agent, uninstall, upgrade and remote
        /// launch. EnqueueTask never offers these actions a schedule dialog in its ordinary branch.
        /// </summary>
        private bool IsCoreActionToSkipScheduling(ActionId action)
        {
            bool result = false;
            if (CoreLoadinConstants.pushAgentActionId.Equals(action) || 
                CoreLoadinConstants.uninstallCoreActionId.Equals(action) ||
                CoreLoadinConstants.upgradeCoreActionId.Equals(action) ||
                CoreLoadinConstants.remoteLaunchActionId.Equals(action))                
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Matches the signature of GetScheduleOrImmediateDialogResult, so that the method can be
        /// passed to Control.Invoke and re-entered on the UI thread.
        /// </summary>
        private delegate bool DelegateGetScheduleOrImmediateDialogResult( string taskName,
                        bool bCanbeScheduledSingleTime,
                        bool bDoesCurrentUserHavePrivilegeEditActionBehaviour,
                        out bool bIsScheduled, out TaskSchedule taskSchedule, ref ActionBehaviour actionBehaviour, 
                        bool bCanEditSchdedulable = false, TaskStatus taskStatus = null, bool bNowOnlyAction = false);

        /// <summary>
        /// Shows the schedule-or-now dialog and returns true only when the user accepts it and,
        /// where needed, also confirms a shutdown or restart. The out values report whether the
        /// user chose a schedule and what that schedule is, and actionBehaviour carries any change
        /// the dialog made.
        /// </summary>
        private bool GetScheduleOrImmediateDialogResult(string taskName,
                        bool bCanbeScheduledSingleTime,
                        bool bDoesCurrentUserHavePrivilegeEditActionBehaviour,
                        out bool bIsScheduled, out TaskSchedule taskSchedule, ref ActionBehaviour actionBehaviour,
                        bool bCanEditSchdedulable = false, TaskStatus taskStatus = null, bool bNowOnlyAction = false)
        {
            //create the dialog for the next step of scheduling tasks and actions
            bool retVal = false;
            // The out parameters must be assigned before the Invoke branch, because they are also
            // copied into the argument array that branch builds.
            bIsScheduled = false;
            taskSchedule = null;

            //this needs to be execute on the ui thread to open a form. please add this code if youy do add some new GetScheduleOrImmediateDialogResult
            //Edit operation
            if (null != m_OwnerConsole && m_OwnerConsole.InvokeRequired)
            {
                // The order of this array must match the delegate's parameters, because the
                // results are read back from the same positions after the call.
                object[] objParams = {taskName, bCanbeScheduledSingleTime, 
                                      bDoesCurrentUserHavePrivilegeEditActionBehaviour, 
                                      bIsScheduled, taskSchedule, actionBehaviour, 
                                      bCanEditSchdedulable, taskStatus, bNowOnlyAction };

                // Re-enters this same method on the console's UI thread and blocks until it
                // returns. On that thread InvokeRequired is false, so the dialog branch below runs
                // there.
                retVal = (bool)m_OwnerConsole.Invoke(
                                new DelegateGetScheduleOrImmediateDialogResult(GetScheduleOrImmediateDialogResult), 
                                objParams);

                // The out and ref results are read back from the array that the marshalled call
                // received. Only bIsScheduled, taskSchedule and actionBehaviour matter to the
                // caller; the other assignments just restore the inputs.
                taskName = objParams[0] as string;
                bCanbeScheduledSingleTime = (bool)objParams[1];
                bDoesCurrentUserHavePrivilegeEditActionBehaviour = (bool)objParams[2];
                bIsScheduled = (bool)objParams[3];
                taskSchedule = objParams[4] as TaskSchedule;
                actionBehaviour = objParams[5] as ActionBehaviour;
                bCanEditSchdedulable = (bool)objParams[6];
                taskStatus = objParams[7] as TaskStatus;
                bNowOnlyAction = (bool)objParams[8];

                return retVal;
            }

            // The help contexts, the owner console and this processor are handed to the dialog,
            // which takes the action behaviour by ref.
            ScheduledOrImmediateTaskDlg scheduleTaskDialog =
                new ScheduledOrImmediateTaskDlg(m_OwnerConsole, taskName, this,
                                                m_coreHelpContexts, ref actionBehaviour, taskStatus,
                                                bCanbeScheduledSingleTime, bNowOnlyAction);
            try
            {
                scheduleTaskDialog.StartPosition = FormStartPosition.CenterParent;
                // The privilege is read once by the caller and passed in, so that the reflection
                // lookup does not run on the UI thread.
                scheduleTaskDialog.DoesCurrentUserHavePrivilegeEditActionBehaviour = bDoesCurrentUserHavePrivilegeEditActionBehaviour;
                DialogResult result;
                if (null != m_OwnerConsole)
                    result = m_OwnerConsole.ShowDialog(scheduleTaskDialog);
                else
                    result = scheduleTaskDialog.ShowDialog();

                // The dialog's own DialogResult property decides acceptance; the value returned by
                // ShowDialog is kept in result for the later check.
                if (DialogResult.OK == scheduleTaskDialog.DialogResult)
                {
                    // actions that can only run now need no further confirmation
                    if (bNowOnlyAction)
                    {
                        retVal = true;
                    }
                    else
                    {
                        // A null schedule means "run now", and only in that case can a shutdown or
                        // restart prompt replace result. When a schedule exists, result still
                        // holds the ShowDialog return value.
                        TaskSchedule schedule = scheduleTaskDialog.GetSchedule();
                        // if task is not scheduled
                        if (null == schedule)
                        {
                            // get confirmation dialog result for the task
                            result = GetConfirmationToProcessTaskIfRequired(taskStatus.TaskActionParams.ActionId);
                        }
                        // if the user has answered in the affirmative
                        if (result == DialogResult.OK)
                        {
                            // For example, for a restart run now, the user accepts the dialog and
                            // then presses Cancel on the warning: result becomes Cancel, this line
                            // is skipped, and the method returns false.
                            retVal = true;

                            if (scheduleTaskDialog.IsScheduled)
                            {
                                bIsScheduled = true;
                                taskSchedule = scheduleTaskDialog.GetSchedule();
                            }
                        }
                    }
                }

                // Behaviour defaults are saved on the server for the action whenever the dialog
                // asks for it, whether or not the user accepted the dialog.
                if (scheduleTaskDialog.IsSetWOLDefault)
                    SetActionBehaviour(taskStatus.TaskActionParams.ActionId, actionBehaviour);
            }
            finally
            {
                // The dialog is disposed on every path, including when ShowDialog or the
                // confirmation throws.
                if (null != scheduleTaskDialog)
                {
                    scheduleTaskDialog.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns OK without asking for any action other than shutdown or restart. For those two
        /// actions it shows a warning with OK and Cancel and returns the user's button.
        /// </summary>
        private DialogResult GetConfirmationToProcessTaskIfRequired( ActionId currentActionId)
        {
            // Starts as OK, so actions that need no prompt count as already confirmed.
            DialogResult result = DialogResult.OK;

            string queryText = string.Empty;
            string queryTitle = string.Empty;
            bool bShowDialog = false;

            // check if action id is shutdown id
            if (currentActionId.Equals(CoreLoadinConstants.shutdownActionId))
            {
                queryText = ConsoleResourceMgr.GetString("tag_wlv_ShutdownWorkstationsQuery");
                queryTitle = ConsoleResourceMgr.GetString("tag_wlv_ShutdownWorkstationsQueryTitle");
                bShowDialog = true;
            }
            // check if action id is restart id
            else if (currentActionId.Equals(CoreLoadinConstants.restartActionId))
            {
                queryText = ConsoleResourceMgr.GetString("tag_wlv_RestartWorkstationsQuery");
                queryTitle = ConsoleResourceMgr.GetString("tag_wlv_RestartWorkstationsQueryTitle");
                bShowDialog = true;
            }

            // show confirmation dialog, if required
            if (bShowDialog)
            {
                // Uses m_OwnerConsole without a null check, unlike the dialog code above.
                result = m_OwnerConsole.ShowMessageBox(queryText, queryTitle,
                                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }

            return result;
        }

        /// <summary>
        /// Enqueues a task to the task processor, asking the user for scheduling information where needed
        /// </summary>
        /// <param name="task">Task being enqueued</param>
        public virtual void EnqueueTask(Task task)
        {
            // The assert only traces; the null check below is what actually stops a null task.
            m_tracer.Assert(null != task, "Task to enqueue is null");

            if (null == task)
            {
                return;
            }

            bool bIsAgentPushForceReboot = false;
            bool bRequestConfirmationBeforeActing = false;
            // Starts true, so a task that needs no dialog (web WOL, already scheduled, skipped
            // action or hidden properties) is enqueued at the end. Each dialog path below sets it
            // from the user's answer.
            bool retVal = true;
            bool bNowOnlyAction = false;

            // if action info is not null
            if (null != task.Configuration.ActionInfo)
            {
                // check if the push/uninstall agent action is having lifetime of 1sec
                bIsAgentPushForceReboot =
                    (task.Configuration.ActionInfo.Attributes & ActionAttributes.LifetimeOneSec) ==
                    ActionAttributes.LifetimeOneSec;

                bRequestConfirmationBeforeActing =
                    (task.Configuration.ActionInfo.Attributes & ActionAttributes.DisplayConfirmationBeforeActing) ==
                    ActionAttributes.DisplayConfirmationBeforeActing;

                // Now-only actions are only confirmed, never scheduled, by the dialog in the
                // general branch below.
                bNowOnlyAction = (task.Configuration.ActionInfo.ActionMenu == ActionMenu.NowOnly);
            }

            // Computed for every task but used only in the general branch, which runs when neither
            // the one-second-lifetime flag nor the confirmation flag is set.
            bool bSkipScheduling = IsCoreActionToSkipScheduling(task.Configuration.ActionId);

            // Do not present the user with a schedule dialog for the WebWOL task queued by the server
            bool bWebWOLTask = (task.Owner.Name == "Obvilix Web WOL");
            // The owner name is compared as an exact string; any other owner goes through the
            // dialog logic.
            if (false == bWebWOLTask)
            {
                // if push agent then skip scheduling dialog and always execute immediately
                if (bIsAgentPushForceReboot || bRequestConfirmationBeforeActing)
                {
                    // Display confirmation Dialog Box
                    if (!task.IsScheduled)
                    {
                        // Cleared before the dialog, so a cancelled dialog leaves the task not
                        // enqueued and reaches the remote-launch cleanup at the end.
                        retVal = false;
                        bool bNewScheduled = false;
                        TaskSchedule taskSchedule = null;
                        ActionBehaviour actionBehaviour = task.Behaviour;

                        if (GetScheduleOrImmediateDialogResult(task.Configuration.TaskName,
                            bRequestConfirmationBeforeActing,
                            DoesCurrentUserHavePrivilegeEditActionBehaviour,
                            out bNewScheduled, out taskSchedule, ref actionBehaviour,
                            false, task.Status, false))
                        {
                            // Choosing a schedule enqueues the task right here; retVal stays
                            // false, so the final block does not enqueue it a second time.
                            if (bNewScheduled && taskSchedule != null)
                            {
                                // User wants to enqueue scheduled task. This overrides whatever behaviour
                                // the user specified in the task configuration since we are going to process
                                // the task at a later time.
                                string originalTaskName = task.Configuration.TaskName;
                                // The original name is kept, so that every retry derives its
                                // unique name from the user's name and not from an earlier
                                // generated one.
                                string defaultNewTaskName = task.Configuration.TaskName;

                                // The task is switched to Scheduled and given the dialog's
                                // schedule before EnqueueNewTask, which caches task.Status and
                                // then sends the task.
                                task.Tense = ETaskTense.Scheduled;

                                // The first attempt already uses a name made unique from the
                                // user's name.
                                defaultNewTaskName = GetUniqueTaskName(task.Configuration.TaskName);
                                task.Schedule = taskSchedule;
                                task.Configuration.TaskName = defaultNewTaskName;
                                // Each failed EnqueueNewTask offers a newly derived name; the loop
                                // ends after a success, a No answer, or when no new name can be
                                // derived.
                                bool retry = false;
                                // try to add the task, handle case where the task name already exists.
                                do
                                {
                                    retry = false;
                                    if (!EnqueueNewTask(task))
                                    {
                                        // If the derived name equals the name that just failed,
                                        // retrying cannot succeed, so the user is told the
                                        // scheduling failed and the loop stops.
                                        string newUniqueName = GetUniqueTaskName(originalTaskName);
                                        // user might decide to execute task with the same name.
                                        if (newUniqueName == task.Name)
                                        {
                                            // abort else we will enter a infinite loop
                                            m_OwnerConsole.ShowMessageBox(
                                                ConsoleResourceMgr.GetString(
                                                    "tag_tph_scheduledTaskFailed"),
                                                ConsoleResourceMgr.GetString(
                                                    "tag_tph_scheduledTaskFailedTitle"),
                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                                            break;
                                        }
                                        // Format argument 0 is the name that failed and argument 1
                                        // is the proposed replacement.
                                        string conflictPrompt = string.Format(
                                            ConsoleResourceMgr.GetString(
                                                "tag_tph_ScheduledTaskNameConflictPrompt"),
                                            task.Name, // conflictingName
                                            newUniqueName); // proposedName
                                        string conflictTitle =
                                            ConsoleResourceMgr.GetString(
                                                "tag_tph_ScheduledTaskNameConflictTitle");
                                        DialogResult isradioButtonSelected = m_OwnerConsole.ShowMessageBox(
                                            conflictPrompt,
                                            conflictTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                                        // Only Yes renames the task and loops; No leaves retry
                                        // false, so the scheduled task is not enqueued.
                                        if (DialogResult.Yes == isradioButtonSelected)
                                        {
                                            task.Configuration.TaskName = newUniqueName;
                                            retry = true;
                                        }
                                        //otherwise the user has explicitly refused to enqueue
                                    }
                                } while (retry);
                                // the scheduled task has been handled - nothing more to execute
                            }
                            else
                            {
                                //before we schedule an immediate execution of the task we have to check for 
                                //the force reboot flag and show the appropriate dialog boxes
                                retVal = true;
                            }
                        }
                    }
                }
            
                // if not push agent then get scheduling info from the user
                // push agent the logic is skipped and the task is enqueued
                if (false == (bIsAgentPushForceReboot || bRequestConfirmationBeforeActing))
                {
                    // Present this dialog only for tasks that which don't have pre-specified time to process
                    if (false == task.IsScheduled && false == bSkipScheduling)
                    {
                        // Online-status checks and get-status actions never show the dialog, and
                        // neither do tasks whose display options hide their properties.
                        bool bItWebOnlineStatus = CoreLoadinConstants.checkWksOnlineStatusActionId.Equals(task.Configuration.ActionId);
                        bool bIsGetStatus = CoreLoadinConstants.getStatusActionId.Equals(task.Configuration.ActionId);
                        // Any bit of HideTaskProperties set in the display options hides the
                        // schedule UI.
                        bool bHideScheduleUI = (0 != (task.DisplayOptions & ETaskDisplayOptions.HideTaskProperties));

                        if (false == bItWebOnlineStatus && false == bIsGetStatus && false == bHideScheduleUI && false == bNowOnlyAction)
                        {
                            bool bNewScheduled = false;
                            TaskSchedule taskSchedule = null;
                            ActionBehaviour actionBehaviour = task.Behaviour;
                            // bNowOnlyAction is passed as true, so in the dialog method an OK
                            // returns true without the schedule or confirmation branch. Only the
                            // return value decides whether the task is enqueued; the out schedule
                            // is not used here.
                            retVal = GetScheduleOrImmediateDialogResult(task.Configuration.TaskName,
                                        bRequestConfirmationBeforeActing,
                                        DoesCurrentUserHavePrivilegeEditActionBehaviour,
                                        out bNewScheduled, out taskSchedule, ref actionBehaviour,
                                        false, task.Status, true);
                        }
                    }//if need dialog at all
                }
            }//if not webwol task

            // True here means "run now" or "no dialog needed"; scheduled submissions were already
            // enqueued inside the loop above.
            if (retVal)
            {
                EnqueueNewTask(task);
            }
            else // if receive cancel in the schedule dialog
            {
                // if providing remote launch action and didn't proceed with task enqueue, need to reduce ref count
                // on the file being used for the action.  This will take care of scenario where user changed their mind
                // fatal error, or file does not really exist.
                if (CoreLoadinConstants.remoteLaunchActionId.Equals(task.Configuration.ActionId) &&
                    !task.IsScheduled)
                {
                    // The action parameters come from the task's status; any other parameter type
                    // gives null, and nothing is removed.
                    RemoteLaunchActionParams actionParams = task.Status.TaskActionParams as RemoteLaunchActionParams;

                    if (null != actionParams)
                    {
                        // Releases the console file manager's use of the uploaded file, because
                        // the launch will not happen.
                        m_OwnerConsole.FileManager.RemoveFile(actionParams.FileId);
                    }
                }
            }            
        }

        /// <summary>
        /// Serves a clean cached status without a server call. A missing or dirty entry is
        /// refetched and replaced, and the method returns the cached ConsoleTaskStatus wrapper, not
        /// the raw server object.
        /// </summary>
        public override TaskStatus GetTaskStatus(Obvilix.Console.SDK.TaskId tid)
        {
            TaskStatus retVal = null;

            TaskStatusCacheEntry cachedStatus = null;
            // The lock covers only the lookup; the server call below runs without it, so other
            // threads can use the cache meanwhile.
            lock (m_lockTaskStatusCache)
            {
                m_TaskStatusCache.TryGetValue(tid, out cachedStatus);
            }

            // A placeholder made by MarkCacheDirty or GetTaskWorkstationsStatus is dirty, so it
            // always leads to a fetch here.
            if ((null == cachedStatus) || cachedStatus.bDirty)
            {
                m_tracer.Trace("in TaskProcessorHelper::GetTaskStatus: cache is not valid, retrieving status remotely");
                // Calls the base class directly so that the server, not this cache, supplies the
                // status. A null result leaves the cache unchanged and null is returned.
                retVal = base.GetTaskStatus(tid);

                if (null != retVal)
                {
                    // The new entry replaces the old one, so any cached workstation list for this
                    // task is dropped and is fetched again by GetTaskWorkstationsStatus.
                    TaskStatusCacheEntry newEntry = new TaskStatusCacheEntry(retVal, this);
                    lock (m_lockTaskStatusCache)
                    {
                        m_TaskStatusCache[tid] = newEntry;
                    }
                    retVal = newEntry.taskStatus;
                }
            }
            else
            {
                m_tracer.Trace("in TaskProcessorHelper::GetTaskStatus: cache is valid, retrieving local status");
                retVal = cachedStatus.taskStatus;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the cached workstation list only from a clean entry that holds one; otherwise it
        /// fetches from the server and stores the result.
        /// </summary>
        public override TaskWorkstations GetTaskWorkstationsStatus(Obvilix.Console.SDK.TaskId tid)
        {
            TaskWorkstations workstationStatus = null;

            TaskStatusCacheEntry cachedStatus = null;
            // A clean entry whose workstation list is still null also falls through to the server
            // call.
            lock (m_lockTaskStatusCache)
            {
                if (m_TaskStatusCache.TryGetValue(tid, out cachedStatus) && !cachedStatus.bDirty)
                {
                    m_tracer.Trace("Found task workstations in the cache");
                    workstationStatus = cachedStatus.taskWorkstations;
                }
            }

            // The server call runs outside the lock; a null result is returned without being
            // cached.
            if (null == workstationStatus)
            {
                m_tracer.Trace("Could not find task workstations in the cache, retrieving them from the server");
                workstationStatus = base.GetTaskWorkstationsStatus(tid);

                if (null != workstationStatus)
                {
                    // Reuses the entry found earlier when there was one; it may be dirty, and
                    // storing the list does not clear that flag.
                    lock (m_lockTaskStatusCache)
                    {
                        if (null == cachedStatus)
                        {
                            // A new placeholder starts dirty with no status, so the next
                            // GetTaskStatus for this id still goes to the server.
                            cachedStatus = new TaskStatusCacheEntry();
                            m_TaskStatusCache[tid] = cachedStatus;
                        }
                        cachedStatus.taskWorkstations = workstationStatus;
                    }
                }
            }

            return workstationStatus;
        }

        /// <summary>
        /// Returns a snapshot of the cached statuses only, without a server call. Entries are
        /// included regardless of their dirty flag, and placeholders without a status are skipped.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus()
        {
            lock (m_lockTaskStatusCache)
            {
                // ToList copies the values while the lock is held, so callers can enumerate the
                // result while other threads change the cache.
                List<TaskStatus> tsList =
                    m_TaskStatusCache.Values.Where(t => null != t.taskStatus).Select(t => t.taskStatus).ToList();
                return tsList;
            }
        }

        /// <summary>
        /// An iterator, so nothing runs until enumeration starts. GetTaskStatusList is then called
        /// once, and each id is resolved through the cache-aware GetTaskStatus as the caller
        /// advances.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation)
        {
            List<TaskId> result = GetTaskStatusList(workstation);
            foreach (TaskId id in result)
            {
                yield return GetTaskStatus(id);
            }
        }

        /// <summary>
        /// Unlike the workstation overload, the id list is fetched here immediately. The Select is
        /// lazy, so each status lookup runs only during enumeration, and runs again if the result
        /// is enumerated twice.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus(ActionId action)
        {
            IEnumerable<TaskStatus> result = GetTaskStatusList(action).Select(
                (taskId) => { return GetTaskStatus(taskId); });

            return result;
        }

        public IEnumerable<TaskActionLogEntry> GetTaskActivityLog(TaskId task, WorkstationId workstation)
        {
            // A failed remote call yields an empty list. The result is cast with as, so a server
            // result that is not a List gives null.
            return
                RemoteCall(
                    service => service.GetTaskActionLog(task, workstation) as List<TaskActionLogEntry>).OnError
                    (() => new List<TaskActionLogEntry>()).Execute();
        }

        public void SetHelpContexts(HelpContexts coreHelpContexts)
        {
            m_coreHelpContexts = coreHelpContexts;
        }

        /// <summary>
        /// TimeSpan.MaxValue is passed as the maximum active time.
        /// </summary>
        public ActionBehaviour GetTaskActionBehaviour(ActionId action, ETaskTense tense)
        {
            return GetTaskActionBehaviour(action, tense, TimeSpan.MaxValue);
        }

        /// <summary>
        /// A recurrent schedule limits active time to its shortest recurrence interval, and any
        /// other schedule is unlimited. For example, a task that recurs every 6 hours gives
        /// 6:00:00, and a one-off task gives TimeSpan.MaxValue.
        /// </summary>
        private TimeSpan ComputeMaxActiveTime(TaskSchedule schedule)
        {
            TimeSpan retVal = TimeSpan.MaxValue;

            if (schedule.Recurrent)
            {
                retVal = schedule.MinimumRecurrenceInterval;
            }

            return retVal;
        }

        /// <summary>
        /// Returns whatever the base call returns; the empty list created first is replaced.
        /// </summary>
        public override List<TaskStatus> GetTasksAssociatedWithGroup(Obvilix.Console.SDK.Groups.GroupId groupId)
        {
            List<TaskStatus> tasks = new List<TaskStatus>();

            tasks = base.GetTasksAssociatedWithGroup(groupId);

            return tasks;
        }

        /// <summary>
        /// Returns a copy of the product's configured behaviour for the action. It returns null
        /// when active time is disabled or the action has no configured behaviour, so callers must
        /// check for null.
        /// </summary>
        internal ActionBehaviour GetTaskActionBehaviourIfExists(ActionId action)
        {
            ActionBehaviour actionBehaviour = null;

            // Each call with the feature enabled fetches the product behaviour collection again.
            if (ConsoleConstants.EnableActiveTime)
            {
                ProductActionBehaviourCollection productActionBehaviourCollection = GetProductActionBehaviours();

                if (productActionBehaviourCollection.ActionBehaviour.ContainsKey(action))
                {
                    ActionInfo info = productActionBehaviourCollection.ActionInfo[action];
                    actionBehaviour = new ActionBehaviour(productActionBehaviourCollection[action]);
                }
            }

            return actionBehaviour;
        }

        /// <summary>
        /// Never returns null. The behaviour is a copy of the product setting when one exists, a
        /// default with custom behaviour off when it doesn't, and the same default when active time
        /// is disabled entirely.
        /// </summary>
        private ActionBehaviour GetTaskActionBehaviour(ActionId action, ETaskTense tense,
                                        TimeSpan maxActiveTime)
        {
            if (ConsoleConstants.EnableActiveTime)
            {
                ProductActionBehaviourCollection productActionBehaviourCollection = GetProductActionBehaviours();

                ActionBehaviour actionBehaviour = null;

                // The configured behaviour is copied, so a caller's later changes do not reach the
                // product collection.
                if (productActionBehaviourCollection.ActionBehaviour.ContainsKey(action))
                {
                    ActionInfo info = productActionBehaviourCollection.ActionInfo[action];
                    actionBehaviour =
                        new ActionBehaviour(productActionBehaviourCollection[action]);
                }
                else
                {
                    // An action with no configured behaviour gets a default instance with custom
                    // behaviour disabled, not null.
                    actionBehaviour = new ActionBehaviour();
                    actionBehaviour.EnableCustomActionBehaviour = false;
                }

                // the properties dialog needs this to disable ActiveTimeArea
                if ( null != actionBehaviour && !actionBehaviour.EnableActiveTime)
                {
                    // pass on zero ActiveTime as a flag to the Properties dialog
                    // that ActiveTime is disabled.
                    actionBehaviour.ActiveTime = new TimeSpan(0);
                }

                // An ActiveTime of zero therefore means "disabled", not "no time allowed".
                return actionBehaviour;
            }

            // return disabled action behaviour
            ActionBehaviour result = new ActionBehaviour();
            // Behaviour returned when the active-time feature is switched off for the whole
            // console.
            result.EnableCustomActionBehaviour = false;

            return result;     
        }

        /// <summary>
        /// The task's own behaviour is used only when the task has not enabled behaviour
        /// configuration and the active-time feature is on; every other case falls back to the
        /// product defaults for the action.
        /// </summary>
        private ActionBehaviour GetTaskActionBehaviour(ActionId action, Task task,
                                        TimeSpan maxActiveTime)
        {
            if (task.Behaviour.EnableBehaviourConfiguration || false == ConsoleConstants.EnableActiveTime)
            {
                return GetTaskActionBehaviour(action, task.Tense, maxActiveTime);
            }

            return task.Behaviour;
        }

        /// <summary>
        /// Loads the full task from the server by id and hands it to the main editor without action
        /// info, so no confirmation is requested.
        /// </summary>
        public void EditScheduledTask(TaskId taskId)
        {
            Task task = GetTask(taskId);
            if (task == null)
            {
                m_tracer.Error("In TaskProcessorHerlp.EditScheduledTask(): " +
                 "There is no task associated with task Id: " + taskId + ".");
                return;
            }

            EditScheduledTask(task, null);
        }

        /// <summary>
        /// Like the overload above, but the action info lets the editor request confirmation.
        /// </summary>
        public void EditScheduledTask(TaskId taskId, ActionInfo actionInfo)
        {
            Task task = GetTask(taskId);
            if (task == null)
            {
                m_tracer.Error("In TaskProcessorHerlp.EditScheduledTask(): " +
                 "There is no task associated with task Id: " + taskId + ".");
                return;
            }

            EditScheduledTask(task, actionInfo);
        }

        /// <summary>
        /// The entry is marked dirty before the server change, so the next status or workstation
        /// read fetches fresh data even if the server call fails.
        /// </summary>
        public override void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList)
        {
            MarkCacheDirty(taskId);
            base.AddWorkstationsToTask(taskId, newWksInfoList);
        }

        /// <summary>
        /// Marked dirty before the server change, for the same reason as in AddWorkstationsToTask.
        /// </summary>
        public override void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList)
        {
            MarkCacheDirty(taskId);
            base.RemoveWorkstationsFromTask(taskId, removeWksInfoList);
        }

        /// <summary>
        /// Refreshes the cache before listeners are told about the event, so a handler that reads
        /// the status gets server data and not the stale entry.
        /// </summary>
        protected override void SendTaskEvent(TaskId tid, ETaskEventType type)
        {
            // MarkCacheDirty takes the same lock again; Monitor locks are re-entrant on one
            // thread, so this does not block.
            lock (m_lockTaskStatusCache)
            {
                MarkCacheDirty(tid);
            }

            // The result is discarded; the call only replaces the dirty entry with fresh data from
            // the server.
            GetTaskStatus(tid);
            // The base implementation is called directly, so the refresh above runs only once.
            base.SendTaskEvent(tid, type);
        }

        /// <summary>
        /// Creates a placeholder when the id is not cached, so every task id passed here ends up
        /// with a dirty entry. Any later status read then goes to the server.
        /// </summary>
        public void MarkCacheDirty(TaskId taskId)
        {
            lock (m_lockTaskStatusCache)
            {
                if (!m_TaskStatusCache.ContainsKey(taskId))
                {
                    m_TaskStatusCache[taskId] = new TaskStatusCacheEntry();
                }
                m_TaskStatusCache[taskId].bDirty = true;
            }
        }

        /// <summary>
        /// Caches the task's status before sending it, so a read that follows the enqueue finds a
        /// clean entry. The cache entry is written even when Enqueue returns false.
        /// </summary>
        bool EnqueueNewTask(Task task)
        {
            lock (m_lockTaskStatusCache)
            {
                m_TaskStatusCache[task.Id] = new TaskStatusCacheEntry(task.Status, this);                
            }
            // The return value is what EnqueueTask's retry loop uses to detect a rejected name.
            return Enqueue(task);
        }
        
        /// <summary>
        /// Runs one full pass over the server's current tasks. Each status is fetched directly from
        /// the server, compared with the cached one to build the event flags, stored in the cache,
        /// and reported to listeners through the base SendTaskEvent, which skips this class's
        /// refresh.
        /// </summary>
        protected virtual void SynchronizeTaskCache(int delayBetweenNotifications)
        {
            try
            {
                // 1. Get the current tasks from the task processor
                List<TaskId> currentTasks = GetCurrentTasks();

                // Any exception in this pass, including one from GetCurrentTasks, ends the whole
                // pass through the catch blocks below.
                base.Tracer.Trace(String.Format("in SynchronizeTaskList(), there are {0} existing tasks",
                    currentTasks.Count));

                // 2. Update the cache and notify task listeners
                foreach (TaskId taskId in currentTasks)
                {
                    // Calls the base class directly, so the cache is bypassed and its stored
                    // status can serve as the "before" value.
                    TaskStatus newStatus = base.GetTaskStatus(taskId);

                    // Starts empty; each branch below either sets or ORs in the flags to send.
                    ETaskEventType flags = 0;

                    // Tasks whose display options hide their current tense are reported as
                    // Deleted, like tasks the server no longer has. Their cache entries are left
                    // unchanged.
                    if (null == newStatus || (false == ShouldNotifyTask(newStatus)))
                    {
                        // Task doesn't exist anymore, mark it as deleted
                        flags = ETaskEventType.Deleted;
                    }
                    else
                    {
                        TaskStatusCacheEntry cachedStatusEntry;

                        // The comparison and the replacement happen under one lock, so no other
                        // thread can replace the entry between reading it and overwriting it.
                        lock (m_lockTaskStatusCache)
                        {
                        // Task exists in the cache
                        if (m_TaskStatusCache.TryGetValue(taskId, out cachedStatusEntry))
                        {
                            // For example, a cached task whose finish time changed but whose tense
                            // did not gets ExistInCache, StateChanged and Modified.
                            flags |= ETaskEventType.ExistInCache;

                            // A placeholder entry has no status, so it yields ExistInCache and
                            // Modified but neither change flag.
                            if (null != cachedStatusEntry.taskStatus)
                            {
                                // Check if state changed
                                if (newStatus.ProcessFinishTime != cachedStatusEntry.taskStatus.ProcessFinishTime)
                                {
                                    flags |= ETaskEventType.StateChanged;
                                }

                                // Check if tense changed
                                if (newStatus.Tense != cachedStatusEntry.taskStatus.Tense)
                                {
                                    flags |= ETaskEventType.TenseChanged;
                                }
                            }

                            // Update the cache
                            m_TaskStatusCache[taskId] = new TaskStatusCacheEntry(newStatus, this);

                            // Every cached task that still exists is reported as Modified, even
                            // when nothing in it changed.
                            flags |= ETaskEventType.Modified;
                        }

                        // Task doesn't exist in the cache
                        else
                        {
                            // Add it to the cache
                            m_TaskStatusCache[taskId] = new TaskStatusCacheEntry(newStatus, this);
                            // A task seen for the first time gets Modified only, without
                            // ExistInCache.
                            flags = ETaskEventType.Modified;
                        }
                        }
                    }

                    // Notify the task listeners
                    base.Tracer.Trace("SynchronizeTaskList() Notifying "
                        + taskId + ": " + flags.ToString());

                    // Listeners are notified outside the cache lock.
                    base.SendTaskEvent(taskId, flags);


                    // For scalability, add a delay between notifications
                    // to distribute the network traffic and system load
                    // generated by remote taskstatus query.
                    if (delayBetweenNotifications > 0)
                    {
                        // The pause follows every task, including the last one. For example, 40
                        // tasks with a 250 ms delay add about 10 seconds to a pass.
                        Thread.Sleep(delayBetweenNotifications);
                    }
                }
            }

            catch (ThreadAbortException)
            {
                // Tracing is the only handling; exceptions of any other type end the pass without
                // a trace.
                base.Tracer.Trace("Task synchronization thread was aborted");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decides whether a task should be shown to listeners, based on its tense and the matching
        /// hide flag. SynchronizeTaskCache reports a false result as a deletion.
        /// </summary>
        protected virtual Boolean ShouldNotifyTask(TaskStatus status)
        {
            if (null == status)
            {
                return false;
            }

            // For example, a running task whose display options include HideTaskInProgressIcon
            // returns false, while the same task with only HideTaskCompletedIcon set returns true.
            switch (status.Tense)
            {
                // Don't notify handled tasks.
                case ETaskTense.Handled:
                    return ((status.DisplayOptions & ETaskDisplayOptions.HideTaskCompletedIcon) == 0);
                // Don't notify running tasks.
                case ETaskTense.Running:
                    return ((status.DisplayOptions & ETaskDisplayOptions.HideTaskInProgressIcon) == 0);
                // Don't notify scheduled task.
                case ETaskTense.Scheduled:
                    return ((status.DisplayOptions & ETaskDisplayOptions.HideTaskPassedIcon) == 0);
                default:
                    // Any other tense, and any tense added later, is never reported.
                    return false;
            }
        }

        /// <summary>
        /// Returns null when the task is already locked, or when either server call throws. A
        /// non-null id must later be passed to UnlockTask.
        /// </summary>
        public LockId LockTask(TaskId taskId)
        {
            LockId lockId = null;
            try
            {
                //Is someone else is already editing that task
                if (IsLocked(taskId))
                {
                    // The check and the lock are two separate server calls, so a lock taken
                    // between them also makes Lock fail, and that failure is handled by the catch.
                    m_tracer.Warning("Cannot edit scheduled task with id: " + taskId +
                        " because someone else is already editing that task");
                    return null;
                }

                // Lock the task for editing
                lockId = Lock(taskId);
            }
            catch (Exception){}
            // Null here can mean "already locked" or "call failed"; callers cannot tell these
            // apart.
            return lockId;
        }

        /// <summary>
        /// Any error from the server call is swallowed, so the caller gets no sign that the unlock
        /// failed.
        /// </summary>
        public void UnlockTask(LockId lockId, TaskId taskId)
        {
            try
            {
                // Unlock so someone else can edit the task schedule
                Unlock(lockId, taskId);
            }
            catch (Exception){}
        }
    }
}
