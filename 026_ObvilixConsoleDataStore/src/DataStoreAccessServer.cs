/*
 * Exposes the data store's status, switch and log history queries as WCF contract methods. Each
 * method calls a query inherited from DataStoreAccessDecorator, which is built around the
 * DataStoreAccessBase passed to the constructor. It then wraps the query's DataTable or log
 * history result in a Wcf result object for transport. Timestamped calls write the client's
 * timestamp onto the shared DataStore before querying and return the timestamp the DataStore holds
 * afterwards, so a client sends back the last value it received on its next call. Log history
 * methods expect the inner result to be a DSAHLogHistoryResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Obvilix.Server.Common;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// WCF interface class for WCF
    /// </summary>
    public class DataStoreAccessServer : DataStoreAccessDecorator, IDataStoreAccessContract
    {
        /// <summary>
        /// Initialize DataStore, Tracing
        /// </summary>
        public DataStoreAccessServer(DataStoreAccessBase cdsa)
            : base(cdsa)
        {
        }


        #region IDataStoreAccessContract Members


        /// <summary>
        /// See IDataStoreAccessContract.GetAllStatusData
        /// </summary>
        public WcfStatusDataResult GetAllStatusData()
        {
            
            // No timestamp is written first, so the query runs with whatever StatusTimeStamp the
            // DataStore already holds.
            var dataTable = GetStatusDataAll().DataTable;
            // The DataStore's timestamp is read after the query and handed to the client for its
            // next recent-data call.
            return new WcfStatusDataResult(dataTable) { TimeStamp = DataStore.StatusTimeStamp };
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetStatusDataRecent
        /// </summary>
        public WcfStatusDataResult GetStatusDataRecent(Byte[] timeStamp)
        {
            // Stores the client's last timestamp on the shared DataStore before the query call, so
            // the query runs with it in place.
            DataStore.StatusTimeStamp = timeStamp;
            
            // Resolves to the inherited parameterless GetStatusDataRecent, not to this method,
            // because the parameter lists differ.
            var dataTable = GetStatusDataRecent().DataTable;
            // Reads the timestamp back only after the query has finished, so the client receives
            // the value as it stands after the query.
            return new WcfStatusDataResult(dataTable) { TimeStamp = DataStore.StatusTimeStamp };
        }
        /// <summary>
        /// See IDataStoreAccessContract.GetStatusDataRecent2
        /// </summary>
        public WcfStatusDataResult WcfGetStatusDataRecent2(Byte[] timeStamp, params StatusItemId[] prm)
        {
            // Same timestamp round trip as GetStatusDataRecent, with the status item ids in prm
            // forwarded unchanged.
            DataStore.StatusTimeStamp = timeStamp;
            
            // The params array is passed on as a single array argument to GetStatusDataRecent2.
            var dataTable = GetStatusDataRecent2(prm).DataTable;
            return new WcfStatusDataResult(dataTable) { TimeStamp = DataStore.StatusTimeStamp };
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetStatusData
        /// </summary>
        public WcfStatusDataResult GetStatusData(Byte[] timeStamp, List<WorkstationId> workstations)
        {
            // Same round trip again; the workstation list is forwarded without checks, so an empty
            // or null list reaches the inner query as it is.
            DataStore.StatusTimeStamp = timeStamp;
            
            // Resolves to the inherited GetStatusData(List<WorkstationId>) overload by its
            // parameter type.
            var dataTable = GetStatusData(workstations).DataTable;
            return new WcfStatusDataResult(dataTable) { TimeStamp = DataStore.StatusTimeStamp };
        }

        /// <summary>
        /// Get status data resulted by a status item list. This is the WCF exposed
        /// Client will need to use the WCF host url for this method.
        /// </summary>
        /// <returns>Status data returned from query.</returns>
        public WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds)
        {
		    // This call does not touch the DataStore timestamp, and the result's TimeStamp is left
		    // as WcfStatusDataResult sets it.
		    var dataTable = GetStatusData(statusItemsIds).DataTable;
            return new WcfStatusDataResult(dataTable);
        }


        /// <summary>
        /// See IDataStoreAccessContract.GetStatusData
        /// </summary>
        public WcfStatusDataResult GetProductStatusData(Byte[] timeStamp, ProductId product, List<WorkstationId> workstations)
        {
            // Timestamped like the other status calls, with both the product and the workstation
            // list passed to the query.
            DataStore.StatusTimeStamp = timeStamp;
            
            // Picks the inherited GetStatusData(ProductId, List<WorkstationId>) overload.
            var dataTable = GetStatusData(product, workstations).DataTable;
            return new WcfStatusDataResult(dataTable) { TimeStamp = DataStore.StatusTimeStamp };
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetStatusDataByWorkstationStatus
        /// </summary>
        public WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            // The explicit base call is required: this method has the same name and parameter as
            // the inherited one, so an unqualified call would bind to this method and recurse
            // without end.
            var dataTable = base.GetWorkstationsByCoreStatusFlags(flags).DataTable;
            // No timestamp is set here, unlike the timestamped status calls.
            return new WcfStatusDataResult(dataTable);
        }        

        /// <summary>
        /// See IDataStoreAccessContract.RecentSwitchesIdResult
	    /// </summary>
        public WcfRecentSwitchesIdResult GetRecentSwitchesId(Byte[] timeStamp)
        {
                // Switch queries use their own SwitchesTimeStamp, separate from StatusTimeStamp,
                // written before the query and read after it.
                DataStore.SwitchesTimeStamp = timeStamp;
                var dataTable = GetRecentSwitchesId().DataTable;
                // The returned timestamp is the switches one, so clients must keep it apart from
                // the status timestamp.
                return new WcfRecentSwitchesIdResult(dataTable) { TimeStamp = DataStore.SwitchesTimeStamp };
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetLogHistory
        /// </summary>
        /// <returns>Log data returned from query.</returns>
        public WcfLogHistoryResult GetLogHistoryWorkstations(List< WorkstationId> workstations)
        {
            // All log history methods follow one pattern: call the matching inherited
            // GetLogHistory overload, then wrap its result.
            var res = GetLogHistory(workstations);
            // The cast throws InvalidCastException if the inner query returns any LogHistoryResult
            // other than DSAHLogHistoryResult.
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// Equivalent to method in base class.
        /// </summary>
        /// <returns>Log data returned from query.</returns>

        public WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            // The argument types select the inherited list-plus-time-range overload; both dates
            // are passed through unchecked.
            var res=GetLogHistory(workstationGuids, dtFromIncl, dtToIncl);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetLogHistoryByTime
        /// </summary>
        public WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            // Single-workstation counterpart of GetLogHistoryByTime.
            var res = GetLogHistory(workstationGuid,dtFromIncl, dtToIncl);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetLogHistoryMaxItems
        /// </summary>
        public WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            // maxItems and the exclusive end time are passed through unchanged; nothing here
            // checks or limits them.
            var res = GetLogHistory(workstationGuid, maxItems, dtEndExcl);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetLogHistoryByProductId
        /// </summary>
        public WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstations, ProductId productId)
        {
            // Selects the overload taking a workstation list and a product id.
            var res = GetLogHistory(workstations, productId);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetSingleWksLogHistoryByProductId
        /// </summary>
        public WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstation, ProductId productId)
        {
            // Selects the single-workstation product overload.
            var res = GetLogHistory(workstation, productId);

            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetLogHistoryByProductIdAndEventId
        /// </summary>
        public WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstation, ProductId productId, int actionEventId)
        {
            // The event id is forwarded as a plain int next to the product id.
            var res = GetLogHistory(workstation, productId, actionEventId);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetLogHistoryByProductIdAndEventId
        /// </summary>
        public WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstations, ProductId productId, int actionEventId)
        {
            // List counterpart of the single-workstation product and event query.
            var res = GetLogHistory(workstations, productId, actionEventId);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);

        }

        /// <summary>
        /// See IDataStoreAccessContract.GetLogHistoryByEvents
        /// </summary>
        /// <returns>Log data returned from query.</returns>        
        public WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstations, List<ProductEventId> events)
        {
            // The event list is forwarded as it is; an empty list is not treated specially here.
            var res = GetLogHistory(workstations, events);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetSingleWksLogHistoryByEvents
        /// </summary>
        /// <returns>Log data returned from query.</returns>     
        public WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstation, List<ProductEventId> events)
        {
            // Single-workstation counterpart of GetLogHistoryByEvents.
            var res = GetLogHistory(workstation, events);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
        }

        /// <summary>
        /// See IDataStoreAccessContract.GetLogHistoryByEventsAndTime
        /// </summary>
        /// <returns>Log data returned from query.</returns>     

        public WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstations, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            // Combines the event list and the inclusive time range in one inherited call.
            var res = GetLogHistory(workstations, events, dtFromIncl, dtToIncl);
            return new WcfLogHistoryResult((DSAHLogHistoryResult)res);
           
        }


#endregion

    }
}
