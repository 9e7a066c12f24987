/*
 * Presents one workstation status provider built from two partial stores: status items whose ids
 * are in ComputedItems are written to and read from the computed store, and all other items go to
 * the persisted store. Reads split the requested items between the stores and query only the
 * stores that are needed. Their per-workstation results are combined with StatusMerger, and each
 * status is then trimmed to the requested items. Persisted-store changes are merged with computed
 * data and re-raised at once, while computed-store changes are queued in ChangedWorkstations and
 * reported later through a DelayedEvent. Both internal change events are re-raised as
 * StatusChanged.
 */
namespace Obvilix.Console.DataStore
{
    using System.Collections.Generic;
    using System.Linq;
    using System;

    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;

    public class WorkstationStatusProvider : IAdvancedWorkstationStatusProvider
    {
        #region Private Data Members

        /// <summary>
        /// Ids of status items served by the computed store. The set starts empty, so every item
        /// goes to the persisted store until callers add ids through ComputedItems.
        /// </summary>
        private HashSet<StatusItemId> m_ComputedItems;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Uses a new ComputedStatusProvider as the computed store.
        /// </summary>
        public WorkstationStatusProvider(IPartialWorkstationStatusProvider persistedStore)
            : this(persistedStore, new ComputedStatusProvider())
        {
        }

        public WorkstationStatusProvider(IPartialWorkstationStatusProvider persistedStore, IPartialWorkstationStatusProvider computedStore)
        {
            PersistedStore = persistedStore;
            ComputedStore = computedStore;
            m_ComputedItems = new HashSet<StatusItemId>();
            Merger = new StatusMerger();

            // Both internal change events feed StatusChanged, so its subscribers see persisted and
            // computed changes alike, with this provider as sender.
            PersistedStatusChanged += (s, a) => HandleStatusChange(s, a);
            ComputedStatusChanged += (s, a) => HandleStatusChange(s, a);

            PersistedStore.StatusChanged += (s, a) => HandlePersistentStoreChange(s, a);
            PersistedStore.StatusRemoved += (s) => HandlePersistentStoreRemove(s);
            ComputedStore.StatusChanged += (s, a) => HandleComputedStoreChange(s, a);
            ComputedStore.StatusRemoved += (s) => HandleComputedStoreRemove(s);

            // Fire on this event leads to NotifyComputedChanged, which reports the workstations
            // queued in ChangedWorkstations.
            ComputedStoreChangedEvent = new DelayedEvent(() => NotifyComputedChanged());
            ChangedWorkstations = new HashSet<WorkstationId>();
        }

        #endregion

        #region Public Events

        public event Action<IEnumerable<WorkstationId>> StatusRemoved;

        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;

        public event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> ComputedStatusChanged;

        public event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> PersistedStatusChanged;

        #endregion

        #region Public Properties

        private IPartialWorkstationStatusProvider PersistedStore { get; set; }

        private IPartialWorkstationStatusProvider ComputedStore { get; set; }

        /// <summary>
        /// Returns the live set, not a copy, so ids added here change routing for later Update and
        /// GetStatus calls.
        /// </summary>
        public ICollection<StatusItemId> ComputedItems
        {
            get
            {
                return m_ComputedItems;
            }
        }
        /// <summary>
        /// Workstations whose computed status changed since the last NotifyComputedChanged; access
        /// is guarded by locking the set itself.
        /// </summary>
        private HashSet<WorkstationId> ChangedWorkstations { get; set; }

        public DelayedEvent ComputedStoreChangedEvent { get; private set; }

        private StatusMerger Merger { get; set; }

        #endregion

        #region Public Methods

