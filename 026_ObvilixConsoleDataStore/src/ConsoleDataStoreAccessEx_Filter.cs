/*
 * Wraps another data store so that workstation queries and change notifications only cover
 * workstations matching a rule-based filter. It keeps the set of matching workstation ids in
 * Cache. Cache is rebuilt in full each time a filter is assigned, and is updated step by step from
 * database change notifications that run on the thread pool. Queries either narrow the requested
 * ids to the cache before asking the wrapped store, or run the wrapped query and drop the rows
 * whose status data fails the filter. Subscribers register per notification kind and are notified
 * only after the cache has been updated; derived classes learn about additions and removals
 * through a virtual hook.
 */
namespace Obvilix.Console.DataStore
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;

    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Console.SDK.Groups;


    /// <summary>
    /// Decorator whose Cache object also serves as the lock for the Cache, RecentWorkstations and
    /// DeletedWorkstations sets.
    /// </summary>
    public class ConsoleDataStoreAccessEx_Filter : DataStoreAccessDecorator
    {
        private WorkstationFilter m_Filter;

        /// <summary>
        /// One table with a single "id" column, shared by all instances. Single-workstation log
        /// history overloads return it when the workstation is not in the cache.
        /// </summary>
        protected static readonly DataTable EmptyDataTable;

        /// <summary>
        /// Builds the shared empty table once per type, before any instance uses it.
        /// </summary>
        static ConsoleDataStoreAccessEx_Filter()
        {
            EmptyDataTable = new DataTable("empty");
            EmptyDataTable.Columns.Add("id");
        }

        /// <summary>
        /// Rule based filter
        /// </summary>
        public WorkstationFilter Filter
        {
            get
            {
                return m_Filter;
            }
            // Assigning a filter at once runs FullCacheUpdate on the calling thread. That queries
            // the wrapped store, re-evaluates every workstation and may notify subscribers, so the
            // filter must not be null.
            set
            {
                m_Filter = value;

                FullCacheUpdate();
            }
        }

        protected Obvilix.Console.Common.Tracing Tracer { get; private set; }
        /// <summary>
        /// Ids of workstations that currently pass the filter; callers lock this set itself before
        /// touching any of the three id sets.
        /// </summary>
        protected HashSet<WorkstationId> Cache { get; set; }
        /// <summary>
        /// Ids that matched since the last call to GetStatusDataRecent or GetStatusDataRecent2,
        /// which empty the set.
        /// </summary>
        protected HashSet<WorkstationId> RecentWorkstations { get; set; }
        /// <summary>
        /// Deletions that arrived while the StatusDelete event had no subscriber; the next
        /// UpdateCache removes them from Cache.
        /// </summary>
        protected HashSet<WorkstationId> DeletedWorkstations { get; set; }

        // Declare an object to supply the locks for the events
        // (simplest thing to do is to use a base-class object,
        // but you can use any object you like)
        private Object m_StatusInsertUpdateLock;
        /// <summary>
        /// Each event kind has its own lock, so subscribing to one kind never waits on another.
        /// </summary>
        private Object m_StatusDeleteLock;
        private Object m_LogEventsInsertLock;
        private Object m_LogEventsDeleteLock;
        private Object m_WorkstationIdChangedLock;


        // Now define a thread-safe add method
        // (the add and remove methods let you explicitly implement an event -- something
        // we don't need to do in most cases, even in threaded code!)
        private void AddDelegate(ref DataStoreAccessHelper.DBChanged target, DataStoreAccessHelper.DBChanged toAdd, object syncLock)
        {
            // Removing the delegate before combining it means a handler added twice is still held
            // once, so it runs once per notification. Remove leaves the target unchanged when the
            // handler is absent.
            lock (syncLock)
            {
                // Remove any existing delegates
                target = (DataStoreAccessHelper.DBChanged)Delegate.Remove(target, toAdd);

                // Add
                target = (DataStoreAccessHelper.DBChanged)Delegate.Combine(target, toAdd);
            }
        }

        // Now define a thread-safe remove method
        // (the add and remove methods let you explicitly implement an event -- something
        // we don't need to do in most cases, even in threaded code!)
        private void RemoveDelegate(ref DataStoreAccessHelper.DBChanged target, DataStoreAccessHelper.DBChanged toRemove, object syncLock)
        {
            // Removing the last handler leaves the field null, which GetEventDelegate and
            // OnDatabaseChange read as "no subscribers".
            lock (syncLock)
                target = (DataStoreAccessHelper.DBChanged)Delegate.Remove(target, toRemove);
        }


        /// <summary>
        /// Multicast handlers behind the private events, null while nobody is subscribed;
        /// NotifySubscribers invokes them.
        /// </summary>
        private DataStoreAccessHelper.DBChanged m_StatusInsertUpdate;
        private DataStoreAccessHelper.DBChanged m_StatusDelete;
        private DataStoreAccessHelper.DBChanged m_LogEventsInsert;
        private DataStoreAccessHelper.DBChanged m_LogEventsDelete;
        private DataStoreAccessHelper.DBChanged m_WorkstationIdChanged;


        /// <summary>
        /// The events are private; outside code reaches them only through
        /// SubscribeToLksNotifications and UnsubscribeFromNotifications.
        /// </summary>
        private event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            add { AddDelegate(ref m_StatusInsertUpdate, value, m_StatusInsertUpdateLock); }
            remove { RemoveDelegate(ref m_StatusInsertUpdate, value, m_StatusInsertUpdateLock); }
        }

        private event DataStoreAccessHelper.DBChanged StatusDelete
        {
            add { AddDelegate(ref m_StatusDelete, value, m_StatusDeleteLock); }
            remove { RemoveDelegate(ref m_StatusDelete, value, m_StatusDeleteLock); }
        }

        private event DataStoreAccessHelper.DBChanged LogEventsInsert
        {
            add { AddDelegate(ref  m_LogEventsInsert, value, m_LogEventsInsertLock); }
            remove { RemoveDelegate(ref  m_LogEventsInsert, value, m_LogEventsInsertLock); }
        }

        private event DataStoreAccessHelper.DBChanged LogEventsDelete
        {
            add { AddDelegate(ref  m_LogEventsDelete, value, m_LogEventsDeleteLock); }
            remove { RemoveDelegate(ref  m_LogEventsDelete, value, m_LogEventsDeleteLock); }
        }

        private event DataStoreAccessHelper.DBChanged WorkstationIdChanged
        {
            add { AddDelegate(ref  m_WorkstationIdChanged, value, m_WorkstationIdChangedLock); }
            remove { RemoveDelegate(ref  m_WorkstationIdChanged, value, m_WorkstationIdChangedLock); }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="enableNotification"></param>
        /// <param name="filter"></param>
        /// <param name="datastore"></param>
        protected ConsoleDataStoreAccessEx_Filter(bool enableNotification, WorkstationFilter filter, DataStoreAccessHelper datastore)
            : base((DataStoreAccessBase)datastore)
        {
            // Tracer and the three id sets must exist before the Filter assignment below, because
            // that assignment already fills Cache.
            this.Tracer = new Obvilix.Console.Common.Tracing("DataStoreAccess", "CDSAFilter");
            this.Cache = new HashSet<WorkstationId>();
            this.RecentWorkstations = new HashSet<WorkstationId>();
            this.DeletedWorkstations = new HashSet<WorkstationId>();

            // At this point no handler is registered, so the initial full update fills Cache
            // without notifying anyone.
            Filter = filter;

            // The event locks are created whether or not notifications are enabled. The subscribe
            // and unsubscribe paths lock on them.
            m_StatusInsertUpdateLock = new Object();
            m_StatusDeleteLock = new Object();
            m_LogEventsInsertLock = new Object();
            m_LogEventsDeleteLock = new Object();
            m_WorkstationIdChangedLock = new Object();

            // With notifications on, OnDatabaseChange receives all five change kinds from the
            // wrapped store; without them Cache changes only when Filter is reassigned.
            if (enableNotification)
            {
                this.DataStore.SubscribeToLksNotifications(this.OnDatabaseChange, EnterpiseNotification.StatusInsertUpdate);
                this.DataStore.SubscribeToLksNotifications(this.OnDatabaseChange, EnterpiseNotification.StatusDelete);
                this.DataStore.SubscribeToLksNotifications(this.OnDatabaseChange, EnterpiseNotification.LogEventsInsert);
                this.DataStore.SubscribeToLksNotifications(this.OnDatabaseChange, EnterpiseNotification.LogEventsDelete);
                this.DataStore.SubscribeToLksNotifications(this.OnDatabaseChange, EnterpiseNotification.WorkstationIdChanged);
            }
        }

        /// <summary>
        /// Drops all subscriber handlers first, so no notification reaches them while the wrapped
        /// store is being disposed.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                ClearDelegates();

                this.DataStore.Dispose();
            }
        }

        /// <summary>
        /// Sets the delegate fields to null directly, without taking the per-event locks.
        /// </summary>
        protected void ClearDelegates()
        {
            this.m_StatusInsertUpdate = null;
            this.m_StatusDelete = null;
            this.m_LogEventsInsert = null;
            this.m_LogEventsDelete = null;
            this.m_WorkstationIdChanged = null;
        }

        /// <summary>
        /// Returns the handler chain for a kind, or null for an unknown kind or one with no
        /// subscribers. Callers invoke this copy, so later subscription changes do not affect a
        /// call already under way.
        /// </summary>
        protected DataStoreAccessHelper.DBChanged GetEventDelegate(EnterpiseNotification notifyType)
        {
            DataStoreAccessHelper.DBChanged delegat = null;
            switch (notifyType)
            {
                case EnterpiseNotification.StatusInsertUpdate:
                    delegat = m_StatusInsertUpdate;
                    break;
                case EnterpiseNotification.StatusDelete:
                    delegat = m_StatusDelete;
                    break;
                case EnterpiseNotification.LogEventsInsert:
                    delegat = m_LogEventsInsert;
                    break;
                case EnterpiseNotification.LogEventsDelete:
                    delegat = m_LogEventsDelete;
                    break;
                case EnterpiseNotification.WorkstationIdChanged:
                    delegat = m_WorkstationIdChanged;
                    break;
            }

            return delegat;
        }

        /// <summary>
        /// Change notifications from the wrapped store arrive here. If the kind has no subscribers,
        /// no cache work is queued at all; only StatusDelete ids are buffered, so that later
        /// updates still remove them.
        /// </summary>
        protected void OnDatabaseChange(object sender, ChangeEventArgs args)
        {
            var eventDelegate = GetEventDelegate(args.EventType);
            if (eventDelegate == null)
            {
                if (args.EventType == EnterpiseNotification.StatusDelete)
                {
                    lock (Cache)
                    {
                        foreach (var wksId in args.DeletedWks)
                            DeletedWorkstations.Add(wksId);
                    }
                }

                return;
            }

            // UpdateCache runs on a thread pool thread, so subscriber handlers also run there, and
            // two updates may overlap.
            ThreadPool.QueueUserWorkItem((ignore) =>
                                             {
                                                 try
                                                 {
                                                     UpdateCache(args);
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     // The exception is traced and not rethrown, so one
                                                     // failed update does not end the pool thread, and
                                                     // the next notification is processed as usual.
                                                     Tracer.Error("Unhandled exception while updating filtered data store workstation cache", ex);
                                                 }
                                             });
        }

        /// <summary>
        /// Applies one change notification to Cache, then tells subscribers and the
        /// FilterResultsChanged hook what changed.
        /// </summary>
        private void UpdateCache(ChangeEventArgs args)
        {
            List<WorkstationId> added = new List<WorkstationId>();
            List<WorkstationId> removed = new List<WorkstationId>();

            // delayed delete processing
            if (DeletedWorkstations.Count > 0)
            {
                lock (Cache)
                {
                    foreach (var wksId in DeletedWorkstations)
                    {
                        if (Cache.Remove(wksId))
                        {
                            removed.Add(wksId);
                            RecentWorkstations.Remove(wksId);
                        }
                    }

                    DeletedWorkstations.Clear();
                }
            }

            var changed = false;

            {
                lock (Cache)
                {
                    // For insert events, status is fetched for the changed ids if the arguments
                    // carry them, otherwise through the wrapped store's recent query; the result
                    // is then checked against the filter.
                    if (args.EventType == EnterpiseNotification.StatusInsertUpdate || args.EventType == EnterpiseNotification.LogEventsInsert)
                    {
                        StatusDataResult newItems;
                        var cacheArgs = args as DatabaseCacheChangedArgs;
                        if (cacheArgs != null)
                            newItems = this.DataStore.GetStatusData(cacheArgs.RecentlyChangedWorkstations);
                        else
                            newItems = this.DataStore.GetStatusDataRecent2();

                        // EvaluateFilter appends to added but replaces removed with its own list
                        // of ids that dropped out of the filter.
                        changed = EvaluateFilter(newItems, ref added, ref removed);
                    }
                    else if (args.EventType == EnterpiseNotification.StatusDelete)
                    {
                        // A plain delete removes the listed ids that are in Cache; ids never
                        // cached are ignored.
                        foreach (var wksId in args.DeletedWks)
                        {
                            if (Cache.Remove(wksId))
                            {
                                removed.Add(wksId);
                                RecentWorkstations.Remove(wksId);
                            }
                        }
                    }
                    else
                    {
                        // Other kinds, LogEventsDelete and WorkstationIdChanged, are passed on
                        // unchanged while the Cache lock is still held.
                        NotifySubscribers(args.EventType, args);
                    }
                }

                // An insert is passed on outside the lock, and only when at least one fetched
                // workstation matched the filter.
                if (changed)
                {
                    NotifySubscribers(args.EventType, args);
                }
            }

            // Removals go out as a separate StatusDelete that lists only the cached ids. A delete
            // of A and B where only A was cached therefore reaches subscribers as [A].
            if (removed.Count > 0)
            {
                NotifySubscribers(EnterpiseNotification.StatusDelete, new ChangeEventArgs(EnterpiseNotification.StatusDelete, removed));
            }

            // Called on every update, even when both lists are empty.
            FilterResultsChanged(added, removed);
        }

        /// <summary>
        /// Rebuilds Cache from every workstation the wrapped store reports and works out which ids
        /// were added and which were removed.
        /// </summary>
        private void FullCacheUpdate()
        {
            StatusDataResult items = null;

            List<WorkstationId> removed = new List<WorkstationId>();
            List<WorkstationId> added = new List<WorkstationId>();

            // Clear
            {
                RecentWorkstations.Clear();

                // A filter with no rules, preconditions or workstations returns here; Cache keeps
                // its old contents and nobody is notified.
                if (Filter.RuleCount == 0 && Filter.PreconditionCount == 0 && Filter.WorkstationCount == 0)
                {
                    return;
                }

                // Virtual, so a derived class can choose which data the full rebuild uses.
                items = GetFullCacheUpdateData();

                removed = new List<WorkstationId>();
                added = new List<WorkstationId>();

                var matching = Filter.Evaluate(items.Data.Values);
                var matchingWorkstations = new HashSet<WorkstationId>();

                lock (Cache)
                {
                    foreach (var item in matching)
                    {
                        var wksId = item.WorkstationId;
                        matchingWorkstations.Add(wksId);

                        bool newlyAdded = Cache.Add(wksId);
                        if (newlyAdded)
                        {
                            added.Add(wksId);
                        }

                        // Every match is marked recent, including ids that were already cached.
                        RecentWorkstations.Add(wksId);
                    }

                    // Cached ids missing from the new match set are removed. Cache {A, B} with
                    // matches {B, C} gives added [C], removed [A], Cache {B, C}.
                    removed = Cache.Where((workstation) => matchingWorkstations.Contains(workstation) == false).ToList();
                    foreach (var wksId in removed)
                    {
                        Cache.Remove(wksId);
                    }
                }
            }

            // The insert notification carries no ids and is sent whenever anything is cached, even
            // if nothing was added.
            if (Cache.Count > 0)
            {
                NotifySubscribers(EnterpiseNotification.StatusInsertUpdate, new ChangeEventArgs(EnterpiseNotification.StatusInsertUpdate));
            }
            if (removed.Count > 0)
            {
                NotifySubscribers(EnterpiseNotification.StatusDelete, new ChangeEventArgs(EnterpiseNotification.StatusDelete, removed));
            }

            FilterResultsChanged(added, removed);
        }

        /// <summary>
        /// Checks one batch of status data against the filter and updates Cache only for
        /// workstations in that batch. It returns true when any item in the batch matched.
        /// </summary>
        protected bool EvaluateFilter(StatusDataResult data, ref List<WorkstationId> added, ref List<WorkstationId> removed)
        {
            var changed = false;
            var matching = Filter.Evaluate(data.Data.Values);
            var matchingWorkstations = new HashSet<WorkstationId>();

            lock (Cache)
            {
                foreach (var item in matching)
                {
                    var wksId = item.WorkstationId;
                    matchingWorkstations.Add(wksId);

                    RecentWorkstations.Add(wksId);

                    bool newlyAdded = Cache.Add(wksId);
                    if (newlyAdded)
                    {
                        added.Add(wksId);
                    }

                    changed = true;
                }

                // Unlike the full rebuild, only ids present in this batch can leave Cache. Cache
                // {A, B} with batch {B, C}, where only C matches, gives added [C], removed [B] and
                // Cache {A, C}.
                removed = data.Data.Keys.Where((workstation) => matchingWorkstations.Contains(workstation) == false && Cache.Contains(workstation)).ToList();
                foreach (var wksId in removed)
                {
                    Cache.Remove(wksId);
                    RecentWorkstations.Remove(wksId);
                }
            }

            return changed;
        }

        /// <summary>
        /// Invokes the handlers on the caller's thread and returns after all of them have run.
        /// </summary>
        protected virtual void NotifySubscribers(EnterpiseNotification notifyType, ChangeEventArgs args)
        {
            var eventDelegate = GetEventDelegate(notifyType);
            if (eventDelegate != null)
            {
                eventDelegate(this, args);
            }
        }

        /// <summary>
        /// Called after every incremental or full update with the ids that entered and left Cache;
        /// derived classes override it.
        /// </summary>
        protected virtual void FilterResultsChanged(IEnumerable<WorkstationId> added, IEnumerable<WorkstationId> removed)
        {
            // Do nothing...accessed down stream
        }

        /// <summary>
        /// By default the full rebuild uses the status data of all workstations in the wrapped
        /// store.
        /// </summary>
        protected virtual StatusDataResult GetFullCacheUpdateData()
        {
            return this.DataStore.GetStatusDataAll();
        }

        /// <summary>
        /// Queries by status item id cannot be narrowed in advance, so the full result is fetched
        /// and failing rows are removed afterwards.
        /// </summary>
        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            var result = this.DataStore.GetStatusData(statusItemsIds);
            return FilterStatusDataResult(result);
        }
        /// <summary>
        /// Accepts only the five supported kinds and throws for any other. Subscribing the same
        /// handler to the same kind twice keeps one copy.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            switch (notifType)
            {
                case EnterpiseNotification.StatusInsertUpdate:
                    this.StatusInsertUpdate += delegateChanged;
                    break;
                case EnterpiseNotification.StatusDelete:
                    this.StatusDelete += delegateChanged;
                    break;
                case EnterpiseNotification.LogEventsInsert:
                    this.LogEventsInsert += delegateChanged;
                    break;
                case EnterpiseNotification.LogEventsDelete:
                    this.LogEventsDelete += delegateChanged;
                    break;
                case EnterpiseNotification.WorkstationIdChanged:
                    this.WorkstationIdChanged += delegateChanged;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The minimum period is ignored; every notification is delivered.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
        {
            SubscribeToLksNotifications(delegateChanged, notifType);
        }

        /// <summary>
        /// Removes the handler from all five kinds; kinds it was never added to are left unchanged.
        /// </summary>
        public override void UnsubscribeFromNotifications(DataStoreAccessHelper.DBChanged delegateChanged)
        {
            this.StatusInsertUpdate -= delegateChanged;
            this.StatusDelete -= delegateChanged;
            this.LogEventsInsert -= delegateChanged;
            this.LogEventsDelete -= delegateChanged;
            this.WorkstationIdChanged -= delegateChanged;
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can iterate it while updates change
        /// Cache.
        /// </summary>
        public override List<WorkstationId> GetAllWorkstations()
        {
            List<WorkstationId> rtn = new List<WorkstationId>();
            lock (Cache)
            {
                foreach (WorkstationId id in Cache)
                {
                    rtn.Add(id);
                }
            }
            return rtn;
        }

        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            // The wrapped store is asked for names before the lock is taken, so the lock is not
            // held during that query.
            var allWksNames = this.DataStore.GetAllWksNames();
            Dictionary<WorkstationId, string> rtn = new Dictionary<WorkstationId, string>();

            lock (Cache)
            {
                foreach (var id in Cache)
                {
                    if (allWksNames.ContainsKey(id))
                    {
                        rtn[id] = allWksNames[id];
                    }
                    else
                    {
                        // A cached id with no name is traced and left out of the result.
                        Tracer.Warning("In DataStore.GetAllWksNames(), Workstation not found in the dictionary: " + id);
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// The product id is not used; like the overload below, this narrows the requested ids to
        /// Cache.
        /// </summary>
        public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
        {
            var rtn = BuildStatusDataResult(workstationGuids);
            return rtn;
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            var rtn = BuildStatusDataResult(workstationGuids);
            return rtn;
        }

        public override StatusDataResult GetStatusDataAll()
        {
            // Passes Cache itself; BuildStatusDataResult enumerates it only while holding the
            // lock.
            var rtn = BuildStatusDataResult(this.Cache);
            return rtn;
        }

        /// <summary>
        /// Takes and empties the recent set under the lock, so two callers never both receive the
        /// same ids. The wrapped store's data for those ids is returned without re-checking the
        /// filter.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent()
        {
            lock (Cache)
            {
                var recent = new List<WorkstationId>(this.RecentWorkstations);
                this.RecentWorkstations.Clear();

                var result = this.DataStore.GetStatusData(recent);
                return result;
            }
        }

        /// <summary>
        /// The recent set is cleared here too, but the query itself goes through the wrapped
        /// store's own recent logic, and its result is narrowed to the workstations that match
        /// the filter.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            lock (Cache)
            {
                var recent = new List<WorkstationId>(this.RecentWorkstations);
                this.RecentWorkstations.Clear();

                // The wrapped query runs while the Cache lock is held, so cache updates wait until
                // it returns.
                var result = this.DataStore.GetStatusDataRecent2(prm);
                return FilterStatusDataResult(result);
            }
        }

        /// <summary>
        /// Rows whose status data fails the filter are removed from the wrapped store's result.
        /// </summary>
        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            var result = this.DataStore.GetWorkstationsByCoreStatusFlags(flags);
            return FilterStatusDataResult(result);
        }

        /// <summary>
        /// The switches result is narrowed by FilterRecentSwitchesResult, which changes the object
        /// returned by the wrapped store.
        /// </summary>
        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            var result = this.DataStore.GetRecentSwitchesId();
            return FilterRecentSwitchesResult(result);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            // The requested ids are first narrowed to Cache through GetStatusData, then read back
            // from the MachineId column of the result; the list overloads below work the same way.
            var statusDatas = this.GetStatusData(workstationGuids);
            var guids = GetWorkstationsFromFilterData(statusDatas);

            return this.DataStore.GetLogHistory(guids);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            var statusDatas = this.GetStatusData(workstationGuids);
            var guids = GetWorkstationsFromFilterData(statusDatas);

            return this.DataStore.GetLogHistory(guids, productId);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            var statusDatas = this.GetStatusData(workstationGuids);
            var guids = GetWorkstationsFromFilterData(statusDatas);

            return this.DataStore.GetLogHistory(guids, dtFromIncl, dtToIncl);
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            var guids = new List<WorkstationId>();
            guids.Add(workstationGuid);
            var statusDatas = this.GetStatusData(guids);
            var workstations = GetWorkstationsFromFilterData(statusDatas);

            // The single-workstation overloads ask the wrapped store only when the id survived the
            // narrowing; otherwise they return an empty result built on the shared table.
            if (workstations.Count > 0)
                return this.DataStore.GetLogHistory(workstationGuid, productId);

            return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            var guids = new List<WorkstationId>();
            guids.Add(workstationGuid);
            var statusDatas = this.GetStatusData(guids);
            var workstations = GetWorkstationsFromFilterData(statusDatas);

            if (workstations.Count > 0)
                return this.DataStore.GetLogHistory(workstationGuid, productId, actionEventId);

            return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            var statusDatas = this.GetStatusData(workstationGuids);
            var guids = GetWorkstationsFromFilterData(statusDatas);

            return this.DataStore.GetLogHistory(guids, productId, actionEventId);
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            var guids = new List<WorkstationId>();
            guids.Add(workstationGuid);
            var statusDatas = this.GetStatusData(guids);
            var workstations = GetWorkstationsFromFilterData(statusDatas);

            if (workstations.Count > 0)
                return this.DataStore.GetLogHistory(workstationGuid, dtFromIncl, dtToIncl);

            return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            var statusDatas = this.GetStatusData(workstationGuids);
            var guids = GetWorkstationsFromFilterData(statusDatas);

            return this.DataStore.GetLogHistory(guids, events);
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            var guids = new List<WorkstationId>();
            guids.Add(workstationGuid);
            var statusDatas = this.GetStatusData(guids);
            var workstations = GetWorkstationsFromFilterData(statusDatas);

            if (workstations.Count > 0)
                return this.DataStore.GetLogHistory(workstationGuid, events);

            return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            var statusDatas = this.GetStatusData(workstationGuids);
            var guids = GetWorkstationsFromFilterData(statusDatas);

            return this.DataStore.GetLogHistory(guids, events, dtFromIncl, dtToIncl);
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            var guids = new List<WorkstationId>();
            guids.Add(workstationGuid);
            var statusDatas = this.GetStatusData(guids);
            var workstations = GetWorkstationsFromFilterData(statusDatas);

            if (workstations.Count > 0)
                return this.DataStore.GetLogHistory(workstationGuid, maxItems, dtEndExcl);

            return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
        }
        
        /// <summary>
        /// Keeps, in the caller's order, the requested ids that are in Cache, including repeats,
        /// then fetches their status from the wrapped store. An empty list is still passed on.
        /// </summary>
        private StatusDataResult BuildStatusDataResult(IEnumerable<WorkstationId> workstations)
        {
            var guids = new List<WorkstationId>();

            lock (Cache)
            {
                foreach (var wksGuid in workstations)
                {
                    if (Cache.Contains(wksGuid))
                        guids.Add(wksGuid);
                }
            }

            return this.DataStore.GetStatusData(guids);
        }

        /// <summary>
        /// Changes the given result and returns it: entries for workstations that fail the filter
        /// are removed from the dictionary, together with the rows whose NewId names them.
        /// </summary>
        private RecentSwitchesIdResult FilterRecentSwitchesResult(RecentSwitchesIdResult input)
        {
            var recentSwitches = input.Data;
            var wksList = recentSwitches.Keys.ToList();
            // Status is fetched again for each workstation in the switches dictionary, because the
            // filter is evaluated on status data.
            var statusItemResults = this.DataStore.GetStatusData(wksList);
            var rows = new List<DataRow>();

            foreach (DataRow dtr in statusItemResults.DataTable.Rows)
            {
                var workstationId = new WorkstationId(dtr["MachineId"].ToString());
                // Relies on each returned row's MachineId being a key in the status dictionary.
                if (!Filter.Evaluate(statusItemResults.Data[workstationId]))
                {
                    rows.AddRange(input.DataTable.Rows.Cast<DataRow>().Where(r => workstationId.Equals(new WorkstationId((string)r["NewId"]))));
                    recentSwitches.Remove(workstationId);
                }
            }

            // Rows are removed only after the loop, because removing them from the table while
            // enumerating its Rows would end the enumeration with an exception.
            foreach (DataRow dr in rows)
            {
                input.DataTable.Rows.Remove(dr);
            }

            return input;
        }

        /// <summary>
        /// Changes the given result and returns it. Each row's MachineId is looked up in Data;
        /// failing ids are removed from Data during the loop and their rows after it.
        /// </summary>
        private StatusDataResult FilterStatusDataResult(StatusDataResult input)
        {
            var result = input.Data;
            var removelist = new List<DataRow>();

            foreach (DataRow dr in input.DataTable.Rows)
            {
                var workstationId = new WorkstationId(dr["MachineId"].ToString());
                if (!Filter.Evaluate(result[workstationId]))
                {
                    removelist.Add(dr);
                    input.Data.Remove(workstationId);
                }
            }

            foreach (DataRow dr in removelist)
            {
                input.DataTable.Rows.Remove(dr);
            }

            return input;
        }

        /// <summary>
        /// Reads the MachineId of every row as a workstation id, in table order; an empty table
        /// gives an empty list.
        /// </summary>
        private List<WorkstationId> GetWorkstationsFromFilterData(StatusDataResult status)
        {
            var converted = new List<WorkstationId>();

            foreach (DataRow row in status.DataTable.Rows)
            {
                var workstation = new WorkstationId(row["MachineId"].ToString());
                converted.Add(workstation);
            }

            return converted;
        }
    }
}
