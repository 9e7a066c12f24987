/*
 * Carries a log history result, a DataTable together with the workstation ids, across a WCF data
 * contract. The constructor takes both values from a DSAHLogHistoryResult, and the two read-only
 * properties return them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Data;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
    [Serializable]
    [DataContract(Name = "WcfLogHistoryResult",
    Namespace = "Obvilix.Services.DataStoreAccess")]
    public class WcfLogHistoryResult
    {
        /// <summary>
        /// The private fields are the serialized members; the properties expose them without
        /// setters.
        /// </summary>
        [DataMember(Name = "DataTable")]
        private DataTable m_Table;

        [DataMember(Name = "Workstations")]
        private List<WorkstationId> m_Workstations;

        public WcfLogHistoryResult(DSAHLogHistoryResult data)
        {
            // References are taken, so the table and the list are shared with the source result; a
            // null data argument throws NullReferenceException.
            m_Table = data.DataTable;
            m_Workstations = data.WorkstationIds;

        }

        public List<WorkstationId> Workstations
        {
            get
            {
                return m_Workstations;
            }
        }

        public DataTable DataTable
        {
            get
            {
                return m_Table;
            }
        }
    }
}
