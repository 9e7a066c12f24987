/*
 * Implements the data store contract with fixed answers, so callers get well-formed empty results;
 * DataStoreAccessServerComplete falls back to it when either the server or its data store is not
 * configured. Writes and deletes return 0, bool operations return false, and lookups return new
 * empty collections or an empty name. Every status or history query wraps the one EmptyTable this
 * instance owns. The history queries pass their workstation ids on to DSAHLogHistoryResult; no
 * other method reads its arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Server
{
    using Obvilix.Console.DataStore;
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Server.Common;

    /// <summary>
    /// A data store that does nothing.
    /// </summary>
    class FakeDataStoreAccessServer : IDataStoreAccessContract
    {
        /// <summary>
        /// Built once per instance and handed to every status and history result, so all of them
        /// wrap this same table object.
        /// </summary>
        readonly DataTable EmptyTable;

        internal FakeDataStoreAccessServer()
        {
            EmptyTable = new DataTable("emptyTable");
            // Gives the empty table a single id column, so consumers see a schema with no rows
            // rather than a table with no columns.
            EmptyTable.Columns.Add("id");
        }
        #region IDataStoreAccessContract Members

        public int UpdateStatus(WorkstationStatus workstationStatus)
        {
            // Returns 0, which the update contract documents as success, so callers treat the
            // discarded status as stored.
            return 0;
        }

        public int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            return 0;
        }

        public List<WorkstationId> GetAllWorkstations()
        {
            // A fresh list is returned on each call, so a caller that adds to it changes nothing
            // shared.
            return new List<WorkstationId>();
        }

        public Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return new Dictionary<WorkstationId, string>();
        }

        public string GetWorkstationName(WorkstationId wksId)
        {
            // Returns an empty string rather than null, whatever id is given.
            return string.Empty;
        }

        public WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstationGuids)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult GetAllStatusData()
        {
            return new WcfStatusDataResult(EmptyTable);
        }
        public WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp)
        {
            // Switch ids come from the same one-column empty table as the status queries.
            return new WcfRecentSwitchesIdResult(EmptyTable);
        }

        public int DeleteOldHistory(DateTime deleteToIncl)
        {
            // The three delete operations all return 0 without touching any data.
            return 0;
        }

        public int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            return 0;
        }

        public int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            return 0;
        }

        public WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstationGuids)
        {
            // The requested workstation list is passed into DSAHLogHistoryResult along with the
            // empty table; the single-workstation variants below pass one id instead.
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstationGuid, ProductId productId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstationGuid, ProductId productId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstationGuid, ProductId productId, int actionEventId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }
        public WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }
        public WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            // maxItems and dtEndExcl are ignored, and the result is empty for any limit.
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }
        public WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        public bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            // Returns false here, while the int methods above return 0, so callers checking the
            // bool see the table as not created.
            return false;
        }

        public bool DeleteProductStatusTable(ProductId productId)
        {
            return false;
        }

        public bool IsProductTableCreated(ProductId productId)
        {
            // Always false, so a caller that checks before creating a product table keeps finding
            // it missing, and the create call also returns false.
            return false;
        }

        public bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            return false;
        }

        public Dictionary<WorkstationId, ConnectionInfo> GetCredentials(List<WorkstationId> workstationGuids)
        {
            // Credential lookups yield an empty dictionary or a new default ConnectionInfo, never
            // null.
            return new Dictionary<WorkstationId, ConnectionInfo>();
        }

        public ConnectionInfo GetCredentials(WorkstationId workstationId)
        {
            return new ConnectionInfo();
        }

        public int DeleteWorkstationCredentials(List<WorkstationId> wksId)
        {
            return 0;
        }

        public bool PutCredentials(WorkstationId wksId, ConnectionInfo info)
        {
            // Storing credentials reports failure and keeps nothing.
            return false;
        }

        /// <summary>
        /// Subscribe, unsubscribe and the status push below accept their arguments and do nothing.
        /// </summary>
        public void SubscribeToLksNotifications(EnterpiseNotification notifyType, int minPeriodBetweenNotificationMS)
        {
        }

        public void UnsubscribeFromNotifications(EnterpiseNotification notifyType)
        {
        }

        public void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
        }

        #endregion
    }

}
