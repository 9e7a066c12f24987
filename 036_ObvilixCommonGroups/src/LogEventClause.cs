/*
 * Matches workstations that logged any of a list of product events within a look-back window
 * ending now. Both Evaluate overloads query the data store's log history for that window. A
 * workstation matches when its entry holds at least one record. The data store is not serialized,
 * so it must be assigned through DataStore after construction or deserialization. Without it, both
 * overloads log a warning and match nothing.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class LogEventClause : Clause
    {
        [NonSerialized]
        private DataStoreAccessHelper m_dataStore;

        protected List<ProductEventId> LogEvents
        {
            get { return (List<ProductEventId>)this.CompareValue; }
        }
        protected TimeSpan TimeRange { get; set; }
        internal DataStoreAccessHelper DataStore
        {
            get { return m_dataStore; }
            set { m_dataStore = value; }
        }


        internal LogEventClause(List<ProductEventId> logEvents, TimeSpan timeRange)
            : base(Clause.NullStatusItem, EClauseOperations.None, logEvents)
        {
            // A negative range is flipped, so the window always runs back from now; a one-day
            // range queries from this time yesterday up to now.
            if (timeRange < TimeSpan.Zero)
            {
                this.TimeRange = -timeRange;
            }
            else
            {
                this.TimeRange = timeRange;
            }
        }

        public override IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            // The input is enumerated twice, here and in the filter below, so it must be
            // re-enumerable.
            List<WorkstationId> workstations = workstationStatus.Select(status => status.WorkstationId).ToList();
            List<ProductEventId> logEvents = LogEvents;

            LogHistoryResult result = null;
            List<WorkstationStatus> list = new List<WorkstationStatus>();
            if (m_dataStore == null)
            {
                Clause.Tracer.Warning("LogEventClause: DataStore was null during Evaluate");
                return list;
            }

            result = m_dataStore.GetLogHistory(workstations, logEvents, DateTime.Now - TimeRange, DateTime.Now);
            if (result != null && result.DataMap != null)
            {
                // Keys with at least one log record are the matching workstation ids. The input is
                // then kept in its own order.
                var matches = (from pair in result.DataMap where pair.Value.Count > 0 select pair.Key).ToList();
                var filtered = from status in workstationStatus where matches.Contains(status.WorkstationId) select status;
                list.AddRange(filtered);
            }
            
            return list;
        }
        public override bool Evaluate(WorkstationStatus status)
        {
            List<WorkstationId> workstations = new List<WorkstationId> { status.WorkstationId };
            List<ProductEventId> logEvents = LogEvents;

            LogHistoryResult result = null;
            bool eventHappend = false;
            if (m_dataStore == null)
            {
                Clause.Tracer.Warning("LogEventClause: DataStore was null during Evaluate");
                return eventHappend;
            }

            result = m_dataStore.GetLogHistory(workstations, logEvents, DateTime.Now - TimeRange, DateTime.Now);
            if (result != null && result.DataMap != null)
            {
                // Any non-empty entry counts, since only this one workstation was queried.
                foreach (var pair in result.DataMap)
                {
                    if (pair.Value.Count > 0)
                    {
                        eventHappend = true;
                        break;
                    }
                }
            }
            return eventHappend;
        }
    }
}
