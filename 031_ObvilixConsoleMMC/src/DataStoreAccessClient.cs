/*
 * Keeps a workstation status cache that holds only workstations reporting this core server's id.
 * ValidateWorkstationCache clears the cache, fetches the workstation list, adds the expected work
 * to a shared progress status and then runs FullCacheUpdate. FullCacheUpdate drains that list in
 * chunks while holding a lock on the cache and reports progress for each workstation, then resets
 * the list and the status. AddToCache rejects other servers' workstations, and UpdateTableCache
 * strips their rows from incoming tables. AddDataToCache treats an existing entry that is now
 * rejected as deleted and raises a single delete event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obvilix.Common;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public class DataStoreAccessClient : Console.DataStore.DataStoreAccessClient
    {
        /// <summary>
        /// Set to 1000 units per loadin, so with 3 loadins each workstation is worth 3000 units and
        /// 50 workstations add 150000 units of work.
        /// </summary>
        private Int32 StatusWorkPerWorkstation { get; set; }
        private Int32 CacheWorkstationsPerCall { get; set; }
        private CoreServiceClient CoreClient { get;set; }

        /// <summary>
        /// Holds the progress object only while ValidateWorkstationCache and FullCacheUpdate run.
        /// FullCacheUpdate sets it back to null when it finishes.
        /// </summary>
        private CoreServiceConnectStatus Status { get; set; }
        /// <summary>
        /// Filled by ValidateWorkstationCache and consumed front to back by FullCacheUpdate, which
        /// removes each chunk as it goes and then sets the list to null.
        /// </summary>
        private List<WorkstationId> Workstations { get; set; }

        public ServerId ServerId { get; private set; }
        private String ServerIdString { get; set; }

        /// <summary>
        /// The status item keyed by the core loadin product and "ServerId" tells which server a
        /// workstation reports to.
        /// </summary>
        private StatusItemId ServerStatusItemId { get; set; }
        String WorkstationCacheTableFilter { get; set; }

        internal DataStoreAccessClient(CoreServiceClient coreClient)
            : base(coreClient, "DataStoreAccess.svc")
        {
            CoreClient = coreClient;
            Status = null;

            ServerStatusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "ServerId");

            ServerIdString = CoreClient.ServerStatus.ServerId.ToString();
            ServerId = new ServerId(CoreClient.ServerStatus.ServerId); 

            // Row filter that matches rows whose server id column differs from this server, so
            // UpdateTableCache can remove them.
            WorkstationCacheTableFilter = String.Format("tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_ServerId<>'{0}'", ServerIdString);
        }

        internal void ValidateWorkstationCache(CoreServiceConnectStatus status)
        {
            Status = status;
            StatusWorkPerWorkstation = 1000 * CoreClient.LoadinManager.Loadins.Count;
            CacheWorkstationsPerCall = ConsoleConfig.WorkstationCachingInitialBuildChunkSize;

            // Clearing first makes the rebuild start from an empty cache, so stale entries cannot
            // survive it.
            ClearCache();

            RemoteCall(service =>
                   {
                       // Get All Workstations
                       Workstations = service.GetAllWorkstations();
                       Tracer.Trace(String.Format("Build status cache for {0} workstation(s)", Workstations.Count));

                       // Calculate status loading work
                       Status.LoadinStatus.Message = null;
                       status.Message = ConsoleResourceMgr.GetString("tag_dsaClient_DownloadingWorkstationData");
                       // The total is set before any chunk is loaded, so every CompleteWork call
                       // in FullCacheUpdate has a matching amount and stays within TotalWork.
                       Status.AddWork(Workstations.Count*StatusWorkPerWorkstation);

                       // Process the WCACHE Full data
                       FullCacheUpdate();
                   }).Execute();
        }

        internal bool ContainsWorkstations(WorkstationId workstation)
        {
            return Cache.Keys.Contains(workstation);
        }

        internal List<WorkstationId> FilterWorkstations(List<WorkstationId> input)
        {
            // Keeps the input order and any duplicates, and drops only workstations that have no
            // cache entry.
            return (from workstation in input let contains = Cache.Keys.Contains(workstation) where contains select workstation).ToList<WorkstationId>();
        }

        internal Dictionary<WorkstationId, String> GetAllWksNames()
        {
            return GetWorkstationNames();
        }

        internal List<WorkstationId> GetAllWorkstations()
        {
            return GetWorkstations();
        }

        internal DataTable GetWorkstationsByCoreStatusFlags(int flags)
        {
            return RemoteCall(service => ((Console.SDK.Datastore.StatusDataResult) service.GetWorkstationsByCoreStatusFlags(flags)).DataTable).Execute();
        }

        internal DataTable GetStatusData(ProductId product, List<WorkstationId> workstations)
        {
            return BuildProductDataResult(product, workstations).DataTable;
        }

        internal DataTable GetStatusData(List<WorkstationId> workstations)
        {
            return BuildStatusDataResult(workstations).DataTable;
        }

        internal DataTable GetStatusDataAll()
        {
            return BuildStatusDataResult().DataTable;
        }

        internal DataTable GetLogHistoryWorkstations(List<WorkstationId> workstationGuids)
        {
            return RemoteCall(service => service.GetLogHistoryWorkstations(workstationGuids).DataTable).Execute();
        }

        internal DataTable GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return RemoteCall(service => service.GetLogHistoryByTime(workstationGuids, dtFromIncl, dtToIncl).DataTable).Execute();
        }

        internal DataTable GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return RemoteCall(service => service.GetSingleWksLogHistoryByTime(workstationGuid, dtFromIncl, dtToIncl).DataTable).Execute();
        }

        internal DataTable GetLogHistoryMaxItems(WorkstationId workstationGuid, Int32 maxItems, DateTime dtEndExcl)
        {
            return RemoteCall(service => service.GetLogHistoryMaxItems(workstationGuid, maxItems, dtEndExcl).DataTable).Execute();
        }

        protected override bool AddToCache(WorkstationId workstation, WorkstationStatus status)
        {
            var serverStatus = status[ServerStatusItemId];

            // The checks short-circuit, so base.AddToCache runs only when the ServerId item exists
            // and matches this server's id, compared case-insensitively; otherwise the method
            // returns false without touching the cache.
            return serverStatus != null &&
                   serverStatus.ToString() != null &&
                   serverStatus.ToString().Equals(ServerIdString, StringComparison.OrdinalIgnoreCase) &&
                   base.AddToCache(workstation, status);
        }

        protected override bool AddDataToCache(Dictionary<WorkstationId, WorkstationStatus> data)
        {
            var removedWorkstations = new List<WorkstationId>();

            var anyChanged = false;
            foreach (var kvp in data)
            {
                // Determine if item exists
                var exists = Cache.ContainsKey(kvp.Key);

                // Add item
                var changed = AddToCache(kvp.Key, kvp.Value);

                anyChanged = anyChanged || changed;

                // An entry that was already cached but for which AddToCache now returns false is
                // removed from the cache and collected for the delete notification.
                if(exists && !changed)
                {
                    // The item was removed from WCACHE - Remove it from the status cache as well as 
                    // send the status delete event
                    Cache.Remove(kvp.Key);
                    removedWorkstations.Add(kvp.Key);
                }
            }

            // All removals in one batch are reported in a single delete event, and no event is
            // raised when nothing was removed.
            if (removedWorkstations.Count > 0)
            {
                FireDatabaseChangedEvent(new Console.SDK.Datastore.ChangeEventArgs(Console.SDK.Datastore.EnterpiseNotification.Delete, removedWorkstations));
            }

            return anyChanged;
        }

        protected override void UpdateTableCache(DataTable table)
        {
            if(table.Rows.Count > 0)
            {
                // Rows belonging to other servers are removed and the changes committed before the
                // base class processes the table, so it never sees those rows.
                var rows = table.Select(WorkstationCacheTableFilter);
                foreach (var row in rows) { table.Rows.Remove(row); }
                table.AcceptChanges();
            }

            base.UpdateTableCache(table);
        }

        protected override void FullCacheUpdate()
        {
            RemoteCall(service =>
                    {

                        // Set flag to suppress notifications while loading all status
                        BuildingStatusCache = true;

                        // Get any workstation via remote call so the levels match up
                        var result = service.GetStatusData(null, new List<WorkstationId>{new WorkstationId()});
                        // This dummy request for one empty id only supplies a timestamp. All chunk
                        // requests use that same timestamp, and it becomes LastStatus afterward.
                        var cacheTimeStamp = result.TimeStamp;

                        // Read all the status from WCACHE
                        var chunk = new List<WorkstationId>();              

                        // The cache stays locked for the whole load, so other users of the lock
                        // wait until every chunk is processed or the run is cancelled.
                        lock(Cache)
                        {
                            // For example, 250 workstations with a chunk size of 100 are fetched
                            // as 100, 100 and 50. After a cancel the rest of the list is not
                            // loaded.
                            while (Workstations.Count > 0 && !Status.Cancelled)
                            {
                                // Prepare the chunk of workstations
                                chunk.AddRange(Workstations.Take(CacheWorkstationsPerCall));

                                // Remove the chunk of workstations from the current list
                                Workstations.RemoveRange(0, chunk.Count);

                                // Get the status data for the chunk of workstations
                                Tracer.Trace(String.Format("Retrieving status information for {0} workstation(s)", chunk.Count));
                                result = service.GetStatusData(cacheTimeStamp, chunk);

                                var dsaResult = new DSAHStatusDataResult(result.DataTable);

                                // Write the status data into the cache
                                UpdateTableCache(result.DataTable);
                                foreach(var item in dsaResult.Data)
                                {
                                    AddToCache(item.Key, item.Value);

                                    // Progress grows once for each workstation returned in the
                                    // result, not for each one requested, and it grows even when
                                    // AddToCache rejects the entry.
                                    Status.CompleteWork(StatusWorkPerWorkstation);
                                }

                                // Clear the workstations list for the chunk
                                chunk.Clear();
                            }
                        } // lock(Cache)

                        LastStatus = cacheTimeStamp;
                    }).Finally(() => { BuildingStatusCache = false; }).Execute();
            

            Tracer.Trace("Finished workstation status cache");
            Workstations = null;
            Status = null;
        }
        
    }
}
