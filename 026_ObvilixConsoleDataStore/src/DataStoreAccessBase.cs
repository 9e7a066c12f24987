using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Root of the store chain. Derived stores supply the two timestamps and the product-load
    /// check; this class gives them a tracer and the dispose pattern.
    /// </summary>
    public abstract class DataStoreAccessBase : DataStoreAccessHelper
    {
        protected Tracing m_tracer;

        /// <summary>
        /// Set only after Dispose(true) returns. If that call throws, the object is still marked
        /// live and its finalizer stays registered.
        /// </summary>
        private bool m_IsDisposed;

        /// <summary>
        /// Abstract so each concrete store keeps its own value. A decorator forwards both
        /// timestamps to the store it wraps.
        /// </summary>
        protected internal abstract byte[] StatusTimeStamp { get; set; }

        protected internal abstract byte[] SwitchesTimeStamp { get; set; }

        public abstract bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns);

        protected DataStoreAccessBase()
        {
            // Every instance creates its own tracer with the same two names, including each
            // decorator layer in a chain.
            m_tracer = new Tracing("CoreConsole", "DataStoreAccess");

            m_IsDisposed = false;
        }

        /// <summary>
        /// Finalizer path. It passes false, so overrides release nothing managed, since other
        /// objects may already have been finalized.
        /// </summary>
        ~DataStoreAccessBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sealed so every store goes through the same guard, and a second call does nothing.
        /// Cleanup belongs in a Dispose(bool) override.
        /// </summary>
        public sealed override void Dispose()
        {
            if( false == m_IsDisposed )
            {
                Dispose( true );
                // Suppressed only after cleanup has run, so the finalizer never runs
                // Dispose(false) after a completed Dispose(true).
                GC.SuppressFinalize( this );

                m_IsDisposed = true;
            }
        }

        /// <summary>
        /// Empty by default. Overrides call base and touch managed members only when isDisposing is
        /// true.
        /// </summary>
        protected virtual void Dispose( bool isDisposing )
        {

        }

        /// <summary>
        /// Empty here, so a store that does not override it drops change notifications without
        /// error. CombinedStatusDataStore routes computed changes through this member on its
        /// persisted store.
        /// </summary>
        protected internal virtual void NotifySubscribers(object sender, ChangeEventArgs args)
        {

        }

        /// <summary>
        /// Wraps with an empty message; the inner exception's text still reaches
        /// ORIGINALDESCRIPTION.
        /// </summary>
        protected static DataStoreException CreateDataStoreException(Exception ex)
        {
            return CreateDataStoreException("", ex);
        }

        /// <summary>
        /// ex must not be null, because its Message is read to fill ORIGINALDESCRIPTION.
        /// </summary>
        protected static DataStoreException CreateDataStoreException(string message, Exception ex)
        {
            return new DataStoreException(message, ex) { ORIGINALDESCRIPTION = ex.Message };
        }
    }
}

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Forwards every member to one wrapped store. Subclasses override only what they reroute, and
    /// everything else still reaches the wrapped store.
    /// </summary>
    public class DataStoreAccessDecorator : DataStoreAccessBase
    {
        protected DataStoreAccessBase DataStore { get; private set; }

        /// <summary>
        /// Reads and writes go straight to the wrapped store, so the decorator and its decoratee
        /// always see the same array.
        /// </summary>
        protected internal override byte[] StatusTimeStamp
        {
            get { return DataStore.StatusTimeStamp; }

            set { DataStore.StatusTimeStamp = value; }
        }

        protected internal override byte[] SwitchesTimeStamp
        {
            get { return DataStore.SwitchesTimeStamp; }

            set { DataStore.SwitchesTimeStamp = value; }
        }

        /// <summary>
        /// The decoratee is owned from here on: disposing the decorator disposes it.
        /// </summary>
        public DataStoreAccessDecorator(DataStoreAccessBase concreteDecoratee)
        {
            if( null == concreteDecoratee )
            {
                throw new ArgumentNullException( "concreteDecoratee" );
            }
            DataStore = concreteDecoratee;
        }

        /// <param name="isDisposing"></param>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            // Only on explicit disposal. On the finalizer path the wrapped store is left to its
            // own finalizer.
            if( isDisposing )
            {
                DataStore.Dispose();
            }
        }

        /// <summary>
        /// subscribe to level1 notifications 
        /// </summary>
        /// <param name="delegateChanged">the delegate that is called when items with the eventMask get modified
        /// </param>
        /// <param name="notifType">must be one of the Level1 events from EnterpriseNotification</param>
        public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            DataStore.SubscribeToLksNotifications(delegateChanged, notifType);
        }
        /// <summary>
        /// subscribe to notifications, while blocking them for a given minimum period of time
        /// as to avoid notification storms; useful for updates that have to perform very heavy
        /// computation (such as the Computed Optimization status item)
        /// </summary>
        /// <param name="delegateChanged"></param>
        /// <param name="notifType"></param>
        /// <param name="minPeriodBetweenNotificationsMS"> minimum period between 2 notifications of this type</param>
        public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType,
                                                         int minPeriodBetweenNotificationsMS)
        {
            DataStore.SubscribeToLksNotifications(delegateChanged, notifType, minPeriodBetweenNotificationsMS);
        }

        /// <param name="delegateChanged"></param>
        public override void UnsubscribeFromNotifications(DBChanged delegateChanged)
        {
            DataStore.UnsubscribeFromNotifications(delegateChanged);
        }

        /// <summary>
        /// Updates one or more items in the USER_STATUS table for a single workstation
        /// </summary>
        /// <param name="workstationStatus"></param>
        /// <remarks>
        /// could be an update or an insert, depending on whether the workstation is already there
        /// </remarks>
        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            return DataStore.UpdateStatus( workstationStatus );
        }

        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            return DataStore.LogProductEvent( workstationId, productEvent );
        }

        public override List<WorkstationId> GetAllWorkstations()
        {
            return DataStore.GetAllWorkstations();
        }

        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return DataStore.GetAllWksNames();
        }

        /// <summary>
        /// Returns the name of the workstation identified by the given ID
        /// </summary>
        /// <param name="wksId"></param>
        /// <returns>the name of the workstation with the given id; if that is not available, the ID</returns>
        public override string GetWorkstationName(WorkstationId wksId)
        {
            return DataStore.GetWorkstationName( wksId );
        }


        /// <summary>
        /// Retrieves the values of the given status items for each of the specified workstations
        /// </summary>
        /// <param name="prodId"></param>
        /// <param name="workstationGuids"></param>
        /// <returns></returns>
        public override StatusDataResult GetStatusData(
            ProductId prodId,
            List<WorkstationId> workstationGuids)
        {
            return DataStore.GetStatusData( prodId, workstationGuids );
        }

        /// <summary>
        /// Retrieves ALL the status items for the specified workstations
        /// </summary>
        /// <param name="workstationGuids"></param>
        /// <returns></returns>    
        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            return DataStore.GetStatusData( workstationGuids );
        }

        /// <summary>
        /// Retrieves all the live status data levant for all workstations
        /// </summary>
        /// <returns></returns>
        public override StatusDataResult GetStatusDataAll()
        {
            return DataStore.GetStatusDataAll();
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            return DataStore.GetStatusDataRecent();
        }

        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            return DataStore.GetStatusDataRecent2( prm );
        }

        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            return DataStore.GetStatusData( statusItemsIds );
        }


        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            return DataStore.GetRecentSwitchesId();
        }

        /// <summary>
        /// Deletes all the information older than the given timestamp
        /// </summary>
        /// <param name="deleteToIncl"></param>
        public override int DeleteOldHistory(DateTime deleteToIncl)
        {
            return DataStore.DeleteOldHistory(deleteToIncl);
        }
        /// <summary>
        /// Deletes all the workstation information older than the given timestamp
        /// </summary>
        /// <param name="workstationGuids"></param>
        /// <param name="deleteFromIncl"></param>
        /// <param name="deleteToIncl"></param>
        public override int DeleteWorkstationHistory(
            List<WorkstationId> workstationGuids,
            DateTime deleteFromIncl,
            DateTime deleteToIncl)
        {
            return DataStore.DeleteWorkstationHistory( workstationGuids, deleteFromIncl, deleteToIncl );
        }

        /// <summary>
        /// Deletes alldata related to a Workstation in the LiveDB
        /// </summary>
        /// <param name="workstationGuids"></param>
        public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            return DataStore.RemoveWorkstation( workstationGuids );
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            return DataStore.GetLogHistory( workstationGuids );
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            return DataStore.GetLogHistory( workstationGuids, productId );
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            return DataStore.GetLogHistory( workstationGuid, productId );
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            return DataStore.GetLogHistory( workstationGuids, productId, actionEventId );
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return DataStore.GetLogHistory( workstationGuid, productId, actionEventId );
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return DataStore.GetLogHistory( workstationGuids, dtFromIncl, dtToIncl );
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return DataStore.GetLogHistory( workstationGuid, dtFromIncl, dtToIncl );
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return DataStore.GetLogHistory( workstationGuid, maxItems, dtEndExcl );
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return DataStore.GetLogHistory( workstationGuid, events );
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return DataStore.GetLogHistory( workstationGuids, events );
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return DataStore.GetLogHistory( workstationGuids, events, dtFromIncl, dtToIncl );
        }

        /// <summary>
        /// Creates a table to store values for the given product
        /// </summary>
        /// <param name="productInfo"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            return DataStore.CreateProductStatusTable( productInfo, columns );
        }

        public override bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns)
        {
            return DataStore.CheckProductLoadin( prodInf, columns );
        }

        /// <summary>
        /// Drops the table that stores values for the given product
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public override bool DeleteProductStatusTable(ProductId productId)
        {
            return DataStore.DeleteProductStatusTable( productId );
        }

        public override bool IsProductTableCreated(ProductId productId)
        {
            return DataStore.IsProductTableCreated( productId );
        }

        /// <summary>
        /// returns a list of workstations that satisfy 
        /// the passed in core status conditions (parental control, offline, etc)
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return DataStore.GetWorkstationsByCoreStatusFlags( flags );
        }

        /// <summary>
        /// remove any event id > 0 from the passed in list of events 
        /// we don't keep actions in the IndividualLog; they are logged by the central agent
        /// </summary>
        /// <param name="workstationEvents"></param>
        public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            return DataStore.MarkEventsTobeDeleted( workstationEvents );
        }

        /// <summary>
        /// Raises through the wrapped store's subscriber list, which is where this class forwards
        /// subscriptions.
        /// </summary>
        protected internal override void NotifySubscribers(object sender, ChangeEventArgs args)
        {
            DataStore.NotifySubscribers( sender, args );
        }

        public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            DataStore.UpdateStatusForWorkstationList( statusItems, workstationIds );
        }
    }
}

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Concrete DataStoreAccessBase implementation
    /// providing a store that controls it's access to status through merging 2 other stores
    /// </summary>
    public class CombinedStatusDataStore : DataStoreAccessDecorator
    {
        /// <summary>
        /// Persisted is also the decoratee handed to the base, so any member not overridden here
        /// reaches only the persisted store.
        /// </summary>
        protected DataStoreAccessBase Persisted { get; set; }
        protected DataStoreAccessBase Computed { get; set; }
        protected StatusResultMerger Merger { get; set; }
        protected RecentStatusMerger RecentChangesMerger { get; set; }
        /// <summary>
        /// Ids of status items flagged IsComputed, collected when products are checked or created.
        /// The list only grows and holds no duplicates. It decides where UpdateStatus sends each
        /// item and whether the product query consults the computed store.
        /// </summary>
        public List<StatusItemId> ComputedItemsList { get; private set; }

        /// <summary>
        /// Uses a default merger. RecentChangesMerger is always built from the two stores and
        /// cannot be supplied.
        /// </summary>
        public CombinedStatusDataStore(DataStoreAccessBase persisted, DataStoreAccessBase computed)
            : this(persisted, computed, new StatusResultMerger())
        {
        }

        /// <summary>
        /// A null persisted is rejected by the base constructor before these checks run, with
        /// parameter name concreteDecoratee.
        /// </summary>
        public CombinedStatusDataStore(DataStoreAccessBase persisted, DataStoreAccessBase computed, StatusResultMerger merger)
            : base(persisted)
        {
            if (null == persisted)
            {
                throw new ArgumentNullException("persisted");
            }

            if (null == computed)
            {
                throw new ArgumentNullException("computed");
            }

            if (null == merger)
            {
                throw new ArgumentNullException("merger");
            }

            Persisted = persisted;
            Computed = computed;
            // Starts empty, so until a product is registered every status item is treated as
            // persisted.
            ComputedItemsList = new List<StatusItemId>();
            Merger = merger;
            RecentChangesMerger = new RecentStatusMerger(persisted, computed);

            // subscribe to all the notifications coming from the Computed
            // notifications for Persisted are already forwarded directly
            Computed.SubscribeToLksNotifications(new DBChanged(HandleComputedStatusChange),
                                                 EnterpiseNotification.LKSInsertUpdate);
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing)
            {
                // A fresh delegate over the same method and instance compares equal to the one
                // subscribed in the constructor, so this matches that registration.
                Computed.UnsubscribeFromNotifications(new DBChanged(HandleComputedStatusChange));
                Computed.Dispose();

                Persisted.Dispose();
            }
        }

        /// <summary>
        /// First, check whether the columns being passed correspond to a Consle managed or a Computed product
        /// </summary>
        /// <param name="productInfo"></param>
        /// <param name="columns"></param>
        /// <returns><c>true</c> if loading table succeeds or table pre-exists. Returns<c>false</c> otherwise.</returns>
        public override bool CheckProductLoadin(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            // Both filters are lazy and re-enumerate columns; a null columns throws
            // ArgumentNullException from Where. The two tests are exact opposites, so every column
            // lands on exactly one side.
            var persisted = columns.Where(column => ((column.Options & StatusItemOptions.Computed) != StatusItemOptions.Computed));
            var computed = columns.Where(column => ((column.Options & StatusItemOptions.Computed) == StatusItemOptions.Computed));
            // Registered before either store is asked, so ComputedItemsList already covers this
            // product even if the check returns false or throws.
            UpdateComputedItems(computed);

            // The || short-circuits: when the persisted store returns true, the computed store is
            // not checked for this product.
            return Persisted.CheckProductLoadin(productInfo, persisted) // Product from device (DB origin)
                || Computed.CheckProductLoadin(productInfo, computed); // Product computed (INI origin)
        }

        public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            //First, split the columns between Computed and normal, using the 
            //distinguishing characteristic
            var persisted = columns.Where(column => ((column.Options & StatusItemOptions.Computed) != StatusItemOptions.Computed));
            var computed = columns.Where(column => ((column.Options & StatusItemOptions.Computed) == StatusItemOptions.Computed));
            UpdateComputedItems(computed);
            // Same short-circuit as CheckProductLoadin: the computed table is created only when
            // the persisted call returns false.
            return Persisted.CreateProductStatusTable(productInfo, persisted)
                || Computed.CreateProductStatusTable(productInfo, computed);
        }

        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            // Both stores are queried on every call, and the persisted result is always the first
            // argument to Merge.
            var firstResult = Persisted.GetStatusData(statusItemsIds);
            var secondResult = Computed.GetStatusData(statusItemsIds);
            return Merger.Merge(firstResult, secondResult);
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            var firstResult = Persisted.GetStatusData(workstationGuids);
            var secondResult = Computed.GetStatusData(workstationGuids);
            return Merger.Merge(firstResult, secondResult);
        }

        public override StatusDataResult GetStatusData(ProductId product, List<WorkstationId> workstationGuids)
        {
            var firstResult = Persisted.GetStatusData(product, workstationGuids);

            // Until CheckProductLoadin or CreateProductStatusTable has registered a computed item
            // for this product, the computed store is skipped and persisted data is returned
            // unmerged. The query is lazy, and Any stops at the first match.
            var computedItems = from item in ComputedItemsList
                                where item.ProductId.Equals(product)
                                select item;

            if (computedItems.Any())
            {
                var secondResult = Computed.GetStatusData(product, workstationGuids);

                return Merger.Merge(firstResult, secondResult);
            }
            
            return firstResult;
        }


        public override StatusDataResult GetStatusDataAll()
        {
            var firstResult = Persisted.GetStatusDataAll();
            var secondResult = Computed.GetStatusDataAll();
            return Merger.Merge(firstResult, secondResult);
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            var firstResult = Persisted.GetStatusDataRecent();
            var secondResult = Computed.GetStatusDataRecent();
            // Recent data goes through RecentChangesMerger, not Merger, with the persisted result
            // first.
            return RecentChangesMerger.Merge(firstResult, secondResult);
        }

        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            var firstResult = Persisted.GetStatusDataRecent2( prm );
            var secondResult = Computed.GetStatusDataRecent2( prm );
            return RecentChangesMerger.Merge( firstResult, secondResult );
        }

        /// <summary>
        /// Items are routed by ComputedItemsList, and an id not yet registered goes to the
        /// persisted store. Example: 5 items, 2 of them registered as computed, so the persisted
        /// store gets 3 and the computed store gets 2. The return is the sum of both counts. With
        /// no items, neither store is called and the result is 0.
        /// </summary>
        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            var firstUpdated = 0;
            var secondUpdated = 0;

            // divide the status items between the 2 updaters
            var persistedStatusItems = workstationStatus.StatusItems.Where(item => !ComputedItemsList.Contains(item.StatusItemId)).ToList();
            // Skipped when empty, so no store receives an update with no items.
            if (persistedStatusItems.Any())
            {
                var persistedStatus = new WorkstationStatus(workstationStatus.WorkstationId, persistedStatusItems);
                firstUpdated = Persisted.UpdateStatus(persistedStatus);
            }

            var computedStatusItems = workstationStatus.StatusItems.Where(item => ComputedItemsList.Contains(item.StatusItemId)).ToList();
            if (computedStatusItems.Any())
            {
                var computedStatus = new WorkstationStatus(workstationStatus.WorkstationId, computedStatusItems);
                secondUpdated = Computed.UpdateStatus(computedStatus);
            }

            return firstUpdated + secondUpdated;
        }

        /// <summary>
        /// Both stores are always asked and their counts are added, so a workstation held in both
        /// stores counts twice.
        /// </summary>
        public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            var persistedCount = Persisted.RemoveWorkstation( workstationGuids );
            var computedCount = Computed.RemoveWorkstation( workstationGuids );
            return persistedCount + computedCount;
        }

        /// <summary>
        /// Keeps the list free of duplicates. Nothing in this class removes an id.
        /// </summary>
        private void UpdateComputedItems(IEnumerable<StatusItemInfo> items)
        {
            foreach( var item in items )
            {
                if( !ComputedItemsList.Contains( item.StatusItemId ) )
                {
                    ComputedItemsList.Add( item.StatusItemId );
                }
            }
        }

        /// <summary>
        /// Computed-store changes are re-raised through the persisted store, where subscriptions to
        /// this object are forwarded. One subscriber list therefore sees both kinds of change.
        /// </summary>
        private void HandleComputedStatusChange( object sender, ChangeEventArgs args )
        {
            Persisted.NotifySubscribers( sender, args );
        }
    }
}
