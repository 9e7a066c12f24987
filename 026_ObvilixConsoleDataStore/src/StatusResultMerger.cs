/*
 * Combines two status results into one DSAHStatusDataResult, reusing one table as is when the
 * other has no rows, and otherwise merging both into an empty copy of the first table's schema.
 */
using System;
using System.Data;

using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    public class StatusResultMerger
    {
        public StatusDataResult Merge(StatusDataResult r1, StatusDataResult r2)
        {
            if (r1 == null)
                throw new ArgumentNullException("r1");
            if (r2 == null)
                throw new ArgumentNullException("r2");

            DataTable table;

            if (r1.DataTable.Rows.Count == 0)
            {
                // no data in r1. Just use r2  
                table = r2.DataTable;
            }
            else if (r2.DataTable.Rows.Count == 0)
            {
                // all found in r1 
                table = r1.DataTable;
            }
            else 
            {
                // some data in r1 and r2: must merge
                table = r1.DataTable.Clone();
                table.Merge(r1.DataTable);
                // Merged after r1, so where rows match on a primary key, the values from r2
                // replace those from r1.
                table.Merge(r2.DataTable);
                // Marks the merged rows as unchanged, so the result carries no pending row states.
                table.AcceptChanges();
            }

            var data = new DSAHStatusDataResult(table);
            return data;
        }    
    }
}
