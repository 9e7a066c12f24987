using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK.Datastore;
using System.Data;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;


namespace Obvilix.Console.DataStore
{
    public class DSAHLogHistoryResult : LogHistoryResult 
    {
        public DSAHLogHistoryResult(WorkstationId workstation, DataTable table)
            : base(workstation, table)
        {
        }
        public DSAHLogHistoryResult(List<WorkstationId> workstations, DataTable table)
            : base(workstations, table)
        {
        }
        public DSAHLogHistoryResult(WcfLogHistoryResult data) : base(data.Workstations,data.DataTable)
        {
            
        }

        public DSAHLogHistoryResult(DSAHLogHistoryResult data) : base(data.Workstations, data.DataTable)
        {

        }

        public List<WorkstationId> WorkstationIds
        {
            get
            {
                return Workstations;
            }
        }
        public DataTable DataTable
        {
            get
            {
                return Table;
            }
        }

        /// <summary>
        /// Rows must arrive grouped by MachineId: a machine appearing in two separate runs causes
        /// Map.Add to throw on the duplicate key.
        /// </summary>
        protected override void InitDataMap(DataTable table)
        {
            Map = new Dictionary<WorkstationId, List<ProductEvent>>();
            int count = table.Rows.Count;
            // An empty table leaves Map empty rather than null.
            if (count <= 0)
            {
                return;
            }

            bool hasValues = false;
            List<ProductEvent> list = new List<ProductEvent>();

            DataRowCollection rows = table.Rows;
            //seed values - should work since there is at least one row in the table
            //could be an issue if the record was invalid to begin with..
            Guid currentMachineId = (Guid)rows[0]["MachineId"];
            for (int i = 0; i < count; i++)
            {
                hasValues = true;
                Guid guid = (Guid)rows[i]["MachineId"];

                // A change of MachineId closes the current group; for ids A,A,B the first two rows
                // go to A before B starts.
                if (!guid.Equals(currentMachineId))
                {
                    //we have found a new machine id. Time to flush what we have to the map
                    WorkstationId ws = new WorkstationId(currentMachineId);
                    Map.Add(ws, list);
                    list = new List<ProductEvent>();
                    currentMachineId = guid;
                }

                //Add to the list
                ProductEvent tmpPE = null;
                ProductId pid = new ProductId(new Guid((string)rows[i]["ProductId"]));
                ProductEventId peid = new ProductEventId(pid, (int)rows[i]["ActionEventId"]);
                DateTime logTime = (DateTime)rows[i]["LogTime"];
                //As SP 2.0, We cannot trust PSN becuase it might be less than 0. There was requirement that log history may come from wrong data.
                int psn = System.Convert.ToInt32(rows[i]["ProductSequenceNumber"]);

                //As SP 2.0, To avoid xml null convert exceptions.
                if (!rows[i].IsNull("XMLData"))
                {
                    tmpPE = new ProductEvent(peid, logTime, psn, rows[i]["XMLData"] as string);
                }
                else
                {
                    tmpPE = new ProductEvent(peid, logTime, psn);
                }
                list.Add(tmpPE);


            }

            //Now for the last item in saved to the map
            if (hasValues)
            {
                Map.Add(new WorkstationId(currentMachineId), list);
            }
        }
    }



    
}
