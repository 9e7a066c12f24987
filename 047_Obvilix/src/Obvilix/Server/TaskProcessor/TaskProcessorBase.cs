using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;

using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Core.Server;
using Obvilix.Core.Server.Communication;

using Obvilix.Server.Common;
using Obvilix.Server.Scheduler;

namespace Obvilix.Server.TaskProcessor
{
public class TaskProcessorBase : Obvilix.Console.SDK.ITaskProcessor
{
	protected Obvilix.Console.Common.Tracing m_tracer;

	private bool m_bHaveShutdown;
	private int m_activeTaskCount;
	private Dictionary<TaskId, Task> m_linkedTasks;

	protected RemoteLockManager<TaskId> TaskLockManager { get; set; }
	
	// Stores all tasks, including completed ones.
	private object m_taskSync = new object();
	private LinkedList<TaskId> m_currentTasksList = new LinkedList<TaskId>(); // Tasks in progress
	private Dictionary<TaskId, TaskProcess> m_taskProcess = new Dictionary<TaskId, TaskProcess>();
	private HashSet<TaskId> m_startingTasks = new HashSet<TaskId>(); // Selected by RunTasks but not yet handed to StartProcessing (guarded by m_currentTasksList)
    private TaskEventObserver m_taskEventManager;
	
	public ProductActionBehaviourCollection ProductActionBehaviours {get; protected set;}
    
	// Stores product-action handlers
	private Dictionary<ProductId, IActionHandler> m_ProductActionHandlers;

	// Stores cached action processors
	private Dictionary<string, ActionProcessor> m_ActionProcessors;

	// Communication provider for All Products on Agent access to WoL server
	private CommunicationProvider m_netComm;
	
	// Data store access for synchronization with LKS probe
	private DataStoreAccessHelper m_CommunicationDataStore;
	
	// Synchronization queues for each workstation that are exclusive to current workstation.
	private Dictionary<WorkstationId, Queue<TaskProcess>> m_workstationTasks;
	
	// Any work done by the task processing is initiated by the LoadinManager - we don't go directly to products to process
	// an action. This just means that we need to have access to, and initialize, the loadlin manager.
	internal LoadinManagerServer LoadinManager { get; private set; }
	
	// This is the actual task factory for creating new tasks
	private TaskFactoryBase RealTaskFactory { get; set; }

	internal Dictionary<WorkstationId, Queue<TaskProcess>> WorkstationSynchronizationQueues
	{
		get { return m_workstationTasks; }
	}

	// Default workstation manager for providing workstation groups management
	internal IWorkstationGroupsManager GroupsManager
	{
		get { return Core.GroupsManager; }
	}

	// Communication provider for All Products on Agent access to WoL server
	internal CommunicationProvider CommunicationProvider
	{
		get { return m_netComm; }
	}
	
	#region See Fest Task Scheduling
	
	SchedulerFactory m_SchedulerFactory {get; set;}
	internal Scheduler.Scheduler CoreScheduler {get; set;}

	#endregion
	
	private DateTime LastPersisted {get; set;}
	private ETaskEventType PersistDataEventMask { get; set; }
	private bool PersistingData { get; set; }

	private DataStoreAccessHelper DataStore { get; set; }

	internal bool ProcessingTasks { get; private set; }
	internal TaskProcessThreadManager ThreadManager { get; private set; }

	private TaskColumnManager TaskColumnManager { get; set; }
	private ICoreBase Core { get; set; }
	
	public Obvilix.Console.Common.Tracing Tracer
	{
		get { return m_tracer; }
	}

	public virtual TaskFactory Factory
	{
		get { return RealTaskFactory; }
	}

    #region ITaskProcessor Members

    /// <summary>Locks the given task.</summary>
    /// <param name="tid">The <see cref="TaskId"/> of the task to lock.</param>
    /// <returns>The new <see cref="LockId"/> associated to the task.</returns>
    public LockId Lock(TaskId tid)
    {
        LockId result = null;

        TaskProcess process;
        if (RetrieveTaskProcess(tid, out process))
        {
            result = TaskLockManager.Lock(tid);
        }
        else
        {
            m_tracer.Warning("Task Lock failed because task " + tid + " does not exist");
        }

        return result;
    }

    /// <summary>Determines whether the specified task is locked.</summary>
    /// <param name="task">Task's identifier.</param>
    /// <returns>
    /// A value indicating whether the specified task is locked.
    /// </returns>
    public bool IsLocked(TaskId task)
    {
        return TaskLockManager.IsAnyPartLocked(task);
    }

    /// <summary>Unlocks the given task.</summary>
    /// <param name="key">The lock that was used to perform the action to be unlocked.</param>
    /// <param name="tid">The <see cref="TaskId"/> of the task to unlock, the lock provided from lock must be provided to unlock this task.</param>
    /// <returns>True if the unlock was successful</returns>
    public bool Unlock(LockId key, TaskId tid)
    {
        bool result = false;

        // Find task
        TaskProcess process;
        if (RetrieveTaskProcess(tid, out process))
        {
            bool wasLocked;
            lock (m_linkedTasks)
            {
                wasLocked = TaskLockManager.Unlock(key, tid);
                Task linkedTask;
                // Only a successful unlock releases a parked fired task; a wrong key leaves it queued
                // for the next valid unlock.
                if (wasLocked && m_linkedTasks.TryGetValue(tid, out linkedTask))
                {
                    m_linkedTasks.Remove(tid);
                    process.UnlockAndFire(linkedTask);
                }
            }

            result = wasLocked;
        }
        else
        {
            m_tracer.Trace("Task Unlock failed because task " + tid + " does not exist");
        }

        if (result)
        {
            RunTasks();
        }

        return result;
    }

	/// <summary>Enqueues a task to processor.</summary>
	/// <param name="t">The task to add.</param>
	public bool Enqueue(Task t)
	{
        m_tracer.Assert(t != null, "Attempted to enqueue a null task");
		if (t == null)
        {
            m_tracer.Trace("Cannot enqueue a null task (obviously)");
			return false;
        }

		m_tracer.Assert(t.Behaviour != null, "Attempted to enqueue a task with null ActionBehaviour");
		if (t.Behaviour == null)
        {
            m_tracer.Trace("Cannot enqueue a task with no action behaviour");
			return false;
        }

        if (t.Owner == null)
            t.Owner = GetCurrentUserName(t.Configuration.ActionId);

        m_tracer.Trace("In EnqueueTask()");

        m_tracer.Assert(null != t.Name, "Enqueue 1");
        m_tracer.Assert(null != t.Workstations, "Enqueue 2");
        if (t.Name == null || t.Workstations == null)
        {
            m_tracer.Trace("Cannot enqueue a task with no workstations or no name");
            return false;
        }

        // Set up task if applicable
		// Setup new scheduled Task
		if (t.Tense == ETaskTense.Scheduled)
		{
			// Generate a unique task name if necessary
			string taskName = GetUniqueTaskName(t.Name); // Make sure the name is unique (add a number to the name if it is not)

			// A scheduled task whose name is already taken, or contains any of the characters
			// stripped in GetUniqueTaskName, is rejected rather than renamed.
			if (taskName != t.Name)
				return false;

			m_tracer.Assert(t.IsScheduled, "Invalid task schedule, the schedule is either null or empty.");
			if (t.IsScheduled)
				ConfigureScheduledTaskLauncher(t, t.Configuration.ActionId.ProductId, t.Schedule[0]);
		}
		
		TaskProcess process = new TaskProcess(t, this, TaskColumnManager);
		AddOrUpdateTaskProcess(t.Id, process);
		
		// If this is after midnight, we run the trigger now on the initial task. This way
		// when the event fires, all LKS worstations have been added to the task.
		// We still use the updated list in the fire method to avoid any race conditions.
		if (t.TaskTriggerTime.Ticks <= 0)
            process.UpdateWorkstationsList();

        NotifyClientsOfTaskStatus(t, ETaskEventType.Created);

		// Only tasks that are in progress are queued at once; scheduled tasks wait for the
		// scheduler.
		if (t.Tense == ETaskTense.InProgress)
            RunTask(t.Id);

        return true;
    }

	public void CancelTask(TaskId tidToCancel)
	{
        m_tracer.Trace("In TaskProcessorBase::CancelTask() for task id: " + tidToCancel);

		m_tracer.Assert(tidToCancel != (TaskId)null, "Task to cancel can't be null");
		if (tidToCancel == (TaskId)null)
			return;

		TaskProcess process;
		if (RetrieveTaskProcess(tidToCancel, out process))
		{
			process.Cancel();

			// If the task wasn't already running, simulate finishing it
			if (!process.Running)
			{
				process.StartProcessing();
            }
        }
        else
        {
            m_tracer.Warning("In TaskProcessorBase::CancelTask() could not find task id: " + tidToCancel);
        }
	}

    /// <summary>
    /// Deletes task from internal list.
    /// </summary>
	/// <param name="tid">The task to remove.</param>
    ///
	public void DeleteTask(TaskId tid)
	{
		m_tracer.Assert(tid != (TaskId)null, "Task to delete can't be null");
		if (tid == (TaskId)null)
			return;

		m_tracer.Trace("In DeleteTask. taskId = " + tid);

		TaskProcess process;
		if (RetrieveTaskProcess(tid, out process))
		{
			// Only scheduled tasks have their scheduler event removed; the process is dropped from
			// the table before it is deleted.
			if (process.Tense == ETaskTense.Scheduled)
			{
				DeleteThisTask(tid);
			}

			RemoveTaskProcess(tid);
			process.Delete();
		}
	}