        public void Update(IEnumerable<WorkstationStatus> workstationStatus)
        {
            // Splits each incoming status by item id. For a workstation W with computed item A and
            // persisted item B, the computed store gets W:[A] and the persisted store gets W:[B].
            // A workstation with no items on one side is left out of that side's update.
            List<WorkstationStatus> computedUpdate = workstationStatus
                .Select(status => new { status, items = status.StatusItems.Where(item => ComputedItems.Contains(item.StatusItemId)) })
                .Where(c => c.items.Any())
                .Select(c => new WorkstationStatus(c.status.WorkstationId, c.items.ToList())).ToList();

            // A store is called only when it has something to write.
            if (computedUpdate.Any())
            {
                ComputedStore.Update(computedUpdate);
            }

            // workstationStatus is enumerated a second time here, so it must yield the same
            // statuses again.
            List<WorkstationStatus> persistedUpdate = workstationStatus
               .Select(status => new { status, items = status.StatusItems.Where(item => !ComputedItems.Contains(item.StatusItemId)) })
               .Where(c => c.items.Any())
               .Select(c => new WorkstationStatus(c.status.WorkstationId, c.items.ToList())).ToList();

            if (persistedUpdate.Any())
            {
                PersistedStore.Update(persistedUpdate);
            }
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            // An empty list skips both stores and returns an empty dictionary.
            if (workstations.Any())
            {
                Dictionary<WorkstationId, WorkstationStatus> persistedStatus = PersistedStore.GetStatus(workstations);
                Dictionary<WorkstationId, WorkstationStatus> computedStatus = ComputedStore.GetStatus(workstations);

                Dictionary<WorkstationId, WorkstationStatus> result = Merger.Merge(persistedStatus, computedStatus);

                return result;
            }

            return new Dictionary<WorkstationId, WorkstationStatus>();
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            Dictionary<WorkstationId, WorkstationStatus> result;

            // Requested ids are split by ComputedItems, and only stores holding some of them are
            // queried. With an empty items list both lists are empty, and the persisted store is
            // asked with no ids.
            List<StatusItemId> computedIds = items.Where(item => ComputedItems.Contains(item)).ToList();
            List<StatusItemId> persistedIds = items.Where(item => !ComputedItems.Contains(item)).ToList();

            if (computedIds.Any() && persistedIds.Any())
            {
                Dictionary<WorkstationId, WorkstationStatus> persistedStatus = PersistedStore.GetStatus(persistedIds);
                Dictionary<WorkstationId, WorkstationStatus> computedStatus = ComputedStore.GetStatus(computedIds);
                result = Merger.Merge(persistedStatus, computedStatus);
            }
            else if (computedIds.Any())
            {
                result = ComputedStore.GetStatus(computedIds);
            }
            else
            {
                result = PersistedStore.GetStatus(persistedIds);
            }

            // Each status is cut down to the requested ids plus MachineId. The HashSet makes each
            // lookup in FilterStatus a hash check.
            HashSet<StatusItemId> hashedItems = new HashSet<StatusItemId>(items);
            result = result.Values.Select(status => FilterStatus(status, hashedItems))
                    .ToDictionary(i => i.WorkstationId);
            return result;
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (workstations.Any())
            {
                Dictionary<WorkstationId, WorkstationStatus> result;

                // Same routing as the item-only overload, with each store limited to the given
                // workstations.
                List<StatusItemId> computedIds = items.Where(item => ComputedItems.Contains(item)).ToList();
                List<StatusItemId> persistedIds = items.Where(item => !ComputedItems.Contains(item)).ToList();

                if (computedIds.Any() && persistedIds.Any())
                {
                    Dictionary<WorkstationId, WorkstationStatus> persistedStatus = PersistedStore.GetStatus(workstations, persistedIds);
                    Dictionary<WorkstationId, WorkstationStatus> computedStatus = ComputedStore.GetStatus(workstations, computedIds);
                    result = Merger.Merge(persistedStatus, computedStatus);
                }
                else if (computedIds.Any())
                {
                    result = ComputedStore.GetStatus(workstations, computedIds);
                }
                else
                {
                    result = PersistedStore.GetStatus(workstations, persistedIds);
                }

                HashSet<StatusItemId> hashedItems = new HashSet<StatusItemId>(items);
                result = result.Values.Select(status => FilterStatus(status, hashedItems))
                        .ToDictionary(i => i.WorkstationId);
                return result;
            }

            return new Dictionary<WorkstationId, WorkstationStatus>();
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            if (workstations.Any())
            {
                Dictionary<WorkstationId, WorkstationStatus> persistedStatus = PersistedStore.GetStatus(productId, workstations);
                // The product filter applies only to the persisted store; computed items are
                // fetched for every given workstation.
                Dictionary<WorkstationId, WorkstationStatus> computedStatus = ComputedStore.GetStatus(workstations);

                Dictionary<WorkstationId, WorkstationStatus> result = Merger.Merge(persistedStatus, computedStatus);

                return result;
            }

            return new Dictionary<WorkstationId, WorkstationStatus>();
        }

