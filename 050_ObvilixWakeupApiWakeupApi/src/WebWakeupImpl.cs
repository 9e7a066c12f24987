/*
 * Builds the table of managed workstations for web wakeup requests. It loads the status of every
 * workstation from the group manager's data store and returns that status map through the ref
 * parameter. For a group-name filter, it finds the group by name and collects the machine ids
 * whose status passes that group's filter. For any other filter, it passes the caller's two values
 * straight on. Any non-empty result comes from WebWakeupDataStoreAccess.GetManagedWorkstations.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Obvilix.Console.Common;
using Obvilix.Console.Common.Toolkit;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

using Obvilix.ServiceInfrastructure.ServiceContracts.MachineServices;
using Obvilix.WakeupApi.ServerCommon;

namespace Obvilix.WakeupApi.WakeupApi
{
    public class WebWakeupImpl : WakeupApiImpl
    {
        Tracing m_tracing = new Tracing("CoreConsole", "WebWakeupImpl"); 
        public WebWakeupImpl()
           
        {
        }

        /// <summary>
        /// GetManagedWorkstations for Web Wakeup
        /// </summary>
        public DataTable GetManagedWorkstations(ManagedWksFiler filterType, object value1, object value2, ref Dictionary<WorkstationId, WorkstationStatus> wksStatus)
        {
            // Starts empty, so a missing group name, an unknown group or a group with no matching
            // workstations all return an empty table instead of null.
            DataTable wkTable = new DataTable();

            /*call function to retrive all data in dataset (core independant module)*/
            WebWakeupDataStoreAccess webWkAccess = new WebWakeupDataStoreAccess();
            
            StatusDataResult statusAll = ((Obvilix.Common.Groups.WorkstationGroupsManagerBase)Parameters.groupManager).DataStore.GetStatusDataAll();
            // The caller's dictionary is replaced with the full status map before any filtering.
            // It receives every workstation's status even when the returned table is empty.
            wksStatus = statusAll.Data;

            if (filterType == ManagedWksFiler.WksGroupName)
            {
                string grpRequest = value1 as string;
                if (string.IsNullOrEmpty(grpRequest))
                {
                    return wkTable;
                }
                List<GroupId> allGroups = ((Obvilix.Common.Groups.WorkstationGroupsManagerBase)Parameters.groupManager).GetAllGroups();
                GroupInfo grpInfo = null;

                foreach (GroupId grpId in allGroups)
                {
                    GroupInfo info = ((Obvilix.Common.Groups.WorkstationGroupsManagerBase)Parameters.groupManager).GetGroupInfo(grpId);

                    // Names match case-insensitively under the current culture. The first match in
                    // GetAllGroups order wins, and groups whose info is null are skipped.
                    if ((info != null) && info.Name.Equals(grpRequest, StringComparison.CurrentCultureIgnoreCase))
                    {
                        grpInfo = info;
                        break;
                    }
                }
                if (grpInfo != null)
                {
                    List<WorkstationId> wksList = new List<WorkstationId>();
                    // One string column, "MachineId", holding each matching workstation id. This
                    // table is the only extra argument passed to the data store call.
                    DataTable grpResult = new DataTable("GroupWks");
                    DataColumn machineIdCol = new DataColumn();
                    machineIdCol.DataType = System.Type.GetType("System.String");
                    machineIdCol.ColumnName = "MachineId";
                    grpResult.Columns.Add(machineIdCol);

                    foreach (KeyValuePair<WorkstationId, WorkstationStatus> pr in statusAll.Data)
                    {
                        // Membership is worked out here by evaluating the group's filter against
                        // each workstation's status, not read from a stored member list.
                        if (grpInfo.Filter.Evaluate(pr.Value))
                        {
                            wksList.Add(pr.Key);
                            DataRow row = grpResult.NewRow();
                            row["MachineId"] = pr.Key;
                            grpResult.Rows.Add(row);
                        }
                    }
                    // The data store is queried only when status rows exist and at least one
                    // workstation matched the group.
                    if ((statusAll.DataTable.Rows.Count > 0) && (grpResult.Rows.Count > 0))
                    {
                        wkTable = webWkAccess.GetManagedWorkstations(filterType, (Object)statusAll.DataTable,
                                 new Object[] { grpResult });
                    }
                }
            }
            else
            {
                // For other filter types, value1 is passed through unchanged and value2 is wrapped
                // in a one-element array.
                wkTable = webWkAccess.GetManagedWorkstations(filterType, (Object)value1, new Object[] { value2 });               
            }
            return wkTable;
        }
    }
}
