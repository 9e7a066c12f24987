using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The workstation status kept in the database. Reads, updates and removals go through the
    /// first data store; the second, which notifies, turns the database's changes into
    /// StatusChanged (the status changed since the last read) and StatusRemoved (the workstations
    /// deleted). With no stores given, the server's own stores are used.
    /// </summary>
    public class PersistedStatusProvider : IPartialWorkstationStatusProvider, IDisposable
    {
        private DataStoreAccessHelper Store { get; set; }

        private DataStoreAccessHelper NotifyingStore { get; set; }

        public PersistedStatusProvider()
            : this(ConsoleDataStoreAccess.CreateServerDataStoreAccess(false), ConsoleDataStoreAccess.CreateServerDataStoreAccess(true))
        {
        }

        public PersistedStatusProvider(DataStoreAccessHelper store, DataStoreAccessHelper notifyingStore)
        {
            Store = store;
            NotifyingStore = notifyingStore;
            NotifyingStore.SubscribeToLksNotifications(OnStatusChanged, EnterpiseNotification.LKSInsertUpdate);
            NotifyingStore.SubscribeToLksNotifications(OnStatusDeleted, EnterpiseNotification.LKSDelete);
        }

        #region IWorkstationStatusProvider
        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;
        public event Action<IEnumerable<WorkstationId>> StatusRemoved;
        #endregion

        #region IWorkstationStatusUpdater
        public void Update(IEnumerable<WorkstationStatus> workstationStatus)
        {
            foreach (WorkstationStatus status in workstationStatus)
            {
                Store.UpdateStatus(status);
            }
        }
        #endregion

        #region IWorkstationStatusRetriever
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            return Store.GetStatusData(workstations.ToList()).Data;
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            return Store.GetStatusData(items.ToList()).Data;
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            var wanted = new HashSet<StatusItemId>(items);
            return GetStatus(workstations).ToDictionary(
                pair => pair.Key,
                pair => new WorkstationStatus(pair.Key, pair.Value.StatusItems.Where(item => wanted.Contains(item.StatusItemId)).ToList()));
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            return Store.GetStatusData(productId, workstations.ToList()).Data;
        }

        /// <summary>
        /// The database's delete notification raises StatusRemoved for the workstations it removed.
        /// </summary>
        public IEnumerable<WorkstationId> Remove(IEnumerable<WorkstationId> workstations)
        {
            var list = workstations.ToList();
            Store.RemoveWorkstation(list);
            return list;
        }
        #endregion

        /// <summary>
        /// Stops the notifying store (its subscriptions and its look at the database).
        /// </summary>
        public void Dispose()
        {
            NotifyingStore.UnsubscribeFromNotifications(OnStatusChanged);
            NotifyingStore.UnsubscribeFromNotifications(OnStatusDeleted);
            NotifyingStore.Dispose();
        }

        private void OnStatusChanged(object sender, ChangeEventArgs args)
        {
            var handler = StatusChanged;
            if (handler != null)
            {
                var changed = Store.GetStatusDataRecent().Data.Values.ToList();
                if (changed.Count > 0)
                {
                    handler(this, new StatusChangedArgs(changed));
                }
            }
        }

        private void OnStatusDeleted(object sender, ChangeEventArgs args)
        {
            var handler = StatusRemoved;
            if (handler != null && args.DeletedWks.Count > 0)
            {
                handler(args.DeletedWks);
            }
        }
    }
}
