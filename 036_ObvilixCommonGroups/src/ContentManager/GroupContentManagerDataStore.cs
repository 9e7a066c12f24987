/*
 * Wraps the core server's workstation status provider with a short-lived cache and a notification
 * thread. GetStatus for a workstation list reuses a cached entry that covers every requested
 * workstation; otherwise it queries the provider and caches the result. Provider status changes
 * and data store workstation deletions are merged into a pending map and handed to a worker
 * thread. That thread drops cache entries holding those workstations, then raises StatusChanged. A
 * one-minute timer removes entries by age, and Shutdown stops the timer, unsubscribes and ends the
 * foreground notification thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups.ContentManager
{
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Datastore;
    using System.Threading;
    using IStatusProvider = Console.SDK.IWorkstationStatusProvider;
    using StatusChangeDelegate = System.Action<Console.SDK.IWorkstationStatusProvider, Console.SDK.StatusChangedArgs>;

    internal class GroupContentManagerDataStore : IWorkstationStatusProvider
    {
        #region public properties
        public event StatusChangeDelegate StatusChanged;
        #endregion

        #region nested classes

        /// <summary>
        /// One cached provider result: the workstation set it covers, the status map that was
        /// returned, and its creation time.
        /// </summary>
        internal class CacheEntry
        {
            #region properties
            private int HashCode { get; set; }
            public HashSet<WorkstationId> Workstations { get; private set; }
            public Dictionary<WorkstationId, WorkstationStatus> StatusData { get; private set; }
            public DateTime Age { get; private set; }
            #endregion

            public CacheEntry(Dictionary<WorkstationId, WorkstationStatus> statusData)
            {
                HashCode = 0;
                Age = DateTime.Now;
                Workstations = new HashSet<WorkstationId>(statusData.Keys);
                StatusData = statusData;
            }

            /// <summary>
            /// True when every given workstation is in this entry. A cached {A,B,C} matches a
            /// request for {A,B}, and it also matches an empty request. The returned map can
            /// therefore hold more workstations than were asked for.
            /// </summary>
            public bool Match(IEnumerable<WorkstationId> workstations)
            {
                foreach (var workstation in workstations)
                {
                    if (!Workstations.Contains(workstation))
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Compares hash codes first, then requires every workstation of the other entry to be
            /// in this one.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as CacheEntry;
                if (other == null)
                    return false;
                if (GetHashCode() != other.GetHashCode())
                    return false;

                return Match(other.Workstations);
            }

            /// <summary>
            /// Computes the XOR of the workstation hashes on first use and keeps it, so workstation
            /// order does not matter. Zero also means not yet computed, so a set whose XOR is zero
            /// is recomputed on each call, with the same result.
            /// </summary>
            public override int GetHashCode()
            {
                if (HashCode == 0)
                {
                    foreach (var workstation in Workstations)
                    {
                        HashCode ^= workstation.GetHashCode();
                    }
                }
                return HashCode;
            }
        }
        #endregion

        #region private properties
        /// <summary>
        /// Guards Cache and ChangedWorkstations, which are used by caller threads, the timer
        /// callback and the notification thread.
        /// </summary>
        private object m_SyncLock;
        private List<CacheEntry> Cache { get; set; }
        private System.Threading.Timer ValidateCacheTimer { get; set; }
        private TimeSpan CacheExpiryPeriod { get; set; }
        private Obvilix.Console.Common.Tracing Tracer { get; set; }
        private Obvilix.Console.SDK.Datastore.DataStoreAccessHelper SubscriberDataStore { get; set; }
        private IStatusProvider StatusProvider { get; set; }
        private bool RunNotificationThread { get; set; }
        private Thread NotificationEvaluationThread { get; set; }
        private AutoResetEvent NotificationEvent { get; set; }
        /// <summary>
        /// Holds the latest status per workstation since the last notification pass. A later change
        /// for the same workstation overwrites the earlier one.
        /// </summary>
        private Dictionary<WorkstationId, WorkstationStatus> ChangedWorkstations { get; set; }
        #endregion
        #region private methods
        /// <summary>
        /// The notification thread starts first and waits on NotificationEvent before doing
        /// anything. The event is set only by the handlers subscribed further down.
        /// </summary>
        public GroupContentManagerDataStore(GroupContentManager manager, Obvilix.Console.Common.Tracing tracer)
        {
            m_SyncLock = new object();
            Tracer = tracer;
            RunNotificationThread = true;
            ChangedWorkstations = new Dictionary<WorkstationId, WorkstationStatus>();
            NotificationEvent = new AutoResetEvent(false);
            NotificationEvaluationThread = new Thread(PerformNotificationThread);
            NotificationEvaluationThread.Start();

            SubscriberDataStore = manager.CoreServer.CreateDataStoreAccessHelper(true);
            SubscriberDataStore.SubscribeToLksNotifications(HandleDeleteEvent, EnterpiseNotification.LKSTableDeleted);

            StatusProvider = manager.CoreServer.WorkstationStatus;
            StatusProvider.StatusChanged += HandleStatusChangedEvent;

            CacheExpiryPeriod = new TimeSpan(0, 1, 0);
            Cache = new List<CacheEntry>();
            ValidateCacheTimer = new Timer(ValidateCacheCallback, null, CacheExpiryPeriod, CacheExpiryPeriod);

            // Queries status data for one default-constructed workstation id. The result is not
            // kept.
            var workstation = new List<WorkstationId>() { new Obvilix.Console.Common.WorkstationId() };
            SubscriberDataStore.GetStatusData(workstation);
        }

        /// <summary>
        /// The timer is disposed first, so no further expiry ticks are scheduled. After the flag is
        /// cleared, the Set wakes the thread for one last pass that delivers any changes still
        /// pending, and then the loop condition ends it. Join waits for that pass before the helper
        /// is disposed.
        /// </summary>
        public void Shutdown()
        {
            if (ValidateCacheTimer != null)
            {
                ValidateCacheTimer.Dispose();
                ValidateCacheTimer = null;
            }

            StatusProvider.StatusChanged -= HandleStatusChangedEvent;
            SubscriberDataStore.UnsubscribeFromNotifications(HandleDeleteEvent);

            RunNotificationThread = false;
            NotificationEvent.Set();

            NotificationEvaluationThread.Join();
            SubscriberDataStore.Dispose();
        }

        /// <summary>
        /// Each wake-up drains every change gathered since the last pass, however many Sets came in
        /// between. An exception is traced and the loop goes back to waiting.
        /// </summary>
        private void PerformNotificationThread()
        {
            while (RunNotificationThread)
            {
                NotificationEvent.WaitOne();
                try
                {
                    StatusChangedArgs args;
                    StatusChangeDelegate evt;
                    lock (m_SyncLock)
                    {
                        args = new StatusChangedArgs(ChangedWorkstations.Values);
                        ChangedWorkstations.Clear();

                        // UpdateCache takes m_SyncLock again, which works because the lock is
                        // reentrant on the same thread.
                        UpdateCache(args.Workstations);
                    }
                    // Subscribers run outside the lock, so handler work does not block threads
                    // recording changes or reading the cache. The delegate is copied to a local so
                    // an unsubscribe between the null check and the call cannot leave it null.
                    evt = StatusChanged;
                    if (evt != null)
                    {
                        evt(this, args);
                    }
                }
                catch (ThreadAbortException)
                {
                    Tracer.Trace("Handled thread abort exception while notifying subscibers of datastore changed");
                }
                catch (Exception exception)
                {
                    Tracer.Error("Error while notifying subscribers of DataStore changes", exception);
                }
            }
        }

        /// <summary>
        /// Ignores notifications with no workstations. Otherwise it records each status under its
        /// workstation id and wakes the notification thread.
        /// </summary>
        private void HandleStatusChangedEvent(object sender, StatusChangedArgs args)
        {
            var workstations = args.Workstations;
            if (workstations.Any())
            {
                lock (m_SyncLock)
                {
                    foreach (var status in args.Status)
                    {
                        ChangedWorkstations[status.WorkstationId] = status;
                    }
                }

                NotificationEvent.Set();
            }
        }

        /// <summary>
        /// A deleted workstation is recorded as a new WorkstationStatus built from its id alone, so
        /// it reaches subscribers and cache invalidation like any other change.
        /// </summary>
        private void HandleDeleteEvent(object sender, Obvilix.Console.SDK.Datastore.ChangeEventArgs args)
        {
            if (args.DeletedWks.Any())
            {
                lock (m_SyncLock)
                {
                    foreach (var workstationId in args.DeletedWks)
                    {
                        ChangedWorkstations[workstationId] = new WorkstationStatus(workstationId);
                    }
                }

                NotificationEvent.Set();
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// The lookup and the insert are separate locked steps with the provider query between
        /// them, so two callers that miss at once may each query and add an entry for the same
        /// workstations. The first matching entry in list order wins.
        /// </summary>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            CacheEntry entry = null;
            lock (m_SyncLock)
            {
                foreach (var cache in Cache)
                {
                    if (cache.Match(workstations))
                    {
                        entry = cache;
                        break;
                    }
                }
            }

            if (entry == null)
            {
                var statusData = StatusProvider.GetStatus(workstations);
                entry = new CacheEntry(statusData);
                lock (m_SyncLock)
                {
                    Cache.Add(entry);
                }
            }

            return entry.StatusData;
        }

        /// <summary>
        /// This overload and the two below go straight to the provider, and they neither read nor
        /// fill the cache.
        /// </summary>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            return StatusProvider.GetStatus(items);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            return StatusProvider.GetStatus(workstations, items);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            return StatusProvider.GetStatus(productId, workstations);
        }
        
        #endregion

        /// <summary>
        /// Removes every entry that contains any changed workstation. ToList copies the matches
        /// first, so Cache is not changed while the Where query enumerates it. List.Remove finds
        /// the entry through CacheEntry.Equals.
        /// </summary>
        private void UpdateCache(IEnumerable<WorkstationId> workstations)
        {
            lock (m_SyncLock)
            {
                foreach (var workstation in workstations)
                {
                    var entries = Cache.Where(entry => entry.Workstations.Contains(workstation));
                    foreach (var entry in entries.ToList())
                    {
                        Cache.Remove(entry);
                    }
                }
            }
        }

        private void ValidateCacheCallback(object ignored)
        {
            // Entries live between one and two minutes. For example, an entry created at 30 s is
            // kept at the 60 s tick, whose cutoff is 0 s, and removed at the 120 s tick, whose
            // cutoff is 60 s.
            var expiryDate = DateTime.Now - CacheExpiryPeriod;
            List<CacheEntry> entries;
            lock (m_SyncLock)
            {
                // The loop runs over a copy so that entries can be removed from Cache during it.
                entries = new List<CacheEntry>(Cache);
                foreach (var entry in entries)
                {
                    if (entry.Age < expiryDate)
                    {
                        Cache.Remove(entry);
                    }
                }
            }
        }
    }
}
