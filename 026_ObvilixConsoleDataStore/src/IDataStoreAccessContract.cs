namespace Obvilix.Console.DataStore
{
    using System;
    using System.Collections.Generic;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using System.ServiceModel;

    /// <summary>
    /// Wcf Contract of DataStore with Service access.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.DataStoreAccess",
        Name = "Contract")]
    public interface IDataStoreAccessContract
    {
        #region Update methods
        /// <summary>
        /// To Store Workstation Status on the Database.
        /// </summary>
        /// <param name="workstationStatus">Object that contains set of data regarding active workstation.</param>
        /// <returns>Result code of the update.</returns>
        [OperationContract(Name = "UpdateStatus")]
        Int32 UpdateStatus(WorkstationStatus workstationStatus);

        /// <summary>
        /// Store a Product event to database.
        /// </summary>
        /// <param name="workstationId">The workstation where an event has occurred.</param>
        /// <param name="productEvent">Event details.</param>
        /// <returns>Result code of the operation.</returns>
        [OperationContract(Name = "LogProductEvent")]
        int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent);

        #endregion

        #region Getters
        /// <summary>
        /// Get workstations registered to be monitored.
        /// </summary>
        /// <returns>List of Workstation Guids.</returns>
        [OperationContract(Name = "GetAllWorkstations")]
        List<WorkstationId> GetAllWorkstations();
        /// <summary>
        /// Gets the Workstation names by workstation Guid. 
        /// </summary>
        [OperationContract(Name = "GetAllWksNames")]
        Dictionary<WorkstationId, string> GetAllWksNames();
        /// <summary>
        /// Retrieves the latest workstation name from the database identified by the worktsaion Id supplied.
        /// If the workstation Id is not found in the database tables an  exception is thrown.
        /// </summary>
        /// <param name="wksId">Workstation Guid</param>
        /// <returns>latest registered name</returns>
        [OperationContract(Name = "GetWorkstationName")]
        string GetWorkstationName(WorkstationId wksId);
        /// <summary>
        /// Returns the status values for the supplied criteria.
        /// </summary>
        /// <param name="timeStamp">Get entries from the time stamp specified by this value.</param>
        /// <param name="prodId">Get entries for the product identified by this value.</param>
        /// <param name="workstationGuids">Get entries for workstations identified by these values.</param>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetProductStatusData")]
        WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId prodId, List<WorkstationId> workstationGuids);
        /// <summary>
        /// Returns the status values for the supplied criteria.
        /// </summary>
        /// <param name="timeStamp">Get entries from the time stamp specified by this value.</param>
        /// <param name="workstationGuids">Get entries for workstations identified by these values.</param>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetStatusData")]
        WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstationGuids);

        /// <summary>
        /// Returns the status values for exactly the listed status items, with no time stamp or
        /// workstation constraint. The operation name is spelled out in the attribute, so renaming
        /// the method leaves the wire name unchanged, but changing the Name breaks existing
        /// clients.
        /// </summary>
        [OperationContract(Name="WcfGetStatusData")]
        WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds);

        /// <summary>
        /// Returns every stored status value with no filter of any kind. Unlike the other getters
        /// it takes no time stamp, so each call yields the full data set rather than only the
        /// changes since a previous read.
        /// </summary>
        [OperationContract(Name="GetAllStatusData")]
        WcfStatusDataResult GetAllStatusData();

        /// <summary>
        /// Returns the status values for the supplied criteria.
        /// </summary>
        /// <param name="timeStamp">Get entries from the time stamp specified by this value.</param>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetStatusDataRecent")]
        WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp);

        /// <summary>
        /// Returns the status values newer than the supplied time stamp, narrowed to the listed
        /// status items. The time stamp is an opaque byte array rather than a DateTime, and it is
        /// passed back as received. The params modifier only matters to in-process callers: over
        /// the service contract the items travel as an ordinary array, so a remote client always
        /// sends an array, which may be empty. With no items it has the same inputs as
        /// GetStatusDataRecent, but it is a separate operation under its own wire name.
        /// </summary>
        [OperationContract(Name="WcfGetStatusDataRecent2")]
        WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm);

        /// <summary>
        /// Returns the status values for the supplied criteria.
        /// </summary>
        /// <param name="timeStamp">Get entries from the time stamp specified by this value.</param>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetRecentSwitchesId")]
        WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp);
        /// <summary>
        /// Return the current status of all the monitored workstations provided the condition specified by the core status flags.
        /// </summary>
        /// <param name="flags">The status to filter the workstation.</param>
        /// <returns>Dictionary containing Workstation Guid and the list of latest status according to the core status flags.</returns>
        [OperationContract(Name = "GetWorkstationsByCoreStatusFlags")]
        WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags);
        /// <summary>
        /// Deletes all the history item from the Global product tables that are older than supplied time.
        /// </summary>
        /// <param name="deleteToIncl">Deletes all the entries older than and inclusive of the given date and time.</param>
        /// <returns>-1 if exception; number of rows deleted otherwise.</returns>
        [OperationContract(Name = "DeleteOldHistory")]
        int DeleteOldHistory(DateTime deleteToIncl);
        /// <summary>
        /// Deletes all the records for the given list of workstation and the time range specified.
        /// </summary>
        /// <param name="workstationGuids">The workstations for which the history table items need to be removed.</param>
        /// <param name="deleteFromIncl">From date and time range in database.</param>
        /// <param name="deleteToIncl">To date and time range in database.</param>
        /// <returns>-1 if exception; number of rows deleted otherwise.</returns>
        [OperationContract(Name = "DeleteWorkstationHistory")]
        int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl);
        /// <summary>
        /// Removes the given workstations from all the tables with the workstation Id references.
        /// </summary>
        /// <param name="workstationGuids">List of workstations that need to be removed.</param>
        /// <returns>Number of workstations removed.</returns>
        [OperationContract(Name = "RemoveWorkstation")]
        int RemoveWorkstation(List<WorkstationId> workstationGuids);
        /// <summary>
        /// Retrieves all the product event history.
        /// </summary>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetLogHistoryWorkstations")]
        WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstationGuids);
        /// <summary>
        /// Retrieves all the product event history by time range.
        /// </summary>
        /// <param name="workstationGuids">Workstations for which to fetch an event history.</param>
        /// <param name="dtFromIncl">From date and time.</param>
        /// <param name="dtToIncl">To date and time.</param>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetLogHistoryByTime")]
        WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl);
        /// <summary>
        /// Retrieves all the product event history by time range for a single workstation.
        /// </summary>
        /// <param name="workstationGuid">Workstation to fetch history for.</param>
        /// <param name="dtFromIncl">From events happened on or after this date/time.</param>
        /// <param name="dtToIncl">To events happened on or before this date/time.</param>
        /// <returns>Event history matching the specified filter.</returns>
        [OperationContract(Name = "GetSingleWksLogHistoryByTime")]
        WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl);
        /// <summary>
        /// Retrieves up to a set count of events for a specified workstation, up to a specified upper bound.
        /// </summary>
        /// <param name="workstationGuid">Workstation to fetch history for.</param>
        /// <param name="maxItems">Exact number of events to fetch.</param>
        /// <param name="dtEndExcl">Desired upper boundary of events.</param>
        /// <returns>Event history matching the specified filters.</returns>
        [OperationContract(Name = "GetLogHistoryMaxItems")]
        WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl);
        /// <summary>
        /// Retrieves all the product event history by product id.
        /// </summary>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetLogHistoryByProductId")]
        WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstationGuids, ProductId productId);
        /// <summary>
        /// Retrieves all the product event history by product id for a single workstation.
        /// </summary>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetSingleWksLogHistoryByProductId")]
        WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstationGuid, ProductId productId);
        /// <summary>
        /// Retrieves all the product event history by client event id.
        /// </summary>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetLogHistoryByProductIdAndEventId")]
        WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstationGuids, ProductId productId,
                                                     Int32 actionEventId);
        /// <summary>
        /// Retrieves all the product event history by client event id for a single workstation.
        /// </summary>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetSingleWksLogHistoryByProductIdAndEventId")]
        WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstationGuid, ProductId productId,
                                                     Int32 actionEventId);
        /// <summary>
        /// Retrieves all the information of the event argument corresponding to the Event Ids passed as argument.
        /// </summary>
        /// <param name="workstationGuid">Workstation id</param>
        /// <param name="events">Collection of Event Ids</param>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetSingleWksLogHistoryByEvents")]
        WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstationGuid, List<ProductEventId> events);
        /// <summary>
        /// Retrieves all the information of the event arguments corresponding to the Event Ids passed as argument.
        /// </summary>
        /// <param name="workstationGuids">List of workstation Ids</param>
        /// <param name="events">Collection of Event Ids</param>
        /// <returns>Values for the specified constraints.</returns>
        [OperationContract(Name = "GetLogHistoryByEvents")]
        WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstationGuids, List<ProductEventId> events);
        /// <summary>
        /// Retrieves all the information of the event arguments corresponding to the Event Ids passed as argument within the supplied time range
        /// </summary>
        /// <param name="workstationGuids">List of workstation Ids</param>
        /// <param name="events">Collection of Event Ids</param>
        /// <param name="dtFromIncl">From date and time.</param>
        /// <param name="dtToIncl">To date and time.</param>
        [OperationContract(Name = "GetLogHistoryByEventsAndTime")]
        WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstationGuids, List<ProductEventId> events, 
            DateTime dtFromIncl, DateTime dtToIncl);

        #endregion

        #region Product's Table

        /// <summary>
        /// Creates the table for storing product status.
        /// </summary>
        /// <param name="productInfo">Product description</param>
        /// <param name="columns">Product status column description</param>
        /// <returns>true if the table was created successfully; false otherwise</returns>
        [OperationContract(Name = "CreateProductStatusTable")]
        bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns);
        /// <summary>
        /// Deletes the table for storing product status.
        /// </summary>
        /// <param name="productId">The ProductId of a registered product</param>
        /// <returns>true if the table was deleted or did not exist; false if there was an error</returns>
        [OperationContract(Name = "DeleteProductStatusTable")]
        bool DeleteProductStatusTable(ProductId productId);
        /// <summary>
        /// Determines if the table for the specified product was created.
        /// </summary>
        [OperationContract(Name = "IsProductTableCreated")]
        bool IsProductTableCreated(ProductId productId);

        #endregion

        #region Temporarily Orphaned Event Log

        /// <summary>
        /// Marks the given events as to be deleted when the workstation is back online. We call this for orphaned
        /// event log entries.
        /// </summary>
        /// <param name="workstationEvents">Events to be marked as pending deletion, each with the workstation that owns it.</param>
        [OperationContract(Name = "MarkEventsTobeDeleted")]
        bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents);

        #endregion

        /// <summary>
        /// Applies the same set of status items to every workstation in the list. The operation
        /// returns void and carries no result code, unlike UpdateStatus, so a caller cannot tell
        /// from the reply whether, or for how many workstations, the update took effect. Both
        /// arguments are enumerations, so each has to be serializable by the service's data
        /// contract serializer when it is sent.
        /// </summary>
        [OperationContract(Name = "UpdateStatusForWorkstationList")]
        void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds);
    }
}
