/*
 * Runs one task across its workstations on a dedicated background thread, keeping to one running
 * task per workstation and retrying unresponsive workstations after a delay. StartProcessing
 * builds the thread, prepares the task fresh or as a resume, and starts Main. Main loops:
 * ProcessActions starts or defers each pending workstation, WaitForWorkstationSignal blocks on a
 * shared AutoResetEvent until worker threads finish, and HandleWorkstationSignal records each
 * outcome. Per-workstation queues shared through the task processor decide which task may run on a
 * workstation, and a back-off table tracks workstations that must be retried later. When the loop
 * ends, Done waits for the remaining workers and either parks the task for resume or finalizes it
 * and notifies clients.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ComSchWrapper.TaskScheduler;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Tasks;
using Obvilix.Core.Logging;
using Obvilix.Core.WorkstationCommunication;
using Obvilix.Core.WorkstationCommunication.Core;
using Obvilix.Server.Common;
using Obvilix.Server.Core.ServiceHelpers;
using Task = Obvilix.Console.SDK.Task;

#endregion

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Marked serializable, but almost every field is NonSerialized and so holds its default after
    /// deserialization; the lazy getters for backOffTable, waitHandle and Tracer rebuild those
    /// members on first use.
    /// </summary>
    [Serializable]
    public class TaskProcess
    {
        #region misc-public

        /// <summary>
        /// Uses DefaultBackOffAlgorithm for retry delays; the internal overload takes any other
        /// ComputeBackoff delegate in its place.
        /// </summary>
        public TaskProcess(Task task, TaskProcessorBase taskProcessor,
                           TaskColumnManager taskColumnManager)
            : this(task, taskProcessor, taskColumnManager, DefaultBackOffAlgorithm)
        {
        }

        internal TaskProcess(Task task, TaskProcessorBase taskProcessor,
                             TaskColumnManager taskColumnManager, BackoffInfo.ComputeBackoff backoff)
        {
            // All state flags start cleared, so a new process is neither paused, finished nor too
            // late, and has sent neither completion notification.
            TaskColumn = taskColumnManager;
            m_SyncObject = new object();
            m_thread = null;
            m_task = task;
            m_taskProcessor = taskProcessor;
            m_threadPool = new Dictionary<WorkstationId, WorkstationTaskThread>();
            m_ScheduledTaskTooLate = false;
            m_taskFinished = false;
            m_paused = false;
            m_completedOnlineWorkstationsNotification = false;
            m_completedAvailableWorkstationsNotification = false;
            m_backoffAlgorithm = backoff;

            // The field initializer for MaxThreads has already run by this point, so a positive
            // recommended value overrides the configured per-task limit, and zero or a negative
            // value keeps the configured limit.
            if (task.Behaviour.RecommendedParallelWorkstations > 0)
            {
                MaxThreads = task.Behaviour.RecommendedParallelWorkstations;
            }

            Tracer.Trace(string.Format("{0}: Task created with ActiveTime: {1}", this, task.Behaviour.ActiveTime.ToString()));
        }

        #endregion

        #region local fields (order agnostic)

        /// <summary>
        /// Read once, when the type is initialized, so configuration changes made later do not
        /// alter the back-off bounds.
        /// </summary>
        [NonSerialized] 
        private static readonly TimeSpan MaxBackoffTimeSpan = ServerConfig.Instance.TaskProcessor.MaxNonResponseDelay;
        [NonSerialized] 
        private static readonly TimeSpan InitialBackoffTimeSpan = ServerConfig.Instance.TaskProcessor.InitialNonResponseDelay;

        /// <summary>
        /// Static and shared by every instance; created lazily by the Tracer property.
        /// </summary>
        [NonSerialized] private static Tracing m_tracer;

        /// <summary>
        /// Guards m_thread in StartProcessing and Running.
        /// </summary>
        [NonSerialized] private object m_SyncObject;
        private Obvilix.Console.SDK.Task m_task;
        [NonSerialized] private Thread m_thread = null;
        [NonSerialized] private TaskProcessorBase m_taskProcessor;

        /// <summary>
        /// Shared wake-up signal: worker threads, back-off entries, the activation timer and the
        /// other queued tasks all set it to wake Main from WaitForWorkstationSignal.
        /// </summary>
        [NonSerialized] private AutoResetEvent m_waitHandle;

        /// <summary>
        /// Set once Done has finalized the task, so a second call to Done returns early.
        /// </summary>
        [NonSerialized] private bool m_taskFinished;

        [NonSerialized] private bool m_paused;
        /// <summary>
        /// Set by CheckPreconditions; makes ExecuteAction fail every workstation with
        /// ScheduledTaskTooLate.
        /// </summary>
        [NonSerialized] private bool m_ScheduledTaskTooLate;
        /// <summary>
        /// Workstations waiting out a retry delay, keyed by id; only reached through backOffTable
        /// and locked on itself wherever it is read or changed.
        /// </summary>
        [NonSerialized] private Dictionary<WorkstationId, BackoffInfo> m_backOffTable;
        /// <summary>
        /// Worker threads currently registered, one per workstation; ExecuteAction skips a
        /// workstation that already has an entry here.
        /// </summary>
        [NonSerialized] private Dictionary<WorkstationId, WorkstationTaskThread> m_threadPool;
        [NonSerialized] private BackoffInfo.ComputeBackoff m_backoffAlgorithm;

        /// <summary>
        /// Make sure the CompletedOnlineWorkstations and AvailableWorkstations client notifications
        /// are each sent at most once per run.
        /// </summary>
        [NonSerialized] private bool m_completedOnlineWorkstationsNotification;
        [NonSerialized] private bool m_completedAvailableWorkstationsNotification;
        #endregion

        /// <summary>
        /// Created by StartActiveTime only when active-time behaviour is enabled; its presence is
        /// part of the Active test.
        /// </summary>
        [NonSerialized] private LongTimer m_activationTimer;
        [NonSerialized] internal int MaxThreads = ServerConfig.Instance.TaskProcessor.MaxThreadsPerTask;

        #region back-offs

        /// <summary>
        /// Doubles the initial delay once for each failure after the first, capped at the maximum.
        /// With an initial delay of 30 s and a 5-minute cap, failCount 1 gives 30 s, 3 gives 120 s,
        /// and 5 gives 30, 60, 120, 240, then 480, which is capped to 300 s. A failCount of 0 or
        /// less skips the loop and returns the initial delay.
        /// </summary>
        private static TimeSpan DefaultBackOffAlgorithm(int failCount)
        {
            var backoff = InitialBackoffTimeSpan;
            failCount --;
            for (var i = 0; i < failCount; i++)
            {
                backoff = backoff.Add(backoff);
                // The cap check sits inside the loop, so doubling stops at the cap before TimeSpan
                // could overflow on a large failCount.
                if (backoff.CompareTo(MaxBackoffTimeSpan) > 0)
                {
                    backoff = MaxBackoffTimeSpan;
                    break;
                }
            }
            return backoff;
        }

        #endregion

        #region local properties

        TaskColumnManager TaskColumn { get; set; }
        
        /// <summary>
        /// True unless the HideFromActive flag is set; every active-task column update is skipped
        /// for hidden tasks.
        /// </summary>
        private bool VisibleInActive
        {
            get { return (Task.DisplayOptions & EDisplayOptions.HideFromActive) != EDisplayOptions.HideFromActive; }
        }

        /// <summary>
        /// Created lazily, so it also exists again after CleanupState nulls it or after
        /// deserialization.
        /// </summary>
        private Dictionary<WorkstationId, BackoffInfo> backOffTable
        {
            get
            {
                if (m_backOffTable == null)
                {
                    m_backOffTable = new Dictionary<WorkstationId, BackoffInfo>();
                }
                return m_backOffTable;
            }
        }

        /// <summary>
        /// The per-workstation queues live on the task processor and are shared by all task
        /// processes; the dictionary itself is the lock object used around them.
        /// </summary>
        private Dictionary<WorkstationId, Queue<TaskProcess>> workstationTasks
        {
            get { return tp.WorkstationSynchronizationQueues; }
        }

        Tracing Tracer
        {
            get
            {
                if (m_tracer == null)
                {
                    m_tracer = new Tracing("CoreServer", "TaskProcess");
                }
                return m_tracer;
            }
        }

        private TaskProcessorBase tp
        {
            get { return m_taskProcessor; }
            set { m_taskProcessor = value; }
        }

        /// <summary>
        /// Recreated lazily after CleanupState drops it, so a resumed run gets a fresh unsignaled
        /// event.
        /// </summary>
        private AutoResetEvent waitHandle
        {
            get
            {
                if (m_waitHandle == null)
                {
                    m_waitHandle = new AutoResetEvent(false);
                }
                return m_waitHandle;
            }
        }

        private Dictionary<WorkstationId, WorkstationTaskThread> threadPool
        {
            get { return m_threadPool; }
        }

        /// <summary>
        /// Workstations still to be tried in this run; built by SetupTaskQueues, consumed by
        /// ProcessActions and refilled by ExecuteAction and MakePending.
        /// </summary>
        private Queue<WorkstationId> PendingWorkstations { get; set; }

        #endregion

        #region external interface (order agnostic)

        #region exposed properties

        internal Task Task
        {
            get { return m_task; }
        }

        /// <summary>
        /// Like Complete, but also counts workstations sitting in the back-off table. With 10
        /// workstations, 5 finished, 2 failed, 1 active and 2 backing off, this is true while
        /// Complete is false.
        /// </summary>
        internal bool AllWorkstationsAttempted
        {
            get
            {
                int TotalWorkstations = 0, AvailableWorkstations = 0, PendingWorkstations = 0, FinishedWorkstations = 0, ActiveWorkstations = 0, FailedWorkstations = 0;
                m_task.Workstations.GetSummary(ref TotalWorkstations, ref AvailableWorkstations, ref PendingWorkstations, ref FinishedWorkstations, ref ActiveWorkstations, ref FailedWorkstations);
                return TotalWorkstations == (FinishedWorkstations + ActiveWorkstations + FailedWorkstations + backOffTable.Count);
            }
        }

        internal bool CompletedAvailableWorkstations
        {
            get { return m_completedAvailableWorkstationsNotification; }
            set { m_completedAvailableWorkstationsNotification = value; }
        }

        /// <summary>
        /// Loop exit test for Main: every workstation is finished, active or failed, so none is
        /// still pending.
        /// </summary>
        internal bool Complete
        {
            get
            {
                int TotalWorkstations = 0, AvailableWorkstations = 0, PendingWorkstations = 0, FinishedWorkstations = 0, ActiveWorkstations = 0, FailedWorkstations = 0;
                m_task.Workstations.GetSummary(ref TotalWorkstations, ref AvailableWorkstations, ref PendingWorkstations, ref FinishedWorkstations, ref ActiveWorkstations, ref FailedWorkstations);
                return TotalWorkstations == (FinishedWorkstations + ActiveWorkstations + FailedWorkstations);
            }
        }

        #endregion

        #region exposed properties

        /// <summary>
        /// True only while the thread exists, the task is not cancelled, its tense is active and
        /// the activation timer is still running; tasks without active-time behaviour never have
        /// that timer, so for them this is always false.
        /// </summary>
        public bool Active
        {
            get
            {
                return m_thread != null && (!m_task.TaskCancelled) && (m_activationTimer != null)
                       && (m_task.Tense == ETaskTense.eActive);
            }
        }

        public bool Paused
        {
            get { return m_paused; }
            private set { m_paused = value; }
        }

        /// <summary>
        /// Reads m_thread under the same lock StartProcessing uses to create it.
        /// </summary>
        public bool Running
        {
            get
            {
                lock (m_SyncObject)
                {
                    return m_thread != null;
                }
            }
        }

        public string Name
        {
            get { return m_task.Name; }
        }

        public ETaskTense Tense
        {
            get { return m_task.Tense; }
        }

        #endregion

        #region external methods

        public override string ToString()
        {
            return Task.Id.ToString();
        }

        /// <summary>
        /// Only an active task can be cancelled. After the task is flagged cancelled, the wait
        /// handle is set so Main makes another pass, where ExecuteAction fails each pending
        /// workstation with TaskCancelled, and running worker threads are cancelled directly.
        /// </summary>
        public void Cancel()
        {
            if (Task.Tense != ETaskTense.eActive)
            {
                Tracer.Trace(ToString() + ": Tried to cancel a task whose tense is not 'present'. Ignoring the cancel request");
                return;
            }

            Task.CancelTask();
            Tracer.Trace(string.Format("In TaskProcess::Cancel() this.TaskId {0}: this.Active: {1}", ToString(),
                                       Active));

            waitHandle.Set();
            CancelActiveWorkstations();
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eTaskCancelled);
        }

        /// <summary>
        /// The status is captured before Main is woken, so the deletion notice carries the state as
        /// it was before any further processing.
        /// </summary>
        public void Delete()
        {
            var status = GetTaskStatusClone();
            waitHandle.Set();
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eDeleted, status);
        }

        /// <summary>
        /// For a scheduled task, the scheduler event is renamed first; if that fails, the task name
        /// is left unchanged and false is returned.
        /// </summary>
        public bool Rename(string newName)
        {
            Tracer.Assert(newName != null, "Task rename failed.  Received null for a new name.");
            if (newName == null) return false;
            if ((Task.IsScheduled) && (!tp.CoreScheduler.RenameEvent(Task.Id, newName, true)))
            {
                return false;
            }

            Task.Configuration.TaskName = newName;
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eModified);
            return true;
        }

        /// <summary>
        /// Returns the task's Status property as it is.
        /// </summary>
        public TaskStatus GetTaskStatusClone()
        {
            return Task.Status;
        }

        /// <summary>
        /// Setting Paused makes Main's loop condition false; the wait handle wakes Main so it
        /// leaves the loop promptly and runs Done, which keeps the queues for a later resume.
        /// </summary>
        public void Pause()
        {
            Tracer.Trace(this + ": PAUSE");
            Paused = true;
            waitHandle.Set();
            CancelActiveWorkstations();
                     // cancel any active workstations...They will move to unfinished queue when Main() finishes
            if (Task.TaskCancelled)
            {
                HandleRemainingWorkstations();
            }
        }

        /// <summary>
        /// Refreshes the task's workstation list before a fresh start. For a group-based task, the
        /// old members are replaced with the group's current members, keeping only workstations
        /// that have a name in the datastore; a group that no longer exists leaves the task with no
        /// workstations. Exceptions are logged and swallowed, so the task then starts with whatever
        /// list it already held.
        /// </summary>
        public void UpdateWorkstationsList()
        {
            try
            {
                var oldWorkstations = Task.Workstations.WorkstationIds;

                if (Task.Workstations.GroupId != null)
                {
                    var groupContents = tp.GroupsManager.GetGroupContents(Task.Workstations.GroupId);
                    if (groupContents == null)
                    {
                        m_tracer.Trace(string.Format("{0}: Updated workstation list to an empty list because the group {1} doesn't exist anymore", Task.Id,Task.Workstations.GroupId));
                        Task.Workstations.removeWorkstations(Task.Workstations.WorkstationIds);
                        // if the group was removed, empty the task's workstations
                    }
                    else
                    {
                        var oldGroup = Task.Workstations.WorkstationIds;
                        m_tracer.Trace(string.Format("{0}: Removing {1} workstations from task", Task.Id, oldGroup.Count));
                        Task.Workstations.removeWorkstations(oldGroup);                        // remove all of the old workstations
                        if (groupContents.Workstations.Any())
                        {
                            Dictionary<WorkstationId, String> wksId2Name;
                            using (var datastoreAccess = tp.CreateDataStoreAccessHelper(false))
                            {
                                wksId2Name = datastoreAccess.GetAllWksNames();
                            }
                            // Group members without a datastore name entry are dropped rather than
                            // added with a missing name.
                            var expandedGroup = groupContents.Workstations.Where(workstation => wksId2Name.ContainsKey(workstation))
                                .Select(workstation => new WorkstationInfo(workstation, wksId2Name[workstation])).ToList();
                            
                            m_tracer.Trace(string.Format("{0}: Adding {1} workstations to task based on group contents", Task.Id, expandedGroup.Count));
                            Task.Workstations.addWorkstations(expandedGroup);               // add all of the new workstations
                        }                        
                    }
                }
                
                // For a LoadinUser-owned task, workstations reported Online are removed from the
                // task; if none remain, the task is flagged to be hidden from processing lists.
                if (Task.Owner is LoadinUser) // only restrict by agent installed for non-root tasks
                {
                    var item = WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId;
                    var items = new List<StatusItemId> { item };
                    var status = tp.StatusProvider.GetStatus(oldWorkstations, items);

                    // A workstation with no status entry counts as Unknown and so stays in the
                    // task.
                    var onlineWorkstations = status.Values.Where(
                        s => s.SafeGetValue(item, StatusColumnValues.Unknown) == StatusColumnValues.Online).Select(s =>s.WorkstationId).ToList();
                    Task.Workstations.removeWorkstations(onlineWorkstations);
                    if (Task.Workstations.Count == 0)
                    {
                        Task.DisplayOptions |= EDisplayOptions.HideFromProcessingListsBecauseNoActiveWorkstations;
                    }
                }
            }
            catch (Exception e)
            {
                m_tracer.Error(string.Format("Error in TaskProcess.UpdateWorkstationsList for task having TaskId: {0}, Task Name: {1} ",Task.Id,Task.Name),e);
            }
        }

        #region Internal methods

        /// <summary>
        /// Wakes Main so it can retry workstations that were waiting for a free worker thread.
        /// </summary>
        internal void HandleThreadFree()
        {
            waitHandle.Set();
        }

        // Fire != Start.  This method makes an appropriate clone of the task to run in our task process (by calling TaskProcessor.StartProcessing()) but does not directly start running this task.
        internal Task Fire(DateTime fireTime)
        {
            // A task without a schedule cannot fire, and null is returned.
            var taskToFire = Task;

            if (taskToFire.IsScheduled == false)
            {
                Tracer.Error("Error in Task.Fire: cannot fire a task with no schedule, task id: " + taskToFire.Id);
                return null;
            }

            // A recurrent task fires a clone; the original records the fire time as its finish
            // time and stays as the template for later firings.
            if (Task.Schedule.Recurrent)
            {
                taskToFire = Task.Clone(); // recurrent-> make a clone for firing and lock this task till it completes
                Task.TaskProcessFinishTime = fireTime;
                tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eRecurrentTaskFired);
                // A default DateTime has zero ticks, which StartActiveTime reads as a fresh start,
                // so the clone gets a full active-time window.
                taskToFire.TaskProcessStartTime = new DateTime();
            }
            taskToFire.TaskTriggerTime = fireTime;

            // if a scheduled action, force EnableBehaviourConfiguration = false. Wakeups and shutdowns don't need progress.   If this is not done here, the task process 
            // for a scheduled recurrent action whose behaviour configuration is enabled will have its TaskProcessFinishedTime set racily, closing the task too early. 
            taskToFire.Behaviour.EnableBehaviourConfiguration = false;

            return taskToFire;
        }


        /* Fire really means "make a clone of this task, lock the workstations on this clone, and start it if that succeeds".
         * Otherwise (if it did not succeed), unlock the original task. */
        internal void UnlockAndFire(Task task)
        {
            // A recurrent task goes through the processor's task queue, while a one-shot task is
            // announced as queued and run at once by id; in both cases its tense is set to active
            // first.
            if (task.IsScheduled == false)
            {
                Tracer.Error("Error unlocking and firing a task with a null schedule, task id: " + task.Id);
                return;
            }
            if (task.Schedule.Recurrent)
            {
                task.Tense = ETaskTense.eActive;
                tp.EnqueueTask(task);
            }
            else
            {
                task.Tense = ETaskTense.eActive;
                tp.NotifyClientsOfTaskStatus(task, ETaskEventType.eQueued);
                tp.RunTask(task.Id);
            }
        }

        /// <summary>
        /// Creates the worker thread under the sync lock, then prepares the run as a resume if the
        /// task is paused or as a fresh start otherwise, and only then starts Main. Any exception
        /// is logged and swallowed.
        /// </summary>
        internal void StartProcessing()
        {
            try
            {
                IEnumerable<WorkstationId> activeWorkstations;
                TaskManagerActionResult result;


                lock (m_SyncObject)
                {
                    // Only an assertion guards against a second start; the thread is still
                    // replaced if one exists.
                    Tracer.Assert(m_thread == null, "Attempted to start a running task");
                    m_thread = new Thread(Main);
                    m_thread.IsBackground = true;
                }

                if (Paused)
                {
                    Resume();
                }
                else
                {
                    StartFresh();
                }

                // Workstations still marked active when processing begins are failed with
                // DatastoreServerUnreachableTaskLaunchFailed before Main starts.
                activeWorkstations = Task.Workstations.Active.Select((workstationState) => workstationState.WorkstationId);
                result = new TaskManagerActionResult(ETaskManagerActionFailureCode.DatastoreServerUnreachableTaskLaunchFailed);
                FailWorkstations(activeWorkstations, result);

                m_thread.Start();
            }
            catch(Exception e)
            {
                Tracer.Error("Error in StartProcessing(): " + Task.Id, e);
            }
        }

        /// <summary>
        /// Starts the active-time countdown. Zero start ticks mean a first run: the start time is
        /// stamped now and the full ActiveTime is used. Otherwise the task is resuming after a
        /// restart: it is marked Paused so StartProcessing takes the Resume path, and only the
        /// remaining time is used. For example, a start at 10:00 with a 2-hour ActiveTime and now
        /// 11:30 gives 30 minutes; if the window has already passed, the interval is zero.
        /// </summary>
        internal void StartActiveTime()
        {
            TimeSpan interval;
            DateTime startTime = Task.TaskProcessStartTime;
            if (startTime.Ticks == 0)
            {
                Task.TaskProcessStartTime = DateTime.Now;
                Tracer.Trace(string.Format("{0}: TaskProcess started at {1}", this, Task.TaskProcessStartTime));
                interval = Task.Behaviour.ActiveTime;
            }
            else
            {
                Paused = true;
                if (Task.TaskProcessStartTime.Add(Task.Behaviour.ActiveTime) > DateTime.Now)
                {
                    interval = Task.TaskProcessStartTime.Add(Task.Behaviour.ActiveTime).Subtract(DateTime.Now);
                }
                else
                {
                    interval = new TimeSpan(0);
                }
            }

            // The timer exists only when both custom behaviour and active time are enabled, and
            // Active depends on its presence.
            if (Task.Behaviour.EnableCustomActionBehaviour && Task.Behaviour.EnableActiveTime)
            {
                m_activationTimer = new LongTimer(ActiveTimeExpired, null, interval, interval);
            }
        }

        #endregion

        #endregion

        #endregion

        #region workstation synchronization queues

        /* The workstation task queue is ordered by the chronological time of execution of tasks in the system. This allows us to 
         * implement locking: Since only one invocation per workstation is allowed at any given time, the locking order follows from the 
         * chronological order of execution for the waiting invocations.
         * 
         * Locking Rules
         * -------------
         * A task may lock a workstation if it is the queue head on that workstation.
         * when attempting to lock a busy workstation, one should abort processing as soon as a task is found to be locked.
         *
         * DeadLock Possibility
         * --------------------
         * This locking mechanism is naturally prone to deadlock, and generally employs two techniques to combat this situation:
         *   1) Acquire locks according to a previously defined canonical order, or perform locking "atomically"
         *   2) Allow the user to break locks
         *   
         *  1) Is currently employed for entries in the Workstation Task Queue, BUT the  locks in the Task Threads are are not assigned according to this order yet
         *   2) Is currently employed, and allows the user to break the deadlock without having to restart the server.
         */
        private void EnqueueWorkstationTask(WorkstationId workstation)
        {
            if (!workstationTasks.ContainsKey(workstation))
            {
                workstationTasks.Add(workstation, new Queue<TaskProcess>());
            }

            Queue<TaskProcess> tasksForWorkstation = workstationTasks[workstation];
            if (!tasksForWorkstation.Contains(this)
                && Task.Workstations[workstation].WksState == EWksState.ePending)
            {
                tasksForWorkstation.Enqueue(this);
            }
        }

        /// <summary>
        /// Removes this task from a workstation's queue. If this task is the head and others wait,
        /// the head is dequeued and the new head is woken. If this task is anywhere else, or the
        /// only entry, the queue is rebuilt without it in the same order and dropped when empty.
        /// The active-task column is updated only after the queue lock is released.
        /// </summary>
        private void DequeueWorkstationTask(WorkstationId workstation)
        {
            TaskProcess nextTask = null;
            bool weAreActive = false;

            // holding the lock over the update of the active Task column causes the next code to possibly time out since the 
            // active task assignment also requires the same lock.
            lock (workstationTasks)
            {
                if (!workstationTasks.ContainsKey(workstation))
                {
                    return;
                }

                Queue<TaskProcess> tasksForWorkstation = workstationTasks[workstation];
                weAreActive = (this == tasksForWorkstation.FirstOrDefault());

                // The queue holds more than one entry, so Peek after Dequeue always finds the next
                // task.
                if (tasksForWorkstation.Count > 1 && weAreActive)
                {
                    weAreActive = true;
                    tasksForWorkstation.Dequeue();
                    nextTask = tasksForWorkstation.Peek();
                    nextTask.NotifyActionFinished(workstation);
                }
                else if (tasksForWorkstation.Contains(this))
                {
                    // this removes a non-Active Task, but there is no Active Task for this Workstation.  Processing the next Task in the queue isn't done,
                    // as in the above condition.
                    var oldQueue = tasksForWorkstation.ToArray();
                    tasksForWorkstation.Clear();
                    foreach (TaskProcess t in oldQueue)
                    {
                        if (t != this)
                        {
                            tasksForWorkstation.Enqueue(t);
                        }
                    }

                    if (tasksForWorkstation.Count == 0)
                    {
                        workstationTasks.Remove(workstation);
                    }
                }
            }

            // TaskColumn is private and thus must be locked again (it cannot be locked inside its owner) 
            if (nextTask != null && nextTask.VisibleInActive)
            {
                nextTask.UpdateActiveTaskColumn(new List<WorkstationId> {workstation}, EWksState.ePending);
            }
            else if ((weAreActive == true) && this.VisibleInActive)
            {
                TaskColumn.ClearActiveTaskColumn(new List<WorkstationId> { workstation });
            }
        }

        /* notify the next tasks in the task queue, if any, that the workstation has become available, so that they can start executing */
        private void NotifyTaskQueue(WorkstationId workstation)
        {
            // The queue is copied under the lock and notified outside it, so the woken tasks' own
            // handlers never run while this lock is held.
            TaskProcess[] tasksForWorkstation;

            lock (workstationTasks)
            {
                if (!workstationTasks.ContainsKey(workstation))
                {
                    return;
                }

                Queue<TaskProcess> tasksForWorkstationQueue = workstationTasks[workstation];
                tasksForWorkstation = tasksForWorkstationQueue.ToArray();
            }

            foreach (var task in tasksForWorkstation)
            {
                task.NotifyActionFinished(workstation);
            }
        }

        /// <summary>
        /// Rebuilds PendingWorkstations from the workstations currently in the Pending state, then
        /// joins each workstation's queue unless the behaviour skips queueing. Afterwards the
        /// active-task column marks as pending every workstation where this task is now the queue
        /// head.
        /// </summary>
        private void SetupTaskQueues()
        {
            PendingWorkstations = new Queue<WorkstationId>(Task.Workstations.Pending.Select(i => i.WorkstationId));
            // With SkipWorkstationQueue, the task never queues and PeekWorkstationQueue always
            // reports it as the head, so it runs without waiting for other tasks.
            if (Task.Behaviour.SkipWorkstationQueue)
            {
                Tracer.Trace(string.Format("{0} Skipping task queues for {1} workstation(s) due to ActionBehaviour", this, Task.Workstations.Count));
                return;
            }

            IEnumerable<WorkstationId> activeWorkstations;

            lock (workstationTasks)   // lock may be unncessary now...depends upon flow from UI
            {
                Tracer.Trace(string.Format("{0} Setting up task queues for {1} workstation(s)", this, Task.Workstations.Count));
                foreach (WorkstationId workstation in Task.Workstations.WorkstationIds)
                {
                    EnqueueWorkstationTask(workstation);
                }

                var headAssignments = workstationTasks.Where((pair) => this == pair.Value.FirstOrDefault());
                activeWorkstations = headAssignments.Select((pair) => pair.Key).ToList();
            }
            
            UpdateActiveTaskColumn(activeWorkstations, EWksState.ePending);
        }

        /// <summary>
        /// Called only when the task is finalized; a paused task keeps its queue places for the
        /// resume.
        /// </summary>
        private void CleanupTaskQueues()
        {
            Tracer.Trace(string.Format("{0} Clean up task queues", this));
            foreach (WorkstationId workstation in Task.Workstations.WorkstationIds)
            {
                DequeueWorkstationTask(workstation);
            }
        }

        /// <summary>
        /// Returns the task allowed to run on the workstation. A workstation with no queue, or a
        /// task that skips queueing, counts as unlocked and returns this task.
        /// </summary>
        private TaskProcess PeekWorkstationQueue(WorkstationId workstation)
        {
            if(Task.Behaviour.SkipWorkstationQueue)
            {
                return this;
            }

            TaskProcess top;
            Queue<TaskProcess> taskQueue;

            lock (workstationTasks)     // lock may be unncessary now...depends upon flow from UI
            {
                taskQueue = null;
                if (workstationTasks.ContainsKey(workstation))
                {
                    taskQueue = workstationTasks[workstation];
                }

                top = (taskQueue != null) ? taskQueue.Peek() : this;
            }

            return top;
        }

        /// <summary>
        /// Wakes only the head task, the one allowed to run on the workstation.
        /// </summary>
        private void WorkstationIsResponding(WorkstationId workstation)
        {
            Queue<TaskProcess> tasksForWorkstation;

            lock (workstationTasks)    // lock may be unncessary now...depends upon flow from UI
            {
                if (!workstationTasks.ContainsKey(workstation))
                {
                    return;
                }

                tasksForWorkstation = workstationTasks[workstation];
                tasksForWorkstation.Peek().NotifyActionFinished(workstation);
            }
        }

        /// <summary>
        /// Skipped for tasks hidden from the active view; entries carry the task id and its process
        /// start time.
        /// </summary>
        private void UpdateActiveTaskColumn(IEnumerable<WorkstationId> workstations, EWksState state)
        {
            if (this.VisibleInActive)
            {
                TaskColumn.UpdateActiveTaskColumn(workstations, Task.Id, state, Task.TaskProcessStartTime);
            }
        }
        #endregion

        /// <summary>
        /// Only wakes Main; Main then re-runs ProcessActions and finds out whether it now holds the
        /// workstation.
        /// </summary>
        private void NotifyActionFinished(WorkstationId workstation)
        {
            Tracer.Trace(string.Format("Workstation:{0}, notifying task {1} that an action completed",
                                       workstation.guid, ToString()));
            waitHandle.Set();
        }

        /// <summary>
        /// Holds the thread pool lock while cancelling each worker; the workers are collected later
        /// through the wait handle like any other finished thread.
        /// </summary>
        private void CancelActiveWorkstations()
        {
            lock (threadPool)
            {
                foreach (var thread in threadPool.Values)
                {
                    thread.Cancel();
                }
            }
        }

        /// <summary>
        /// The activation time is recorded before CheckPreconditions, which compares it with the
        /// trigger time to detect a late scheduled start. If preconditions fail, every workstation
        /// is already marked failed and no queues are set up, so Main's Complete test ends the run
        /// at once.
        /// </summary>
        private void StartFresh()
        {
            Tracer.Assert(!Paused, "Cannot start a paused thread, please call Resume() instead");

            Task.TaskActivationTime = DateTime.Now;

            UpdateWorkstationsList();

            if (CheckPreconditions(false))
            {
                SetupTaskQueues();
                Paused = false;
            }

            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eActive);
        }

        /// <summary>
        /// The too-late check is skipped on resume and the precondition result is ignored, so
        /// queues are always rebuilt.
        /// </summary>
        private void Resume()
        {
            Tracer.Trace(this + ": RESUME");

            CheckPreconditions(true);
            
            SetupTaskQueues();

            Paused = false;
        }

        /// <summary>
        /// Timer callback. Dropping the timer makes Active false, so on Main's next pass
        /// ExecuteAction fails the remaining workstations with their own result, a no-lock reason
        /// or ActiveTimeEnded.
        /// </summary>
        private void ActiveTimeExpired(object nullValue)
        {
            Tracer.Trace(string.Format("{0}: Active time expired", ToString()));

            if (m_activationTimer != null)
            {
                m_activationTimer.Dispose();
                m_activationTimer = null;
            }

            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eActiveTimeEnded);

            // If Main has already exited, nothing else would finalize the task, so Done is called
            // here.
            if (!Running)
            {
                // never got called because we were already finished!
                Done();
            }

            waitHandle.Set();
        }

        /// <summary>
        /// Shared end of a run, called from Main's finally block and from ActiveTimeExpired.
        /// Back-off timers are cancelled, a paused task fails its active workstations, and all
        /// worker threads are awaited before any state changes. A paused task then only clears its
        /// thread reference so it can be started again; otherwise the task leaves its queues, goes
        /// inactive and the processor is told it has finished.
        /// </summary>
        private void Done()
        {
            CleanupBackoffTable();
            HandleRemainingWorkstations();
            WaitForTasksToFinish();

            if (m_taskFinished)
            {
                return;
            }

            if (Paused)
            {
                m_thread = null;
                return;
            }

            m_taskFinished = true;
            CleanupTaskQueues();

            Task.Tense = ETaskTense.eInactive;
            Task.TaskProcessFinishTime = DateTime.Now;

            ETaskEventType eventType = ETaskEventType.eFinished;
            // A non-recurrent task also leaves the active list; a recurrent original stays listed
            // for its next firing.
            if (!Task.IsScheduled || !Task.Schedule.Recurrent)
            {
                eventType |= ETaskEventType.eRemovedFromActive;
            }

            // If ProcessActions never sent the available-workstations notice, it is sent now, with
            // NoAvailableWorkstations added when no workstation was finished, active or failed.
            if (!CompletedAvailableWorkstations)
            {
                CompletedAvailableWorkstations = true;
                eventType |= ETaskEventType.eAvailableWorkstations;

                int totalWorkstations = 0, availableWorkstations = 0, pendingWorkstations = 0, finishedWorkstations = 0, activeWorkstations = 0, failedWorkstations = 0;
                Task.Workstations.GetSummary(ref totalWorkstations, ref availableWorkstations, ref pendingWorkstations, ref finishedWorkstations, ref activeWorkstations, ref failedWorkstations);
                if ((finishedWorkstations + activeWorkstations + failedWorkstations) == 0)
                {
                    eventType |= ETaskEventType.eNoAvailableWorkstations;
                }
            }

            // State is cleared before clients and the processor are notified.
            CleanupState();
            tp.NotifyClientsOfTaskStatus(Task, eventType);
            tp.HandleTaskProcessFinish(Task.Id);
            Tracer.Trace(string.Format("{0}: Task Process finished", Task.Id));
        }

        // Called when a workstation is not locked.
        private TaskActionResult GetNoLockFailureReason(WorkstationId workstation, TaskProcess queueTip)
        {
            var item = WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId;
            var provider = tp.StatusProvider;
            var workstations = new List<WorkstationId> {workstation};
            var statuses = provider.GetStatus(workstations, new List<StatusItemId> {item});
            var online = statuses.SafeGet(workstation, item, StatusColumnValues.Unknown);

            bool backingOff = queueTip.backOffTable.ContainsKey(workstation);
            bool workstationOnline = (online == StatusColumnValues.Online);

            if (Task.Configuration is WakeupActionParams) // once a wakeup tries to process a workstation that never goes offline, it will get a termination result
            {
                return null;
            }

            if (backingOff)
            {
                if (workstationOnline)
                {
                    return new TaskProcessorActionResult(ETaskProcessorActionFailureCode.endpointNotFound);
                }
            }

            return null;
        }

        /// <summary>
        /// Decides for one pending workstation whether to run it now, fail it, or put it back to
        /// wait. Running needs the queue head position, a thread from the thread manager, and
        /// either no back-off entry or one that is ready. Failure reasons are checked in order: too
        /// late, cancelled, no lock without active time, then active time over. A failure still
        /// starts an action, carrying the fixed result, so it is reported through the same signal
        /// path as a real run.
        /// </summary>
        private void ExecuteAction(WorkstationId workstation, TaskProcess queueTip)
        {
            bool haveGlobalLock = (queueTip == this);
            bool haveThread = tp.ThreadManager.CanCreateThread(this, workstation);
            bool execute = haveGlobalLock && haveThread;

            // A workstation already running for this task is dropped from this pass and is not
            // re-queued; its worker's signal decides what happens next.
            if (threadPool.ContainsKey(workstation))
            {
                Tracer.Trace(string.Format("{0}: Already executing on workstation: {1}; skipping TASK EXECUTE.", this,
                                           workstation));
                return;
            }

            if (execute)
            {
                lock (backOffTable)
                {
                    execute = execute && ((!backOffTable.ContainsKey(workstation)) // have no delay table entry
                              || backOffTable[workstation].Ready);      // or we have an entry, but we are ready to check again
                }
            }

            TaskActionResult preconditionResult = null;

            if (m_ScheduledTaskTooLate)
            {
                preconditionResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.ScheduledTaskTooLate);
            }
            else if (Task.TaskCancelled)
            {
                preconditionResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.TaskCancelled);
            }
            else if (!haveGlobalLock && !Task.Behaviour.EnableActiveTime)
            {
                preconditionResult = GetNoLockFailureReason(workstation, queueTip);
            }
            else if (Task.Behaviour.EnableActiveTime && !Active)
            {
                // The workstation's stored result is used first, then a no-lock reason, and
                // ActiveTimeEnded only when neither exists.
                preconditionResult = Task.Workstations[workstation].ActionResult ?? GetNoLockFailureReason(workstation, queueTip) ?? new TaskManagerActionResult(ETaskManagerActionFailureCode.ActiveTimeEnded);
            }
            else if (execute)
            {
                preconditionResult = CheckWorkstationStatusPreconditions(workstation);
            }

            if (preconditionResult != null)
            {
                Tracer.Trace(string.Format("{0}: precondition failed on workstation {1} with reason {2}", this, workstation, preconditionResult.FailureMessage));
                StartAction(workstation, preconditionResult);
            }
            else if (execute)
            {
                Tracer.Trace(string.Format("{0}: TASK EXECUTE on Workstation: {1}", this, workstation));
                StartAction(workstation, preconditionResult);
            }
            else
            {
                Tracer.Trace(string.Format("{0}: TASK WAIT on Workstation: {1}.  have lock: {2}, have thread: {3}",
                                           this, workstation, haveGlobalLock, haveThread));
                // Re-queued at the back; ProcessActions reads its count before the loop, so the
                // workstation is retried on the next pass, not the current one.
                PendingWorkstations.Enqueue(workstation);
            }
        }

        /// <summary>
        /// A null result starts a real worker and marks the active column running; a non-null
        /// result starts a worker that carries that result. Either way the workstation becomes
        /// Running and the new worker replaces any pool entry for it.
        /// </summary>
        private void StartAction(WorkstationId workstation, TaskActionResult preconditionResult)
        {
            WorkstationTaskThread info;
            if (preconditionResult == null)
            {
                UpdateActiveTaskColumn(new List<WorkstationId> {workstation}, EWksState.eRunning); // only bother doing this when it's active
                info = new WorkstationTaskThread(waitHandle, tp, Task, workstation);
            }
            else
            {
                info = new WorkstationTaskThread(waitHandle, tp, Task, workstation, preconditionResult);
            }
            Task.Workstations.UpdateStatus(workstation, EWksState.eRunning);
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eStarted);

            lock (threadPool)
            {
                threadPool[workstation] = info;
            }
        }

        /// <summary>
        /// Puts the workstation back into the Pending state and the pending queue; used by both
        /// back-off handlers.
        /// </summary>
        private void MakePending(WorkstationId workstation)
        {
            Task.Workstations.UpdateStatus(workstation, EWksState.ePending);
            UpdateActiveTaskColumn(new List<WorkstationId> {workstation}, EWksState.ePending);
            PendingWorkstations.Enqueue(workstation);
        }

        /// <summary>
        /// Runs one pass over the workstations pending at the start of the pass and counts those
        /// whose queue head is another task. The available-workstations notice is sent once, when
        /// every workstation is finished, active, failed, backing off or blocked. For example, 10
        /// total with 3 finished, 2 active, 1 failed, 2 backing off and 2 blocked adds up to 10 and
        /// sends it.
        /// </summary>
        private void ProcessActions()
        {
            int blocked = 0;

            int pendingCount = PendingWorkstations.Count;
            for (int i = 0; i < pendingCount; ++i)
            {
                var workstation = PendingWorkstations.Dequeue();
                var queueTip = PeekWorkstationQueue(workstation);
                if (queueTip != this)
                {
                    ++blocked;
                }
                ExecuteAction(workstation, queueTip);
            }

            /* report the number of active threads, not the number of pending threads -- this ensures that 
             * tasks are considered to be COMPLETE (and remove from Active) only after all of their 
             * action threads have completed execution */
            ETaskEventType eventType = ETaskEventType.eUpdate;
            if (!CompletedAvailableWorkstations)
            {
                int totalWorkstations = 0, availableWorkstations = 0, pendingWorkstations = 0, finishedWorkstations = 0, activeWorkstations = 0, failedWorkstations = 0;
                Task.Workstations.GetSummary(ref totalWorkstations, ref availableWorkstations, ref pendingWorkstations, ref finishedWorkstations, ref activeWorkstations, ref failedWorkstations);
                if (totalWorkstations == (finishedWorkstations + activeWorkstations + failedWorkstations + backOffTable.Count + blocked))
                {
                    CompletedAvailableWorkstations = true;
                    eventType |= ETaskEventType.eAvailableWorkstations;
                    // NoAvailableWorkstations means no workstation was reached at all: everything
                    // is backing off or blocked.
                    if ((finishedWorkstations + activeWorkstations + failedWorkstations) == 0)
                    {
                        eventType |= ETaskEventType.eNoAvailableWorkstations;
                    }
                }
            }

            tp.NotifyClientsOfTaskStatus(Task, eventType);
        }

        /// <summary>
        /// Takes every finished worker out of the pool under its lock. The list is built before any
        /// removal, so the dictionary is not changed while it is being read.
        /// </summary>
        private IEnumerable<WorkstationTaskThread> GetSignaledWorkstation()
        {
            IEnumerable<WorkstationTaskThread> items;
            lock (threadPool)
            {
                // get a collection of all of the finished thread infos
                var finished = threadPool.Where(pair => pair.Value.Finished).Select(pair => pair.Value).ToList();
                // remove all of the thread infos we just got
                foreach (var info in finished)
                {
                    threadPool.Remove(info.ThreadProcInfo.WorkstationId);
                }
                // return the collection
                items = finished;
            }
            return items;
        }

        /// <summary>
        /// Returns finished workers at once if any exist; otherwise it blocks on the wait handle up
        /// to the configured timeout and checks again, so the result may be empty after a timeout
        /// or a wake-up that had no finished worker.
        /// </summary>
        private IEnumerable<WorkstationTaskThread> WaitForWorkstationSignal()
        {
            IEnumerable<WorkstationTaskThread> items = GetSignaledWorkstation();

            if (items.Any())
            {
                return items;
            }

            waitHandle.WaitOne(ServerConfig.Instance.TaskProcessor.TaskThreadWaitTimeout);

            items = GetSignaledWorkstation();
            return items;
        }

        /// <summary>
        /// Body of the worker thread. The status-change subscription and the thread manager's
        /// TaskStarted call are matched in the finally block, which always runs Done. The loop ends
        /// when the task is paused, every workstation is settled, or the processor stops processing
        /// tasks.
        /// </summary>
        private void Main()
        {
            try
            {
                try
                {
                    tp.StatusProvider.PersistedStatusChanged += HandleWorkstationOnlineNotification;
                    tp.ThreadManager.TaskStarted(this);
                    while (!Paused && !Complete && tp.ProcessingTasks)
                    {
                        ProcessActions();
                        var recentlySignaledInfos = WaitForWorkstationSignal();
                        Tracer.Trace(string.Format("{0}: has tasks pending: {1}", this, PendingWorkstations.Count));

                        foreach (var info in recentlySignaledInfos)
                        {
                            HandleWorkstationSignal(info, true);
                        }
                        tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eUpdate);
                    }
                }
                catch (ThreadAbortException)
                {
                    m_tracer.Trace("Aborting Task Processor for task: " + this.Task.Id);
                }
                catch (Exception e)
                {
                    m_tracer.Error("Error while processing task " + this.Task.Id, e);
                    // After an unexpected error, every still-pending workstation gets a worker
                    // carrying an exception result; Done then waits for those workers and records
                    // the failures.
                    foreach (var wks in Task.Workstations.Pending)
                    {
                        StartAction(wks.WorkstationId, new WorkstationTaskThread.ExceptionResult());
                    }
                }
            }
            finally
            {
                try
                {
                    tp.StatusProvider.PersistedStatusChanged -= HandleWorkstationOnlineNotification;
                    tp.ThreadManager.TaskFinished(this);
                    Done();
                }
                catch (Exception e)
                {
                    m_tracer.Error("Error finishing task " + this.Task.Id, e);
                    // If finishing fails, the task is still marked inactive and removed from the
                    // active list so it does not stay stuck as running.
                    Task.Tense = ETaskTense.eInactive;
                    tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eQueued | ETaskEventType.eRemovedFromActive);
                }
            }
        }

        /// <summary>
        /// Drains the thread pool with back-off disabled, so each workstation that comes back is
        /// finished or failed from its result rather than scheduled for a retry.
        /// </summary>
        private void WaitForTasksToFinish()
        {
            Tracer.Trace(string.Format("{0} waiting for {1} tasks to complete", this, threadPool.Count));

            while (threadPool.Any())
            {
                var recentlySignaledInfos = WaitForWorkstationSignal();
                foreach (var info in recentlySignaledInfos)
                {
                    HandleWorkstationSignal(info, false);
                }
            }

            Tracer.Trace(string.Format("{0} done waiting", this));
        }

        /**
         * Disposes a thread if it is being held, and fails the workstation
         */
        private void FailWorkstations(IEnumerable<WorkstationId> workstations, TaskActionResult result)
        {
            foreach (var workstation in workstations)
            {
                WorkstationTaskThread info = null;
                if (threadPool.TryGetValue(workstation, out info))
                {
                    info.Dispose();
                }
                StartAction(workstation, result);
            }
        }

        /// <summary>
        /// Only a paused task fails its active workstations here; a task that is not paused lets
        /// its workers finish normally.
        /// </summary>
        private void HandleRemainingWorkstations()
        {
            if (Paused)
            {
                var activeWorkstations = Task.Workstations.Active.Select((workstationState) => workstationState.WorkstationId);

                var result = new TaskManagerActionResult(ETaskManagerActionFailureCode.DatastoreServerUnreachableTaskLaunchFailed);
                FailWorkstations(activeWorkstations, result);
            }
        }

        #region Preconditions

        /// <summary>
        /// For a fresh start of a scheduled task that has both a trigger time and an activation
        /// time, a start later than the activation window sets the too-late flag. For example, a
        /// 09:00 trigger, a 09:20 activation and a 15-minute window mark it too late. A creator
        /// without the privilege to run the task fails every workstation with that result and
        /// returns false.
        /// </summary>
        private bool CheckPreconditions(bool resume)
        {
            if (!resume && Task.IsScheduled)  // can't start scheduled task, seems to be due caused by being restarted
            {
                var trigger = Task.TaskTriggerTime;
                if ( trigger.Ticks > 0) // is scheduled task that has already been triggered
                {
                    if (Task.TaskActivationTime.Ticks > 0)   // is actually being run the first time.
                    {
                        var timeSinceTriggered = Task.TaskActivationTime - Task.TaskTriggerTime;
                        if (timeSinceTriggered > ServerConfig.Instance.TaskProcessor.ScheduledTaskActivationWindow)
                        {
                            Tracer.Trace(this + ": Scheduled task too late!");
                            m_ScheduledTaskTooLate = true;
                        }
                    }                    
                 }
            }

            var failure = m_taskProcessor.CheckCreatorPrivilegeToRunTask(Task);
            if(failure.Failed)
            {
                foreach (var workstation in Task.Workstations)
                {
                    workstation.Value.ActionResult = new TaskProcessorActionResult(failure);
                    workstation.Value.WksState = EWksState.eFailed;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when the workstation may proceed, or a failure result otherwise. An empty
        /// ServerId fails with ServerIdUnknown. When Loadin permission is required, the processor's
        /// OkToProcessAction result is used, and a workstation with no status entry passes with
        /// null. Any exception becomes an exception result.
        /// </summary>
        private TaskActionResult CheckWorkstationStatusPreconditions(WorkstationId workstation)
        {
            TaskActionResult result = null;

            try
            {
                /* if the console is not connected to the server, the ServerId column will be empty. Fail the precondition. */

                var workstations = new List<WorkstationId> {workstation};
                var statuses = tp.StatusProvider.GetStatus(workstations);
                string serverId = statuses.SafeGet(workstation, WorkstationStatusExtensions.StatusItems.ServerId,
                                                     string.Empty);
                if (serverId == string.Empty)
                {
                    result = new TaskManagerActionResult(ETaskManagerActionFailureCode.ServerIdUnknown);
                }

                    // NOTE:  We do not handle a missing status of any item.  If status is needed for an operation, it doesn't belong here.
                else if (Task.Behaviour.RequireLoadinPermission)
                {
                    Tracer.Trace(string.Format("{0} Testing Loadin OK to Process for {1}", this.Task, workstation));

                    if (statuses.ContainsKey(workstation))
                    {
                        result = tp.OkToProcessAction(this.Task, workstation, statuses[workstation]);
                    }
                }
                else // no such requirement.
                {
                    Tracer.Trace(string.Format("{0} Workstation preconditions passed for {1}", this.Task, workstation));
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Exception in CheckWorkstationStatusPreconditions()", e);
                result = new WorkstationTaskThread.ExceptionResult();
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Classifies one finished worker. A timed-out worker is only traced. With back-off
        /// allowed, an endpoint-not-found result puts the workstation into offline back-off when
        /// active time is enabled, and a coming-online code puts it into service-not-started
        /// back-off. Both back-offs can make it Pending again.
        /// </summary>
        private void HandleWorkstationSignal(WorkstationTaskThread info, bool allowBackoff)
        {
            WorkstationId workstation = info.ThreadProcInfo.WorkstationId;
            TaskActionResult result = info.ThreadProcInfo.ThreadProcResult;

            if (info.ThreadExpiredError)
            {
                // wait-on-thread operation timed-out before the thread recieved a reply.
                Tracer.Trace(string.Format("{0}: ABORT !  Workstation {1} has not responded within {2}.", this,
                                           workstation, info.TaskExpiryTime));
            }
            else if (IsEndpointNotFoundError(result) && allowBackoff && Task.Behaviour.EnableActiveTime)
            {
                // we got a timeout on the workstation net call thread.
                HandleWorkstationOffline(workstation);
            }
            else if (IsWorkstationComingOnline(result.ResultCode) && allowBackoff)
            {
                HandleWorkstationComingOnline(workstation, result);
            }
            else
            {
                Tracer.Trace(string.Format("{0}: A thread has finished! Workstation = {1}", this, workstation));
            }
            info.Dispose();

            // The result is stored even when the workstation is re-queued, so ExecuteAction can
            // reuse it as the failure reason after active time ends.
            Task.Workstations[workstation].ActionResult = result;

            // A workstation re-queued by back-off keeps its queue place, and all tasks queued on
            // it are woken so they can re-check their lock. Otherwise the workstation is settled
            // from its result, this task leaves its queue, and any back-off entry is dropped.
            if (Task.Workstations[workstation].WksState == EWksState.ePending)
            {
                NotifyTaskQueue(workstation);
            }
            else
            {
                Task.Workstations.UpdateStatus(workstation, result.Succeeded ? EWksState.eFinished : EWksState.eFailed);
                DequeueWorkstationTask(workstation);
                lock (backOffTable) // if we are still Active, the workstation is done, so it doesn't need to be in the table
                {
                    backOffTable.Remove(workstation);
                }
            }

            // Sent once per process, the first time every workstation is settled or backing off.
            if (!m_completedOnlineWorkstationsNotification && AllWorkstationsAttempted)
            {
                Tracer.Trace(this + ": sending AllOnlineWorkstations notification");
                m_completedOnlineWorkstationsNotification = true;
                tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.eCompletedOnlineWorkstations);
            }
        }

        #region Workstation recovery back-off
        
        /// <summary>
        /// Returns the workstation's entry, creating it on first use with the shared wait handle
        /// and the back-off algorithm; the lock keeps a notification on another thread from racing
        /// the creation.
        /// </summary>
        private BackoffInfo GetBackoffEntry(WorkstationId workstation)
        {
            BackoffInfo entry;
            lock (backOffTable)
            {
                entry = null;
                if(!backOffTable.TryGetValue(workstation, out entry))
                {
                    entry = new BackoffInfo(waitHandle, m_backoffAlgorithm);
                    backOffTable[workstation] = entry;
                }
            }
            return entry;
        }

        /*  The workstation is not up...
                1) we're active:
                    a) This task action was attempted too soon after the workstation went not-responding.  We will do this task later.
                    b) We have timed out while trying to do the task. Fail them all.
               2) we're paused:
                    a) Set the co-operative timer on this workstation for non-responsiveness.  We'll process it later. Can this really mean waiting forever
                        before you can delete it?
            */
        private void HandleWorkstationOffline(WorkstationId workstation)
        {
            // The failure is always recorded on the entry. The workstation is re-queued only while
            // the task is active or paused; otherwise it stays Running and HandleWorkstationSignal
            // settles it from its result.
            BackoffInfo entry = GetBackoffEntry(workstation);

            entry.WorkstationOffline();
            if (Active || Paused)
            {
                Tracer.Trace(string.Format("{0}: NON-RESPONSIVE: Setting timer on non-responsive workstation {1} with delay: {2}", this, workstation, entry.RetryDelay));
                MakePending(workstation);

            }
            else
            {
                Tracer.Trace(
                    string.Format(
                        "{0}: Task is not Paused nor Active, failing workstation {1}",
                        this, workstation));
            }
        }

        private void HandleWorkstationComingOnline(WorkstationId workstation, TaskActionResult actionResult)
        {
            BackoffInfo entry = GetBackoffEntry(workstation);

            // When the entry reports false, the workstation is not re-queued, so
            // HandleWorkstationSignal settles it from the current result.
            bool wasServiceStarted = entry.ServiceNotStarted(actionResult.ResultCode);
            if (!wasServiceStarted)
            {
                Tracer.Trace(string.Format("{0}: Received too many SERVICE-NOT-STARTED, failing workstation {1}", this, workstation));
                return;
            }

            Tracer.Trace(string.Format("{0}: SERVICE-NOT-STARTED: Got result {1}, setting timer on non-responsive workstation {2} with delay: {3}", this, actionResult.ResultCode, workstation, entry.RetryDelay));
            MakePending(workstation);

        }
        
        /* Notification that some workstations are now online.  For each of the workstation notifications, test if we are backing off from
         * its connection.  If we are, cancel our back-off and clean it up, it's making progress again if it makes a notification.  If we are 
         * not backing off from the workstation, make sure that we are making progress by following through with the workstation action.
         */
        private void HandleWorkstationOnlineNotification(object sender, StatusChangedArgs args)
        {
            var workstations = args.Workstations.ToList();
            m_tracer.Trace(string.Format("{0}: Received DataStore events, processing data for {1} workstations", this, workstations.Count));
            BackoffInfo entry;
            lock (backOffTable)
            {
                foreach (WorkstationId workstation in workstations)
                {
                    if (backOffTable.TryGetValue(workstation, out entry))
                    {
                        if (entry.IsComingOnline)
                        {
                            m_tracer.Trace(string.Format("{0}: ignoring workstation {1} notification because it may not be the status we're looking for", this, workstation));
                        }
                        else
                        {
                            backOffTable[workstation].Cancel();
                            backOffTable.Remove(workstation);
                            WorkstationIsResponding(workstation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests the field directly so an absent table is not created just to be emptied; entries
        /// stay in the table until CleanupState drops it.
        /// </summary>
        private void CleanupBackoffTable()
        {
            if (m_backOffTable != null)
            {
                foreach (var info in backOffTable.Values)
                {
                    info.Cancel();
                }
            }
        }
        #endregion

        /// <summary>
        /// Resets per-run state: Running becomes false, the next waitHandle access creates a new
        /// event, and PendingWorkstations stays null until SetupTaskQueues runs again.
        /// </summary>
        private void CleanupState()
        {
            if (m_activationTimer != null)
            {
                m_activationTimer.Dispose();
                m_activationTimer = null;
            }

            if (m_thread != null)
            {
                m_thread = null;
            }

            if (m_waitHandle != null)
            {
                m_waitHandle = null;
            }

            m_backOffTable = null;
            m_threadPool.Clear();
            PendingWorkstations = null;
        }

        /// <summary>
        /// Deletes the named task from the scheduler through the ComSchWrapper wrapper and disposes
        /// it afterwards.
        /// </summary>
        private void HandleDeleteTaskFile(string name)
        {
            var ts = new ScheduledTasks();
            ts.DeleteTask(name);
            ts.Dispose();
        }

        /// <summary>
        /// Only a TaskProcessorActionResult can report endpointNotFound; any other result type, or
        /// null, returns false.
        /// </summary>
        private bool IsEndpointNotFoundError(TaskActionResult result)
        {
            var res = result as TaskProcessorActionResult;
            if (res == null)
            {
                return false;
            }
            // The task processor's endpointNotFound result triggers offline backoff.
            return (res.ResultCode == (int)ETaskProcessorActionFailureCode.endpointNotFound);
        }

        /// <summary>
        /// True when the result code is one of a fixed set listed below; a match sends
        /// HandleWorkstationSignal into the service-not-started back-off path.
        /// </summary>
        private bool IsWorkstationComingOnline(int error)
        {
            bool result = false;

            result = result || (error == 28);

            // Core2 failures
            result = result || (error == 6);
            result = result || (error == 7);
            result = result || (error == 1019);
            result = result || (error == 1021);
            result = result || (error == 1036);
            result = result || (error == 1035);
            result = result || (error == 1038);
            result = result || (error == 1026);


            // The codes below belong to the same set and are checked the same way.
            result = result || (error == 4);
            result = result || (error == 1027);
            result = result || (error == 32);
            result = result || (error == 33);
            result = result || (error == 34);

            result = result || (error == 39);
            result = result || (error == 40);
            result = result || (error == 41);

            // False for any code not listed, so that workstation is settled from its result.
            return result;
        }
    }
}
