/*
 * Extends the console's task processor so that tasks enqueued from the console are adjusted and,
 * when they may reach the Core server, confirmed by the user before they are queued. EnqueueTask
 * prefixes the names of loadin-owned tasks and attaches the loadin's ActionInfo through
 * reflection. It then sends the task either straight to the base queue or through
 * EnqueueWithWarning, which reads the target workstations' status and shows an OK/Cancel box when
 * one of them is the Core server. Task-cache synchronization runs on the thread pool, and
 * ShouldNotifyTask limits notifications to tasks of known loadins.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Server.TaskProcessor;
using Task=Obvilix.Console.SDK.Task;
using TaskStatus = Obvilix.Console.SDK.TaskStatus;
using Obvilix.Common.Loadins;
using System.Threading;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    public class TaskProcessor : TaskProcessorHelper
    {
        private CoreServiceClient CoreClient { get; set; }

        internal TaskProcessor (CoreServiceClient coreClient, SDK.ICoreConsole console)
            : base (coreClient, console)
        {
            this.CoreClient = coreClient;

            // Points the task factory at the core client for the logged-in user name, action
            // behaviour and data-store helpers; these are set before Subscribe runs.
            this.RealTaskFactory.SetMembershipManagerGetter (coreClient.MembershipManagerProxy.GetLoggedInServiceUserName);
            this.RealTaskFactory.SetTaskActionBehaviourGetter (GetTaskActionBehaviour);
            this.RealTaskFactory.SetDataStoreAccessCreator (coreClient.CreateDataStoreAccessHelper);

            Subscribe ();
        }

        public override void EnqueueTask (Task task)
        {
            // ---------------------------------
            // Used for the Loadins submenu
            if (task.Tense == ETaskTense.METricDeploy)
            {
                // If it's a MeTric product, Core is over and the config is on.
                if (ObvilixCoreConstants.CoreLoadinProductId != task.Configuration.ActionId.ProductId &&
                        ConsoleConfig.UseLoadinProductSubmenus (CoreClient.LoadinManager.Loadins.Count))
                {
                    Loadin loadin = CoreClient.LoadinManager.FindLoadin (task.Configuration.ActionId.ProductId);
                    // For example, an ObvilixLabsId of X turns a task named "Scan" into "[X]
                    // Scan". The StartsWith check stops a task that is enqueued again from gaining
                    // a second prefix.
                    string meTricIdPrefix = "[" + loadin.ProductInfo.ObvilixLabsId + "] ";
                    if (!task.Configuration.TaskName.StartsWith (meTricIdPrefix))
                        task.Configuration.TaskName = meTricIdPrefix + task.Configuration.TaskName;
                }
            }

            // ---------------------------------
            // Apply ActionInfo to a new task with workstations, 
            // so we acn properly display the confirmation dialog, if any
            ActionInfo actionInfo = GetLoadinActionInfo (task.Configuration.ActionId);
            // m_ActionInfo is a non-public field of TaskActionParams, so it is set through
            // reflection. When no ActionInfo is found, the field is left as it was.
            if (actionInfo != null)
                ReflectionSetPrivateField<TaskActionParams> (task.Configuration, "m_ActionInfo", actionInfo);

            // The warning path is taken when server actions are fully off (AllowedServerActions is
            // zero) or IncludeSelfForServerActions is set in it; otherwise the task is queued without
            // any prompt.
            if ( CoreClient.Configuration.Core.AllowedServerActions == 0 ||
                ((int) CoreClient.Configuration.Core.AllowedServerActions & (int) ServerActionsFlags.IncludeSelfForServerActions) 
                == (int) ServerActionsFlags.IncludeSelfForServerActions )
            {
                // For example, when AllowedServerActions holds IncludeSelfForServerActions plus
                // another flag, this branch is taken. EnqueueWithWarning's needCheck then compares
                // for equality and is false, so there only server-action or TargetsEveryone tasks
                // lead to the workstation scan.
                EnqueueWithWarning (task);
            }
            else
            {
                base.EnqueueTask (task);
            }
        }

        private void ReflectionSetPrivateField <T> (T instance, string fieldName, object value)
        {
            Type t = typeof (T);
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            // The field is looked up on T rather than on the instance's runtime type, and this
            // lookup finds only fields declared by T itself, not private fields of its base
            // classes. A missing name throws InvalidOperationException instead of doing nothing.
            System.Reflection.FieldInfo field = t.GetField (fieldName, flags);
            if (field == null)
            {
                string message = string.Format ("Cannot set field {0} in {1}: the field does not exist!", fieldName, t);
                throw new InvalidOperationException (message);
            }

            field.SetValue (instance, value);
        }

        internal SDK.ActionInfo GetLoadinActionInfo(ActionId actionId)
        {
            SDK.ActionInfo actionInfo = null;
            // Returns null for a missing ActionId or product. It also returns null, after tracing
            // an error, for a product with no loadin; EnqueueTask then leaves the task's
            // ActionInfo unchanged.
            if (actionId == null || actionId.ProductId == null)
            {
                return actionInfo;
            }

            Loadin loadin = CoreClient.LoadinManager.FindLoadin (actionId.ProductId);
            if (loadin == null)
            {
                Tracer.Error (string.Format ("Cannot find Core Loadin for actionId {0}", actionId));
            }
            else
            {
                actionInfo = loadin.GetActionInfo (actionId);
            }
            return actionInfo;
        }
        public void SendFakeTaskEvents()
        {
            // Starts the same background synchronization, using the configured delay between
            // notifications.
            SynchronizeTaskCache (Obvilix.Console.Common.ConsoleConfig.DelayBetweenSynchronizeNotification);
        }

        protected override void SynchronizeTaskCache (int delayBetweenNotifications)
        {
            // Queues the base synchronization on a pool thread and returns at once. The delay
            // travels as the boxed state object and is unboxed in SyncListCallback.
            ThreadPool.QueueUserWorkItem (SyncListCallback, delayBetweenNotifications);
        }

        private void SyncListCallback (object delay)
        {
            try
            {
                // Exceptions are caught here because an exception left unhandled on a thread-pool
                // thread would end the process. After a failure, the task list may stay out of
                // sync.
                base.SynchronizeTaskCache ((int)delay);
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace ("Task synchronization thread was aborted");
            }
            catch (Exception ex)
            {
                Tracer.Error ("Unhandled exception while synchronizing tasks list, tasks may not be in sync.", ex);
            }
        }

        protected override bool ShouldNotifyTask (TaskStatus status)
        {
            // A status passes only if three things hold: the base class allows it, a loadin-owned
            // task is shown only when the Core loadin's console configuration enables
            // DisplayLoadinOwnedTasks, and the task's product has a loadin known to the
            // LoadinManager.
            bool shouldNotify = base.ShouldNotifyTask (status);

            if (shouldNotify)
            {
                Loadin coreLoadin = CoreClient.LoadinManager.CoreLoadin;
                CoreLoadinConsoleConfiguration coreLoadinConfig = (CoreLoadinConsoleConfiguration) coreLoadin.ConsoleConfiguration;
                shouldNotify = shouldNotify && (coreLoadinConfig.DisplayLoadinOwnedTasks || !(status.Owner is LoadinUser));
            }

            Loadin loadin = CoreClient.LoadinManager.FindLoadin (status.TaskActionParams.ActionId.ProductId);
            shouldNotify = shouldNotify && loadin != null;

            return shouldNotify;
        }
        
        private void EnqueueWithWarning(Task task)
        {
            bool enqueue = true;
            Loadin loadin = CoreClient.LoadinManager.FindLoadin (task.Configuration.ActionId.ProductId);
            ActionInfo actionInfo = loadin.GetActionInfo(task.Configuration.ActionId);

            // Core actions are never treated as server actions, and TargetsEveryone counts only
            // when neither server flag is set.
            bool isCore = actionInfo.ActionId.ProductId == ObvilixCoreConstants.CoreLoadinProductId;

            bool isServerAction = !isCore && ((uint)actionInfo.Attributes & (long)EActionAttributes.IsServerActionLocal) == (long)EActionAttributes.IsServerActionLocal;
            bool isGlobalServerAction = !isCore && ((uint)actionInfo.Attributes & (long)EActionAttributes.IsServerActionGlobal) == (long)EActionAttributes.IsServerActionGlobal;
            bool targetsEveryone = !isServerAction && !isGlobalServerAction && ((uint)actionInfo.Attributes & (long)EActionAttributes.TargetsEveryone) == (long)EActionAttributes.TargetsEveryone;
            // The online-status check action is exempt from needCheck, but it can still reach the
            // scan through its attribute flags.
            bool isCheckWksOnlineStatusAction = task.Configuration.ActionId.Equals(CoreLoadinConstants.checkWksOnlineStatusActionId);

            // needCheck is true only when AllowedServerActions is zero or exactly
            // IncludeSelfForServerActions.
            bool needCheck = !isCheckWksOnlineStatusAction && (CoreClient.Configuration.Core.AllowedServerActions == 0 || CoreClient.Configuration.Core.AllowedServerActions == ServerActionsFlags.IncludeSelfForServerActions);

            if (isServerAction || isGlobalServerAction || targetsEveryone || needCheck)
            {
                Dictionary<WorkstationId, WorkstationStatus> statuses =
                    CoreClient.WorkstationStatus.GetStatus(task.Workstations.WorkstationIds);

                // Only the first status that reports the Core server decides, because of the
                // break, so the user sees at most one box. Choosing Cancel drops the task, and it
                // never reaches the base queue.
                foreach (WorkstationStatus status in statuses.Values)
                {
                    if (status.IsCoreServer(CoreClient.Configuration.Core))
                    {
                        // if not allow on core, show fail box
                        if (!CoreClient.Configuration.Core.AllowOnCoreServer(actionInfo, Tracer))
                        {
                            // AllowOnCoreServer chooses between the failure warning and the plain
                            // confirmation. Both return true only for OK.
                            enqueue = WarnAboutImminentFailure (task);
                        }
                        else // else show prompt about core server included
                        {
                            enqueue = PromptAboutCoreServer(task);
                        }
                        break;
                    }
                }
            }

            if (enqueue)
            {
                base.EnqueueTask(task);
            }
        }
        
        private bool WarnAboutImminentFailure (Task task)
        {
            string messageFormat;
            // A null GroupId picks the "Execute" message for workstations named directly, while a
            // group target picks the "MayExecute" variant.
            if (task.Workstations.GroupId == null)
            {
                messageFormat = ConsoleResourceMgr.GetString ("tag_tp_ExecuteDoomedTaskOnCoreServer");
            }
            else // targting a group
            {
                messageFormat = ConsoleResourceMgr.GetString ("tag_tp_MayExecuteDoomedTaskOnCoreServer");
            }
            string appName = CoreClient.LoadinManager.CoreLoadin.ProductInfo.DisplayName;
            DialogResult result = CoreClient.ShowMessageBox (messageFormat, appName, MessageBoxButtons.OKCancel,
                                                             MessageBoxIcon.Warning);
            return (result == DialogResult.OK);
        }
        
        /// <summary>
        /// Same flow as WarnAboutImminentFailure, but with the resource keys for a run that the
        /// Core server allows.
        /// </summary>
        private bool PromptAboutCoreServer (Task task)
        {
            string messageFormat = null;
            if (task.Workstations.GroupId == null)
            {
                messageFormat = ConsoleResourceMgr.GetString ("tag_tp_ExecutingTaskOnCoreServer");
            }
            else // targting a group
            {
                messageFormat = ConsoleResourceMgr.GetString ("tag_tp_MayExecuteTaskOnCoreServer");
            }
            string appName = CoreClient.LoadinManager.CoreLoadin.ProductInfo.DisplayName;
            DialogResult result = CoreClient.ShowMessageBox (messageFormat, appName, MessageBoxButtons.OKCancel,
                                                             MessageBoxIcon.Warning);
            return (result == DialogResult.OK);
        }
    }
}
