/*
 * Serializable status result that carries only the raw DataTable and an optional timestamp over a
 * WCF data contract. TableToDictionary is overridden with an empty body and Data returns null, so
 * no per-workstation status dictionary exists in this type and receivers use DataTable instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using System.Runtime.Serialization;
using Obvilix.Core.Common;

namespace Obvilix.Console.DataStore
{
    [Serializable]
    [DataContract(Name = "WcfStatusDataResult",
    Namespace = "Obvilix.Services.DataStoreAccess")]
    public class WcfStatusDataResult : StatusDataResult
    {
        [DataMember(Name = "DataTable")]
        private DataTable m_Table;

        /// <summary>
        /// Null until a caller assigns it; the constructor does not set it.
        /// </summary>
        [DataMember(Name = "TimeStamp")]
        private byte[] m_TimeStamp;

        public byte[] TimeStamp
        {
            get
            {
                return (m_TimeStamp);
            }
            set
            {
                m_TimeStamp = value;
            }
        }

        public WcfStatusDataResult(DataTable table)
        {
            m_Table = table;
            // An empty name is replaced by "Unnamed", because a DataTable without a name cannot be
            // serialized. The change is made on the caller's own table object.
            if (m_Table.TableName.Length == 0)
                m_Table.TableName = "Unnamed";
        }

        protected override void TableToDictionary(DataTable table)
        {
            // Nothing to do here. Implemented by the base class.
        }

        public override DataTable DataTable
        {
            get
            {
                return m_Table;
            }
        }

        /// <summary>
        /// Always null; the status rows are only available through DataTable.
        /// </summary>
        public override Dictionary<WorkstationId, WorkstationStatus> Data
        {
            get { return null; }
        }
    }
}