	public bool RenameTask(TaskId taskIdToRename, string newTaskName)
	{
		m_tracer.Assert(taskIdToRename != (TaskId)null, "Task to rename can't be null");
		if (taskIdToRename == (TaskId)null)
			return false;

		Tracer.Assert(newTaskName != null, "Task rename failed.  Received null for a new name.");
		if (newTaskName == null)
			return false;

		// Cache the task we are looking for
		TaskProcess process = null;
		bool result;
		if (RetrieveTaskProcess(taskIdToRename, out process))
		{
			result = process.Rename(newTaskName);
		}
		else
		{
            m_tracer.Assert(false, "Task " + taskIdToRename + " not found; rename operation not successful.");
			result = false;
		}

		return result;
	}
	public virtual IEnumerable<TaskStatus> GetTaskStatus()
	{
        List<TaskProcess> cache = GetTaskProcessList();
        // The query is lazy; each status is looked up again when enumerated and is null for tasks
        // deleted in the meantime.
        IEnumerable<TaskStatus> result =
            from taskProcess in cache
            orderby taskProcess.Task.TaskProcessStartTime descending
            select GetTaskStatus(taskProcess.Task.Id);
        
        return result;
    }

	public virtual IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation)
	{
        List<TaskProcess> cache = GetTaskProcessList();
        IEnumerable<TaskStatus> result = from taskProcess in cache
                                         where taskProcess.Task.Workstations.ContainsWorkstation(workstation)
                                         orderby taskProcess.Task.TaskProcessStartTime descending
                                         select GetTaskStatus(taskProcess.Task.Id);
        
        return result;
    }

	public virtual IEnumerable<TaskStatus> GetTaskStatus(ActionId action)
	{
        List<TaskProcess> cache = GetTaskProcessList();
        IEnumerable<TaskStatus> result = from taskProcess in cache
                                         where taskProcess.Task.Configuration.ActionId.Equals(action)
                                         orderby taskProcess.Task.TaskProcessStartTime descending
                                         select GetTaskStatus(taskProcess.Task.Id);
        
        return result;
    }

	public virtual TaskStatus GetTaskStatus(TaskId tid)
	{
		TaskStatus result = null;

        TaskProcess process;
        if (RetrieveTaskProcess(tid, out process))
        {
			result = process.GetTaskStatusClone();
			
			if (process.Task.IsScheduled)
			{
				if (result.Schedule is WindowsSchedulerTaskSchedule)
				{
					// If this is a scheduled task we need to ask the scheduler for the next run-time
					if (process.Task.Tense == ETaskTense.Scheduled)
					{
						(result.Schedule as WindowsSchedulerTaskSchedule).NextRunTime = GetScheduledTaskNextRunTime(process.Task);
					}
				}
				else
				{
					m_tracer.Error("Invalid schedule type for task: " + tid);
				}
			}
			result.ProcessStatus = GetTaskProcessStatus(tid);
		}
        else
        {
            m_tracer.Trace("in GetTaskStatus(): status not found for tid: " + tid);
        }

        return result;
	}
	
	public TaskWorkstations GetTaskWorkstationsStatus(TaskId tid)
	{
		TaskWorkstations result = null;
		
		TaskProcess process;
		if (RetrieveTaskProcess(tid, out process))
		{
			result = process.Task.Workstations;
		}
        else
        {
            m_tracer.Trace("In GetTaskWorkstationsStatus(): cannot retrieve workstations for task, no task found with id: " + tid);
		}

		return result;
	}


