using System;
using System.Collections.Generic;
using System.Text;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK;
using System.Data;
using Obvilix.Console.Common;


namespace Obvilix.Console.DataStore
{
    public class DSAHStatusDataResult : StatusDataResult
    {

        private DataTable m_dataTable;
        private Dictionary<WorkstationId, WorkstationStatus> m_data;
        public DSAHStatusDataResult(DataTable table)
        {
            m_dataTable = table;
        }
        public override DataTable DataTable
        {
            get{return m_dataTable;}
        }

        public override Dictionary<WorkstationId, WorkstationStatus> Data
        {
            get
            {
                if (m_data == null)
                {
                    TableToDictionary(m_dataTable);
                }
                return m_data;
            }
        }

        
        
        
   
        protected override void TableToDictionary(DataTable table)
        {
            m_data = new Dictionary<WorkstationId, WorkstationStatus>();
            int count = table.Rows.Count;
            if (count <= 0)
            {
                return;
            }

            DataRowCollection rows = table.Rows;
            // Both maps are keyed by column index, so product and status ids are computed once and
            // reused for every workstation row.
            Dictionary<int, StatusItemId> statusIdMap = new Dictionary<int, StatusItemId>();
            Dictionary<int, ProductId> productIdMap = new Dictionary<int, ProductId>(); 

            //we will go through each row -- each row contains the data for a single workstation
            foreach (DataRow row in rows)
            {
                // Rows without a MachineId cannot be keyed and are dropped.
                if (row["MachineId"] is DBNull)
                {
                    continue;
                }
                {
                
                    

                    List<StatusItem> statusData = new List<StatusItem>();
                    string id = (string)row["MachineId"];
                    WorkstationId ws = new WorkstationId(id);

                    //go through each column and inner column turn it into settings 
                    int columnIndex = -1;
                    foreach (DataColumn column in table.Columns)
                    {
                        columnIndex++;
                        //insert into the dictionary Key:WorkstationId, Value:List<StatusItem>
                        //StatusItem contains:
                        //StatusItemId - which contains ProductId , and name of statusItem as it appears in table + bool canBeReported
                        //DataType - type of datum
                        //Associated data with only as of date valid for that datum
                        //so i will be looking @ the column name and then turning that into the key for the stats
                        //the year and month will be the asof date for all the rest of the stats on the row

                        //get the productId aka TableName for the column
                        ProductId product = null;
                        if (productIdMap.ContainsKey(columnIndex))
                        {
                            product = productIdMap[columnIndex];
                        }
                        else
                        {
                            // Looks from this column rightwards, so a column takes the product of
                            // the next product-named column or MachineId after it.
                            product = GetProductId(table.Columns, columnIndex);
                            productIdMap[columnIndex] = product;
                        }
                        string name = column.ColumnName;

                        //if the column is the tmpstmp column or the product id is null, we should skip it 
                        if (name == "TmpStmp" || product == null)
                        {
                            continue;
                        }


                        string colName = null;
                        //Take out the guid part if it is a non-core load-in product.
                        if (!name.Equals("MachineId") && name.Length > 47)
                        {
                            colName = name.Remove(0, 47);
                        }
                        else
                        {
                            colName = name;
                        }
                        StatusItemId statusId;
                        if (statusIdMap.ContainsKey(columnIndex))
                        {
                            //optimize for multiple workstations
                            statusId = statusIdMap[columnIndex];
                        }
                        else
                        {
                            statusId = new StatusItemId(product, colName, true);
                            statusIdMap[columnIndex] = statusId;
                        }
                        
                        StatusItem item;
                        // DBNull is stored as a plain null value in the status item.
                        if (row[name] == DBNull.Value)
                        {
                            item = new StatusItem(statusId, column.DataType, null);
                        }
                        else
                        {
                            item = new StatusItem(statusId, column.DataType, row[name]);
                        }
                        statusData.Add(item);
                    }
                    // A repeated MachineId overwrites the earlier row's status.
                    m_data[ws] = new WorkstationStatus(ws, statusData);
                }
                
            }
        }

        private ProductId GetProductId(DataColumnCollection cols, int index)
        {
            ProductId product = null;
            // Returns null when no later column is MachineId or a prefixed product column, and the
            // caller then skips the column.
            for (int i = index; i < cols.Count; i++)
            {
                string columnName = cols[i].ColumnName;
                if (columnName == "MachineId")
                {
                    return ObvilixCoreConstants.CoreLoadinProductId;
                }
                else if (columnName != "TmpStmp" && columnName.Length > 47)
                {
                    //there are expected to be 47 chars that come before the guid
                    StringBuilder sb = new StringBuilder(columnName, 64);
                    // Keeps the first 39 characters, then drops the first 3, leaving the 36
                    // characters of a guid with underscores as separators.
                    sb.Remove(39, (sb.Length - 39));
                    sb.Remove(0, 3);
                    // Underscores are turned back into hyphens so the text parses as a standard
                    // guid.
                    sb.Replace("_", "-");
                    string guidStr = "{" + sb + "}";
                    product = new ProductId(new Guid(guidStr));
                    return product;
                }
            }
            return product;
        }

    }
}
