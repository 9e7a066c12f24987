/*
 * Narrows data store results to the rows that belong to the configured server and tags outgoing
 * status updates with that server's id. The constructor builds, once, a ServerId status item and
 * two DataTable filter expressions from ServerConfig.Instance.ServerId. Each overridden query
 * calls the inner query and passes its DataTable through FilterTableByServer, which copies only
 * the matching rows into a new table. The recent status queries first scan the unfiltered table
 * for rows stamped by another server and notify subscribers about those workstations. Tables
 * without the server-id column are returned as they came, and no notification is raised for them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Data store access that keeps only the data belonging to this server.
    /// </summary>
    public class DataStoreAccessServerFilter : DataStoreAccessDecorator
    {
        #region Server Filtering Code
        /// <summary>
        /// Status item carrying this server's id as a string; it is appended to updates that lack a
        /// ServerId item.
        /// </summary>
        StatusItem ServerStatusItem { get; set; }
        /// <summary>
        /// Identifies the ServerId item under the core product id; used to look up an update's item
        /// and to extend status item queries.
        /// </summary>
        StatusItemId ServerStatusItemId { get; set; }
        /// <summary>
        /// DataTable.Select expression that keeps rows whose server-id column equals this server's
        /// id.
        /// </summary>
        String ServerIdFilterQuery { get; set; }
        /// <summary>
        /// Opposite expression, used to find rows written by any other server.
        /// </summary>
        String NotServerIdFilterQuery { get; set;}
        /// <summary>
        /// Column name checked before any filtering; a table without this column bypasses both the
        /// filter and the notification.
        /// </summary>
        String ServerIdColumn { get; set; }
        #endregion

        /// <summary>
        /// Initialize DataStore, Tracing
        /// </summary>
        public DataStoreAccessServerFilter(DataStoreAccessBase cdsa) : base(cdsa)
        {
            // Builds all filter state before any query can run; the handler ignores sender and
            // args, so null is passed for both.
            OnServerIdChangedHandler(null,null);
            m_tracer.Trace("Starting WCF DataStoreAccess");
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
        }

        #region DataStoreAccess Overrides
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            // Unwraps the inner result; the cast throws InvalidCastException unless the inner
            // query returns a DSAHLogHistoryResult.
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids);
            // Example: inner rows stamped A, B, A with this server being A give a new table
            // holding the two A rows; the inner table is not changed.
            DataTable filtered = FilterTableByServer(result.DataTable);
            // Rebuilt around the same workstation list that was requested, but holding only this
            // server's rows.
            return new DSAHLogHistoryResult(workstationGuids, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            // Same unwrap, filter and rebuild sequence as the overload above; only the inner query
            // differs.
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids,productId);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuids, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids, productId, actionEventId);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuids, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            // Single-workstation overloads rebuild the result through the WorkstationId
            // constructor instead of the list one.
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, productId);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuid, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, productId, actionEventId);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuid, filtered);
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            // The time range is applied by the inner query; the filtering here only removes rows
            // from other servers.
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids, dtFromIncl, dtToIncl);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuids, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {

            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, dtFromIncl, dtToIncl);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuid, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            // Rows are dropped after the inner query returns, so the filtered table can hold fewer
            // rows than the inner query returned.
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, maxItems, dtEndExcl);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuid, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, events);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuid, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids,events);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuids, filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            // Same pattern with events and a time range combined.
            var result = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids, events, dtFromIncl, dtToIncl);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHLogHistoryResult(workstationGuids, filtered);
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override StatusDataResult GetWorkstationsByCoreStatusFlags(Int32 flags)
        {
            // Status results are rebuilt as DSAHStatusDataResult from the filtered table alone.
            var result = base.GetWorkstationsByCoreStatusFlags(flags);
            return new DSAHStatusDataResult(FilterTableByServer(result.DataTable));
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override StatusDataResult GetStatusDataAll()
        {

            var result = base.GetStatusDataAll();
            // Even the unrestricted query is reduced to this server's rows whenever the server-id
            // column is present.
            return new DSAHStatusDataResult(FilterTableByServer(result.DataTable));
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {

            var result = base.GetStatusData(workstationGuids);
            return new DSAHStatusDataResult(FilterTableByServer(result.DataTable));
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            // Adds the ServerId item to the requested items when it is missing, so the server-id
            // column can appear and the filter can act; without that column the table would come
            // back unfiltered. The item is added to the list the caller passed in, so that list
            // grows by one.
            if (!statusItemsIds.Contains(ServerStatusItemId)) statusItemsIds.Add(ServerStatusItemId);
            var result = base.GetStatusData(statusItemsIds);
            return new DSAHStatusDataResult(FilterTableByServer(result.DataTable));
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
        {
            // Product and workstation arguments go to the inner query unchanged, and filtering
            // follows as usual.
            var result = base.GetStatusData(prodId, workstationGuids);
            return new DSAHStatusDataResult(FilterTableByServer(result.DataTable));
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override StatusDataResult GetStatusDataRecent()
        {
            var result = base.GetStatusDataRecent();
            // Reports other servers' rows before filtering; FilterTableByServer builds a new
            // table, so result.DataTable still holds those rows for this scan.
            NotifyWrongServerId(result);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHStatusDataResult(filtered);
        }
        
        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            var result = base.GetStatusDataRecent2(prm);
            // Same notify-then-filter sequence as GetStatusDataRecent.
            NotifyWrongServerId(result);
            DataTable filtered = FilterTableByServer(result.DataTable);
            return new DSAHStatusDataResult(filtered);
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            var rssr = base.GetRecentSwitchesId();
            // Switch results are filtered the same way and rebuilt as DSAHRecentSwitchesResult.
            return new DSAHRecentSwitchesResult(FilterTableByServer(rssr.DataTable));
        }

        /// <summary>
        /// Override to filter by serverId
        /// </summary>
        public override Int32 UpdateStatus(WorkstationStatus workstationStatus)
        {
            // An update without a ServerId item is copied with this server's item appended, so the
            // stored row carries this server's id and later passes the filter.
            if(workstationStatus[ServerStatusItemId] == null)
            {
                // Copies the items into a new list, so the caller's WorkstationStatus is not
                // modified.
                var items = new List<StatusItem>(workstationStatus.StatusItems);
                items.Add(ServerStatusItem);
                workstationStatus = new WorkstationStatus(workstationStatus.WorkstationId,items);
            }
            // An update that already carries a ServerId item, even one naming another server, is
            // passed on as it is.
            return base.UpdateStatus(workstationStatus);
        }
        #endregion

        #region Server Filtering
        /// <summary>
        /// Build the server status item and the filter queries from the current serverId.
        /// </summary>
        private void OnServerIdChangedHandler(Object sender, Common.PropertyChangedEventArgs args)
        {
            // All values are computed from ServerConfig at call time; a later change to ServerId
            // is not reflected unless this handler runs again.
            ServerStatusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId,"ServerId");
            ServerStatusItem = new StatusItem(ServerStatusItemId,StatusItemType._String,Obvilix.Server.Common.ServerConfig.Instance.ServerId);

            // Fixed column name used verbatim by both filter expressions; it must match the column
            // name in query results.
            ServerIdColumn = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_ServerId";
            // Example: with ServerId X the expressions read column='X' and column<>'X', with the
            // id inserted as a quoted string literal.
            ServerIdFilterQuery = String.Format("{0}='{1}'",ServerIdColumn,Obvilix.Server.Common.ServerConfig.Instance.ServerId.ToString());
            NotServerIdFilterQuery = String.Format("{0}<>'{1}'", ServerIdColumn, Obvilix.Server.Common.ServerConfig.Instance.ServerId.ToString());   
        }

        /// <summary>
        /// Analyze the given StatusDataResult object for workstations that have not been updated by this server.
        /// Fire a notification if any are found.
        /// </summary>
        private void NotifyWrongServerId(StatusDataResult statusData)
        {
            var table = statusData.DataTable;
            // Without the server-id column, no row can be attributed to a server, so nothing is
            // reported.
            if (table.Columns.Contains(ServerIdColumn))
            {
                var changedDevices = new List<WorkstationId>();
                // Rows whose server-id column is null match neither expression, so they are
                // neither reported here nor kept by the filter.
                var changedDevicesRows = table.Select(NotServerIdFilterQuery);
                foreach(DataRow row in changedDevicesRows)
                {
                   var guid = row["MachineId"]; 
                    // Rows without a MachineId are skipped; a non-null value is cast to String, so
                    // any other type throws InvalidCastException.
                    if(guid is DBNull) continue;
                    var actualGuid = new WorkstationId((String)guid);
                    changedDevices.Add(actualGuid);
                }
                // Raises at most one InvalidStatusData event per call, covering every collected
                // workstation; a workstation with several foreign rows appears once per row.
                if (changedDevices.Any())
                {
                    var arg = new ChangeEventArgs(EnterpiseNotification.InvalidStatusData, changedDevices);
                    NotifySubscribers(this, arg);
                }
            }
        }

        /// <summary>
        /// Filter a table by the serverId.
        /// </summary>
        private DataTable FilterTableByServer(DataTable table)
        {
            if (table.Columns.Contains(ServerIdColumn))
            {
                // Clone copies the schema without any rows, so ImportRow can add copies of the
                // selected rows while the input table stays untouched.
                var newTable = table.Clone();
                
                var filteredRows = table.Select(ServerIdFilterQuery);
                foreach (DataRow row in filteredRows)
                {
                    newTable.ImportRow(row);
                }
                return newTable;
            }
            // A table lacking the column is returned as the same instance, unfiltered.
            return table;
        }
        #endregion
    }
}
