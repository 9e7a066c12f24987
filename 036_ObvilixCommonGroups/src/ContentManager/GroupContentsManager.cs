/*
 * Tracks which workstations match one group's filter and reports, in batches, those that started
 * or stopped matching. The first GetGroupContents call builds a status subset provider and a
 * filtered provider from the group's filter, then subscribes to filter results, to group
 * membership changes and, when the filter holds task processor clauses, to task events. Result
 * changes collect in two sets guarded by a lock on the instance. The first change after a quiet
 * spell is reported at once, and a one-shot timer reports whatever arrives during the notification
 * period. Separate one-shot timers ask the owning manager to refresh after the group's refresh
 * period, and re-evaluate after task deletions.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Events;
using Obvilix.Common.Services;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Common.Groups.ContentManager
{
	/// <summary>
	/// This class must be thread safe.  This is important not just because calls to it are made from different threads
	/// within the server, but also because the callback handlers for events that it is subscribed to will all operate
	/// on the "live thread" for the server.  This could most easily lead to data structure corruption on shutdown
	/// events, when it will be unsubscribed for services, but racing events could co-occur and operate concurrently with
	/// later parts of the shutdown process.  
	/// </summary>
	class GroupContentsManager : IDisposable, ITaskEventSubscriber
	{
		#region Constructors & lifetime management
		/// <summary>
		/// A period of minus one millisecond tells Timer.Change not to repeat, and as a due time it
		/// keeps the timer from firing at all.
		/// </summary>
		static TimeSpan m_NoRepeatTime = new TimeSpan(0, 0, 0, 0, -1);

		/// <summary>
		/// Separate from SyncObject; it keeps two concurrent first calls to GetGroupContents from
		/// both running StartEvaluation.
		/// </summary>
		readonly object m_EvaluationLock = new object();

		/// <summary>
		/// The period is checked only after the fields are set. Exactly 24 hours is accepted, and
		/// anything longer throws.
		/// </summary>
		public GroupContentsManager(GroupContentManager manager, GroupId target, TimeSpan notificationPeriod)
		{
			Manager = manager;
			TargetGroup = target;
			NotificationPeriod = notificationPeriod;

			Tracer = new Tracing("GroupManager", "GroupContentsManager");

			StoppedMatching = new HashSet<WorkstationId>();
			StartedMatching = new HashSet<WorkstationId>();
			TimeSpan maxContentRefreshPeriod = new TimeSpan(24, 0, 0);
			if (notificationPeriod > maxContentRefreshPeriod)
			{
				throw new ArgumentException("Notification period must no greater than 24hrs");
			}
		}

		/// <summary>
		/// Dispose(false) releases nothing, because all cleanup here is of managed objects and runs
		/// only when isDisposing is true.
		/// </summary>
		~GroupContentsManager()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The event is cleared first so that no handler is called during teardown. Subscriptions
		/// are removed before the timers are disposed.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				MembershipChanged = null;

				ClearSubscriptions();
				ClearTimer();
				ClearGroupRefreshTimer();
				ClearTaskDeleteRefreshTimer();
			}
		}

		/// <summary>
		/// Locks are taken on the instance itself. This lock guards the three timers and the two
		/// pending sets.
		/// </summary>
		object SyncObject
		{
			get
			{
				return this;
			}
		}
		ICoreServer CoreServer
		{
			get
			{
				return Manager.CoreServer;
			}
		}

		GroupContentManager Manager
		{
			get;
			set;
		}

		public GroupId TargetGroup
		{
			get;
			private set;
		}
		#endregion


		/// <summary>
		/// True before the first evaluation, after Dispose, and between the refresh timer firing
		/// and SetGroupRefreshTimer running again.
		/// </summary>
		public bool NeedsRefresh
		{
			get
			{
				lock (SyncObject)
				{
					return RefreshGroupTimer == null;
				}
			}
		}

		/// <summary>
		/// Raised only by NotifySubscribers, and only when at least one of the two lists is
		/// non-empty.
		/// </summary>
		public event FilterResultsChangedDelegate MembershipChanged;


		#region Timers
		/// <summary>
		/// Set true at the end of InitializeSubscriptions and false at the start of
		/// ClearSubscriptions. SetNotifyTimer sends nothing while it is false.
		/// </summary>
		bool HasSubscriptions
		{
			get;
			set;
		}

		TimeSpan NotificationPeriod
		{
			get;
			set;
		}

		/// <summary>
		/// One-shot timer that batches notifications; while it is non-null, changes only
		/// accumulate.
		/// </summary>
		Timer Timer
		{
			get;
			set;
		}

		Timer RefreshGroupTimer
		{
			get;
			set;
		}

		Timer TaskDeleteRefreshTimer
		{
			get;
			set;
		}

		/// <summary>
		/// Pending workstations that left the filter results since the last notification.
		/// </summary>
		HashSet<WorkstationId> StoppedMatching
		{
			get;
			set;
		}

		/// <summary>
		/// Pending workstations that entered the results; a workstation is never in both sets.
		/// </summary>
		HashSet<WorkstationId> StartedMatching
		{
			get;
			set;
		}
		#endregion

		private Tracing Tracer
		{
			get;
			set;
		}

		StatusSubsetProvider StatusProvider
		{
			get;
			set;
		}

		FilteredWorkstationStatusProvider FilteredStatus
		{
			get;
			set;
		}




		#region External entry points
		/// <summary>
		/// If the group no longer exists, empty contents are returned and nothing is built, so the
		/// next call tries again. The provider is read outside the lock once it exists.
		/// </summary>
		public WcfGroupContents GetGroupContents()
		{
			lock (m_EvaluationLock)
			{
				if (FilteredStatus == null)
				{
					GroupInfo info = CoreServer.GroupsManager.GetGroupInfo(TargetGroup);
					if (info != null)
					{
						StartEvaluation(info.Filter);
					}
					else
					{
						return new WcfGroupContents(new List<WorkstationId>(), new Dictionary<WorkstationId, FilterMatchReason>());
					}
				}
			}
			IEnumerable<WorkstationId> members = FilteredStatus.GetWorkstations();
			return new WcfGroupContents(members, FilteredStatus.Filter);
		}


		/// <summary>
		/// Requires a prior GetGroupContents that built FilteredStatus, since RefreshGroupContents
		/// dereferences it. The refresh timer is then restarted from now.
		/// </summary>
		public void RefreshContents()
		{
			RefreshGroupContents();
			SetGroupRefreshTimer();
		}
		#endregion

		#region Subscriptions
		/// <summary>
		/// The providers must exist before InitializeSubscriptions, which fills StatusProvider's
		/// item set and attaches to FilteredStatus. The filter is set after that handler is
		/// attached, so the initial matches arrive through HandleFilterResultsChanged. A missing
		/// group yields TimeSpan.MinValue, which passes the 24-hour check.
		/// </summary>
		void StartEvaluation(WorkstationFilter filter)
		{
			/* Initialize all the types and fields */
			StatusProvider = new StatusSubsetProvider(Manager.DataStore, new List<StatusItemId>());
			FilteredStatus = new FilteredWorkstationStatusProvider(StatusProvider, new WorkstationListFilter());

			InitializeSubscriptions(filter);
			FilteredStatus.SetFilter(filter);

			NotifySubscribers();

			TimeSpan maxRefreshPeriod = new TimeSpan(24, 0, 0);
			if (GetGroupRefreshPeriod() > maxRefreshPeriod)
			{
				throw new ArgumentException("Content refresh period must be no greater than 24hrs");
			}
			SetGroupRefreshTimer();
		}

		/// <summary>
		/// Additions and removals cancel out. If workstation A is added, it goes into
		/// StartedMatching. If A is then removed before a notification, it is only taken out of
		/// StartedMatching, so nothing is reported for it.
		/// </summary>
		void HandleFilterResultsChanged(IWorkstationStatusProvider sender, FilteredWorkstationsChangedArgs args)
		{
			lock (SyncObject)
			{
				foreach (WorkstationId id in args.Added)
				{
					if (StoppedMatching.Remove(id) == false)
					{
						StartedMatching.Add(id);
					}
				}
				foreach (WorkstationId id in args.Removed)
				{
					if (StartedMatching.Remove(id) == false)
					{
						StoppedMatching.Add(id);
					}
				}
			}
			SetNotifyTimer();
		}

		void HandleDatabaseEvent(object sender, ChangeEventArgs args)
		{
		}

		/// <summary>
		/// A deletion schedules one delayed re-evaluation. Assign and unassign events force an
		/// immediate refresh of that task's workstations.
		/// </summary>
		void ITaskEventSubscriber.OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
		{
			if ((taskEventType & ETaskEventType.EDeletingTask) == ETaskEventType.EDeletingTask)
			{
				SetTaskDeleteRefreshTimer();

			}
			else
			{
				HandleTaskProcessorEvent(taskId);
			}
		}

		/// <summary>
		/// Events for other groups are ignored, and so are events for a group that has vanished.
		/// Subscriptions and status items are rebuilt for the new filter, the timer picks up the
		/// new refresh period, and then the filter is applied.
		/// </summary>
		void HandleGroupChangedEvent(object sender, GroupEventArgs args)
		{
			if (args.AffectedGroup == TargetGroup)
			{
				Tracer.Trace("Handled Group Changed Event");
				GroupInfo info = CoreServer.GroupsManager.GetGroupInfo(args.AffectedGroup);
				if (info == null)
				{
					return;
				}
				InitializeSubscriptions(info.Filter);
				SetGroupRefreshTimer();
				FilteredStatus.SetFilter(info.Filter);
			}
		}
		#endregion

		#region Notification utility routines
		void ClearTaskDeleteRefreshTimer()
		{
			lock (SyncObject)
			{
				if (TaskDeleteRefreshTimer != null)
				{
					TaskDeleteRefreshTimer.Dispose();
					TaskDeleteRefreshTimer = null;
				}
			}
		}


		/// <summary>
		/// While a deletion refresh is pending, further deletions are absorbed into it.
		/// </summary>
		void SetTaskDeleteRefreshTimer()
		{
			lock (SyncObject)
			{
				if (TaskDeleteRefreshTimer == null)
				{
					// Retry once after a timeout
					TaskDeleteRefreshTimer = new Timer(HandleDeleteTaskRefreshTimer);
					TaskDeleteRefreshTimer.Change(NotificationPeriod, m_NoRepeatTime);
				}
			}
		}

		/// <summary>
		/// The timer is cleared before refreshing, so a deletion during the refresh schedules
		/// another one. A failure reschedules the refresh after NotificationPeriod.
		/// </summary>
		void HandleDeleteTaskRefreshTimer(object timer)
		{
			try
			{
				ClearTaskDeleteRefreshTimer();
				RefreshGroupContents();
			}
			catch (Exception e)
			{
				Tracer.Error("Unhandled exception in Group content manager task delete notification, will try again soon", e);

				SetTaskDeleteRefreshTimer();
			}
		}

		/// <summary>
		/// TimeSpan.MinValue for a missing group makes SetGroupRefreshTimer create a timer that
		/// never fires.
		/// </summary>
		TimeSpan GetGroupRefreshPeriod()
		{
			GroupInfo info = CoreServer.GroupsManager.GetGroupInfo(TargetGroup);
			if (info != null)
			{
				return info.ContentRefreshPeriod;
			}
			else
			{
				return TimeSpan.MinValue;
			}
		}

		void ClearGroupRefreshTimer()
		{
			lock (SyncObject)
			{
				if (RefreshGroupTimer != null)
				{
					RefreshGroupTimer.Dispose();
					RefreshGroupTimer = null;
				}
			}
		}

		/// <summary>
		/// The period is fetched outside the lock. A timer is always created, even for a
		/// non-positive period, where it never fires, so NeedsRefresh stays false. For a period of
		/// one hour, the timer fires once after an hour.
		/// </summary>
		void SetGroupRefreshTimer()
		{
			ClearGroupRefreshTimer();
			TimeSpan refreshPeriod = GetGroupRefreshPeriod();

			lock (SyncObject)
			{
				if (RefreshGroupTimer == null)
				{
					RefreshGroupTimer = new Timer(HandleRefreshGroupTimer);
					if (refreshPeriod > TimeSpan.Zero)
					{ RefreshGroupTimer.Change(refreshPeriod, m_NoRepeatTime); }
					else
					{ RefreshGroupTimer.Change(m_NoRepeatTime, m_NoRepeatTime); }
				}
			}
		}

		/// <summary>
		/// Clearing first makes NeedsRefresh true before the manager is signalled for this group. A
		/// failure re-arms the timer with the current period.
		/// </summary>
		void HandleRefreshGroupTimer(object timer)
		{
			try
			{
				ClearGroupRefreshTimer();
				Manager.SignalThread(TargetGroup);
			}
			catch (Exception e)
			{
				Tracer.Error("Unhandled exception in Group content manager refresh, will try again soon", e);

				SetGroupRefreshTimer();
			}
		}

		void ClearTimer()
		{
			lock (SyncObject)
			{
				if (Timer != null)
				{
					Timer.Dispose();
					Timer = null;
				}
			}
		}

		/// <summary>
		/// In a storm of ten changes within one period, the first change is sent immediately. The
		/// other nine are sent together when the timer fires. Subscribers are called outside the
		/// lock.
		/// </summary>
		void SetNotifyTimer()
		{
			bool shouldNotify = false;
			lock (SyncObject)
			{
				if (Timer == null && HasSubscriptions)
				{
					// Only notify the subscribers once if we get an event storm --- but only notify if we were waiting for
					// notifications to occur.
					shouldNotify = true;
					Timer = new Timer(HandleNotificationTimer);
					Timer.Change(NotificationPeriod, m_NoRepeatTime);
				}
			}
			if (shouldNotify)
			{
				NotifySubscribers();
			}
		}

		/// <summary>
		/// The timer is cleared before notifying, so a change arriving during the notification
		/// starts a new batch.
		/// </summary>
		void HandleNotificationTimer(object timer)
		{
			try
			{
				ClearTimer();
				NotifySubscribers();
			}
			catch (Exception e)
			{
				Tracer.Error("Unhandled exception in Group content manager change notification, will try again soon", e);

				SetNotifyTimer();
			}
		}

		/// <summary>
		/// The sets are copied and emptied under the lock, and the handler is invoked outside it.
		/// The delegate is read into a local so a concurrent Dispose cannot null it between the
		/// check and the call.
		/// </summary>
		void NotifySubscribers()
		{
			List<WorkstationId> started, stopped;
			FilterResultsChangedDelegate d;
			lock (SyncObject)
			{
				started = new List<WorkstationId>(StartedMatching);
				stopped = new List<WorkstationId>(StoppedMatching);
				StartedMatching.Clear();
				StoppedMatching.Clear();
			}
			d = MembershipChanged;
			if (d != null)
			{
				if (started.Count > 0 || stopped.Count > 0)
				{
					d(this, new FilterResultChangeEventArgs(started, stopped));
				}
			}
		}

		/// <summary>
		/// Re-applying the current filter re-evaluates it, and the changes come back through
		/// ResultsUpdated.
		/// </summary>
		void RefreshGroupContents()
		{
			FilteredStatus.SetFilter(FilteredStatus.Filter);

		}

		void HandleTaskProcessorEvent(TaskId taskId)
		{
			TaskWorkstations taskStatus = CoreServer.TaskProcessor.GetTaskWorkstationsStatus(taskId);
			FilteredStatus.ForceRefresh(taskStatus.WorkstationIds);
		}
		#endregion

		#region Subscription/unsubscription handling
		/// <summary>
		/// Existing subscriptions are cleared first, so repeated calls do not attach this
		/// instance's handlers twice.
		/// </summary>
		void InitializeSubscriptions(WorkstationFilter filter)
		{
			ClearSubscriptions();
			PopulateStatusItemCollection(filter);
			FilteredStatus.ResultsUpdated += new Action<IWorkstationStatusProvider, FilteredWorkstationsChangedArgs>(HandleFilterResultsChanged);
			if (ShouldSubscribeToTaskProcessor(filter))
			{
				ETaskEventType eventTypes = ETaskEventType.EDeletingTask | ETaskEventType.EAssigningTask | ETaskEventType.EUnassigningTask;
				CoreServer.TaskProcessor.SubscribeToTaskEvents(null, eventTypes, this);
			}
			CoreServer.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.EMembershipChanged, HandleGroupChangedEvent);
			HasSubscriptions = true;
		}

		void ClearSubscriptions()
		{
			HasSubscriptions = false;
			if (FilteredStatus != null)
			{
				FilteredStatus.ResultsUpdated -= new Action<IWorkstationStatusProvider, FilteredWorkstationsChangedArgs>(HandleFilterResultsChanged);
			}

			if (CoreServer != null)
			{
				CoreServer.GroupsManager.UnsubscribeGroupEvents(HandleGroupChangedEvent);

				CoreServer.TaskProcessor.UnsubscribeFromTaskEvents(null, this);
			}
		}

		/// <summary>
		/// Looks through chains of clauses nested in CompareValue.
		/// </summary>
		bool IsTaskProcessorClause(Clause clause)
		{
			if (clause is TaskProcessorClause)
			{
				return true;
			}
			if (clause.CompareValue is Clause && IsTaskProcessorClause(clause.CompareValue as Clause))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rules are searched before preconditions, and the first task processor clause found ends
		/// the search.
		/// </summary>
		bool ShouldSubscribeToTaskProcessor(WorkstationFilter filter)
		{
			foreach (Rule rule in filter.Rules)
			{
				foreach (Clause clause in rule)
				{
					if (IsTaskProcessorClause(clause))
					{
						return true;
					}
				}
			}
			foreach (Rule rule in filter.Preconditions)
			{
				foreach (Clause clause in rule)
				{
					if (IsTaskProcessorClause(clause))
					{
						return true;
					}
				}
			}
			return false;
		}

		/** Generate the list of statusItems that must be filtered and delivdered by the notification of this group. 
 * This must include all status items referenced in the group's filter, plus version and flags status items for all 
 * products referenced in the filter.
 */
		void PopulateStatusItemCollection(WorkstationFilter filter)
		{
			// The ServerId item is always requested, whatever the filter holds.
			List<StatusItemId> statusItems = new List<StatusItemId>();

			statusItems.Add(new StatusItemId(Obvilix.Console.SDK.ObvilixCoreConstants.CoreLoadinProductId, "ServerId"));

			foreach (Rule rule in filter.Preconditions)
			{
				PopulateStatusItemCollection(statusItems, rule);
			}
			foreach (Rule rule in filter.Rules)
			{
				PopulateStatusItemCollection(statusItems, rule);
			}
			StatusProvider.ReplaceItemSet(statusItems);
		}



		void PopulateStatusItemCollection(ICollection<StatusItemId> statusItems, Rule rule)
		{
			foreach (Clause clause in rule)
			{
				PopulateStatusItemCollection(statusItems, clause);
			}
		}

		/// <summary>
		/// A nested clause contributes only its own items, not the outer clause's StatusItem. A
		/// product clause adds the product's version and StatusFlags items. Other clauses add their
		/// item only if it has a ProductId and a non-empty string form. The list can hold
		/// duplicates.
		/// </summary>
		void PopulateStatusItemCollection(ICollection<StatusItemId> statusItems, Clause clause)
		{
			if (clause.CompareValue is Clause)
			{
				PopulateStatusItemCollection(statusItems, (Clause)clause.CompareValue);
				return;
			}
			if (clause is ProductClause)
			{
				// Gather additional 'Known version' and 'Flags' state items that we will need to evaluate product action
				// and installation clauses.
				StatusItemId version = new StatusItemId(clause.StatusItem.ProductId, "version");
				statusItems.Add(version);
				StatusItemId flags = new StatusItemId(clause.StatusItem.ProductId, "StatusFlags");
				statusItems.Add(flags);
			}
			else
			{
				StatusItemId item = clause.StatusItem;
				if ((null != item) && (null != item.ProductId) && (false == string.IsNullOrEmpty(item.ToString())))
				{
					statusItems.Add(clause.StatusItem);
				}
			}
		}
		#endregion
	}

}
