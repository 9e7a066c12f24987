using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml.Linq;

using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Merges status tables from a persistent store and a computed store so that rows from the
    /// computed store take precedence over stored ones.
    /// </summary>
    public class RecentStatusMerger
    {
        /// <summary>
        /// Gets the Persistent store datastore
        /// </summary>
        private DataStoreAccessBase Persistent { get; set; }

        /// <summary>
        /// Gets the Computed store datastore
        /// </summary>
        private DataStoreAccessBase Computed { get; set; }

        public RecentStatusMerger(DataStoreAccessBase persistentStore, DataStoreAccessBase computedStore)
        {
            Persistent = persistentStore;
            Computed = computedStore;
        }

        /// <summary>
        /// The only input that we can be sure of is the computed store.
        /// All values computed in the computed store are the most recent and should overwrite any stale data
        /// coming from the persistent store.
        /// </summary>
        /// <param name="pStatus">The data from the persistent store.</param>
        /// <param name="cStatus">The data from the computed store.</param>
        /// <returns>A new StatusDataResult object filled with the merged data from both stores.</returns>
        public StatusDataResult Merge(StatusDataResult pStatus, StatusDataResult cStatus)
        {
            if (pStatus == null)
                throw new ArgumentNullException("pStatus");
            if (cStatus == null)
                throw new ArgumentNullException("cStatus");

            DataTable pTable;
            DataTable pFilteredTable;
            StatusDataResult result;
            byte[] persistentTimestamp;

            //-----------------------------------------------
            // no new data. Get a table from the whole store and merge it with the current result
            // Timestamp needs to preserved so that the streaming will pick up from where it stopped.
            //-----------------------------------------------
            if (pStatus.DataTable.Rows.Count == 0)
            {
                // Fetching the full set moves the persistent stream timestamp, so it is saved
                // first and restored afterwards to let streaming resume where it stopped.
                persistentTimestamp = Persistent.StatusTimeStamp;
                result = Persistent.GetStatusData(cStatus.Data.Keys.ToList()); //Fullset
                Persistent.StatusTimeStamp = persistentTimestamp; // preserve the timestamp after the fullset 

                pTable = result.DataTable;
                result = Computed.GetStatusData(cStatus.Data.Keys.ToList()); //Computed      
                // Columns are trimmed to those in the computed input so the merge does not add
                // columns the caller never asked for.
                var cColumns =  from DataColumn column in cStatus.DataTable.Columns select column.ColumnName;
                FilterColumns(result.DataTable, cColumns);

                // DataTable.Merge overwrites rows that share a primary key, so the computed rows
                // merged last replace the stored values.
                pTable.Merge(result.DataTable);
                pTable.AcceptChanges();
            }
            else if (cStatus.DataTable.Rows.Count == 0)
            {
                // With no computed rows, the persistent rows are returned after dropping those
                // whose first column is DBNull.
                pTable = FilterNullRows(pStatus.DataTable);                             
            }
            else
            {
                // Clone copies only the schema, so the merged table starts empty with the
                // persistent table's columns and keys.
                pTable = pStatus.DataTable.Clone();

                // Remove any row where the id field is a DBNull.
                pFilteredTable = FilterNullRows(pStatus.DataTable);

                // Get all the rows from the persistent store.
                // Timestamp needs to preserved so that the streaming will pick up from where it stopped.
                persistentTimestamp = Persistent.StatusTimeStamp;
                // Only the workstations in the computed result are refetched from the persistent
                // store, again keeping the stream timestamp unchanged.
                result = Persistent.GetStatusData(cStatus.Data.Keys.ToList());
                Persistent.StatusTimeStamp = persistentTimestamp; // preserve the timestamp after the fullset                        
                var pColumns = from DataColumn column in pFilteredTable.Columns select column.ColumnName;
                FilterColumns(result.DataTable, pColumns);
                pTable.Merge(result.DataTable);

                // Merge the rows with a non-null id from the persistent result.
                pTable.Merge(pFilteredTable);

                // Finally get all the rows from the most recent entries in the computed store,
                // merged last so the computed values replace the stored ones.
                var workstations = pStatus.Data.Keys.Union(cStatus.Data.Keys).ToList();
                // Asks the computed store for every workstation present in either input, not only
                // those in the computed result.
                result = Computed.GetStatusData(workstations);
                var cColumns = from DataColumn column in cStatus.DataTable.Columns select column.ColumnName;
                FilterColumns(result.DataTable, cColumns);
                pTable.Merge(result.DataTable);
                pTable.AcceptChanges();
            }

            var data = new DSAHStatusDataResult(pTable);
            return data;
        }

        /// <summary>
        /// Only rows where the 'Id' field is not null are returned.
        /// </summary>
        /// <param name="table">Input DataTable</param>
        private DataTable FilterNullRows(DataTable table)
        {
            DataTable newTable = table.Clone();
            foreach (DataRow row in table.Rows)
            {
                // The identifier is taken to be the first column; a DBNull there drops the row.
                if (!(row[0] is DBNull))
                {
                    newTable.ImportRow(row);
                }
            }
            // Accepting changes marks the imported rows as unchanged so later merges treat them as
            // existing data.
            newTable.AcceptChanges();
            return newTable;
        }

        private void FilterColumns(DataTable table, IEnumerable<string> validColumns)
        {
            // The names are copied to an array first because removing columns while enumerating
            // the live collection would throw.
            var columns = (from DataColumn column in table.Columns select column.ColumnName).ToArray();
            foreach(string col in columns)
            {
                if (!validColumns.Contains(col))
                {
                    table.Columns.Remove(col);
                }
            }
        }
    }
}