    /// <summary>
    /// Gets the tasks associated with given group.
    /// </summary>
    /// <param name="groupId"> The id of the group to get associated with a task status</param>
    public List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId)
    {
        List<TaskStatus> result = new List<TaskStatus>();

        lock (m_taskSync)
        {
            foreach (TaskProcess process in m_taskProcess.Values)
            {
                if (groupId.Equals(process.Task.Workstations.GroupId))
                {
                    result.Add(GetTaskStatus(process.Task.Id));
                }
            }
        }

        return result;
    }
	
	public IEnumerable<TaskActionLogEntry> GetTaskActivityLog(TaskId task, WorkstationId workstation)
	{
		List<TaskActionLogEntry> result = new List<TaskActionLogEntry>();
		
		return result;
	}

    /// <summary>
    /// Method to add a list of workstations to a task. Will throw if arguments are null.
    /// </summary>
    /// <param name="taskId"></param>
    /// <param name="newWksInfoList"></param>
    public void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList)
    {
        if (null == newWksInfoList)
        {
            string err = "In TaskProcessor.AddWorkstationsToTask(): newWksInfoList cannot be null.";
            throw new ArgumentNullException(err);
        }

        if (taskId == (TaskId)null)
        {
            string err = "In TaskProcessor.AddWorkstationsToTask(): taskId cannot be null.";
            throw new ArgumentNullException(err);
        }

        if (0 == newWksInfoList.Count)
            return;

        // GetTask returns null for an unknown id, and the call below then throws.
        Task task = GetTask(taskId);

        task.addWorkstations(newWksInfoList);
        NotifyClientsOfTaskStatus(task, ETaskEventType.Statistics);
    }

    /// <summary>
    /// Method to remove a list of workstations from a task. Will throw if arguments are null.
    /// </summary>
    /// <param name="taskId"></param>
    /// <param name="removeWksInfoList"></param>
    public void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList)
    {
        if (null == removeWksInfoList)
        {
            string err = "In TaskProcessor.removeWorkstationsFromTask(): removeWksInfoList cannot be null.";
            throw new ArgumentNullException(err);
        }

        if (taskId == (TaskId)null)
        {
            string err = "In TaskProcessor.removeWorkstationsFromTask(): taskId cannot be null.";
            throw new ArgumentNullException(err);
        }

        if (0 == removeWksInfoList.Count)
            return;

        Task task = GetTask(taskId);

        task.RemoveWorkstation(removeWksInfoList);

        NotifyClientsOfTaskStatus(task, ETaskEventType.Statistics);
    }

	// Events

    public void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber)
    {
        m_taskEventManager.AddSubscription(taskId, eventType, subscriber);
    }

	public void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber)
    {
        m_taskEventManager.RemoveSubscription(taskId, subscriber);
    }

	public string GetUniqueTaskName(string suggestedName)
	{
		// If we find duplicated names, we add a number
		string initialName = suggestedName;
		string testName = initialName;

        // Characters not valid in Windows file names are removed first. Duplicates then get a
        // counter: with "Scan" and "Scan 1" taken, the name becomes "Scan 2".
        testName = testName.Replace(":", "");
        testName = testName.Replace("\\", "");
        testName = testName.Replace("/", "");
        testName = testName.Replace("*", "");
        testName = testName.Replace("?", "");
        testName = testName.Replace("\"", "");
        testName = testName.Replace("<", "");
        testName = testName.Replace(">", "");
        testName = testName.Replace("|", "");
        
        initialName = testName;
        bool unique;
        int i = 0;
		do
		{
			unique = true;
			// The lock is released between passes, so a task added meanwhile can still produce a
			// duplicate name.
			lock (m_taskSync)
			{
                foreach (TaskProcess task in m_taskProcess.Values)
                {
                    // If name is unique, we break - else another name is tried until we have a unique name
                    if (task.Name == testName)
                    {
                        i++;
                        testName = String.Format("{0} {1}", initialName, i);
                        unique = false;
                        break;
                    }
                }
			}
			
		} while (!unique);
		
		return testName;
	}
	
    public List<TaskId> GetCurrentTasks()
    {
        List<TaskId> taskIdList = new List<TaskId>();
        lock (m_taskSync)
        {
            // lower importance of scheduled tasks below InProgress, Completed
            foreach (TaskId taskId in m_taskProcess.Where(item => item.Value.Tense == ETaskTense.Scheduled).Select(item => item.Key))
            {
                taskIdList.Add(taskId);
            }

            foreach (TaskId taskId in m_taskProcess.Where(item => item.Value.Tense == ETaskTense.InProgress).Select(item => item.Key))
            {
                taskIdList.Add(taskId);
            }

            foreach (TaskId taskId in m_taskProcess.Where(item => item.Value.Tense == ETaskTense.Completed).OrderByDescending(item => item.Value.Task.TaskProcessFinishTime).Select(item => item.Key))
            {
                taskIdList.Add(taskId);
            }
        }
        return taskIdList;
    }

    #endregion ITaskProcessor Members

    public TaskProcessorBase(ICoreServer coreServer, LoadinManagerServer loadinManager)
	{
		m_tracer = new Obvilix.Console.Common.Tracing("CoreServer", "TaskProcessor");
		m_tracer.Trace("in TaskProcessorService() ctor");

        ThreadManager = new TaskProcessThreadManager();
	
		TaskColumnManager = new TaskColumnManager(coreServer);
		ProcessingTasks = false;
		
		m_workstationTasks = new Dictionary<WorkstationId, Queue<TaskProcess>>();
		
        PersistDataEventMask = ETaskEventType.Created | ETaskEventType.WorkstationCompleted | ETaskEventType.WorkstationRanOffline | ETaskEventType.ModifiedSettings;
        LastPersisted = DateTime.Now;
		PersistingData = false;
		
		const ETaskEventType eventsToCoalesce = ETaskEventType.Created | ETaskEventType.WorkstationCompleted | ETaskEventType.WorkstationRanOffline;
		TimeSpan updatePeriod = ServerConfig.Instance.TaskProcessor.TaskStatusUpdatePeriod;

		m_taskEventManager = new DelayedTaskEventObserver(updatePeriod, m_tracer, eventsToCoalesce);
		
		// Initialize Networking
		CommunicationProviderState providerState = new CommunicationProviderState(coreServer);
		TaskCommunicationProvider commProvider = new TaskCommunicationProvider(providerState);
		m_netComm = commProvider;

		m_ActionProcessors = new Dictionary<string, ActionProcessor>();
		m_activeTaskCount = 0;
		m_linkedTasks = new Dictionary<TaskId, Task>();

		TaskLockManager = new RemoteLockManager<TaskId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);

		// Calendar and scheduler init
		CoreScheduler = new Scheduler.Scheduler(m_tracer);
		CoreScheduler.OnFireEvent += new DelegateFireEvent(Scheduler_EventFired);
		m_SchedulerFactory = CoreScheduler.GetSchedulerFactory();

		// Initialize taskprocessor and task factories
		Initialize(coreServer, loadinManager);
	}

	/// <summary>
	/// Retrieves a task from the task list.
	/// <param name="tid">ID of the task to retrieve.</param>
	/// </summary>
	public Task GetTask(TaskId tid)
	{
        TaskProcess result;
        if (RetrieveTaskProcess(tid, out result))
        {
            return result.Task;
        }

        return null;
	}
	
	/// <summary>
	/// Set an action behaviour for a specific action - defines whether an action is active for new tasks or not.
	/// </summary>
	/// <param name="action"> The action identifier for the action to set behaviour for. </param>
	/// <param name="behaviour"> The new behaviour.</param>
	public bool SetActionBehaviour(ActionId action, ActionBehaviour behaviour)
	{
        // Only actions that already have a behaviour entry can be set; no new entries are added
        // here.
        if (ProductActionBehaviours.ActionBehaviour.ContainsKey(action))
        {
            m_tracer.Trace("Setting action behaviour for " + action);
            ProductActionBehaviours.ActionBehaviour[action] = behaviour;
            return true;
        }
        m_tracer.Error("Can not set action behaviour for " + action + " because the loadin that defines the action has not provided a default behaviour.");
        return false;
	}

	public void EnqueueTask(Task t)
	{
		Enqueue(t);
	}
	
	/// <summary>
	/// Updates a task.
	/// Will fail if the task is currently running or if the lock is invalid
	/// </summary>
	/// <param name="key">Lock ID for this task.</param>
    /// <param name="task">Task to update.</param>
	public bool UpdateTask(LockId key, Task task)
	{
		if (!TaskLockManager.IsLocked(key, task.Id))
		{
			m_tracer.Error(String.Format("Cannot update task {0} with lock {1}", task.Id, key));
			return false;
		}
		
		TaskProcess process;
		if (!RetrieveTaskProcess(task.Id, out process))
		{
			m_tracer.Error("Cannot find task to update, task id: " + task.Id);
			return false;
		}
		
		// Don't allow a task to be updated while it is running
		if (m_currentTasksList.Contains(task.Id) || process.Running)
		{
			m_tracer.Error("Invalid attempt to update a task: the task with id:" + task.Id + " is already running!");
			return false;
		}
		
        // Remove the last scheduled event and the scheduled event definition
        if (task.Tense == ETaskTense.Scheduled)
        {
            if (!task.IsScheduled)
            {
                m_tracer.Error("Error in task schedule: schedule is either empty or invalid during edit for task with id:" + task.Id);
                return false;
            }

            // The old event must be removed first, because ConfigureScheduledTaskLauncher returns
            // early when an event already exists for the id.
            RemoveTaskEventFromScheduler(task.Id);
            ConfigureScheduledTaskLauncher(task, task.Configuration.ActionId.ProductId, task.Schedule[0]);
            UpdateScheduleOfRelatedTasksAndNotifyClients(task);
        }
        
        // The new TaskProcess replaces the old one, so any runtime state held by the old process
        // is dropped.
        TaskProcess newProcess = new TaskProcess(task, this, TaskColumnManager);
		AddOrUpdateTaskProcess(task.Id, newProcess);
		
		// process still refers to the replaced instance, so this compares the old name with the
		// new one.
		if (process.Name != task.Name)
			RenameTask(task.Id, task.Name);

		return true;
	}

    /// <summary>
    /// Pauses task processing. Any tasks in progress are completed and no more tasks are run.
    /// </summary>
    public void Shutdown()
    {
        m_tracer.Trace("In TaskProcessor.Shutdown(), m_bHaveShutdown is: " + m_bHaveShutdown);

        if (!m_bHaveShutdown)
        {
            m_bHaveShutdown = true;

            // Order matters: task processing stops before the thread pool shuts down, and the
            // tasks are saved last so that their final state is captured.
            m_netComm.Dispose();

            ProductActionBehaviours.ToFile();
	
			TaskLockManager.Dispose();
			StopProcessingTasks();

			// Attempt to cleanly shutdown the thread pool.
            // This will end up delegating to console callbacks that are no longer necessary after the above call, 
            // and will hang the thread pool if we don't shut it down early
            ThreadManager.Shutdown();
			
            // Shutdown the scheduler
            CoreScheduler.Dispose();

			SaveTasks();
		}
	}
	
	public Dictionary<TaskId, Task> GetAllTasksExcludingActive()
	{
		lock (m_taskSync)
		{
			// Convert data from the "task process" to a list of tasks
			var result = m_taskProcess
				.Where(ps => ps.Value.Tense != ETaskTense.InProgress)
				.ToDictionary(kv => kv.Key, kv => kv.Value.Task);

			return result;
		}
	}
	#region Restore Tasks from Database

	private List<string> GetInstalledProducts()
	{
		List<string> loadIns = new List<string>();

		List<LoadinDescription> loadinList = LoadinManager.GetInstalledLoadins();

		if ((null != loadinList) && loadinList.Any())
		{
			loadIns = loadinList.Select(loadin => "'" + loadin.ProductId + "'").ToList();
		}
		return loadIns;
	}

	private void RestoreDBTasks()
	{
		DatabaseStorage DbStorage = new DatabaseStorage();

		string productIdCSV = String.Empty;
		var productList = this.GetInstalledProducts();
		if (null != productList && productList.Any())
		{
			productIdCSV = String.Join(",", productList.ToArray());
		}

		//If an non-installed product is passed, then no tasks will be returned.
		DbStorage.DeleteOldDBTasks(productIdCSV);

		// Deleting RemoteLaunch tasks from Database
		DbStorage.DeleteRemoteLaunchTasks(this.Core);
		
		List<DBTask> dbTasks = DbStorage.GetDBTasks();
		
		bool isTaskDeletable = false;
		if (null != dbTasks && dbTasks.Count > 0)
		{
			List<Task> legacyTaskList = new List<Task>();

			// Convert DB Tasks to Actual ones
			foreach (DBTask dbTask in dbTasks)
			{
				Task task = dbTask.ConvertToLegacyTask(this);

				// If the task is accepted, then only add it.
				if (task != null)
				{ 
					legacyTaskList.Add(task);
				}
				
			}

			if (legacyTaskList.Count > 0)
			{
				// Load the tasks
				RestoreLegacyTasks(legacyTaskList);
					
				m_tracer.Trace(string.Format("In TaskProcessorBase.RestoreDBTasks(), restored {0} database tasks.", legacyTaskList.Count));

				// Save the tasks
				isTaskDeletable = SaveTasks();
			}
		}
		
		// Delete tasks from database, once tasks have been saved to disk
		if (isTaskDeletable)
		{
			DbStorage.DeleteAllTasksFromDB();
		}
	}
	
	private void RestoreLegacyTasks(List<Task> legacyTaskList)
    {
        m_tracer.Assert(null != legacyTaskList);

        // Tasks can originate from three sources, legacy tasks from databases, tasks from disk or returning from a migration.
        // All tasks will Add appropriate TaskProcess entries and load tasks as inactive.
        // Tasks that were in progress (below completed bucket) will be added to the current tasks list.
        List<Task> restoredInProgressTasks;

        // m_currentTasksList is held while restored tasks are queued, so RunTasks sees them all at
        // once in start-time order.
        lock (m_currentTasksList)
        {
            restoredInProgressTasks = new List<Task>();
            foreach (Task task in legacyTaskList)
            {
                TaskProcess process = new TaskProcess(task, this, TaskColumnManager);
                AddOrUpdateTaskProcess(task.Id, process);

                // Add tasks that were in progress to the task queue
                if (process.Tense == ETaskTense.InProgress)
                    restoredInProgressTasks.Add(task);
            }

            // Ordering by start time makes tasks that were running earliest resume first when
            // MaxThreads limits how many can start.
            var orderedTasks = restoredInProgressTasks.OrderBy(t => t.TaskProcessStartTime);
            foreach (Task notActiveTask in orderedTasks)
                RunTask(notActiveTask.Id);
        }
    }
	

	#endregion
	/// <summary>
	/// Starts task processing - restoring and running tasks.
	/// </summary>
	public void StartProcessingTasks()
	{
		// Initialize loadins
		InitializeProductActionHandlers();

		// Restore the tasks saved to disk; the database's legacy tasks are added to them below
		RestoreTasks();

		// Restore tasks from Database
		RestoreDBTasks();

		// Create helper for listening to notifications
		DataStore = Core.CreateDataStoreAccessHelper(true);

        // Subscribe for changes
		DataStore.SubscribeToLksNotifications(new DataStoreAccessHelper.DBChanged(HandleWorkstationIdChange), EnterpiseNotification.Table);

		m_tracer.Trace("Starting present tasks");
		ProcessingTasks = true;
		
		RunTasks();
		
		m_tracer.Trace("Finished starting present tasks");
	}
	
	/// <summary>
	/// Paces the task processor into an idle state - does not process tasks.
	/// </summary>
	public void StopProcessingTasks()
	{
		if (DataStore != null)
		{
			DataStore.UnsubscribeFromNotifications(new DataStoreAccessHelper.DBChanged(HandleWorkstationIdChange));
			DataStore.Dispose();
		}
		
		m_tracer.Trace("Starting present tasks");
		ProcessingTasks = false;

        // Wait for running tasks to complete
        List<TaskProcess> tasksToWaitFor = new List<TaskProcess>();
        lock (m_taskSync)
		{
            foreach (TaskProcess ps in m_taskProcess.Values)
            {
                if (ps.Tense == ETaskTense.InProgress)
                {
                    tasksToWaitFor.Add(ps);
                    ps.Pause();
                }
            }
		}
		
		m_tracer.Trace("Waiting for tasks to complete...");
		DateTime start = DateTime.Now;
		
		// Waits at most 20 x 500 ms = 10 s for paused tasks to stop; tasks still running after
		// that are left as they are.
		for (int i = 0; i < 20 && tasksToWaitFor.Any(task => task.Running); i++)
		{
			Thread.Sleep(500);
		}
		
		m_tracer.Trace(String.Format("Waited {0} for active tasks to complete", (DateTime.Now - start)));

        lock (WorkstationSynchronizationQueues)
		{
			WorkstationSynchronizationQueues.Clear();
		}

		// Clear plugin stuff
		m_ProductActionHandlers.Clear();
		m_ActionProcessors.Clear();
		
		m_tracer.Trace("Finished starting present tasks");
	}
	

	// Initialization
	private void Initialize(ICoreBase console, LoadinManagerServer loadinManager)
	{
		this.Core = console;
		LoadinManager = loadinManager;
		SpecialInitialize();

		// At a minimum, create a new "real task" for creating new tasks.
		RealTaskFactory = new TaskFactoryBase();
		RealTaskFactory.SetImprovedGetCurrentUser(new TaskFactoryBase.ImprovedGetCurrentUserDelegate(GetCurrentUserName));
		RealTaskFactory.SetTaskActionBehaviourGetter(new TaskFactoryBase.GetActionBehaviourDelegate(GetActionBehaviour));
		RealTaskFactory.SetDataStoreAccessCreator(new TaskFactoryBase.GetDataStoreAccessDelegate(console.CreateDataStoreAccessHelper));

		ProductActionBehaviours = new ProductActionBehaviourCollection();
		ProductActionBehaviours.FromFile(LoadinManager.Loadins);
		ProductActionBehaviours.UpdateWolParallelWorkstations(ServerConfig.Instance.TaskProcessor.MaxSimultWakeupTaskThreads);

		InitializeProductActionHandlers();
	}
	
	// Creates a list of product/action handlers based on what loadins are installed.
	private void InitializeProductActionHandlers()
	{
		if (this.m_ProductActionHandlers == null)
			this.m_ProductActionHandlers = new Dictionary<ProductId, IActionHandler>();

		// Handlers are created only when the table is empty; StopProcessingTasks clears it, so
		// StartProcessingTasks rebuilds them.
		if (this.m_ProductActionHandlers.Count == 0)
		{
			foreach (Loadin loadin in LoadinManager.Loadins)
			{
				IActionHandler actionHandler = LoadinManager.GetActionHandler(loadin);
				m_ProductActionHandlers[loadin.ProductInfo.ProductId] = actionHandler;
				
			    actionHandler.Initialize(ConsoleResourceMgr.CurrCulture, m_netComm);
			}
		}
	}


	// "User" could be a loadin or it could be a real user.
	// if in a service, we can get a logged in user - from the membership manager:
	// Console > ConsoleServer > TaskProcessor > TaskProcessorBase.cs
	// if not in a service, we are using loadins as user - from the loadin manager		   
	private User GetCurrentUserName(ActionId action)
	{
		// Without a WCF operation context the call is taken to come from a loadin, and that loadin
		// becomes the owner; otherwise the logged-in service user does.
		if (OperationContext.Current == null)
		{
			Loadin loadin = LoadinManager.FindLoadin(action.ProductId);
			if (loadin == null)
			{
				throw new InvalidOperationException("Cannot GetCurrentUser for " + action + " because the product " + action.ProductId + " does not exist");
			}

			return new LoadinUser(loadin.ProductInfo);
		}
		else
		{
			MembershipManager membershipManager = new MembershipManager();
			string name = membershipManager.GetLoggedInServiceUserName();
			return new User(name);
		}
	}
	
	// Gets the behaviour for a specific action
	private ActionBehaviour GetActionBehaviour(ActionId action, ETaskTense tense)
	{
		// Search through behaviors that have been stored for this action
		ActionBehaviour result;
		ActionBehaviour behaviour;
		if (ProductActionBehaviours.ActionBehaviour.TryGetValue(action, out behaviour))
		{
			// A copy is returned so that callers cannot change the stored behaviour.
			result = new ActionBehaviour(behaviour);
		}
		else
		{
			result = new ActionBehaviour();
			result.EnableCustomActionBehaviour = false;
		}
		
		return result;
	}

    #region See Fest Task Scheduling


	private DateTime GetScheduledTaskNextRunTime(Task task)
	{
		Task fixedTask = null;
		if (task.Tense != ETaskTense.Scheduled)
		{
			try
			{
				// Single throws when zero or several scheduled tasks share the name; the empty
				// catch then leaves fixedTask null so the task itself is used below.
				KeyValuePair<TaskId, TaskProcess> item = m_taskProcess.Single(t => t.Value.Task.Tense == ETaskTense.Scheduled && t.Value.Task.Name == task.Name);
				fixedTask = item.Value.Task;
			}
			catch
			{ }
		}
		if (fixedTask == null)
			fixedTask = task;

		// fixedTask was just set to task, so this branch is reached only when task itself is null,
		// and then task.Id below would throw first.
		if (fixedTask == null)
		{
			m_tracer.Error("GetScheduledTaskNextRunTime: there is no task with id: " + task.Id);
			return DateTime.MinValue;
		}
		
		// Task Event Definition.
		EventDefinition eventDefinition = CoreScheduler.GetEventDefinition(fixedTask.Id);
		
		if (eventDefinition == null)
		{
			string sMsgError = "In TaskProcessor.GetScheduledTaskNextRunTime(): There is no event associated to the task ID (taskID = " + task.Id + " )";
			m_tracer.Trace(sMsgError);
			return DateTime.MinValue;
		}

		return eventDefinition.TriggerInfo.NextRunTime;
	}
    #endregion

	private bool SaveTasks()
	{
		PersistentStore store = new PersistentStore();
		bool bSavedSuccessfully = false;
		// Retries every 250 ms until 25000 ms would be reached: attempts at 0, 250 ... 24750 ms,
		// which gives 100 attempts and about 24.75 s of sleep at most.
		int finalTimeToWait = 25000;
		int timeToWaitBetweenAttempts = 250;
		int totalTimeWaited = 0;
		int attemptNumber = 1;
		
		while (true)
		{
            bSavedSuccessfully = store.SaveTasksToDisk(LoadinManager.Loadins, this.GetAllTasks());
            m_tracer.Trace("In TaskProcessorBase.SaveTasks(), attempt: " + attemptNumber + ", bSavedSuccessfully: " + bSavedSuccessfully);
			// Breaks before sleeping when the next wait would hit the limit, so the last attempt
			// is not followed by a useless sleep.
			if (bSavedSuccessfully || totalTimeWaited + timeToWaitBetweenAttempts >= finalTimeToWait)
				break;

			Thread.Sleep(timeToWaitBetweenAttempts);
			totalTimeWaited += timeToWaitBetweenAttempts;
			++attemptNumber;
		}

		return bSavedSuccessfully;
	}


	/// <summary>
	/// Gets a memebrwise copy of all the tasks.
	/// </summary>
	/// <returns></returns>
	private Dictionary<TaskId, Task> GetAllTasks()
	{
		lock (m_taskSync)
		{
			// Convert data from the "task process" to a list of tasks
			var result = m_taskProcess
				.Select(ps => ps)
				.ToDictionary(kv => kv.Key, kv => kv.Value.Task);

			return result;
		}
	}

	
	/// <summary>
	/// Persists data - but does not harm calling thread with multiple calls.
	/// </summary>
	private void PersistData()
	{
		// PersistingData is a plain flag with no lock, so two threads can both pass this check;
		// the guard only thins out concurrent saves.
		if (PersistingData)
			return;

        PersistingData = true;

        ThreadPool.QueueUserWorkItem(ignored =>
                                         {
                                             try
                                             {
                                                 Tracer.Trace("Saving task data, last saved at: " + LastPersisted);

                                                 // Can happen occasionally when computers have wildly misadjusted time.
                                                 TimeSpan timeToWait = (LastPersisted + ServerConfig.Instance.TaskProcessor.PersistenceInterval) - DateTime.Now;
                                                 if (timeToWait.Ticks > 0)
                                                 {
                                                     Tracer.Trace("Saving task data too soon, waiting " + timeToWait + " before writing to disk");
                                                     // Writes are spaced at least PersistenceInterval
                                                     // apart. For example, with a 30 second interval and
                                                     // a save 10 seconds ago, this sleeps about 20
                                                     // seconds.
                                                     Thread.Sleep(timeToWait);
                                                 }
                                                 Tracer.Trace("Saving data now");
                                                 SaveTasks();
                                                 LastPersisted = DateTime.Now;
                                             }
                                             catch (Exception ex)
                                             {
                                                 m_tracer.Error("Unhandled exception while saving task data.", ex);
                                             }
                                             finally
                                             {
                                                 // Cleared in finally so a failed save does not block
                                                 // every later save.
                                                 PersistingData = false;
                                             }
                                         });
    }

	protected void RestoreTasks()
	{
		PersistentStore store = new PersistentStore();
		var loadedTasks = store.LoadTasksFromDisk();
		var listLoadinOwned = store.LoadinOwnedTasks;

		m_tracer.Assert(null != loadedTasks);

		lock (m_currentTasksList)
		{
			// The task table is emptied before loading, so the disk contents replace every task in
			// memory.
			lock (m_taskSync)
            {
                m_taskProcess.Clear();
            }

			// Tasks can originate from three sources, legacy tasks from databases, tasks from disk or returning from a migration.
			// All tasks will Add appropriate TaskProcess entries and load tasks as inactive.
			// Tasks that were in progress (below completed bucket) will be added to the current tasks list.
			List<Task> restoredInProgressTasks = new List<Task>();

			foreach (var loadedTask in loadedTasks)
			{
				TaskProcess process = new TaskProcess(loadedTask.Value, this, TaskColumnManager);
				AddOrUpdateTaskProcess(loadedTask.Key, process);

				// Add the queue for any tasks that were in progress, to the task queue if applicable
				if (process.Tense == ETaskTense.InProgress)
					restoredInProgressTasks.Add(loadedTask.Value);
                else if (process.Tense == ETaskTense.Scheduled && process.Task.IsScheduled)
                {
                    // Scheduled tasks must be registered with the scheduler again after a restart,
                    // or they would never fire.
                    ConfigureScheduledTaskLauncher(process.Task, process.Task.Configuration.ActionId.ProductId, process.Task.Schedule[0]);
                }

				// Re-associate the Product tasks
				if (listLoadinOwned.Contains(loadedTask.Key))
				{
					ProductId productId =  process.Task.Configuration.ActionId.ProductId;
					Loadin loadin = LoadinManager.FindLoadin(productId);
					// FindLoadin returns null when the owning product is no longer installed;
					// the owner is then left as loaded.
					if (loadin != null)
						loadedTask.Value.Owner = new LoadinUser(loadin.ProductInfo);
				} 
			}
			
			var orderedTasksList = restoredInProgressTasks.OrderBy(t => t.TaskProcessStartTime);
			foreach (Task notActiveTask in orderedTasksList)
				RunTask(notActiveTask.Id);
		}
	}
	
	// Tries to fire a scheduled task.
	// isFirstAttempt - true if this is the first attempt at running this task
	protected bool FireScheduledTask(TaskId tid, DateTime triggerTime, bool bIsFirstAttempt=true)
	{
        bool result = true;

        m_tracer.Trace("Entered FireScheduledTask()");

        // First, find the task
        bool foundTask = false;
        TaskProcess process = null;

        TaskProcess tempProcess;
        if (RetrieveTaskProcess(tid, out tempProcess))
        {
            if (tempProcess.Tense != ETaskTense.Scheduled)
            {
                result = false;
            }
            else
            {
                m_tracer.Trace("In FireScheduledTask(), about to run task:" + tid);
                process = tempProcess;
                foundTask = true;
            }
        }
        else
        {
            if (bIsFirstAttempt)
                m_tracer.Warning("Unable to find and launch scheduled task with id: " + tid);

            result = false;
        }

        if (foundTask)
        {
            // Clone the original task and fire it
            Task task = process.Fire(triggerTime);

            if (null == task)
                result = false;
            else
            {
                // While a console holds a lock on the scheduled task, the fired copy is parked in
                // m_linkedTasks and started by Unlock. A second fire for the same tid before that
                // unlock replaces the parked copy.
                lock (m_linkedTasks)
                {
                    if (TaskLockManager.IsAnyPartLocked(process.Task.Id))
                    {
                        // If the task is locked, we cache the new ("linked") task and pick it
                        // up at the next unlock
                        m_linkedTasks[tid] = task;
                    }
                    else
                    {
                        process.UnlockAndFire(task);
                    }
                }
            }
        }

        return result;
	}

	/// <summary>
	/// This method sets up the scheduling mechanism for a Scheduled task, so that it can fire off with schedule.
	/// </summary>
	private void ConfigureScheduledTaskLauncher(Task task, ProductId taskOwner, Trigger trigger)
	{
		if (m_SchedulerFactory != null && CoreScheduler != null)
		{
			EventDefinition eventDef = null;
			// An existing event definition for the task id means the task is already registered,
			// so the schedule is left as it stands; UpdateTask removes the event first so that a
			// new trigger takes effect.
			if ((eventDef = CoreScheduler.GetEventDefinition(task.Id)) != null)
			{
				return;
			}

			//create SDS trigger
			ScheduledTriggerInfo scheduledTriggerInfo = this.BuildScheduledTriggerInfo(trigger);
			Calendar calendarNormal = CoreScheduler.GetDefaultCalendar();
			eventDef = m_SchedulerFactory.CreateEvent(task.Name, calendarNormal, scheduledTriggerInfo, taskOwner.ToString(), task.Id);

			TimeSpan lateToGo = new TimeSpan(0, 0, 0);
			ActionDefinition actionDef = m_SchedulerFactory.CreateAction(task.Name, eventDef, lateToGo, string.Empty, RelativeTimeType.FromEventStart);
			eventDef.AddAction(actionDef);

			int conflicts = 0;
			CoreScheduler.ScheduleEvent(eventDef, ref conflicts, null);

            ComSchWrapper.TaskScheduler.ScheduledTasks thisMachine = new ComSchWrapper.TaskScheduler.ScheduledTasks();
            // Any Windows Task Scheduler entry with the same name is deleted so that the task is
            // launched only by CoreScheduler.
            ComSchWrapper.TaskScheduler.SchedulerTask traceTask = thisMachine.OpenTask(task.Name);
            if (traceTask != null)
            {
                bool success = thisMachine.DeleteTask(task.Name);
                if (!success)
                {
                    string error = string.Format("Failed to delete task {0} from Windows Task Scheduler.", task.Name);
                    m_tracer.Trace(error);
                }
            }

            if (conflicts > 0)
            {
                m_tracer.Trace("Conflicts found while scheduling task " + task.Name);
            }
		}
	}

    private void RemoveTaskEventFromScheduler(TaskId taskId)
    {
        EventDefinition eventDef = null;
        if ((eventDef = CoreScheduler.GetEventDefinition(taskId)) != null)
        {
            CoreScheduler.RemoveEvent(eventDef, eventDef.OwnerCalendar);
        }
    }

	private ScheduledTriggerInfo BuildScheduledTriggerInfo(Trigger trigger)
	{		
		ScheduledTriggerInfo taskSchedule = null;

		// Returns null for any other trigger type. For MonthlyTrigger only Days[0] is used, so
		// Days must not be empty.
		if (trigger is OneTimeTrigger)
		{
			// This seems odd, as fire time is the same as begin, but it is just the way SDS is set up -
			// can only set begin..., don't know why, but must do this else the schedule is invalid.
			OneTimeTrigger oneTimeSchedule = trigger as OneTimeTrigger;
			taskSchedule = new FixedTimeTriggerInfo(oneTimeSchedule.FireTime, null, 0);
		}
		else if (trigger is DailyTrigger)
		{
			DailyTrigger dailySchedule = trigger as DailyTrigger;
			taskSchedule = new DailyTriggerInfo((int)dailySchedule.DaysInterval, dailySchedule.FireTime, null, 0);
		}
		else if (trigger is WeeklyTrigger)
		{
			WeeklyTrigger weeklySchedule = trigger as WeeklyTrigger;
			taskSchedule = new WeeklyTriggerInfo(weeklySchedule.WeekDays,(int)weeklySchedule.WeeklyInterval, weeklySchedule.FireTime, null, 0);
		}
		else if (trigger is MonthlyTrigger)
		{
			MonthlyTrigger monthlySchedule = trigger as MonthlyTrigger;
			taskSchedule = new MonthlyTriggerInfo(monthlySchedule.Days[0], monthlySchedule.Months, monthlySchedule.FireTime, null, 0);
		}
		else if (trigger is MonthlyDayOfTheWeekTrigger)
		{
			MonthlyDayOfTheWeekTrigger monthlySchedule = trigger as MonthlyDayOfTheWeekTrigger;
			taskSchedule = new MonthlyTriggerInfo(monthlySchedule.WhichWeeks, monthlySchedule.WeekDays, monthlySchedule.Months, monthlySchedule.FireTime, null, 0);
		}

		return taskSchedule;
	}

	private bool Scheduler_EventFired(string productId, SchedulerEventArgs eventArgs)
	{
		FireScheduledTask(eventArgs.ActionDefinition.TaskId, eventArgs.ActionInstance.ExpectedFireTime);
		// The event is removed after firing when the scheduler allows it, which covers one-time
		// triggers.
		CoreScheduler.DeleteThisEventIfPossible(eventArgs.ActionInstance, eventArgs.ActionDefinition.OwnerEvent);

		return true;
	}
    #region RemoveTaskData

    public bool CanDeleteThisTask(TaskId taskId)
    {
        bool deletable = false;
        // True only when a scheduler exists and holds no event for the task.
        if (CoreScheduler != null)
        {
            EventDefinition eventDef = CoreScheduler.GetEventDefinition(taskId);
            if (eventDef == null)
            {
                deletable = true;
            }
        }
		return deletable;
	}

    private void DeleteThisTask(TaskId taskId)
	{
		if (CoreScheduler != null)
		{
			EventDefinition eventDef = CoreScheduler.GetEventDefinition(taskId);
			if (eventDef != null)
			{
				Calendar calendarShared = null;
				// A null calendar is passed here, whereas RemoveTaskEventFromScheduler passes the
				// event's own calendar.
				CoreScheduler.RemoveEvent(eventDef, calendarShared);
            }
        }
    }
	#endregion

    /// <summary>
    /// Updates schedule trigger of all the tasks with the updated trigger.
    /// </summary>
    /// <param name="task">The task with which trigger needs to be updated</param>
    private void UpdateScheduleOfRelatedTasksAndNotifyClients(Task task)
    {
        NotifyClientsOfTaskStatus(task, ETaskEventType.ModifiedSettings);
        List<Task> tasks = GetTaskProcessList().Where(t => (t.Task.Schedule != null) && (t.Task.Name == task.Name) && (!t.Task.Id.Equals(task.Id))).Select(t => t.Task).ToList();

        foreach (Task sameTaskNameList in tasks)
        {
            // Every other task with the same name gets the edited trigger, which keeps fired
            // copies in step with their scheduled original.
            sameTaskNameList.Schedule[0] = task.Schedule[0];
            NotifyClientsOfTaskStatus(sameTaskNameList, ETaskEventType.ModifiedSettings);
        }
    }

	// Takes a task off the queue (only the non-active tasks are run)
	// Performs all processing for that task, processing the next tasks once done.
    private void RunTasks()
	{
		if (!ProcessingTasks)
		{
			m_tracer.Trace("RunTasks() aborted because the task processor is not ready to process tasks");
			return;
		}

        List<TaskProcess> toStart = new List<TaskProcess>();
		
		TaskProcessorConfig cfg = ServerConfig.Instance.TaskProcessor;
		lock (m_currentTasksList)
		{
            foreach (TaskId taskId in m_currentTasksList)
            {
                // m_activeTaskCount counts tasks handed to StartProcessing, so once it reaches
                // MaxThreads no more are picked. The check is equality, so a count already above
                // MaxThreads does not stop the loop.
                if (m_activeTaskCount == cfg.MaxThreads)
                    break;

                TaskProcess process;
                if (RetrieveTaskProcess(taskId, out process))
                {
                    if (!process.Running && !m_startingTasks.Contains(taskId) && !TaskLockManager.IsAnyPartLocked(process.Task.Id))
                    {
                        toStart.Add(process);
                        m_startingTasks.Add(taskId);
                        m_activeTaskCount++;
                    }
                }
			}
		}

        // Tasks are started on a pool thread so that callers holding m_currentTasksList, such as
        // RunTask and HandleTaskProcessFinish, do not block on StartProcessing.
        ThreadPool.QueueUserWorkItem((state) =>
        {
            try
            {
                foreach (TaskProcess process in toStart)
                {
                    // A task may have started between selection and this point; skipping it keeps
                    // it from being started twice.
                    if (process.Running)
                        continue;
					
                    process.StartProcessing();
				}
            }
            catch (Exception ex)
            {
                m_tracer.Error("Unhandled exception starting tasks will try again later.", ex);
			}
            finally
            {
                lock (m_currentTasksList)
                {
                    foreach (TaskProcess process in toStart)
                        m_startingTasks.Remove(process.Task.Id);
                }
            }
		});

		m_tracer.Trace("TaskProcessor.RunTasks: " + m_activeTaskCount + " active tasks");
	}

	private ETaskProcessStatus GetTaskProcessStatus(TaskId taskId)
	{
        TaskProcess process;
        if (RetrieveTaskProcess(taskId, out process))
        {
			// Returns Pending if the task is not in the current list or not running
			if (!((m_currentTasksList.Contains(taskId)) && (process.Running)))
			{
				return ETaskProcessStatus.Pending;
			}
			
			// OKToReboot means every available workstation finished while some have not yet been
			// attempted.
			if (!(process.AllWorkstationsAttempted) && (process.CompletedAvailableWorkstations))
			{
				return ETaskProcessStatus.OKToReboot;
			}
			
			if (process.AllWorkstationsAttempted)
			{
				// Returns completed if all the workstations are attempted in a task.
				return ETaskProcessStatus.Completed;
			}
			
			return ETaskProcessStatus.InProgress;
		}

		return ETaskProcessStatus.None;
	}

	private Dictionary<WorkstationId, Queue<Task>> GetWorkstationTasks()
	{
        Dictionary<WorkstationId, Queue<Task>> workstationTasks = new Dictionary<WorkstationId, Queue<Task>>();
        lock (WorkstationSynchronizationQueues)
        {
            foreach (KeyValuePair<WorkstationId, Queue<TaskProcess>> entry in WorkstationSynchronizationQueues)
            {
                Queue<Task>taskList = new Queue<Task>();
                foreach (TaskProcess process in entry.Value)
                {
                    taskList.Enqueue(process.Task);
                }
				workstationTasks.Add(entry.Key, taskList);
			}
		}
		
		return workstationTasks;
	}

	private Queue<Task> GetTasksForWorkstation(WorkstationId workstation)
	{
        Queue<Task> result;
        lock (WorkstationSynchronizationQueues)
        {
            if (!WorkstationSynchronizationQueues.ContainsKey(workstation))
            {
                result = new Queue<Task>();
            }
            else
            {
                Queue<Task> taskList = new Queue<Task>();
                TaskProcess[] processes = m_workstationTasks[workstation].ToArray();
                foreach (TaskProcess process in processes)
                {
                    taskList.Enqueue(process.Task);
                }

                result = taskList;
            }
        }

        return result;
	}
	
	// Returns ActionInfo for an ActionId from it's ActionProvider.
	// The provider decides the significance of the ActionId extra parameter.
	// Typically, the provider is the source of the action anyway, so the behaviour would be to just return action info from the action provider for the action.
	// We can't call action provider directly since we don't have a reference to it's assembly.
	private ActionInfo GetActionInfo(TaskActionParams actionParams)
	{
		ActionInfo result = null;
		
        ActionId action = actionParams.ActionId;
		
        // Ask the loadin manager
        Loadin loadin = LoadinManager.FindLoadin(action.ProductId);
		
        if (loadin == null)
        {
            m_tracer.Error(string.Format("Cannot find loadin {0} for actionId {1}", action, action.ProductId));
		}
        else
		{
			result = loadin.GetActionInfo(action);
			PerformSpecialModifications(actionParams, result);
        }
        
		return result;
	}
	
	// Gets the action info, but also guarantees that changes to the task (like ActionInfo) are reflected in the task process.
	private void UpdateTaskConfigurationActionInfo(TaskProcess process)
	{
        UpgradeTaskConfiguration(process.Task);
        TaskActionParams configuration = process.Task.Configuration;

        ActionId id = configuration.ActionId;

        ActionInfo info = GetActionInfo(configuration);
        if (null == info)
        {
			m_tracer.Error("Failed to set TaskActionParams ActionInfo because I cannot find ActionInfo for action: " + id);
			return;
		}
		
		// The converted ActionInfo is written into the private field, presumably because it has no
		// public setter.
		this.ReflectionSetPrivateField<TaskActionParams>(configuration, "m_ActionInfo", info);
	}
	
	private void UpgradeTaskConfiguration(Task task)
	{
        try
        {
            IActionParametersConverter converter = task.Configuration as IActionParametersConverter;
            if (null == converter)
            {
                Tracer.Trace(string.Format("Conversion not supported for action parameters of type {0} for task {1}", task.Configuration.GetType(), task.Id));
                return;
            }

            Tracer.Trace(string.Format("Converting action parameters of type {0} for task {1}", task.Configuration.GetType(), task.Id));
            // The task name is kept across the conversion, because Convert returns a new
            // configuration that does not carry it over.
            string taskName = task.Configuration.TaskName; // The name passed at task delegation time is the task name, not the configuration name. It should never be empty.
            task.Configuration = (TaskActionParams)converter.Convert();
            task.Configuration.TaskName = taskName;
        }
        catch (Exception ex)
        {
            m_tracer.Trace("Unhandled exception while converting task data, conversion aborted", ex);
        }
    }
	
	private void ReflectionSetPrivateField<T>(T instance, string fieldName, object value)
	{
		Type type = typeof(T);
		// Only non-public instance fields declared on T itself are found; fields inherited from a
		// base type are not.
		BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;

		// Get the requested member
        FieldInfo filePathToRun = type.GetField(fieldName, flags);
		if (filePathToRun == null)
		{
			string msg = string.Format("Cannot set field {0} in {1}: the field does not exist!", fieldName, type);
			throw new InvalidOperationException(msg);
		}
		
		filePathToRun.SetValue(instance, value);
	}
	
    // Look at what was changed on the data store, and act accordingly
	private void HandleWorkstationIdChange(object sender, ChangeEventArgs args)
	{
        RecentSwitchesIdResult recentSwitches = DataStore.GetRecentSwitchesId();
        
        // We should be careful about modifying m_workstationTasks since ML can be working with it.
        // Instead, find the affected entry and replace it.
        lock (WorkstationSynchronizationQueues)
		{
			foreach (KeyValuePair<WorkstationId, List<WorkstationId>> switchLog in recentSwitches.Data)
			{
				foreach (WorkstationId id in switchLog.Value)
				{
					Queue<TaskProcess> entry;
                    // Each old id is tried in order; the first old id that owns a queue is mapped
                    // to the new id. The old key is kept, so both ids share the same queue.
                    if (WorkstationSynchronizationQueues.TryGetValue(id, out entry))
					{
						m_tracer.Trace(string.Format("Mapping task queue from old workstation id {0} to new workstation id {1}", id, switchLog.Key));
						WorkstationSynchronizationQueues[switchLog.Key] = entry;
						break;
					}
				}
			}
		}
	}

	// ********** Special handling for AE and DF
	// We need to handle AE and DF Protection disabling in a way that allows us to run the tasks with the older action handlers.
	// We can't encapsulate the special handling within the non-core modules so we need to do it here. Our options are fairly limited.
	// We are hard-coding the GUIDs for AE and DF, since everything else will be trying to halt those actions anyway.
	private ProductId m_AEProductId;
	private StatusItemId m_AEProtectionStatusItem;
	private ActionId m_AEDisableProtectionActionId;
	
	private VersionNumber m_SpecialAEHandlingCutoffVersion;	// Removed in DF7.0, but not in the protocol until DF7.5
	
	private ProductId m_DFProductId;						// Deep Freeze standard
	private StatusItemId m_DFFrozenStatusItem;				// Deep Freeze standard
	private ActionId m_DFThawWorkstationActionId;			// Deep Freeze standard
	
	private VersionNumber m_SpecialDFHandlingCutoffVersion;	// All version up to DF7.1.600, but not including the protocol change for DF7.2
	
	private ProductId m_WSProductId;
	private StatusItemId m_WSProtectionStatusItem;
	
	private VersionNumber m_SpecialWSHandlingCutoffVersion;	// All version up to wherever they removed this in WS7.6
	
	// Special initializer
	private void SpecialInitialize()
	{
		m_AEProductId = new ProductId("{064abc97-e328-46c6-aae1-55cd191408b0}");
		m_AEProtectionStatusItem = new StatusItemId(m_AEProductId, "Protection");
		m_AEDisableProtectionActionId = new ActionId(m_AEProductId, "DisableProtection");
		
		m_SpecialAEHandlingCutoffVersion = new VersionNumber(3, 6, 0, 0, 0);
		
		m_DFProductId = new ProductId("{24638aae-78e1-4e8f-97a2-e3d81a8768aa}");
		m_DFFrozenStatusItem = new StatusItemId(m_DFProductId, "DFStatus");
		m_DFThawWorkstationActionId = new ActionId(m_DFProductId, "RebootThawed");
		
		m_SpecialDFHandlingCutoffVersion = new VersionNumber(7, 2, 0, 0, 0);
		
		m_WSProductId = new ProductId("{77f82ee4-c4aa-4015-a452-d7fa667f5e40}");
		m_WSProtectionStatusItem = new StatusItemId(m_WSProductId, "Protection");
		
		m_SpecialWSHandlingCutoffVersion = new VersionNumber(7, 6, 0, 0, 0);
	}
	
	// Looks to see if a loadin older than the cutoff version is installed
	private bool IsOldLoadinInstalled(ProductId product, VersionNumber oldLoadinVersion)
	{
		// Find the loadin, fail if it doesn't exist
		LoadinInfo loadInfo = this.LoadinManager.FindLoadinInfo(product);
		if (loadInfo == null)
			return false;
		
		// Returns false when the product is absent, so the special handling applies only to
		// installed loadins older than the cutoff.
		return loadInfo.Version < oldLoadinVersion;
	}
	
	// Inserts custom logic between the TaskProcessor and the individual action handlers.
	// Insert custom logic here to cover issues with loadins that can't/won't respond to spec changes.
	private void PerformSpecialModifications(TaskActionParams actionParams, ActionInfo actionInfo)
	{
		// If there is no action info, this is an invalid action to perform
		if (actionInfo == null)
			return;
		
		// * Special Remote Launch handling
		// * If the launch type is a batch/VBScript/PowerShell file, we disable validation
		// * Otherwise we enable validation
		if (actionInfo.ActionId == CoreLoadinConstants.remoteLaunchActionId)
		{
			// Check for batch file
			bool useDefaultActionInfo = false;
            // The as cast gives null for other parameter types, and Get would then throw; remote
            // launch parameters are expected to be TaskActionData.
            TaskActionData actionParamsObject = actionParams as TaskActionData;

			// Look for a file type
			string filePath = actionParamsObject.Get<string>("fileToRun");
			if (!string.IsNullOrEmpty(filePath))
			{
				string extension = Path.GetExtension(filePath).ToLower();
				// ToLower uses the current culture; the extension test is an exact match against
				// lower-case .bat, .vbs and .ps1.
				useDefaultActionInfo = extension.Equals(".bat") || extension.Equals(".vbs") || extension.Equals(".ps1");    // Batch/VBScript or PowerShell Script
			}

			// If the path to run is a batch file, set the action info to disable validation
			if (useDefaultActionInfo)
			{
				// Clone the attributes, with the 'mask bit' for validation turned off
				ActionAttributes cloneAttributes = actionInfo.Attributes & ~(ActionAttributes.CanValidate);
				
				// Set the attribs back
				this.ReflectionSetPrivateField<ActionInfo>(actionInfo, "m_actionAttrs", cloneAttributes);
			}
			else
			{
				// Clone the attributes, with the 'mask bit' for validation turned on
				ActionAttributes cloneAttributes = actionInfo.Attributes | ActionAttributes.CanValidate;
				
				// Set the attribs back
				this.ReflectionSetPrivateField<ActionInfo>(actionInfo, "m_actionAttrs", cloneAttributes);
			}
		}
		
		// * * Special AE remove protection / DF thaw workstation handling for pre-v3.6.0230.6715 / DF7.1.6190 / DF7.2 loadins
		// We add the special "Disable Protection" attribute if the AE loadin is older than AE 3.6 or DF7.2
		// This will allow the administrator to disable protection with those loadins in place, however the action here will report failure against those machines.
		bool disableProtectionOn = false;
		disableProtectionOn |=	(this.IsOldLoadinInstalled(m_AEProductId, m_SpecialAEHandlingCutoffVersion) && actionInfo.ActionId == m_AEDisableProtectionActionId);
		disableProtectionOn |=	(this.IsOldLoadinInstalled(m_DFProductId, m_SpecialDFHandlingCutoffVersion) && actionInfo.ActionId == m_DFThawWorkstationActionId);

		if (disableProtectionOn)
		{
			// Clone the attributes, with the 'mask bit' for disabling protection turned on
			ActionAttributes cloneAttributes = actionInfo.Attributes;
			cloneAttributes |= ActionAttributes.DisableProtection;
			
			// Set the attribs back
			this.ReflectionSetPrivateField<ActionInfo>(actionInfo, "m_actionAttrs", cloneAttributes);
		}
	}
	
	// These special "action handlers" are called just before the loadin "okay to process"
	private bool SpecialAEOkToProcess(TaskActionParams actionParams, WorkstationId workstation, WorkstationStatus workstationStatus, out TaskActionResult actionResult)
	{
		bool result = true;		// Assume there is no issue
		actionResult = null;	// Set to null unless there is an issue.
		
		// Bail out if the loadin can handle this silly non-logic
		ActionInfo info = actionParams.ActionInfo;
		// A null ActionInfo counts as a match for both checks, so the protection checks below also
		// apply to such actions.
		bool isRemoteLaunch = info == null || ((info.Attributes & ActionAttributes.CanValidate) == ActionAttributes.CanValidate);
		bool isDFThawWorkstation = info == null || ((info.Attributes & ActionAttributes.ThawWorkstation) == ActionAttributes.ThawWorkstation);
		
		if (isRemoteLaunch || isDFThawWorkstation)
		{
			if (this.IsOldLoadinInstalled(m_AEProductId, m_SpecialAEHandlingCutoffVersion))
			{
				// Look for protection
				StatusItem protectionItem = workstationStatus[this.m_AEProtectionStatusItem];
				
				// If the protection item is enabled (valid and value 1100), then replace the result with a failure with reason
				bool protectionEnabled = protectionItem != null && !protectionItem.IsNull() && (int)protectionItem.Value == 1100;
				if (protectionEnabled)
				{
					actionResult = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.AEProtectionMustBeDisabled);
					result = false;		// Not OK to process
				}
			}
		}
		
		return result;
	}
	
	private bool SpecialDFOkToProcess(TaskActionParams actionParams, WorkstationId workstation, WorkstationStatus workstationStatus, out TaskActionResult actionResult)
	{
		bool result = true;		// Assume there is no issue
		actionResult = null;	// Set to null unless there is an issue.
		
		// Bail out if the loadin can handle this silly non-logic
		ActionInfo info = actionParams.ActionInfo;
		bool isRemoteLaunch = info == null || ((info.Attributes & ActionAttributes.CanValidate) == ActionAttributes.CanValidate);
		bool isDFThawWorkstation = info == null || ((info.Attributes & ActionAttributes.ThawWorkstation) == ActionAttributes.ThawWorkstation);
		
		if (isRemoteLaunch || isDFThawWorkstation)
		{
			if (this.IsOldLoadinInstalled(m_DFProductId, m_SpecialDFHandlingCutoffVersion))
			{
				// Look for protection
				StatusItem protectionItem = workstationStatus[this.m_DFFrozenStatusItem];
				
				// If the workstation is frozen (valid and lowest bit set), then replace the result with a failure with reason
				bool isFrozen = protectionItem != null && !protectionItem.IsNull() && (1L == ((long)protectionItem.Value & 1L));
				if (isFrozen)
				{
					actionResult = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.DFWorkstationMustBeThawed);
					result = false;		// Not OK to process
				}
			}
		}
		
		return result;
	}
	
	private bool SpecialWSOkToProcess(TaskActionParams actionParams, WorkstationId workstation, WorkstationStatus workstationStatus, out TaskActionResult actionResult)
	{
		bool result = true;		// Assume there is no issue
		actionResult = null;	// Set to null unless there is an issue.
		
		// Bail out if the loadin can handle this silly non-logic
		ActionInfo info = actionParams.ActionInfo;
		bool isRemoteLaunch = info == null || ((info.Attributes & ActionAttributes.CanValidate) == ActionAttributes.CanValidate);
		bool isDFThawWorkstation = info == null || ((info.Attributes & ActionAttributes.ThawWorkstation) == ActionAttributes.ThawWorkstation);
		
		if (isRemoteLaunch || isDFThawWorkstation)
		{
			if (this.IsOldLoadinInstalled(m_WSProductId, m_SpecialWSHandlingCutoffVersion))
			{
				// Look for protection
				StatusItem protectionItem = workstationStatus[this.m_WSProtectionStatusItem];
				
				// If the protection item is enabled (valid and value 1100), then replace the result with a failure with reason
				bool protectionEnabled = protectionItem != null && !protectionItem.IsNull() && (int)protectionItem.Value == 1100;
				if (protectionEnabled)
				{
					actionResult = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.WSProtectionMustBeDisabled);
					result = false;		// Not OK to process
				}
			}
		}
		
		return result;
	}

	#region Inner workings
	protected List<TaskProcess> GetTaskProcessList()
    {
        List<TaskProcess> result;
        lock (m_taskSync)
        {
            result = new List<TaskProcess>(m_taskProcess.Values);
        }

        return result;
    }

    protected void AddOrUpdateTaskProcess(TaskId taskId, TaskProcess process)
    {
        // ActionInfo is refreshed before the process is stored, so readers never see a stored
        // process without its upgraded configuration.
        UpdateTaskConfigurationActionInfo(process);

        lock (m_taskSync)
        {
            if (m_taskProcess.ContainsKey(taskId))
            {
                m_taskProcess[taskId] = process;
            }
            else
            {
                m_taskProcess.Add(taskId, process);
            }
        }
    }

    protected void RemoveTaskProcess(TaskId task)
    {
        lock (m_taskSync)
        {
			m_taskProcess.Remove(task);
        }
    }

    protected bool RetrieveTaskProcess(TaskId task, out TaskProcess result)
    {
        bool success;

        lock (m_taskSync)
        {
            if (m_taskProcess.TryGetValue(task, out result))
            {
                success = true;
            }
            else
            {
                result = null;
                success = false;
            }
        }

        return success;
    }

	// Cleans up, sets the active task to null and runs the next task in our queue.
	internal void HandleTaskProcessFinish(TaskId task)
	{
		lock (m_currentTasksList)
		{
			m_tracer.Assert(m_currentTasksList.Contains(task), "Task finish called twice!");
			if (m_currentTasksList.Contains(task))
			{
				m_currentTasksList.Remove(task);
				// Recount the tasks that are still running.
				m_activeTaskCount = 0;
				foreach (TaskId tid in m_currentTasksList)
				{
                    TaskProcess process;
                    if (RetrieveTaskProcess(tid, out process))
                    {
                        if (process.Running)
							++m_activeTaskCount;
                    }
                }
			}
			
			// RunTasks is called even when the task was not in the list, so a duplicate finish
			// still gives queued tasks a chance to start.
			RunTasks();
        }
    }

    // Adds a task to the execution queue.
    internal void RunTask(TaskId tid)
    {
        m_tracer.Trace("In RunTask()");

        // Ensure that a scheduled task always has the current time as its process start
        TaskProcess process;
        if (RetrieveTaskProcess(tid, out process))
        {
            m_tracer.Assert(process.Tense == ETaskTense.InProgress);
            process.StartActiveTime();
        }
        else
        {
            m_tracer.Error("Cannot find task to run with id: " + tid);
        }

        lock (m_currentTasksList)
        {
            // The task is expected to be missing from the queue; if it is already there, it is
            // added a second time anyway.
            m_tracer.Assert(!m_currentTasksList.Contains(tid));
			m_currentTasksList.AddLast(tid);
			RunTasks();
        }
    }

	internal ActionProcessor GetActionProcessor(ActionId action)
	{
		// Processors are cached by the action's full string form, so there is one processor per
		// distinct action.
		string key = action.ToString(true);
		lock (m_ActionProcessors)
		{
			if (!m_ActionProcessors.ContainsKey(key))
			{
				// The indexer throws KeyNotFoundException when no handler is registered for the
				// product.
				IActionHandler actionHandler = m_ProductActionHandlers[action.ProductId];
				m_ActionProcessors[key] = m_ProductActionHandlers[action.ProductId].GetActionProcessor(action);
			}
		}
		
		// The read happens outside the lock; the entry it reads was added inside the lock.
		return m_ActionProcessors[key];
	}

	// Action handlers return OK by default. This applies global validation for all actions.
	// Returns the result of the first handler that objects, otherwise the last handler's result.
	internal TaskActionResult OkToProcessAction(Task task, WorkstationId workstation, WorkstationStatus workstationLKS)
	{
		TaskActionResult result = null;

		// Handle special cases for various non-compliant loadins
		if (!SpecialAEOkToProcess(task.Configuration, workstation, workstationLKS, out result))
		{
			return result;
		}
		
		if (!SpecialDFOkToProcess(task.Configuration, workstation, workstationLKS, out result))
		{
			return result;
		}
		
		if (!SpecialWSOkToProcess(task.Configuration, workstation, workstationLKS, out result))
		{
			return result;
		}
		
		// Core actions
        foreach (IActionHandler handler in m_ProductActionHandlers.Values)
        {
            try
            {
                if (!handler.OkToProcessAction(task.Configuration, workstation, workstationLKS, out result))
                    return result;
            }
            catch (Exception ex)
            {
                m_tracer.Error("in OkToProcessAction(), handler.OkToProcessAction() threw an exception", ex);
				// The exception is logged and rethrown, so a handler failure aborts the check
				// instead of allowing the task.
				throw;
            }
        }

		return result;
	}

	internal void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType)
	{
		NotifyClientsOfTaskStatus(task, eEventType, null);
	}

	internal virtual void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType, TaskStatus includedStatus)
	{
        // Only events in PersistDataEventMask trigger a save to disk; statistics updates do not.
        if ((eEventType & PersistDataEventMask) != 0)
        {
            PersistData();
        }

        // Saving still happens after shutdown, but subscribers are not notified once the processor
        // has shut down.
        if (!m_bHaveShutdown)
        {
            m_tracer.Trace("About to NotifyClientsOfTaskStatusUpdate()");
            m_taskEventManager.NotifySubscribers(task.Id, eEventType, includedStatus, task);
        }

        m_tracer.Trace("Done NotifyClientsOfTaskStatusUpdate()");
	}
	
	internal TaskProcessorActionResult CheckCreatorPrivilegeToRunTask(Task task)
	{
		TaskProcessorActionResult result;

		try
		{
			User execUser = task.Owner;

			// For a loadin owner, only allow the same loadin to execute the task.
			if (execUser is LoadinUser)
			{
				LoadinUser execLoadin = (LoadinUser)execUser;
				if (task.Configuration.ActionId.ProductId == execLoadin.ProductId)
				{
					m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + execUser.Name);
					result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
					return result;
				}
				else
				{
					m_tracer.Trace(string.Format("Access Denied - Product {0} cannot execute a task from product {1}", execLoadin.ProductId, task.Configuration.ActionId.ProductId));
					result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
					return result;
				}
			}

			string wakeUpTaskName = ConsoleResourceMgr.GetString("tag_wlv_TaskNameWakeup");
			// This named account is allowed the wakeup action without a membership or role check.
			if (execUser.Name == "Obvilix Web WOL" && task.Configuration.ActionId == CoreLoadinConstants.wakeupActionId)
			{
				result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
				m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + execUser.Name);
				return result;
			}

			MembershipManager membershipMgr = new MembershipManager();

			if (!membershipMgr.IsActive(execUser.Name))
			{
				result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
				m_tracer.Trace("Access Denied - user is not active: " + execUser.Name);
				return result;
			}

			RoleManager roleMgr = new RoleManager();
			string[] execUserRoleList = roleMgr.GetRolesForUser(execUser.Name);

			// LoadinManager passed parameter keyAction is not accurate, so we get actionId from task param
			ActionId keyAction = task.Configuration.ActionId;
			Loadin owner = LoadinManager.FindLoadin(keyAction.ProductId);
			if(null != owner)
			{
				ActionInfo actInfo = GetActionInfo(task.Configuration);
				if(null != actInfo)
				{
					List<Privilege> privilege = actInfo.RequiredPrivileges;
					if (privilege != null)
					{
						//to find overlapping privilege across group
						IEnumerable<string> privList =
							from tmp in privilege
							select tmp.Name;

						//check user role privilege with required action privilege 
						IList<PrivilegeGroup> defaultPrivilegeGroups = owner.DefaultPrivilegeGroups;
						foreach (PrivilegeGroup priv in defaultPrivilegeGroups)
						{
							foreach (Privilege tmp in priv.Privileges)
							{
								// The task is allowed when one of the user's roles names a default
								// privilege group containing any required privilege. An action
								// with no required privileges is denied.
								if (privList.Contains(tmp.Name))
								{
									// Check if the current user has access 
									// to run this task (has privilege to call the task)
									if (execUserRoleList.Contains(priv.Identifier))
									{
										result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
										m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + execUser.Name);
										return result;
									}
								}
							}
						}
					}
				}
			}
			
			result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
			m_tracer.Trace("Access Denied - no privilege: " + task.Configuration.TaskName + " User name: " + execUser.Name);
		}
		catch(Exception ex)
		{
			m_tracer.Error("Exception in CheckCreatorPrivilegeToRunTask()", ex);
			result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.failed);
		}
		
		return result;
	}

	internal DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
	{
		return this.Core.CreateDataStoreAccessHelper(withNotification);
	}

	internal IAdvancedWorkstationStatusProvider StatusProvider
	{
		get { return this.Core.AdvancedWorkstationStatus; }
	}
    #endregion
}
}
