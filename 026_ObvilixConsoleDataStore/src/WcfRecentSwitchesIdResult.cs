/*
 * Serializable recent-switches result that carries only the raw DataTable and an optional
 * timestamp over a WCF data contract. The base type's dictionary view is not built here, since
 * Data returns null, so receivers read DataTable instead.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

#endregion

namespace Obvilix.Console.DataStore
{
    [Serializable]
    [DataContract(Name = "WcfRecentSwitchesIdResult",
        Namespace = "Obvilix.Services.DataStoreAccess")]
    public class WcfRecentSwitchesIdResult : RecentSwitchesIdResult
    {
        [DataMember(Name = "DataTable")]
        private DataTable m_Table;

        /// <summary>
        /// The constructor does not set this field, so it stays null until a caller assigns it.
        /// </summary>
        [DataMember(Name = "TimeStamp")]
        private byte[] m_TimeStamp;

        public byte[] TimeStamp
        {
            get { return (m_TimeStamp); }
            set { m_TimeStamp = value; }
        }

        public WcfRecentSwitchesIdResult(DataTable table)
        {
            m_Table = table;
            // DataTable serialization fails on a table with an empty name, so a name is supplied
            // here. This renames the caller's table as well, and a null table throws
            // NullReferenceException.
            if (m_Table.TableName.Length == 0)
                m_Table.TableName = "Unnamed";
        }

        public override DataTable DataTable
        {
            get { return m_Table;}
        }

        public override Dictionary<WorkstationId, List<WorkstationId>> Data
        {
            get
            {
                return null;
            }
        }
    }
}
