namespace Obvilix.Server.TaskProcessor
{
    using System;
    using System.Collections.Generic;
    using Common;
    using Console.Common;
    using Console.SDK;
    using Console.SDK.Groups;
    using Infrastructure.WorkstationCommunication;
    using Scheduler;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Common.Services;

    /// <summary>
    /// Task Processor proxy client. Provides connection to taskProcessorService
    /// WcfClient - implmentation of wcfclient which exposes methods to open, close, abort and return status of the client connection.
    /// ITaskProcessorWcfClient - exposes all members to interact with Task Processor.
    /// </summary>
    public class TaskProcessorProxyClient : WcfDuplexClient<ITaskProcessorServiceContract>, IRemoteLock
    {
        private static Tracing g_Tracer = new Tracing("CoreServiceClient", "TaskProcessorProxy");

        private TaskEventObserver m_TaskEventManager;

        private RemoteLockClient LockClient { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="wcfServiceFactory"></param>
        protected TaskProcessorProxyClient(WcfObjectFactory wcfServiceFactory)
            : base(wcfServiceFactory, "TaskProcessor.svc")
        {
            // Keys from Lock are registered with this lock client and refreshed on the console
            // keep-alive interval until Unlock removes them.
            LockClient = new RemoteLockClient(Obvilix.Console.Common.ConsoleConstants.LockKeepAliveInterval, this);
            m_TaskEventManager = new TaskEventObserver(g_Tracer);
        }

        /// <summary>
        /// Refreshes the client side lock
        /// sends in a ripple effect to taskprocessor and workstation objects lock refresh.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            // The result the service returns is passed back to the caller.
            return RemoteCall<bool>(service => service.RefreshLock(key)).Execute();
        }

        protected void Subscribe()
        {
            // Events published under "TaskProcessor" are routed to HandleEvent; a subclass must
            // call this before subscribers can receive anything.
            RCState.ServiceFactory.ServiceEvents.Subscribe("TaskProcessor", HandleEvent);
        }

        private void HandleEvent(object sender, PublishedEventArgs args)
        {
            TaskId tid;
            ETaskEventType type;
            // The event details must carry a "task" entry that converts to a TaskId string and a
            // "type" entry holding an ETaskEventType; a missing key or a different type throws
            // here.
            tid = new TaskId(args.Details["task"].ToString());
            type = (ETaskEventType)args.Details["type"];
            SendTaskEvent(tid, type);
        }

        protected virtual void SendTaskEvent(TaskId tid, ETaskEventType type)
        {
            // Subscribers are notified through SynchronizedInvoke rather than on the thread that
            // delivered the published event.
            SynchronizedInvoke((Action)delegate
            {
                Tracer.Trace(string.Format("Sending {0} for task {1}", type, tid));
                m_TaskEventManager.NotifySubscribers(tid, type);
            });
        }

        /// <summary>
        /// Keep-alive check for the client.
        /// </summary>
        /// <returns>Always returns true.</returns>
        public bool KeepAlive()
        {
            return true;
        }

