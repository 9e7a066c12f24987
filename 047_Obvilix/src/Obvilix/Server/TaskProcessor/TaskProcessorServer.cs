using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Scheduler;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// The Core Server's task processor as the WCF service TaskProcessor.svc: the task processor
    /// itself (TaskProcessorBase) with the operations of its contract that the base does not
    /// offer in that form, and each task event published to the consoles as a "TaskProcessor"
    /// event.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class TaskProcessorServer : TaskProcessorBase, ITaskProcessorServiceContract, IEventPublisher
    {
        public TaskProcessorServer(ICoreServer coreServer, LoadinManagerServer loadinManager)
            : base(coreServer, loadinManager)
        {
        }

        public event Action<object, PublishedEventArgs> OnEvent;

        public List<TaskActionLogEntry> GetTaskActionLog(TaskId tid, WorkstationId workstation)
        {
            IEnumerable<TaskActionLogEntry> log = GetTaskActivityLog(tid, workstation);
            return log == null ? new List<TaskActionLogEntry>() : log.ToList();
        }

        public List<TaskId> GetTaskStatusList()
        {
            return GetTaskStatus().Select(status => status.Id).ToList();
        }

        public List<TaskId> GetTaskStatusListByWorkstation(WorkstationId workstation)
        {
            return GetTaskStatus(workstation).Select(status => status.Id).ToList();
        }

        public List<TaskId> GetTaskStatusListByActionId(ActionId action)
        {
            return GetTaskStatus(action).Select(status => status.Id).ToList();
        }

        public WcfActionBehaviourCollection GetProductActionBehaviours()
        {
            return ProductActionBehaviours.ToWcfCollection();
        }

        /// <summary>
        /// Takes each behaviour given for a known action; false when one is for an unknown action.
        /// </summary>
        public bool SetProductActionBehaviours(WcfActionBehaviourCollection pab)
        {
            bool result = true;
            foreach (KeyValuePair<ActionId, ActionBehaviour> entry in pab.ActionBehaviours)
            {
                result &= SetActionBehaviour(entry.Key, entry.Value);
            }
            return result;
        }

        /// <summary>
        /// A fire of the Core Server's scheduler service runs the scheduled task its event names.
        /// </summary>
        public bool FireScheduledEvent(string productId, SchedulerEventArgs eventArgs)
        {
            return FireScheduledTask(eventArgs.ActionDefinition.TaskId, eventArgs.ActionInstance.ExpectedFireTime);
        }

        public bool RefreshLock(LockId key)
        {
            return TaskLockManager.RefreshLock(key);
        }

        internal override void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType, TaskStatus includedStatus)
        {
            base.NotifyClientsOfTaskStatus(task, eEventType, includedStatus);

            Action<object, PublishedEventArgs> handler = OnEvent;
            if (handler != null)
            {
                var details = new ServerEventInfo();
                details["task"] = task.Id.ToString();
                details["type"] = (int)eEventType;
                handler(this, new PublishedEventArgs("TaskProcessor", details));
            }
        }
    }
}