        public IEnumerable<WorkstationId> Remove(IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            if (workstations.Any())
            {
                // The returned ids come from the computed store's Remove; the persisted store's
                // result is not used.
                IEnumerable<WorkstationId> removed = ComputedStore.Remove(workstations);
                PersistedStore.Remove(workstations);

                return removed;
            }

            // Empty input is returned as is, without touching either store.
            return workstations;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps the requested items. MachineId is kept whenever it is present, whether or not it
        /// was requested.
        /// </summary>
        private WorkstationStatus FilterStatus(WorkstationStatus status, IEnumerable<StatusItemId> items)
        {
            IEnumerable<StatusItem> filteredItems =
                from item in status.StatusItems
                where items.Contains(item.StatusItemId) || item.StatusItemId.Equals(StatusItemIdConstants.MachineId)
                select item;

            WorkstationStatus result = new WorkstationStatus(status.WorkstationId, filteredItems.ToList());

            return result;
        }

        private void HandleStatusChange(IAdvancedWorkstationStatusProvider sender, StatusChangedArgs args)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot lead to invoking null.
            var s = StatusChanged;
            if (s != null)
            {
                s(this, args);
            }
        }

        private void HandlePersistentStoreChange(IWorkstationStatusProvider sender, StatusChangedArgs args)
        {
            var s = PersistedStatusChanged;
            if (s != null)
            {
                // Adds current computed items for the same workstations before raising, so
                // listeners get the full merged status. ToDictionary throws if a workstation
                // appears twice in args.Status.
                Dictionary<WorkstationId, WorkstationStatus> persistedData = args.Status.ToDictionary(i => i.WorkstationId);
                Dictionary<WorkstationId, WorkstationStatus> computedData = ComputedStore.GetStatus(persistedData.Keys);

                Dictionary<WorkstationId, WorkstationStatus> result = Merger.Merge(persistedData, computedData);

                s(this, new StatusChangedArgs(result.Values));
            }
        }

        private void HandlePersistentStoreRemove(IEnumerable<WorkstationId> workstations)
        {
            // Removed workstations are dropped from the pending computed-change set, so a later
            // notification does not report them.
            UpdateComputedChanged(new List<WorkstationId>(), workstations);
            var s = StatusRemoved;
            if (s != null)
            {
                // The computed store is cleared of these workstations, and StatusRemoved is
                // raised, only when StatusRemoved has subscribers.
                ComputedStore.Remove(workstations);
                s(workstations);
            }
        }

        private void HandleComputedStoreChange(IWorkstationStatusProvider sender, StatusChangedArgs args)
        {
            // Queues the changed workstations and leaves the report to ComputedStoreChangedEvent.
            // Because ids accumulate until NotifyComputedChanged clears them, one callback reports
            // every workstation changed since the last report, however many Fire calls come first.
            UpdateComputedChanged(args.Workstations, new List<WorkstationId>());

            ComputedStoreChangedEvent.Fire();
        }

        private void HandleComputedStoreRemove(IEnumerable<WorkstationId> workstations)
        {
            UpdateComputedChanged(new List<WorkstationId>(), workstations);
            var s = StatusRemoved;
            if (s != null)
            {
                // Mirrors a computed-store removal into the persisted store, again only when
                // StatusRemoved has subscribers.
                PersistedStore.Remove(workstations);
                s(workstations);
            }
        }

        private void UpdateComputedChanged(IEnumerable<WorkstationId> updated, IEnumerable<WorkstationId> removed)
        {
            // Additions run before removals, so an id present in both lists ends up removed.
            lock (ChangedWorkstations)
            {
                foreach (var id in updated)
                {
                    ChangedWorkstations.Add(id);
                }
                foreach (var id in removed)
                {
                    ChangedWorkstations.Remove(id);
                }
            }
        }

        private void NotifyComputedChanged()
        {
            var s = ComputedStatusChanged;
            if (s != null)
            {
                Dictionary<WorkstationId, WorkstationStatus> result;
                // Reading and clearing under one lock stops ids queued by a concurrent
                // UpdateComputedChanged from being cleared without being reported. The lock is
                // held while both stores are queried. If the set is empty, GetStatus returns an
                // empty dictionary and listeners get args with no statuses.
                lock (ChangedWorkstations)
                {
                    result = GetStatus(ChangedWorkstations);
                    ChangedWorkstations.Clear();
                }
                StatusChangedArgs args = new StatusChangedArgs(result.Values);
                s(this, args);
            }
        }

        #endregion
    }
}
