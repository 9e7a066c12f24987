using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.Data.SqlClient;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;

namespace Obvilix.Core.Server
{
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Server.Common;

    /// <summary>
    /// This class holds what methods client (console) can call on the server.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DataStoreAccessServerComplete : IDataStoreAccessContract, IDisposable
    {
        private static readonly DataTable EmptyTable = new DataTable("emptyTable");
        private IDataStoreAccessContract Contract { get; set; }
        /// <summary>
        /// Shared by every per-call instance on every thread.
        /// </summary>
        public static List<StatusItemId> ComputedItems { get; private set; }
        /// <summary>
        /// One storage for all instances, so computed status outlives the per-call instance that
        /// wrote it.
        /// </summary>
        public static ComputedStatusStorage ComputedStorage { get; private set; }
        static DataStoreAccessServerComplete()
        {
            ComputedItems = new List<StatusItemId>();
            ComputedStorage = new ComputedStatusStorage();
        }

        /// <summary>
        /// Runs for every call because of PerCall mode, so each call builds its own store chain.
        /// </summary>
        public DataStoreAccessServerComplete()
        {
            // Both the data store and the server must be configured. Otherwise every call goes to
            // the empty store, which returns empty results, 0 or false.
            if (ServerConfig.Instance.DataStore.Configured && ServerConfig.Instance.Configured)
            {
                var throwOnException = true;

                // A per-call store does not poll the database for changes.
                var persisted = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false);
                var computed = new ComputedStatusDataStoreAccess(throwOnException, ComputedStorage);

                // Wraps the computed store so its recent-status tables gain a server-id column.
                var compWithServer = new DataStoreAddServer(computed);

                // Argument order matters: the first store is the persisted one, the second the
                // computed one.
                var combined = new CombinedDataStorePerCall(persisted, compWithServer);

                // Read once here, so items added to ComputedItems later reach only instances
                // created afterwards.
                combined.ComputedItemsList.AddRange(ComputedItems);

                Contract = new DataStoreAccessServer(combined);
            }
            else
            {
                Contract = new FakeDataStoreAccessServer();
            }
        }

