using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Client side (ie. callback from server).
    /// Representing the remote client connection.
    /// Execute remote methods provided by <see cref="IDataStoreAccessContract"/> 
    /// and implement callback methods 
    /// </summary>
    public class DataStoreAccessClient : WcfDuplexClient<IDataStoreAccessContract>
    {
        /// <summary>
        /// Return an empty dataTable for the error on RemoteCalls
        /// </summary>
        protected static readonly DataTable EmptyDataTable;

        private DataTable m_CacheTable;

        static DataStoreAccessClient()
        {
            // The one "id" column gives the fallback result a table that can be read even though
            // it holds no rows.
            EmptyDataTable = new DataTable("empty");
            EmptyDataTable.Columns.Add("id");
        }

        /// <summary>
        /// Initializes new instance fo the <see cref="DataStoreAccessClient"/>
        /// </summary>
        /// <param name="wcfServiceFactory"></param>
        /// <param name="wcfObjectName"></param>
        public DataStoreAccessClient(WcfObjectFactory wcfServiceFactory, string wcfObjectName)
            : base(wcfServiceFactory, wcfObjectName)
        {
            BuildingStatusCache = false;
            Cache = new Dictionary<WorkstationId, WorkstationStatus>();
            LastWorkstationSwitchesStamp = null;
            LastStatus = null;

            // Every subscription maps a server event name to a handler; several event types share
            // HandleStatusChangeEvent, which fetches everything changed since LastStatus.
            wcfServiceFactory.ServiceEvents.Subscribe(
                "DataStoreAccess/ComputedStatusChange", HandleComputedStatusChangeEvent);

            wcfServiceFactory.ServiceEvents.Subscribe(
                "DataStoreAccess/" + EnterpiseNotification.StatusChangeSyncEvent, HandleStatusChangeEvent);

            wcfServiceFactory.ServiceEvents.Subscribe(
                "DataStoreAccess/" + EnterpiseNotification.WorkstationStructureChanged, HandleWorkstationDeleteEvent);

            wcfServiceFactory.ServiceEvents.Subscribe(
                "DataStoreAccess/" + EnterpiseNotification.StatusChanged, HandleStatusChangeEvent);

            wcfServiceFactory.ServiceEvents.Subscribe(
                "DataStoreAccess/" + EnterpiseNotification.CoreVersionChanged, HandleStatusChangeEvent);

            // A computed status reset is handled as a workstation identity switch, not as a status
            // fetch.
            wcfServiceFactory.ServiceEvents.Subscribe(
                "DataStoreAccess/" + EnterpiseNotification.ComputedStatusReset, HandleWorkstationIdChangeEvent);
        }


        
        /// <summary>
        /// Fires when the NotificationCenter's data has changed.
        /// </summary>
        internal event DataStoreChangedHandler DatabaseChanged;

        /// <summary>
        /// clear all data from the cache.
        /// </summary>
        protected void ClearCache()
        {
            lock (Cache)
            {
                Cache.Clear();

                if (CacheTable != null)
                {
                    CacheTable.Rows.Clear();
                }
            }
        }

        /// <summary>
        /// Last Workstation Switch Stamp. Used to incrementally update the workstation switch cache.
        /// </summary>
        private byte[] LastWorkstationSwitchesStamp
        {
            get;set;
        }

        internal byte[] LastStatusStamp
        {
            get
            {
                return LastStatus;
            }
        }

        /// <summary>
        /// Fire the DatabaseChanged event.
        /// </summary>
        /// <param name="args"></param>
        protected void FireDatabaseChangedEvent(ChangeEventArgs args)
        {
            // Raises the event directly; this throws if nothing has subscribed to DatabaseChanged.
            DatabaseChanged(args.EventType, args);
        }

        /// <summary>
        /// Cache data for each workstation
        /// </summary>
        protected Dictionary<WorkstationId, WorkstationStatus> Cache
        {
            get; set;
        }

        /// <summary>
        /// Hold the data of the Cache in a table type (DataTable)
        /// </summary>
        protected DataTable CacheTable
        {
            get
            {
                // Case-insensitive matching is reapplied on every read, so lookups by MachineId
                // text ignore case whatever table was assigned.
                if (m_CacheTable != null)
                {
                    m_CacheTable.CaseSensitive = false;
                }
                return m_CacheTable;
            }
            set
            {
                m_CacheTable = value;
            }
        }

        /// <summary>
        /// Update the cache data table with the latest rows.
        /// Adds any new columns as well
        /// </summary>
        /// <param name="table"></param>
        protected virtual void UpdateTableCache(DataTable table)
        {
            //delete out the rows that don't have a MachineId
            DataRow[] removeRows = table.Select("MachineId is Null");
            foreach (var removeRow in removeRows)
            {
                table.Rows.Remove(removeRow);
            }

            // The first table received fixes the cache table's schema and MachineId primary key;
            // Merge then adds any new columns from later tables and replaces rows that share a
            // MachineId.
            if (CacheTable == null)
            {
                CacheTable = table.Clone();
                CacheTable.PrimaryKey = new DataColumn[]{CacheTable.Columns["MachineId"]};
                CacheTable.CaseSensitive = false;
            }

            CacheTable.Merge(table);
            // Accepting changes leaves every merged row Unchanged, so the row states do not build
            // up across updates.
            CacheTable.AcceptChanges();
        }
        
        /// <summary>
        /// Add the data to the cache
        /// </summary>
        /// <param name="workstation"></param>
        /// <param name="status"></param>
        /// <returns>True if data has been added to cache</returns>
        protected virtual bool AddToCache(WorkstationId workstation, WorkstationStatus status)
        {
            // A workstation not yet cached is stored as given, except that a missing CoreVersion
            // item is added with a null value so every cached status carries that item.
            if(Cache.Count == 0 || !Cache.ContainsKey(workstation))
            {
                if(status[StatusItemIdConstants.CoreVersion] == null)
                {            
                    status.StatusItems.Add(new StatusItem(StatusItemIdConstants.CoreVersion, StatusItemType._String, null));
                    status = new WorkstationStatus(workstation, status.StatusItems);
                }
                Cache[workstation] = status;

                return true;
            }

            // For a workstation already cached the new items are merged over the old ones by
            // StatusItemId: items absent from the update keep their old values, so a partial
            // update never drops items. Example: cached {Name, CoreVersion} plus update
            // {CoreVersion} keeps Name and takes the new CoreVersion.
            WorkstationStatus cachedStatus = Cache[workstation];

            Dictionary<StatusItemId, StatusItem> mergedItems = new Dictionary<StatusItemId, StatusItem>();

            //get the old values
            foreach(StatusItem currItem in cachedStatus.StatusItems)
            {
                mergedItems[currItem.StatusItemId] = currItem;
            }

            //overwrite any values that were changed
            foreach(StatusItem newItem in status.StatusItems)
            {
                mergedItems[newItem.StatusItemId] = newItem;
            }

            status = new WorkstationStatus(workstation, mergedItems.Values.ToList());

            Cache[workstation] = status;
            // This path also returns true, so every call reports that data was added, whether the
            // workstation was new or merged.
            return true;
        }

        /// <summary>
        /// Remove a workstation from the cache and the cache table.
        /// </summary>
        /// <param name="workstation"></param>
        protected void RemoveFromCache(WorkstationId workstation)
        {
            Cache.Remove(workstation);
            // The MachineId text is put inside quotes in the Select filter, so the lookup depends
            // on the workstation id's ToString form.
            DataRow[] row = CacheTable.Select(string.Format("{0}='{1}'", "MachineId", workstation));

            Cache.Remove(workstation);
            // A row is removed only when exactly one matches; callers must call AcceptChanges on
            // the table afterwards.
            if (row.Length == 1)
            {
                CacheTable.Rows.Remove(row[0]);
            }
        }

        /// <summary>
        /// Add the data to the cache
        /// </summary>
        /// <param name="data"></param>
        /// <returns>True if new data has been added</returns>
        protected virtual bool AddDataToCache(Dictionary<WorkstationId, WorkstationStatus> data)
        {
            bool addedData = false;
            foreach(var kvp in data)
            {
                // Calls AddToCache for every entry and keeps the result true once any call returns
                // true.
                addedData = AddToCache(kvp.Key, kvp.Value) ? true : addedData;
            }

            return addedData;
        }

        /// <summary>
        /// Loads the full status cache.  Warning, this could use up a lot of server memory.
        /// </summary>
        protected virtual void FullCacheUpdate()
        {
            
            // BuildingStatusCache stays true while the full load runs, so server events arriving
            // meanwhile are ignored; Finally clears it even if the call fails.
            RemoteCall(service =>
                       {
                           BuildingStatusCache = true;

                           WcfStatusDataResult wcfresult = service.GetAllStatusData();

                           // The server's time stamp is stored so later events fetch only what
                           // changed after this full load.
                           LastStatus = wcfresult.TimeStamp;
                           DSAHStatusDataResult result = new DSAHStatusDataResult(wcfresult.DataTable);

                           lock(Cache)
                           {
                               // The table and the dictionary are both filled under the Cache
                               // lock, so readers that lock Cache see the two together.
                               UpdateTableCache(wcfresult.DataTable);
                               foreach(var currPair in result.Data)
                               {
                                   AddToCache(currPair.Key, currPair.Value);
                               }
                           }
                       }).Finally(() => BuildingStatusCache = false).Execute();
        }

        /// <summary>
        /// Checks the cache to see if the workstation is in it.
        /// </summary>
        /// <param name="workstation"></param>
        /// <returns>True for success.</returns>
        protected internal bool ContainsWorkstation(WorkstationId workstation)
        {
            return Cache.ContainsKey(workstation);
        }

        /// <summary>
        /// Get a list of the workstations currently in the cache.
        /// </summary>
        /// <returns>A list of cached workstations.</returns>
        protected internal List<WorkstationId> GetWorkstations()
        {
            List<WorkstationId> workstations = new List<WorkstationId>();
            lock(Cache)
            {
                foreach(WorkstationId id in Cache.Keys)
                {
                    workstations.Add(id);
                }
            }
            return workstations;         
        }

        /// <summary>
        /// Gets the workstations that are in the cache from the parameter.  The order of the resulting collection is the same as the parameter.
        /// </summary>
        /// <returns></returns>
        protected internal List<WorkstationId> GetWorkstations(IEnumerable<WorkstationId> workstations)
        { 
            // Takes a snapshot of the cached ids under the lock, then filters the caller's list in
            // the caller's order; ids not cached are left out.
            List<WorkstationId> cachedWorkstations = GetWorkstations();
            List<WorkstationId> retWorkstations = new List<WorkstationId>();

            foreach (WorkstationId id in workstations)
            {
                if (cachedWorkstations.Contains(id))
                {
                    retWorkstations.Add(id);
                }
            }

            return retWorkstations;
        }

        /// <summary>
        /// Get the computer names from the cache. 
        /// </summary>
        /// <returns>A list of id,name.</returns>
        protected internal Dictionary<WorkstationId, String> GetWorkstationNames()
        {
            Dictionary<WorkstationId, String> names = new Dictionary<WorkstationId, String>();
            // Returns an empty result until the cache table exists, even if the dictionary already
            // holds entries.
            if (CacheTable != null)
            {
                lock(Cache)
                {
                    foreach(var currPair in Cache)
                    {
                        StatusItem nameSet = currPair.Value[StatusItemIdConstants.Name];
                        if(nameSet != null && !nameSet.IsNull())
                        {
                            names[currPair.Key] = (string) nameSet.Value;
                        }
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Get workstation name from the cache. 
        /// </summary>
        /// <returns>A name.</returns>
        protected internal string GetWorkstationName(WorkstationId wksId)
        {
            string wksName = string.Empty;

            if (CacheTable != null)
            {
                lock (Cache)
                {
                    foreach (var currPair in Cache)
                    {
                        StatusItem nameSet = currPair.Value[StatusItemIdConstants.Name];
                        // Scans the whole cache for one id; the result stays empty when the id is
                        // missing or its Name item is null.
                        if (currPair.Key.Equals(wksId) && nameSet != null && !nameSet.IsNull())
                        {
                            wksName = (string)nameSet.Value;
                        }
                    }
                }
            }

            return wksName;
        }
        
        /// <summary>
        /// Build the full status data result based on the data in the cache.
        /// </summary>
        /// <returns>The full status data result based on the cache.</returns>
        protected internal StatusDataResult BuildStatusDataResult()
        {
            StatusCacheResult results = new StatusCacheResult();

            if (CacheTable != null)
            {
                lock (Cache)
                {
                    foreach(KeyValuePair<WorkstationId, WorkstationStatus> item in Cache)
                    {
                        results.Data[item.Key] = item.Value;
                    }

                    // The table is copied under the lock so the caller cannot change the cache
                    // table or see it change later.
                    results.m_Table = CacheTable.Copy();
                }
            }

            return results;
        }

        /// <summary>
        /// Build the status data result for the passed list of status items.
        /// </summary>
        /// <returns>The full status data result based on the cache.</returns>
        protected internal StatusDataResult BuildStatusDataResult(IEnumerable<StatusItemId> statusItems)
        {
            StatusCacheResult results = new StatusCacheResult();

            if (CacheTable != null)
            {
                // The result table keeps only MachineId and the requested item columns; ImportRow
                // fills the columns whose names match the cache table and leaves the rest out.
                DataTable resultTable = new DataTable(CacheTable.TableName, CacheTable.Namespace);
                resultTable.Columns.Add("MachineId");
                resultTable.PrimaryKey = new DataColumn[] { resultTable.Columns[0] };
                resultTable.CaseSensitive = false;
               
                //add the columns
                foreach (StatusItemId item in statusItems)
                {
                    string name = GetColumnName(item);
                    resultTable.Columns.Add(name);
                }

                lock (Cache)
                {
                    //there is no import rows that will allow us to import a select number of columns so we have to
                    //itterate through the items ourselves and add the rows ourselves
                    foreach (KeyValuePair<WorkstationId, WorkstationStatus> item in Cache)
                    {
                        WorkstationId wksId = item.Key;

                        // A workstation is included only when it has both a dictionary entry and a
                        // table row, so the data and the table list the same machines.
                        DataRow currRow = CacheTable.Rows.Find(wksId.ToString());

                        if (currRow != null && item.Value != null)
                        {
                            WorkstationStatus filteredStatus = FilterStatus(item.Value, statusItems);
                            results.Data[wksId] = filteredStatus;
                            resultTable.ImportRow(currRow);
                        }
                    }
                    resultTable.AcceptChanges();
                    results.m_Table = resultTable;
                }
            }

            return results;
        }

        /// <summary>
        /// Build the status data result based on the data in the cache.
        /// </summary>
        /// <param name="workstations">The workstations to get status data results for.</param>
        /// <returns>The status data result based on the cache for the given workstations.</returns>
        protected internal StatusDataResult BuildStatusDataResult(IEnumerable<WorkstationId> workstations)
        {
            StatusCacheResult results = new StatusCacheResult();

            if (CacheTable != null)
            {
                lock(Cache)
                {
                    WorkstationStatus currStatus;               


                    // Clone copies the schema, including the primary key, but none of the rows.
                    DataTable newTable = CacheTable.Clone();
                    foreach(WorkstationId currId in workstations)
                    {
                        DataRow currRow = CacheTable.Rows.Find(currId.ToString());
                        
                        // Ids that are not in the cache are skipped without raising an error.
                        if (currRow != null && Cache.TryGetValue(currId, out currStatus))
                        {
                            results.Data[currId] = currStatus;
                            newTable.ImportRow(currRow);
                        }
                    }
                    newTable.AcceptChanges();
                    results.m_Table = newTable;                   
                }
            }
            return results;
        }
        
        /// <summary>
        /// Builds the product data result using the specified product status items from our status cache
        /// </summary>
        /// <param name="product">The product id</param>
        /// <param name="workstations">The workstations we want to contribute to the query</param>
        /// <returns>The product data result that was computed</returns>
        protected internal StatusDataResult BuildProductDataResult(ProductId product, IEnumerable<WorkstationId> workstations)
        {
            StatusCacheResult results = new StatusCacheResult();
            
            //account for Loadin being special
            string tgtName;
            // Column names hold the product id without braces and with underscores in place of
            // dashes; the core product's columns use upper case, so its prefix is upper-cased to
            // match.
            if (product == ObvilixCoreConstants.CoreLoadinProductId)
            {
                tgtName = "tbl" + product.ToString().Trim(new char[] { '{', '}' }).Replace('-', '_').ToUpper();
            }
            else
            {
                tgtName = "tbl" + product.ToString().Trim(new char[] { '{', '}' }).Replace('-', '_');
            }

            // This method uses CacheTable without a null check, so the cache table must already
            // exist before it is called.
            DataTable newTable = new DataTable(CacheTable.TableName, CacheTable.Namespace);

            //add the needed columns
            foreach (DataColumn item in CacheTable.Columns)
            {
                if (item.ColumnName.StartsWith(tgtName) || item.ColumnName == "MachineId")
                {
                    newTable.Columns.Add(item.ColumnName);
                }
            }
            //add the needed machine status            
            lock (Cache)
            {
                foreach (WorkstationId currWks in workstations)
                {
                    DataRow currRow = CacheTable.Rows.Find(currWks.ToString());

                    WorkstationStatus status;
                    if (currRow != null && Cache.TryGetValue(currWks, out status))
                    {
                        Dictionary<ProductId, List<StatusItem>> statusItems = status.GetStatusItemsByProduct();
                        List<StatusItem> prodStatusItems;

                        // A workstation is included only if it reports status items for this
                        // product.
                        if (statusItems.TryGetValue(product, out prodStatusItems))
                        {
                            results.Data[currWks] = new WorkstationStatus(currWks, prodStatusItems);
                            newTable.ImportRow(currRow);
                        }
                    
                    }
                }
                                        
            }
            
            newTable.AcceptChanges();
            results.m_Table = newTable;

            return results;
        }

        /// <summary>
        /// Filter the status based on the IEnumerable list.
        /// </summary>
        /// <param name="status">The status to filter.</param>
        /// <param name="filter">The filter to use.</param>
        /// <returns>Status items that are in the filter.</returns>
        private WorkstationStatus FilterStatus(WorkstationStatus status, IEnumerable<StatusItemId> filter)
        {
            List<StatusItem> results = new List<StatusItem>();
                        
            foreach (StatusItemId item in filter)
            {
                // Filter ids the workstation does not have are skipped, so the result may hold
                // fewer items than the filter.
                StatusItem result = status[item];
                if(result != null)
                {                   
                    results.Add(result);
                }
            }
            WorkstationStatus output = new WorkstationStatus(status.WorkstationId, results);
                  
            return output;              
        }

        

        /// <summary>
        /// Get the build-in status item use to name column name
        /// </summary>
        /// <param name="item">Status item.</param>
        /// <returns>The name used for the matching column in the table</returns>
        private string GetColumnName(StatusItemId item)
        {
            string productGuidStr = item.ProductId.ToString();
            StringBuilder columnBuilder = new StringBuilder("tbl", 64);

            // Builds "tbl" + product id with dashes made underscores + "_Status_" + item id; this
            // must match how the columns of the server tables are named.
            columnBuilder.Append(productGuidStr.Trim(new char[] { '{', '}' }));
            columnBuilder.Replace("-", "_");
            columnBuilder.Append("_Status_");
            columnBuilder.Append(item.ToString());
            return columnBuilder.ToString();
        }

        /// <summary>
        /// Last Status Stamp. Used to incrementally update the status cache.
        /// </summary>
        protected byte[] LastStatus { get; set; }

        /// <summary>
        /// Handles the computed status change event
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="args">Event arguments for this change event</param>
        private void HandleComputedStatusChangeEvent(object sender, PublishedEventArgs args)
        {
            // During a full cache load, events are dropped, since that load already brings in the
            // latest state.
            if (BuildingStatusCache)
            {
                Tracer.Trace("Ignoring database change events: building data cache");
                return;
            }

            EnterpiseNotification type = args.Details.Get<EnterpiseNotification>("type");

            List<WorkstationId> workstations =
                args.Details.GetList<Guid>("workstations").Select(g => new WorkstationId(g)).ToList();

             // Only the workstations named in the event are fetched, counting from LastStatus; on
             // failure the wrapper returns an empty table with the unchanged stamp.
             WcfStatusDataResult result =
                RemoteCall(service =>
                           service.GetStatusData(LastStatus, workstations)).Execute();

            UpdateWorkstationStatus(type, result);
        }

        /// <summary>
        /// Handles the status update event
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="args">Event arguments for this change event</param>
        private void HandleStatusChangeEvent(object sender, PublishedEventArgs args)
        {
            if (BuildingStatusCache)
            {
                Tracer.Trace("Ignoring database change events: building data cache");
                return;
            }

            EnterpiseNotification type = args.Details.Get<EnterpiseNotification>("type");

            WcfStatusDataResult result =
                RemoteCall(service =>
                           service.GetStatusDataRecent(LastStatus)).Execute();
            
            UpdateWorkstationStatus(type, result);
        }

        /// <summary>
        /// Handles the delete  workstation even,
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandleWorkstationDeleteEvent(object sender, PublishedEventArgs args)
        {
            if(BuildingStatusCache)
            {
                Tracer.Trace("Ignoring database change events: building data cache");
                return;
            }

            IEnumerable<WorkstationId> workstations =
              args.Details.GetList<Guid>("workstations").Select(g => new WorkstationId(g));
            
            List<WorkstationId> removedWorkstations = new List<WorkstationId>();

            // Ids are removed under the lock; only ids that were actually cached are reported in
            // the change event.
            lock(Cache)
            {
                foreach(WorkstationId id in workstations)
                {
                    if(Cache.ContainsKey(id))
                    {
                        removedWorkstations.Add(id);
                        RemoveFromCache(id);
                    }
                }
            }

            if(removedWorkstations.Count > 0)
            {
                // Commits the row removals made by RemoveFromCache.
                CacheTable.AcceptChanges();
                ChangeEventArgs cea = new ChangeEventArgs(EnterpiseNotification.WorkstationStructureChanged, removedWorkstations);

                DatabaseChanged(EnterpiseNotification.WorkstationStructureChanged, cea);
            }
        }


        /// <summary>
        /// Handler for WorkstationId change
        /// </summary>
        /// <returns></returns>
        private void HandleWorkstationIdChangeEvent(object sender, PublishedEventArgs args)
        {
            if (BuildingStatusCache)
            {
                Tracer.Trace("Ignoring database change events: building data cache");
                return;
            }

            // Unlike status fetches, this call passes exceptions on to the caller, and the switch
            // stamp is moved forward only after a successful call.
            WcfRecentSwitchesIdResult timeWrapper =
                RemoteCall(service => service.GetRecentSwitchesId(LastWorkstationSwitchesStamp)).Throws<Exception>().Execute();
            LastWorkstationSwitchesStamp = timeWrapper.TimeStamp;

            DSAHRecentSwitchesResult result = new DSAHRecentSwitchesResult(timeWrapper.DataTable);

            //need to keep track of it so we can cache the lastId 
            List<WorkstationId> removedWorkstations = new List<WorkstationId>();

            lock (Cache)
            {
                // Every id in the switch result is removed from the cache; later status events
                // will bring in their data again.
                foreach (List<WorkstationId> idList in result.Data.Values)
                {
                    foreach (WorkstationId id in idList)
                    {
                        if (Cache.ContainsKey(id))
                        {
                            removedWorkstations.Add(id);
                            RemoveFromCache(id);
                        }
                    }
                }
            }

            if(removedWorkstations.Count > 0)
            {
                CacheTable.AcceptChanges();                
                ChangeEventArgs cea = new ChangeEventArgs(EnterpiseNotification.WorkstationStructureChanged, removedWorkstations);

                DatabaseChanged(EnterpiseNotification.WorkstationStructureChanged, cea);
            }

            //broadcast a seperate event stating that this took place
            ChangeEventArgs args2 = new ChangeEventArgs(EnterpiseNotification.ComputedStatusReset);

            DatabaseChanged(EnterpiseNotification.ComputedStatusReset, args2);
        }


        /// <summary>
        /// Update th cache with new timestamp, datatable and status
        /// </summary>
        /// <param name="wcfData"></param>
        /// <param name="eventType"></param>
        private void UpdateWorkstationStatus(EnterpiseNotification eventType, WcfStatusDataResult wcfData)
        {
            //need to update this even before we send the DB Changed event so that if they try to resync within the same thread it will work
            LastStatus = wcfData.TimeStamp;

            DSAHStatusDataResult dataResult = new DSAHStatusDataResult(wcfData.DataTable);
            
            bool dataAdded = false;
            lock (Cache)
            {
                dataAdded = AddDataToCache(dataResult.Data);
                // The table is merged only when the dictionary changed; since AddToCache always
                // returns true, this holds whenever the result has any entries.
                if (dataAdded)
                {
                    UpdateTableCache(wcfData.DataTable);
                }
            }

            // Listeners are told only when the result named at least one workstation.
            if(dataResult.Data.Any())
            {
                DatabaseCacheChangedArgs args = new DatabaseCacheChangedArgs(dataResult.Data.Keys.ToList());
                DatabaseChanged(eventType, args);

                //if this is a status change we need to fire a resync that will occur on the UI thread only
                //so that we have synchronous access to the datasets when we populate the row.
                if (eventType == EnterpiseNotification.StatusChanged)
                {
                    DatabaseChanged(EnterpiseNotification.StatusChangeSyncEvent, args);                 
                }
                                                
            }
        }

        /// <summary>
        /// A remote call specific for returning status results.  Handles exceptions by logging them and then giving back and empty dataTable.
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        private IRemoteCall<WcfStatusDataResult> RemoteCall(Func<IDataStoreAccessContract, WcfStatusDataResult> func)
        {
            // Failures are logged and turned into an empty result carrying the current LastStatus,
            // so callers always get a value and keep their stamp.
            return base.RemoteCall(func).Catch<Exception>(ex =>
                                          {
                                              Tracer.Trace(
                                                  "Caught exception while getting latest workstation status changes, will again try later",
                                                  ex);
                                          }).OnError(() => new WcfStatusDataResult(EmptyDataTable) {TimeStamp = LastStatus});
        }

        /// <summary>
        /// Perform the callback on the UI thread which expects it 
        /// </summary>
        /// <param name="changeEvent"></param>
        /// <param name="notifyType"></param>
        /// <param name="args"></param>
        public void PerformCallback(DataStoreAccessHelper.DBChanged changeEvent, EnterpiseNotification notifyType, ChangeEventArgs args)
        {
            // The callback runs through SynchronizedInvoke with this client as the sender;
            // notifyType is not used.
            SynchronizedInvoke(()=>changeEvent(this, args));
        }

        /// <summary>
        /// Clean up the Cache and the atached table.
        /// </summary>
        protected override void Disposing()
        {
            // Cache can be null here only if construction did not finish.
            if (Cache != null)
            {
                lock (Cache)
                {
                    Cache.Clear();

                    if (CacheTable != null)
                    {
                        CacheTable.Clear();
                    }
                }
            }

            base.Disposing();
        }

        /// <summary>
        /// True if in the processing of building the data cache
        /// </summary>
        protected bool BuildingStatusCache { get; set; }
    }
}
