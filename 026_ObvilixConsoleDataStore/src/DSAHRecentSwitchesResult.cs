/*
 * Wraps a table of workstation id switches and, on first read of Data, turns it into a map from
 * each new workstation id to the old ids it replaced. The table is kept as given, and the map is
 * built once and then reused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
    [Serializable]
    public class DSAHRecentSwitchesResult : RecentSwitchesIdResult
    {


        private DataTable m_dataTable;
        private Dictionary<WorkstationId, List<WorkstationId>> m_data;
        public DSAHRecentSwitchesResult(DataTable table)
        {
            m_dataTable = table;
        }
        public override DataTable DataTable
        {
            get { return m_dataTable; }
        }

        public override Dictionary<WorkstationId, List<WorkstationId>> Data
        {
            get {
                // After one build m_data is never null again, even when the table had no rows, so
                // later reads skip the rebuild.
                if(m_data == null)
                {
                    TableToDictionary(m_dataTable);
                }
                return m_data;
            }


        }


        private void TableToDictionary(DataTable table)
        {
            m_data = new Dictionary<WorkstationId, List<WorkstationId>>();
            int count = table.Rows.Count;
            if (count <= 0)
            {
                return;
            }

            char[] sep = {
                                ','
                            };

            DataRowCollection rows = table.Rows;
            foreach (DataRow row in rows)
            {
                List<WorkstationId> oldIdList = new List<WorkstationId>();
                string newWsId = (string)row["NewId"];
                WorkstationId newWorkstation = new WorkstationId(newWsId);

                // A DBNull OldId gives an empty list; otherwise the comma-separated text is split,
                // so "a,b" yields two old ids.
                if (row["OldId"] != DBNull.Value)
                {
                    string oldIds = (string)row["OldId"];
                    string[] oldWsIds = oldIds.Split(sep);
                    foreach (string id in oldWsIds)
                    {
                        WorkstationId oldWorkstation = new WorkstationId(id);
                        oldIdList.Add(oldWorkstation);
                    }
                }
                // This is indexer assignment, so a later row with the same NewId replaces the
                // earlier row's list.
                m_data[newWorkstation] = oldIdList;
            }


        }
    }
}