        /// <summary>
        /// Enqueues a new task, if it does not exist in task storage.
        /// </summary>
        /// <param name="task">Task to be enqueued.</param>
        /// <returns>Returns true if the task was enqueued, else returns false.</returns>
        public virtual bool Enqueue(Task task)
        {
            // A failed remote call returns false, so a transport error looks the same as a task
            // that was not enqueued.
            return RemoteCall<bool>(service => service.Enqueue(task)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Updates a given task
        /// </summary>
        /// <param name="task">Task that needs to be added.</param>
        /// <returns>Returns true if the given task is updated, otherwise false.</returns>
        public virtual bool UpdateTask(LockId key, Task task)
        {
            return RemoteCall<bool>(service => service.UpdateTask(key, task)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Get the task status for the specified taskId.
        /// </summary>
        /// <param name="tid">TaskId for which the status has to be returned.</param>
        /// <returns>Returns the status of the task</returns>
        public virtual TaskStatus GetTaskStatus(TaskId tid)
        {
            // Without OnError, a failure is left to Execute, unlike the calls that fall back to a
            // default value.
            return RemoteCall<TaskStatus>(service => service.GetTaskStatus(tid)).Execute();
        }

        /// <summary>
        /// Get the status of the workstations for the specified task
        /// </summary>
        /// <param name="tid">TaskId for which the status has to be returned.</param>
        /// <returns>Returns the list of status of the task assigned workstations. </returns>
        public virtual TaskWorkstations GetTaskWorkstationsStatus(TaskId tid)
        {
            return RemoteCall<TaskWorkstations>(service => service.GetTaskWorkstationsStatus(tid)).Execute();
        }

        /// <summary>
        /// Cancels a running task.
        /// </summary>
        /// <param name="tid">TaskId.</param>
        public virtual void CancelTask(TaskId tid)
        {
            // The call has no OnError fallback, and it returns no value that could report whether
            // the cancel happened.
            RemoteCall(service => { service.CancelTask(tid); }).Execute();
        }

        /// <summary>
        /// Delete the task.
        /// </summary>
        /// <param name="tid">Task to be deleted</param>
        public virtual void DeleteTask(TaskId tid)
        {
            RemoteCall(service => { service.DeleteTask(tid); }).Execute();
        }

        /// <summary>
        /// Rename an existing task.
        /// </summary>
        /// <param name="tid">Task.</param>
        /// <param name="newName">New name of the task.</param>
        /// <returns>Returns true if rename is successful, else returns false.</returns>
        public virtual bool RenameTask(TaskId tid, string newName)
        {
            return RemoteCall<bool>(service => service.RenameTask(tid, newName)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Get a unique name for the task.
        /// </summary>
        /// <param name="suggestedName">Suggested name of the task.</param>
        /// <returns>Returns the unique task name for the specified task.</returns>
        public virtual string GetUniqueTaskName(string suggestedName)
        {
            return RemoteCall<string>(service => service.GetUniqueTaskName(suggestedName)).Execute();
        }

        /// <summary>
        /// GetTasksAssociatedWithGroup
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>Task status List</returns>
        public virtual List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId)
        {
            // A failed call yields an empty list, which cannot be told apart from a group with no
            // tasks.
            return RemoteCall<List<TaskStatus>>(service => service.GetTasksAssociatedWithGroup(groupId)).OnError(() => new List<TaskStatus>()).Execute();
        }

        /// <summary>
        /// Add new workstations to an existing task.
        /// </summary>
        /// <param name="taskId">The existing task </param>
        /// <param name="newWksInfoList">The list of new workstations</param>
        public virtual void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList)
        {
            RemoteCall(service => { service.AddWorkstationsToTask(taskId, newWksInfoList); }).Execute();
        }

        /// <summary>
        /// Remove selected workstations from an existing task.
        /// </summary>
        /// <param name="taskId">The existing task</param>
        /// <param name="removeWksInfoList">The list of workstations to remove.</param>
        public virtual void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList)
        {
            RemoteCall(service => { service.RemoveWorkstationsFromTask(taskId, removeWksInfoList); }).Execute();
        }

        /// <summary>
        /// Get the product action behaviours
        /// </summary>
        /// <returns></returns>
        public virtual ProductActionBehaviourCollection GetProductActionBehaviours()
        {
            return RemoteCall(service =>
            {
                WcfActionBehaviourCollection wabc = service.GetProductActionBehaviours();
                // The WCF collection is converted inside the remote call, so an exception during
                // conversion is also handled by OnError and gives an empty collection.
                return new ProductActionBehaviourCollection(wabc);
            }).OnError(() => (new ProductActionBehaviourCollection())).Execute();
        }

        /// <summary>
        /// Set the product action behaviours
        /// </summary>
        /// <param name="pab">ProductActionBehaviourCollection</param>
        /// <returns></returns>
        public virtual bool SetProductActionBehaviours(ProductActionBehaviourCollection pab)
        {
            // pab must not be null, because ToWcfCollection is called on it before the request is
            // sent.
            return RemoteCall<bool>(service => service.SetProductActionBehaviours(pab.ToWcfCollection())).OnError(() => false).Execute();
        }

        /// <summary>
        /// Subscriptions exist only in this client; they are served only after Subscribe has hooked
        /// the published task events.
        /// </summary>
        public virtual void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber)
        {
            m_TaskEventManager.AddSubscription(taskId, eventType, subscriber);
        }

        public virtual void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber)
        {
            m_TaskEventManager.RemoveSubscription(taskId, subscriber);
        }

        protected List<TaskId> GetTaskStatusList()
        {
            // A failed call yields an empty list rather than an exception.
            return RemoteCall<List<TaskId>>(service => service.GetTaskStatusList()).OnError(() => new List<TaskId>()).Execute();
        }

        protected List<TaskId> GetTaskStatusList(WorkstationId workstation)
        {
            return RemoteCall<List<TaskId>>(service => service.GetTaskStatusListByWorkstation(workstation)).OnError(() => new List<TaskId>()).Execute();
        }

        protected List<TaskId> GetTaskStatusList(ActionId action)
        {
            return RemoteCall<List<TaskId>>(service => service.GetTaskStatusListByActionId(action)).OnError(() => new List<TaskId>()).Execute();
        }

        protected List<TaskId> GetCurrentTasks()
        {
            return RemoteCall<List<TaskId>>(service => service.GetCurrentTasks()).OnError(() => new List<TaskId>()).Execute();
        }

        /// <summary>
        /// Locks the specified task and returns a lock key
        /// </summary>
        /// <param name="tid">TaskId</param>
        /// <returns></returns>
        protected virtual LockId Lock(TaskId tid)
        {
            return RemoteCall<LockId>(service => {
                // The key is registered for monitoring only after the service has granted the
                // lock, so a failed Lock leaves nothing to refresh.
                LockId ret = service.Lock(tid);
                LockClient.MonitorKey(ret);
                return ret;
            }).Execute();
        }

        /// <summary>
        /// Checks to see if the specified task is locked
        /// </summary>
        /// <param name="task">TaskId</param>
        /// <returns></returns>
        protected virtual bool IsLocked(TaskId task)
        {
            return RemoteCall<bool>(service => service.IsLocked(task)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Unlocks a locked task given its TaskId and a lock key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="tid"></param>
        /// <returns></returns>
        protected virtual bool Unlock(LockId key, TaskId tid)
        {
            return RemoteCall<bool>(service => {
                // Monitoring stops before the service unlocks, so the key is no longer refreshed
                // even when the unlock call fails and false is returned.
                LockClient.RemoveMonitor(key);
                return service.Unlock(key, tid);
            }).OnError(() => false).Execute();
        }

        /// <summary>
        /// Get the task detail.
        /// </summary>
        /// <param name="taskId">TaskId.</param>
        /// <returns>Return the task</returns>
        protected virtual Task GetTask(TaskId taskId)
        {
            return RemoteCall<Task>(service => service.GetTask(taskId)).Execute();
        }

        /// <summary>
        /// Sets the specified action behaviour.
        /// </summary>
        /// <param name="action">Action for which the behaviour has to be set.</param>
        /// <param name="behaviour">Behaviour for the action.</param>
        /// <returns>Returns true if the behaviour was set successfully.</returns>
        protected virtual bool SetActionBehaviour(ActionId action, ActionBehaviour behaviour)
        {
            return RemoteCall<bool>(service => service.SetActionBehaviour(action, behaviour)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Carries one task event, with an optional status, as a single value.
        /// </summary>
        internal struct PostCallbackDelegateState
        {
            public TaskId Tid;
            public ETaskEventType EventType;
            public TaskStatus Status;

            public PostCallbackDelegateState(TaskId ti, ETaskEventType eTET)
            {
                Tid = ti;
                EventType = eTET;
                // The two-argument constructor leaves Status null, so readers must allow for an
                // event that has no status.
                Status = null;
            }

            public PostCallbackDelegateState(TaskId ti, ETaskEventType eTET, TaskStatus status)
            {
                Tid = ti;
                EventType = eTET;
                Status = status;
            }
        }
    }
}
