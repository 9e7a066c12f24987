/*
 * Keeps workstation status in memory as DataTables, with one row per workstation keyed by its id
 * string and one column per status item id, and exposes it through the data store access base
 * class. ComputedStatusStorage holds the current values. Its UpdateStatus writes rows and columns
 * under a lock, then raises OnStatusChanged with the workstations that carried items.
 * ComputedStatusDataStoreAccess wraps a storage instance and routes queries and updates to it.
 * When built with notifications, it also copies each reported change into a RecentChangesStore and
 * raises its own DBChanged event. RecentChangesStore collects changed values until
 * GetRecentChanges hands them out and starts a new empty table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// This is a non persistent DataStore (in memory) that is intended to be used with compute status clients
    /// It allows to perform some specific operations fast enough to run without delays on user threads
    /// </summary>
    public class ComputedStatusStorage
    {
        /// <summary>
        /// Current values: one row per workstation, keyed by MachineId, and one column per status
        /// item, named by GetColumnName. All access goes through m_Lock.
        /// </summary>
        private DataTable Status { get; set; }
        /// <summary>
        /// Status item ids that already have a column in Status. Add returning true is what
        /// triggers creating the column, so this set and the table's columns must stay in step.
        /// </summary>
        private HashSet<StatusItemId> Columns { get; set; }
        /// <summary>
        /// Workstation ids that have a row in Status. GetStatus(items) uses this as its workstation
        /// set.
        /// </summary>
        private HashSet<WorkstationId> Workstations { get; set; }
        /// <summary>
        /// Guards Status, Columns and Workstations for every read and write in this class.
        /// </summary>
        private object m_Lock;

        public ComputedStatusStorage()
        {
            m_Lock = new object();
            Status = CreateTable();
            Columns = new HashSet<StatusItemId>();
            Workstations = new HashSet<WorkstationId>();
        }

        /// <summary>
        /// Clear any subscribers for status changed event
        /// </summary>
        /// <remarks>
        /// This is intended to be used to avoid memory leaks when a long-living client is not referenced anymore.
        /// </remarks>
        public void ClearEventHandlers()
        {
            // Setting the event to null drops every subscriber at once, including accessors that
            // subscribed to this storage when it is shared.
            OnStatusChanged = null;
        }

        /// <summary>
        /// Invoked when status is changed (with only changed items)
        /// </summary>
        public event Action<IEnumerable<WorkstationStatus>> OnStatusChanged;

        #region Query Methods

        public IEnumerable<StatusItemId> GetColumns()
        {
            lock (m_Lock)
            {
                // Returns a snapshot list, so callers can enumerate it while other threads add
                // columns.
                return Columns.ToList();
            }
        }

        /// <summary>
        /// Gets all known status
        /// </summary>
        public StatusDataResult GetAllStatus()
        {
            DataTable result;
            lock (m_Lock)
            {
                // Copy takes schema and rows under the lock, so the returned table does not change
                // with later updates.
                result = Status.Copy();
            }
            return new DSAHStatusDataResult(result);
        }

        /// <summary>
        /// Gets status items that are known to this DataStore
        /// </summary>
        /// <param name="workstations">Set of workstations to return status for</param>
        public StatusDataResult GetStatus(IEnumerable<WorkstationId> workstations)
        {
            // Columns is passed as is and is only read inside the locked overload, so the columns
            // known at that moment are used.
            return GetStatus(workstations, Columns);
        }

        /// <summary>
        /// Gets status items that are known to this DataStore
        /// </summary>
        /// <param name="items">Set of items to include in the result</param>
        public StatusDataResult GetStatus(IEnumerable<StatusItemId> items)
        {
            // Workstations is enumerated inside the locked overload, so the result covers every
            // workstation that has a row at that moment.
            return GetStatus(Workstations, items);
        }

        /// <summary>
        /// Gets status items that are known to this DataStore
        /// </summary>
        /// <param name="workstations">Set of workstations to return status for</param>
        /// <param name="items">Set of items to include in the result</param>
        /// <exception cref="ArgumentNullException"/>
        public StatusDataResult GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            var result = CreateTable();

            lock (m_Lock)
            {
                // Builds a fresh column for each requested id that already has a column, copying
                // its name and type. Unknown ids are dropped without error. If items repeats an
                // id, adding the second column with the same name throws DuplicateNameException.
                var cols = items.Where(item => Columns.Contains(item))
                    .Select(item => new { item = item, col = Status.Columns[GetColumnName(item)] })
                    .Select(c => new DataColumn(c.col.ColumnName, c.col.DataType))
                    .ToArray();
                result.Columns.AddRange(cols);

                // ImportRow copies values by column name, so each imported row keeps MachineId
                // plus only the requested columns. Workstations with no row are skipped.
                foreach (var workstation in workstations)
                {
                    var rec = Status.Rows.Find(workstation.ToString());
                    if (rec != null)
                    {
                        result.ImportRow(rec);
                    }
                }
                // Marks the imported rows Unchanged, so the result carries no pending edits.
                result.AcceptChanges();
            }
            return new DSAHStatusDataResult(result);
        }

        public StatusDataResult GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            return GetStatus(workstations, Columns);
        }
        #endregion

        #region Modify Methods

        /// <summary>
        /// Updates the status for a set of workstation
        /// </summary>
        /// <param name="workstationStatus">Set of workstations and status to update</param>
        /// <returns>Status of the workstations that had updates</returns>
        /// <exception cref="ArgumentNullException"/>
        public IEnumerable<WorkstationStatus> UpdateStatus(IEnumerable<WorkstationStatus> workstationStatus)
        {
            if (workstationStatus == null)
            {
                throw new ArgumentNullException("workstationStatus");
            }

            // Collects the input entries that carried at least one item. This list is both the
            // return value and the event payload.
            var changes = new List<WorkstationStatus>();

            lock (m_Lock)
            {
                foreach (var machineStatus in workstationStatus)
                {
                    //Fetch the row for the workstation -- create a new one if none was found
                    var machineId = machineStatus.WorkstationId.ToString();
                    // Rows are found by the workstation id string, which CreateTable made the
                    // primary key.
                    var data = Status.Rows.Find(machineId);
                    if (data == null)
                    {
                        data = Status.NewRow();
                        data["MachineId"] = machineId;
                        Status.Rows.Add(data);
                        // The row and the Workstations entry are added together, so
                        // GetStatus(items) sees the new workstation.
                        Workstations.Add(machineStatus.WorkstationId);
                    }

                    // An entry with no items still creates an empty row but is not reported as a
                    // change. Values equal to the stored ones are still reported, since no
                    // comparison is made.
                    if (machineStatus.StatusItems.Any())
                    {
                        changes.Add(machineStatus);
                    }

                    //Set the data in that row for all status items of interest
                    foreach (var status in machineStatus.StatusItems)
                    {
                        string colName = GetColumnName(status.StatusItemId);
                        // The first item seen for an id creates its column with that item's Type.
                        // Later values for the same id go into that column with its fixed type.
                        if (Columns.Add(status.StatusItemId))
                        {
                            Status.Columns.Add(colName, status.Type);
                        }
                        data[colName] = status.Value;
                    }
                    // Accepting after each workstation keeps every row in the Unchanged state.
                    Status.AcceptChanges();
                }
            }

            // The event is raised after the lock is released, so subscribers run without holding
            // m_Lock.
            if (changes.Any())
            {
                NotifyStatusChanged(changes);
            }

            // The returned entries are the input objects themselves, in input order.
            return changes;
        }

        /// <summary>
        /// Removes the specified set of workstations and status entries for it
        /// </summary>
        /// <param name="workstations">Set of workstation Ids to remove</param>
        /// <returns>Set of workstations removed from the data store</returns>
        /// <exception cref="ArgumentNullException"/>
        public IEnumerable<WorkstationId> RemoveWorkstation(IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            // A set, so an id repeated in the input is reported once. Ids with no row are not
            // reported.
            var result = new HashSet<WorkstationId>();

            lock (m_Lock)
            {
                foreach (var workstation in workstations)
                {
                    var data = Status.Rows.Find(workstation.ToString());
                    if (data != null)
                    {
                        // Only the row is removed. Its columns stay in Status and Columns even if
                        // no workstation uses them any more.
                        Status.Rows.Remove(data);
                        Workstations.Remove(workstation);
                        result.Add(workstation);
                    }
                }
            }

            return result;
        }

        #endregion Modify methods

        #region Helper methods

        private void NotifyStatusChanged(IEnumerable<WorkstationStatus> status)
        {
            // Copying to a local keeps the null check and the call on the same delegate if another
            // thread unsubscribes between them.
            var handler = OnStatusChanged;
            if (handler != null)
            {
                handler(status);
            }
        }

        private DataTable CreateTable()
        {
            var result = new DataTable();
            // Added without a type, so it holds strings. As primary key it makes Rows.Find work
            // and rejects a second row for the same workstation.
            result.Columns.Add("MachineId");
            result.PrimaryKey = new DataColumn[] { result.Columns[0] };
            return result;
        }

        private string GetColumnName(StatusItemId item)
        {
            // For product guid aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee and item Id 7 this yields
            // tblaaaaaaaa_bbbb_cccc_dddd_eeeeeeeeeeee_Status_7. It must stay identical to
            // RecentChangesStore.GetColumnName.
            return "tbl" + item.ProductId.Guid.ToString("D").Replace("-", "_") + "_Status_" + item.Id;
        }

        #endregion Helper methods
    }

    /// <summary>
    /// A specialized data store access for products that support computed status storage
    /// </summary>
    public class ComputedStatusDataStoreAccess : DataStoreAccessBase
    {
        #region Constructors

        public ComputedStatusDataStoreAccess(bool withNotification)
            : this(withNotification, new ComputedStatusStorage())
        { }

        /// <summary>
        /// Passing one storage to several accessors lets them share status data, while each keeps
        /// its own recent-change buffer. Without notifications, HandleStatusUpdate is never
        /// attached, so the recent buffer stays empty and this accessor's subscribers are never
        /// called.
        /// </summary>
        public ComputedStatusDataStoreAccess(bool withNotification, ComputedStatusStorage storage)
        {
            Storage = storage;
            RecentChanges = new RecentChangesStore();
            if (withNotification)
            {
                this.Storage.OnStatusChanged += this.HandleStatusUpdate;
            }
        }

        #endregion Constructors

        #region Properties

        private ComputedStatusStorage Storage { get; set; }
        private RecentChangesStore RecentChanges { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Accepts the product only if every column has the Computed flag. Otherwise it throws
        /// DataStoreException naming the first column without it. It returns false when all columns
        /// pass.
        /// </summary>
        public override bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns)
        {
            foreach (var column in columns)
            {
                if ((column.Options & StatusItemOptions.Computed) != StatusItemOptions.Computed)
                {
                    string error = string.Format("Column {0} is not a computed column", column.StatusItemId);
                    throw new DataStoreException(error);
                }
            }
            return false;
        }

        /// <summary>
        /// Same check as CheckProductLoadin. No table is built here, because the storage adds each
        /// column on the first update that carries it.
        /// </summary>
        public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            foreach (var column in columns)
            {
                if ((column.Options & StatusItemOptions.Computed) != StatusItemOptions.Computed)
                {
                    string error = string.Format("Column {0} is not a computed column", column.StatusItemId);
                    throw new DataStoreException(error);
                }
            }
            return false;
        }

        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            // Returns 1 when the entry had at least one status item and 0 otherwise.
            int count = Storage.UpdateStatus(new List<WorkstationStatus>() { workstationStatus }).Count();
            return count;
        }

        public override StatusDataResult GetStatusData(ProductId product, List<WorkstationId> workstationGuids)
        {
            // Keeps only known columns of the given product, so the result has MachineId plus that
            // product's columns.
            var columns = Storage.GetColumns().Where(column => column.ProductId.Equals(product));
            return Storage.GetStatus(workstationGuids, columns);
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            return Storage.GetStatus(workstationGuids);
        }

        public override StatusDataResult GetStatusDataAll()
        {
            return Storage.GetAllStatus();
        }

        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            return Storage.GetStatus(statusItemsIds);
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            // Drains the buffer, so each call returns only the changes made since the previous
            // call on this accessor.
            return this.RecentChanges.GetRecentChanges();
        }

        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            // Reads and drains the same buffer as GetStatusDataRecent, so a call to either one
            // removes changes the other would have returned.
            return this.RecentChanges.GetRecentChanges();
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing)
            {
                // Clears this accessor's subscribers and detaches it from the storage, which may
                // outlive it if shared. Removing a handler that was never added has no effect.
                this.OnStatusChanged = null;
                this.Storage.OnStatusChanged -= HandleStatusUpdate;
            }
        }

        public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            // Pending recent changes are dropped first, so a removed workstation does not show up
            // in the next recent result. The count covers only workstations that had a row in
            // storage.
            RecentChanges.RemoveWorkstations(workstationGuids);
            return Storage.RemoveWorkstation(workstationGuids).Count();
        }

        #endregion Methods

        #region IDataStoreAccess.dll interface methods

        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            if (delegateChanged == null)
            {
                throw new ArgumentNullException("delegateChanged");
            }
            // HandleStatusUpdate only ever raises LKSInsertUpdate, so other notification kinds are
            // rejected.
            if (notifType != EnterpiseNotification.LKSInsertUpdate)
            {
                throw new ArgumentException("ComputedStatusDataStoreAccess only supports notification for LKSInsertUpdate");
            }
            OnStatusChanged += delegateChanged;
        }

        public override void UnsubscribeFromNotifications(DataStoreAccessHelper.DBChanged delegateChanged)
        {
            if (delegateChanged == null)
            {
                throw new ArgumentNullException("delegateChanged");
            }

            OnStatusChanged -= delegateChanged;
        }


        #endregion
       

        #region Old IDataStoreAccess methods implementation

        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
        {
            throw new NotImplementedException();
        }

        public override string GetWorkstationName(WorkstationId wksId)
        {
            throw new NotImplementedException();
        }

        public override bool DeleteProductStatusTable(ProductId productId)
        {
            throw new NotImplementedException();
        }

        public override bool IsProductTableCreated(ProductId productId)
        {
            throw new NotImplementedException();
        }

        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            throw new NotImplementedException();
        }

        public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            throw new NotImplementedException();
        }

        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            throw new NotImplementedException();
        }

        public override List<WorkstationId> GetAllWorkstations()
        {
            throw new NotImplementedException();
        }

        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            throw new NotImplementedException();
        }

        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            throw new NotImplementedException();
        }

        public override int DeleteOldHistory(DateTime deleteToIncl)
        {
            throw new NotImplementedException();
        }

        public override int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            throw new NotImplementedException();
        }

        public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Status change notifications

        private event DataStoreAccessHelper.DBChanged OnStatusChanged;
        private void HandleStatusUpdate(IEnumerable<WorkstationStatus> statusSet)
        {
            // Runs on the thread that called ComputedStatusStorage.UpdateStatus. Each item is
            // copied into the recent buffer before subscribers are told.
            foreach (var workstation in statusSet)
            {
                foreach (var statusItem in workstation.StatusItems)
                {
                    RecentChanges.AddChange(workstation.WorkstationId, statusItem);
                }
            }
            var handler = OnStatusChanged;
            if (handler != null)
            {
                // The arguments only name the kind of change, so subscribers must read the data
                // through the query methods.
                handler(this, new ChangeEventArgs(EnterpiseNotification.LKSInsertUpdate));
            }
        }

        #endregion Status change notifications

        protected internal override byte[] StatusTimeStamp
        {
            get
            {
                // This store keeps no timestamp: the getter yields null and assigned values are
                // discarded.
                return null;
            }
            set
            {
                //Don't do anything
            }
        }

        protected internal override byte[] SwitchesTimeStamp
        {
            get
            {
                return null;
            }
            set
            {
                //Don't do anything
            }
        }
    }

    /// <summary>
    /// Holds the latest value of each changed status item per workstation until a reader takes
    /// them.
    /// </summary>
    public class RecentChangesStore
    {
        public RecentChangesStore()
        {
            m_Lock = new object();
            RecentChanges = CreateTable();
            StatusItems = new HashSet<StatusItemId>();
        }

        #region Methods

        public StatusDataResult GetRecentChanges()
        {
            DataTable recent;
            StatusDataResult result;

            lock (m_Lock)
            {
                // The current table is handed out whole and then replaced, so the store no longer
                // writes to the caller's table.
                recent = RecentChanges;
                result = new DSAHStatusDataResult(recent);
                // StatusItems must be cleared together with the table swap. Otherwise a later
                // AddChange would skip creating the column in the new table, and the value
                // assignment would fail.
                StatusItems.Clear();
                RecentChanges = CreateTable();
            }

            return result;
        }

        public void AddChange(WorkstationId workstationId, StatusItem item)
        {
            if (workstationId == null)
            {
                throw new ArgumentNullException("workstationId");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            lock (m_Lock)
            {
                string column_name = GetColumnName(item.StatusItemId);
                // As in the main storage, the first change seen for an id fixes that column's type
                // in the current table.
                if (StatusItems.Add(item.StatusItemId))
                {
                    RecentChanges.Columns.Add(column_name, item.Type);
                }
                var machineId = workstationId.ToString();

                var rec = RecentChanges.Rows.Find(machineId);
                if (rec == null)
                {
                    rec = RecentChanges.NewRow();
                    rec["MachineId"] = machineId;
                    RecentChanges.Rows.Add(rec);
                }
                // A later change to the same item on the same workstation overwrites the earlier
                // one, so only the latest value is handed out.
                rec[column_name] = item.Value;

                RecentChanges.AcceptChanges();
            }
        }

        public void RemoveWorkstations(IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            lock (m_Lock)
            {
                foreach (var workstation in workstations)
                {
                    // Workstations with no pending changes are skipped. Columns stay even if no
                    // row uses them any more.
                    var data = RecentChanges.Rows.Find(workstation.ToString());
                    if (data != null)
                    {
                        RecentChanges.Rows.Remove(data);
                    }
                }
            }
        }

        #endregion Methods

        #region Helper Methods

        private DataTable CreateTable()
        {
            var result = new DataTable();
            result.Columns.Add("MachineId");
            result.PrimaryKey = new DataColumn[] { result.Columns[0] };
            return result;
        }

        /// <summary>
        /// Same format as ComputedStatusStorage.GetColumnName, so a status item gets the same
        /// column name in both tables.
        /// </summary>
        private string GetColumnName(StatusItemId item)
        {
            return "tbl" + item.ProductId.Guid.ToString("D").Replace("-", "_") + "_Status_" + item.Id;
        }
        
        #endregion

        #region Properties

        private DataTable RecentChanges { get; set; }
        private HashSet<StatusItemId> StatusItems { get; set; }
        private object m_Lock;
        #endregion Properties
    }
}
