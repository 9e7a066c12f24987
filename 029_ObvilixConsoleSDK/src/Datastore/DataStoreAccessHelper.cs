using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// The data store as the console, the server and the loadins see it: workstation status, the
    /// product event log, product status tables, and change notifications. The stores of the
    /// data store part implement it; ICoreBase.CreateDataStoreAccessHelper hands one out.
    /// </summary>
    public abstract class DataStoreAccessHelper : IDisposable
    {
        /// <summary>
        /// Called when the store changes; args tells what changed.
        /// </summary>
        public delegate void DBChanged(object sender, ChangeEventArgs args);

        public abstract void Dispose();

        // Notifications
        public abstract void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType);
        public abstract void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS);
        public abstract void UnsubscribeFromNotifications(DBChanged delegateChanged);

        // Status
        public abstract int UpdateStatus(WorkstationStatus workstationStatus);
        public abstract void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds);
        public abstract int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent);
        public abstract List<WorkstationId> GetAllWorkstations();
        public abstract Dictionary<WorkstationId, string> GetAllWksNames();
        public abstract string GetWorkstationName(WorkstationId wksId);
        public abstract StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids);
        public abstract StatusDataResult GetStatusData(List<WorkstationId> workstationGuids);
        public abstract StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds);
        public abstract StatusDataResult GetStatusDataAll();
        public abstract StatusDataResult GetStatusDataRecent();
        public abstract StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm);
        public abstract StatusDataResult GetWorkstationsByCoreStatusFlags(int flags);
        public abstract RecentSwitchesIdResult GetRecentSwitchesId();

        // History
        public abstract int DeleteOldHistory(DateTime deleteToIncl);
        public abstract int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl);
        public abstract int RemoveWorkstation(List<WorkstationId> workstationGuids);
        public abstract bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents);

        // Event log
        public abstract LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids);
        public abstract LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId);
        public abstract LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId);
        public abstract LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId);
        public abstract LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId);
        public abstract LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl);
        public abstract LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl);
        public abstract LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl);
        public abstract LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events);
        public abstract LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events);
        public abstract LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl);

        // Product status tables
        public abstract bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns);
        public abstract bool DeleteProductStatusTable(ProductId productId);
        public abstract bool IsProductTableCreated(ProductId productId);
    }
}
