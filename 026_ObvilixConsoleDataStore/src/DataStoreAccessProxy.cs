/*
 * Forwards data-store requests from a console-side client to the data-store server, and passes the
 * server's database-change notifications on to local subscribers. Writes, deletes and log-history
 * queries go through RemoteCall on the duplex client. Most of them register a fallback through
 * OnError: 0, false, or a result built around EmptyDataTable. Workstation and status reads are
 * answered directly by DataStoreAccessClient methods. Subscribers are kept in five delegate
 * fields, one per notification type, each with its own lock, and OnDatabaseChange routes each
 * change to the matching field while keeping a set of recently changed workstations.
 * GetStatusDataRecent and GetStatusDataRecent2 drain that set, so a workstation recorded once is
 * reported by only one such call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Implements the proxy methods to allow communication between the data store client service and server service
    /// </summary>
    public class DataStoreAccessProxy : DataStoreAccessBase
    {
        #region Members

        /// <summary>
        /// Shared by every instance and created once in the static constructor, so tracing works
        /// before any proxy exists.
        /// </summary>
        protected static Tracing g_Tracer;
        /// <summary>
        /// One table instance is returned inside every fallback result in this class, so all failed
        /// calls hand out the same object with its single "id" column.
        /// </summary>
        protected static readonly DataTable EmptyDataTable;

        /// <summary>
        /// Set once in the constructor and checked there for null, so the accessors below never see
        /// null after construction.
        /// </summary>
        private DataStoreAccessClient m_DataStoreClient = null;
        /// <summary>
        /// Guards m_RecentChanges, which OnDatabaseChange fills from the notification path and
        /// GetRecentlyChangedWorkstations drains from caller threads.
        /// </summary>
        private object m_Lock;
        /// <summary>
        /// A set, so a workstation reported by several notifications before the next drain appears
        /// only once in the next GetStatusDataRecent result.
        /// </summary>
        private HashSet<WorkstationId> m_RecentChanges;

        /// <summary>
        /// Starts from the client's LastStatusStamp; this class only stores it for the base class
        /// through the StatusTimeStamp property.
        /// </summary>
        private byte[] m_StatusTimeStamp;
        /// <summary>
        /// Starts as null unless set through SwitchesTimeStamp, and is replaced by the stamp
        /// returned from each successful GetRecentSwitchesId call, so the next call asks from that
        /// point on.
        /// </summary>
        private byte[] m_SwitchesTimeStamp;

        // DB change notify delegates
        private object m_StatusInsertUpdateLock;
        private object m_StatusDeleteLock;
        private object m_LogEventsInsertLock;
        private object m_LogEventsDeleteLock;
        private object m_WorkstationIdChangedLock;

        /// <summary>
        /// Each field holds the combined subscribers for one EnterpiseNotification value, mapped in
        /// GetEventDelegate; null means no subscriber for that type.
        /// </summary>
        private DataStoreAccessHelper.DBChanged m_StatusInsertUpdate;
        private DataStoreAccessHelper.DBChanged m_StatusDelete;
        private DataStoreAccessHelper.DBChanged m_LogEventsInsert;
        private DataStoreAccessHelper.DBChanged m_LogEventsDelete;
        private DataStoreAccessHelper.DBChanged m_WorkstationIdChanged;

        #endregion

        #region Private methods

        /// <summary>
        /// Exposes the same m_DataStoreClient object as a
        /// WcfDuplexClient&lt;IDataStoreAccessContract&gt;, the type on which RemoteCall is made.
        /// </summary>
        private WcfDuplexClient<IDataStoreAccessContract> DataStoreServer
        {
            get { return m_DataStoreClient; }
        }

        protected DataStoreAccessClient DataStoreClient
        {
            get { return m_DataStoreClient; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Plain storage for the base class; no locking, unlike the recent-changes set.
        /// </summary>
        protected internal override byte[] StatusTimeStamp
        {
            get { return m_StatusTimeStamp; }
            set { m_StatusTimeStamp = value; }
        }


        protected internal override byte[] SwitchesTimeStamp
        {
            get { return m_SwitchesTimeStamp; }
            set { m_SwitchesTimeStamp = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the fallback table before any instance method can return it.
        /// </summary>
        static DataStoreAccessProxy()
        {
            g_Tracer = new Tracing("DataStoreAccess", "DataStoreProxy");
            EmptyDataTable = new DataTable("empty");
            EmptyDataTable.Columns.Add("id");
        }

        /// <summary>
        /// Callers must pass a client; enableNotification decides only whether OnDatabaseChange is
        /// attached to the client's DatabaseChanged event.
        /// </summary>
        internal DataStoreAccessProxy(bool enableNotification, DataStoreAccessClient client)
        {
            if (client == null) throw new ArgumentNullException("client");
            m_DataStoreClient = client;

            // Takes the client's current status stamp, so status tracking resumes from the
            // client's position rather than from nothing.
            m_StatusTimeStamp = client.LastStatusStamp;

            // The locks and the recent-changes set are always created; the database-change
            // subscription only in this branch, so without it no change is ever recorded.
            m_Lock = new object();
            m_RecentChanges = new HashSet<WorkstationId>();

            // Init the delegate locks
            m_StatusInsertUpdateLock = new object();
            m_StatusDeleteLock = new object();
            m_LogEventsInsertLock = new object();
            m_LogEventsDeleteLock = new object();
            m_WorkstationIdChangedLock = new object();

            if (enableNotification)
            {
                // The handler is detached again in Dispose(true); this subscription is the only
                // way OnDatabaseChange gets called.
                DataStoreClient.DatabaseChanged += OnDatabaseChange;
            }
        }

        #endregion

        #region Events

        //=== Event Handlers
        //Different changed should be implementd using different events delegate
        //So that subscribers will get calls according to their request
        private event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            // The custom add and remove route every subscription through AddDelegate or
            // RemoveDelegate with this event's own lock.
            add
            {
                AddDelegate(ref m_StatusInsertUpdate, value, m_StatusInsertUpdateLock);
            }
            remove
            {
                RemoveDelegate(ref m_StatusInsertUpdate, value, m_StatusInsertUpdateLock);
            }
        }


        private event DataStoreAccessHelper.DBChanged StatusDelete
        {
            add
            {
                AddDelegate(ref m_StatusDelete, value, m_StatusDeleteLock);
            }
            remove
            {
                RemoveDelegate(ref m_StatusDelete, value, m_StatusDeleteLock);
            }
        }


        private event DataStoreAccessHelper.DBChanged LogEventsInsert
        {
            add
            {
                AddDelegate(ref m_LogEventsInsert, value, m_LogEventsInsertLock);
            }
            remove
            {
                RemoveDelegate(ref m_LogEventsInsert, value, m_LogEventsInsertLock);
            }
        }

        private event DataStoreAccessHelper.DBChanged LogEventsDelete
        {
            add
            {
                AddDelegate(ref m_LogEventsDelete, value, m_LogEventsDeleteLock);
            }
            remove
            {
                RemoveDelegate(ref m_LogEventsDelete, value, m_LogEventsDeleteLock);
            }
        }

        private event DataStoreAccessHelper.DBChanged WorkstationIdChanged
        {
            add
            {
                AddDelegate(ref m_WorkstationIdChanged, value, m_WorkstationIdChangedLock);
            }
            remove
            {
                RemoveDelegate(ref m_WorkstationIdChanged, value, m_WorkstationIdChangedLock);
            }
        }

        /// <summary>
        /// Rebinding the ref field inside the lock keeps each read-modify-write atomic with respect
        /// to other adds and removes on the same event.
        /// </summary>
        private void AddDelegate(ref DataStoreAccessHelper.DBChanged target, DataStoreAccessHelper.DBChanged toAdd, object syncLock)
        {
            // Each event has its own lock object. Without notifications enabled a subscription is
            // kept but never called.
            lock (syncLock)
            {
                // Make sure that we don't add the same delegate twice.
                target = (DataStoreAccessHelper.DBChanged)Delegate.Remove(target, toAdd);
                // Delegate.Remove drops the last matching entry, and Combine then appends one.
                // Example: with A already subscribed, adding A again gives Remove → null and
                // Combine → A, so A is still called once.
                target = (DataStoreAccessHelper.DBChanged)Delegate.Combine(target, toAdd);
            }
        }

        /// <summary>
        /// Removing a delegate that was never added leaves the field unchanged, because
        /// Delegate.Remove returns the source unchanged when there is no match.
        /// </summary>
        private void RemoveDelegate(ref DataStoreAccessHelper.DBChanged target, DataStoreAccessHelper.DBChanged toRemove, object syncLock)
        {
            lock (syncLock)
            {
                target = (DataStoreAccessHelper.DBChanged)Delegate.Remove(target, toRemove);
            }
        }

        /// <summary>
        /// Runs for every DatabaseChanged event while notifications are enabled. It records
        /// workstation changes and then hands the matching subscribers to the client for
        /// invocation.
        /// </summary>
        protected virtual void OnDatabaseChange(EnterpiseNotification notifyType, ChangeEventArgs args)
        {
            DataStoreAccessHelper.DBChanged dbChanged = GetEventDelegate(notifyType);
            g_Tracer.Trace("Posting callback: " + notifyType);
            // Returning here also skips the recent-changes update, so changes of a type nobody
            // subscribed to are never recorded in m_RecentChanges.
            if (dbChanged == null)
            {
                g_Tracer.Trace("Aborting post: null delegate");
                return;
            }
            // Only the set update is locked; PerformCallback runs after the lock is released, so
            // subscriber code does not run while m_Lock is held.
            lock (m_Lock)
            {
                // Cache-change arguments are checked before the notification type, so an argument
                // of that type adds workstations even when the type is STATUS_DELETE.
                if (args is DatabaseCacheChangedArgs)
                {
                    DatabaseCacheChangedArgs cacheArgs = (DatabaseCacheChangedArgs)args;
                    foreach (WorkstationId wsitemguid in cacheArgs.RecentlyChangedWorkstations)
                    {
                        m_RecentChanges.Add(wsitemguid);
                    }
                }
                else if (notifyType == EnterpiseNotification.STATUS_DELETE)
                {
                    // Deleted workstations are dropped from the pending set, so the next
                    // recent-status query does not ask for them. Removing an absent id does
                    // nothing.
                    foreach (WorkstationId wsitemguid in args.DeletedWks)
                    {
                        m_RecentChanges.Remove(wsitemguid);
                    }
                }
            }

            // Invocation of the subscribers is left to the client; this method only chooses which
            // delegate to pass along with the original type and arguments.
            DataStoreClient.PerformCallback(dbChanged, notifyType, args);
        }

        /// <summary>
        /// Any notification type outside the five cases falls through and yields null, which makes
        /// OnDatabaseChange return early.
        /// </summary>
        protected DataStoreAccessHelper.DBChanged GetEventDelegate(EnterpiseNotification notifyType)
        {
            DataStoreAccessHelper.DBChanged eventdelegate = null;
            switch (notifyType)
            {
                case EnterpiseNotification.STATUS_INSERT_UPDATE:
                    eventdelegate = m_StatusInsertUpdate;
                    break;
                case EnterpiseNotification.STATUS_DELETE:
                    eventdelegate = m_StatusDelete;
                    break;
                case EnterpiseNotification.LOG_COLLECTION_INSERT:
                    eventdelegate = m_LogEventsInsert;
                    break;
                case EnterpiseNotification.LOG_COLLECTION_DELETE:
                    eventdelegate = m_LogEventsDelete;
                    break;
                case EnterpiseNotification.CHANGED_WORKSTATION_ID:
                    eventdelegate = m_WorkstationIdChanged;
                    break;
            }
            return eventdelegate;
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Base disposal runs first. With isDisposing false, nothing is unhooked here.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);


            // Unhooking OnDatabaseChange stops further notifications from reaching this proxy; the
            // subscriber delegate fields themselves are left as they are.
            if ( isDisposing )
            {
                // clear the delegates
                if (m_DataStoreClient != null)
                {
                    DataStoreClient.DatabaseChanged -= OnDatabaseChange;
                }
            }
        }

        #endregion

        /// <summary>
        /// The result is whatever the server returns, or 0 from OnError when the remote call fails.
        /// </summary>
        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            return DataStoreServer.RemoteCall(service => service.UpdateStatus(workstationStatus)).OnError(() => 0).Execute();
        }

        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            return DataStoreServer.RemoteCall(service => service.LogProductEvent(workstationId, productEvent)).OnError(() => 0).Execute();
        }

        /// <summary>
        /// Answered by the client without a RemoteCall, so no fallback value is applied here.
        /// </summary>
        public override List<WorkstationId> GetAllWorkstations()
        {
            return DataStoreClient.GetWorkstations();
        }

        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return DataStoreClient.GetWorkstationNames();
        }

        public override string GetWorkstationName(WorkstationId wksId)
        {
            return DataStoreClient.GetWorkstationName(wksId);
        }

        /// <summary>
        /// The product-filtered variant goes to BuildProductDataResult; the casts in the overloads
        /// below choose the workstation or status-item overload of BuildStatusDataResult.
        /// </summary>
        public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return DataStoreClient.BuildProductDataResult(prodId, workstationGuids);
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            return DataStoreClient.BuildStatusDataResult((IEnumerable<WorkstationId>)workstationGuids);
        }

        public override StatusDataResult GetStatusDataAll()
        {
            return DataStoreClient.BuildStatusDataResult();
        }

        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            return DataStoreClient.BuildStatusDataResult((IEnumerable<StatusItemId>)statusItemsIds);
        }

        /// <summary>
        /// Draining the set means each call returns data only for workstations changed since the
        /// previous drain. Example: after notifications for A and B, the first call covers A and B
        /// and the second covers none.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent()
        {
            IEnumerable<WorkstationId> workstationGuids = GetRecentlyChangedWorkstations();
            return DataStoreClient.BuildStatusDataResult(workstationGuids);
        }

        /// <summary>
        /// Uses the same drain as GetStatusDataRecent, so calls to either method share, and
        /// consume, one set of pending workstations.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            IEnumerable<WorkstationId> workstationGuids = GetRecentlyChangedWorkstations();
            return DataStoreClient.BuildStatusDataResult(workstationGuids);
        }

        /// <summary>
        /// On failure the result wraps the shared EmptyDataTable instead of throwing.
        /// </summary>
        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            DataTable table = DataStoreServer.RemoteCall(service => service.GetWorkstationsByCoreStatusFlags(flags).DataTable).OnError(
                () => EmptyDataTable).Execute();
            return new DSAHStatusDataResult(table);
        }

        /// <summary>
        /// The stamp is read and replaced inside the call lambda, so it advances only when the
        /// service returns a result. A failed call keeps the old stamp, and the next call asks
        /// again from the same point.
        /// </summary>
        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            DataTable table = DataStoreServer.RemoteCall(service => {
                // Passes the stored stamp, which is null until the first successful call unless it
                // was set through SwitchesTimeStamp.
                var res = service.GetRecentSwitchesId(m_SwitchesTimeStamp);
                m_SwitchesTimeStamp = res.TimeStamp;
                                                        return res.DataTable;
                                                    }).OnError(() => EmptyDataTable).Execute();

            return new DSAHRecentSwitchesResult(table);
        }

        public override int DeleteOldHistory(DateTime deleteToIncl)
        {
            return DataStoreServer.RemoteCall(service => service.DeleteOldHistory(deleteToIncl)).OnError(() => 0).Execute();
        }

        /// <summary>
        /// The server receives the list returned by
        /// DataStoreClient.GetWorkstations(workstationGuids), not the caller's list.
        /// </summary>
        public override int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            List<WorkstationId> filteredWorkstations = DataStoreClient.GetWorkstations(workstationGuids);
            return DataStoreServer.RemoteCall(service => service.DeleteWorkstationHistory(filteredWorkstations, deleteFromIncl, deleteToIncl))
                .OnError(() => 0).Execute();
        }

        /// <summary>
        /// Uses the same client-side pass over the requested ids as DeleteWorkstationHistory before
        /// the remote removal, with 0 from OnError on failure.
        /// </summary>
        public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            List<WorkstationId> filteredWorkstations = DataStoreClient.GetWorkstations(workstationGuids);
            return DataStoreServer.RemoteCall(service => service.RemoveWorkstation(filteredWorkstations)).OnError(() => 0).Execute();
        }

        /// <summary>
        /// Each GetLogHistory overload only picks a service method; the private RemoteCall helpers
        /// apply the workstation check and the empty-table fallback.
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            return RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryWorkstations(workstations)).Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByTime(workstations, dtFromIncl, dtToIncl)).Execute();
        }

        /// <summary>
        /// A single workstation that the client does not contain gets an empty result without the
        /// service being called.
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return RemoteCall(workstationGuid, (service, workstation) => service.GetSingleWksLogHistoryByTime(workstation, dtFromIncl, dtToIncl))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl,
            DateTime dtToIncl)
        {
            return RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByEventsAndTime(workstations, events, dtFromIncl,
                dtToIncl)).Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return
                RemoteCall(workstationGuid, (service, workstation) => service.GetLogHistoryMaxItems(workstation, maxItems, dtEndExcl))
                    .Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            return
                RemoteCall(workstationGuid, (service, workstation) => service.GetSingleWksLogHistoryByProductId(workstation, productId)).Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return
            RemoteCall(workstationGuid, (service, workstation) => service.GetSingleWksLogHistoryByProductIdAndEventId(workstation, productId, actionEventId)).Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            return RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByProductId(workstations, productId)).Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            return RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByProductIdAndEventId(workstations, productId, actionEventId)).Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByEvents(workstations, events)).Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return RemoteCall(workstationGuid, (service, workstation) => service.GetSingleWksLogHistoryByEvents(workstation, events)).Execute();
        }

        /// <summary>
        /// Returns false through OnError when the remote call fails, the same convention used by
        /// the other boolean calls below.
        /// </summary>
        public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            return DataStoreServer.RemoteCall(service => service.CreateProductStatusTable(productInfo, columns)).OnError(() => false).Execute();
        }

        /// <summary>
        /// The console cannot change the server's tables: a product counts as loaded when its
        /// table is there.
        /// </summary>
        public override bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns)
        {
            // The columns argument is not sent; the answer depends only on the product id, and a
            // failed check reads as not loaded.
            return IsProductTableCreated(prodInf.ProductId);
        }

        public override bool DeleteProductStatusTable(ProductId productId)
        {
            return DataStoreServer.RemoteCall(service => service.DeleteProductStatusTable(productId)).OnError(() => false).Execute();
        }

        public override bool IsProductTableCreated(ProductId productId)
        {
            return DataStoreServer.RemoteCall(service => service.IsProductTableCreated(productId)).OnError(() => false).Execute();
        }

        public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            return DataStoreServer.RemoteCall(service => service.MarkEventsTobeDeleted(workstationEvents)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Forwards with 3000 as the period argument.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            SubscribeToLksNotifications(delegateChanged, notifType, 3000);
        }

        /// <summary>
        /// Only the five listed types register anything; any other value is traced and then
        /// ignored.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
        {
            g_Tracer.Trace("PROXY SUBSCRIBE: " + notifType + " delegate: " + delegateChanged);
            switch (notifType)
            {
                case EnterpiseNotification.STATUS_INSERT_UPDATE:
                    StatusInsertUpdate += delegateChanged;
                    break;
                case EnterpiseNotification.STATUS_DELETE:
                    StatusDelete += delegateChanged;
                    break;
                case EnterpiseNotification.LOG_COLLECTION_INSERT:
                    LogEventsInsert += delegateChanged;
                    break;
                case EnterpiseNotification.LOG_COLLECTION_DELETE:
                    LogEventsDelete += delegateChanged;
                    break;
                case EnterpiseNotification.CHANGED_WORKSTATION_ID:
                    WorkstationIdChanged += delegateChanged;
                    break;
            }
        }

        /// <summary>
        /// Removes the delegate from all five events, so one call undoes any number of type
        /// subscriptions made with the same delegate.
        /// </summary>
        public override void UnsubscribeFromNotifications(DataStoreAccessHelper.DBChanged delegateChanged)
        {
            StatusInsertUpdate -= delegateChanged;
            StatusDelete -= delegateChanged;
            LogEventsInsert -= delegateChanged;
            LogEventsDelete -= delegateChanged;
            WorkstationIdChanged -= delegateChanged;
        }

        /// <summary>
        /// When the client does not contain the workstation, the returned call builds an empty
        /// result without invoking func, and no OnError fallback is attached.
        /// </summary>
        private IRemoteCall<DSAHLogHistoryResult> RemoteCall(WorkstationId workstation, Func<IDataStoreAccessContract, WorkstationId, WcfLogHistoryResult> func)
        {
            if (!DataStoreClient.ContainsWorkstation(workstation))
            {
                return DataStoreServer.RemoteCall(x => new DSAHLogHistoryResult(workstation, EmptyDataTable));
            }

            return DataStoreServer.RemoteCall(service =>
            {
                // func receives the original id, which the check above has confirmed the client
                // contains.
                WcfLogHistoryResult wcfResult = func.Invoke(service, workstation);
                return new DSAHLogHistoryResult(wcfResult);
            }).OnError(() => new DSAHLogHistoryResult(workstation, EmptyDataTable));
        }



        /// <summary>
        /// The only remote call here with no value returned and no OnError fallback; it is
        /// configured with Throws&lt;Exception&gt;() before Execute.
        /// </summary>
        public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            DataStoreServer.RemoteCall(service =>
            {
                service.UpdateStatusForWorkstationList(statusItems, workstationIds);
            }).Throws<Exception>().Execute();
        }

        //=== loggin internal methods

        private IRemoteCall<DSAHLogHistoryResult> RemoteCall(List<WorkstationId> workstations, Func<IDataStoreAccessContract, List<WorkstationId>, WcfLogHistoryResult> func)
        {
            // Filtering happens once, before the call is built; the error fallback is built from
            // the caller's unfiltered list instead.
            List<WorkstationId> filteredWorkstations = DataStoreClient.GetWorkstations(workstations);
            return DataStoreServer.RemoteCall(service =>
            {
                WcfLogHistoryResult wcfResult = func.Invoke(service, filteredWorkstations);
                return new DSAHLogHistoryResult(wcfResult);
            }).OnError(() => new DSAHLogHistoryResult(workstations, EmptyDataTable));
        }

        /// <summary>
        /// Copying and clearing happen under one lock, so a change recorded by OnDatabaseChange
        /// lands either in this snapshot or in the next one, never in neither.
        /// </summary>
        private IEnumerable<WorkstationId> GetRecentlyChangedWorkstations()
        {
            lock (m_Lock)
            {
                // The copy is returned rather than the set itself, so callers can enumerate it
                // while later notifications refill m_RecentChanges.
                List<WorkstationId> recent = m_RecentChanges.ToList();
                m_RecentChanges.Clear();
                return recent;
            }
        }
    }
}