        /// <summary>
        /// Passes false, so the finalizer never disposes the contract. Only Dispose does.
        /// </summary>
        ~DataStoreAccessServerComplete()
        {
            Dispose(false);
        }
        /// <summary>
        /// WCF calls this after each per-call operation because the class implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The empty store is not disposable and is left as is. A second call finds Contract null
        /// and does nothing.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            //manage managed resources
            if (isDisposing && Contract is IDisposable)
            {
                (Contract as IDisposable).Dispose();
                Contract = null;
            }
        }

        #region Update related methods

        /// <summary>
        /// This methods serves the following methods: clients; agents. Always updates all tables (even with empty (but not null) data).
        /// </summary>
        /// <param name="workstationStatus"> full status of a workstation. </param>
        /// <returns> non-zero if failed to complete the update. </returns>
        public int UpdateStatus(WorkstationStatus workstationStatus)
        {
            // Every contract method in this class forwards to Contract unchanged. With the empty
            // store, updates report 0 even though nothing is stored.
            return Contract.UpdateStatus(workstationStatus);
        }

        /// <summary>
        /// This methods serves the following methods: subscribe/unsubscribe from agent.
        /// </summary>
        /// <param name="workstationId"> WorkstationId who is calling. </param>
        /// <param name="productEvent">  contains full description of the event. </param>
        /// <returns> non zero if failed. </returns>
        public int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            return Contract.LogProductEvent(workstationId, productEvent);
        }

        /// <summary>
        /// Returns an empty list when no database is configured.
        /// </summary>
        public List<WorkstationId> GetAllWorkstations()
        {
            return Contract.GetAllWorkstations();
        }

        public Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return Contract.GetAllWksNames();
        }

        public string GetWorkstationName(WorkstationId wksId)
        {
            // Returns an empty string, not null, from the empty store.
            return Contract.GetWorkstationName(wksId);
        }

        public WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return Contract.GetProductStatusData(timeStamp, prodId, workstationGuids);
        }

        public WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstationGuids)
        {
            return Contract.GetStatusData(timeStamp, workstationGuids);
        }

        public WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds)
        {
            return Contract.WcfGetStatusData(statusItemsIds);
        }

        public WcfStatusDataResult GetAllStatusData()
        {
            return Contract.GetAllStatusData();
        }

        public WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp)
        {
            return Contract.GetStatusDataRecent(timeStamp);
        }

        public WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm)
        {
            return Contract.WcfGetStatusDataRecent2(timeStamp, prm);
        }

        public WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return Contract.GetWorkstationsByCoreStatusFlags(flags);
        }

        public WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp)
        {
            return Contract.GetRecentSwitchesId(timeStamp);
        }

        #endregion

        #region History methods

        /// <summary>
        /// Deletes the oldest history records (up to the time given)
        /// </summary>
        /// <param name="deleteToIncl"> time of the last event to delete </param>
        public int DeleteOldHistory(DateTime deleteToIncl)
        {
            return Contract.DeleteOldHistory(deleteToIncl);
        }

        /// <summary>
        /// Deletes history records from the given workstations
        /// </summary>
        /// <param name="workstationGuids"> Workstation ids </param>
        /// <param name="deleteFromIncl"> time of the first event to delete </param>
        /// <param name="deleteToIncl"> time of the last event to delete </param>
        public int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            return Contract.DeleteWorkstationHistory(workstationGuids, deleteFromIncl, deleteToIncl);
        }

        public int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            return Contract.RemoveWorkstation(workstationGuids);
        }

        /// <summary>
        /// Returns all the history records for the given workstations (up to some max)
        /// </summary>
        /// <param name="workstationGuids"> Workstation ids </param>
        /// <returns> WorkstationProductEvent list for given wks </returns>
        public WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstationGuids)
        {
            // From the empty store, the result carries the requested ids with an empty table.
            return Contract.GetLogHistoryWorkstations(workstationGuids);
        }

        /// <summary>
        /// Returns all the events produced by given product. Up to some max.
        /// </summary>
        /// <param name="workstationGuids"> Workstation ids. </param>
        /// <param name="productId"> Product id. </param>
        /// <returns> WorkstationProductEvent list </returns>
        public WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstationGuids, ProductId productId)
        {
            return Contract.GetLogHistoryByProductId(workstationGuids, productId);
        }
        public WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstationGuid, ProductId productId)
        {
            return Contract.GetSingleWksLogHistoryByProductId(workstationGuid, productId);
        }

        /// <summary>
        /// Returns all the events produced by given product. Up to some max.
        /// </summary>
        /// <param name="workstationGuids"> Workstation ids. </param>
        /// <param name="productId"> Product id. </param>
        /// <param name="actionEventId"> Event id. </param>
        /// <returns> WorkstationProductEvent list </returns>
        public WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            return Contract.GetLogHistoryByProductIdAndEventId(workstationGuids, productId, actionEventId);
        }
        public WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return Contract.GetSingleWksLogHistoryByProductIdAndEventId(workstationGuid, productId, actionEventId);
        }

        public WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return Contract.GetLogHistoryByTime(workstationGuids, dtFromIncl, dtToIncl);
        }
        public WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return Contract.GetSingleWksLogHistoryByTime(workstationGuid, dtFromIncl, dtToIncl);
        }

        public WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return Contract.GetLogHistoryMaxItems(workstationGuid, maxItems, dtEndExcl);
        }
        public WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return Contract.GetLogHistoryByEvents(workstationGuids, events);
        }
        public WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return Contract.GetSingleWksLogHistoryByEvents(workstationGuid, events);
        }

        public WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return Contract.GetLogHistoryByEventsAndTime(workstationGuids, events, dtFromIncl, dtToIncl);
        }

        #endregion

        #region Product related methods

        /// <summary>
        /// Should be called once per product
        /// </summary>
        /// <returns> true if all tables were created </returns>
        public bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            // Reports false from the empty store, so callers see the table as not created.
            return Contract.CreateProductStatusTable(productInfo, columns);
        }

        /// <summary>
        /// Should be called with caution. Private method for deleting all data structs associated with a product
        /// to be used during reset for example.
        /// </summary>
        /// <param name="productId"> ID of the product being deleted. </param>
        /// <returns> true on success </returns>
        public bool DeleteProductStatusTable(ProductId productId)
        {
            return Contract.DeleteProductStatusTable(productId);
        }
        public bool IsProductTableCreated(ProductId productId)
        {
            return Contract.IsProductTableCreated(productId);
        }

        #endregion

        #region Event related methods

        public bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            return Contract.MarkEventsTobeDeleted(workstationEvents);
        }
        #endregion

        #region Push related methods

        /// <summary>
        /// Gets a notification that new status is here 
        /// and must be updated for given workstations.
        /// I.e. merges the new status into existing status.
        /// </summary>
        /// <param name="statusItems"> new status </param>
        /// <param name="workstationIds"> workstations which are updated. </param>
        public void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            // Dropped without notice when the empty store is in use.
            Contract.UpdateStatusForWorkstationList(statusItems, workstationIds);
        }

        #endregion
    }
}
