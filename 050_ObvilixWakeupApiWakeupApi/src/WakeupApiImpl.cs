/*
 * Looks up managed workstations and starts wake-up tasks for them, then reports when a wake-up
 * task finishes. Name, IP and subnet queries load the installed managed workstations table and
 * filter it with DataTable.Select expressions built from escaped values. Group queries evaluate
 * group filters against all workstation status data, then resolve the matching machine ids through
 * the same table. WakeUpWorkstations turns names into WorkstationInfo entries, enqueues a planned
 * task, records its id and subscribes to its events. Each event is handled on a new thread, and
 * completion of a recorded wake-up task raises OpenWolTaskEvent with a success flag and a message.
 */
namespace Obvilix.WakeupApi.WakeupApi
{
    using Console.DataStore;
    using Console.SDK;
    using Obvilix.Common.Groups;
    using Obvilix.Common.Loadins;
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;
    using Obvilix.Console.MMC;
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Console.SDK.Groups;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.ServiceModel;
    using Obvilix.Server.TaskProcessor;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Server.Core;

    public abstract class WakeupApi
    {
        public abstract string[] GetWorkstations(string wksName);
        public abstract string[] GetAllWorkstations();
        public abstract string GetWorkstationByIP(string ip);
        public abstract string[] GetWorkstationsBySubnet(string ip, byte subMin, byte subMax);
        public abstract string[] GetWorkstationsInGroup(string groupName);
        public abstract string[] GetWorkstationGroups();
        public abstract TaskId WakeUpWorkstations(string[] wksNames);
        public abstract TaskId WakeUpWorkstationsFromGroup(string wksGroupName);        
    }

    /// <summary>
    /// Also acts as the task event subscriber: WakeUpWorkstations subscribes this object to each
    /// task it creates, and OnTaskEvent receives the notifications.
    /// </summary>
    public class WakeupApiImpl : WakeupApi, ITaskEventSubscriber
    {      
        /// <summary>
        /// Carries the task id and event type to the thread started by OnTaskEvent, boxed as that
        /// thread's single start argument.
        /// </summary>
        public struct TaskResult
        {
            public TaskId TaskId;
            public ETaskEventType TaskEventType;            
        }

        #region WOL task processor

        // Helper task processor
        private class WolTaskProcessor : TaskProcessorHelper
        {
            #region construction/destruction

            /// <summary>
            /// Helper class to allow for automated task handling.
            /// </summary>
            /// <param name="factory"></param>
            public WolTaskProcessor(WcfObjectFactory factory) : base(factory, null) { }

            #endregion construction/destruction

            /// <summary>
            /// Task cache synchronization is not needed here.
            /// </summary>
            /// <param name="delayBetweenNotifications"></param>
            protected override void SynchronizeTaskCache(int delayBetweenNotifications)
            {
                // no op
            }
        }

        #endregion

        #region Constructors/Destructor

        /// <summary>
        /// Process-wide resources and console configuration are initialized only if that has not
        /// happened already. The ServerStandin is then built around a WCF-backed task processor and
        /// a server data store access. The wake-up ActionInfo is found by id among the core
        /// loadin's actions. If none matches it stays null, HandleTaskEvent never treats a task as
        /// a wake-up task, and OpenWolTaskEvent is never raised.
        /// </summary>
        public WakeupApiImpl()
        {
            m_Tracer = new Tracing("OpenWOLService", "OpenWOLHelper");
            m_Parameters = new Parameters();

            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }

            if (!ConsoleConfig.InitializeDone)
            {
                ConsoleConfig.Initialize();
            }

            ITaskProcessor taskProcHelper = new WolTaskProcessor(new WcfServiceFactory());

            DataStoreAccessBase datastore = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false);
            // Passing null for the groups manager makes ServerStandin create its own, which is
            // copied into Parameters below.
            ServerStandin standin = new ServerStandin(datastore, null, null, taskProcHelper);

            this.Standin = standin;

            ActionInfo wakeupActionInfo = null;
            ICollection<ActionInfo> actionInfoCollection = standin.coreLoadin.GetAllActionInfo();
            foreach (ActionInfo info in actionInfoCollection)
            {
                if (info.ActionId.Equals(CoreLoadinConstants.wakeupActionId))
                {
                    wakeupActionInfo = info;
                    break;
                }
            }
            m_Parameters.serverStandin = standin;
            m_Parameters.wakeUpActionInfo = wakeupActionInfo;
            m_Parameters.coreLoadin = standin.coreLoadin;
            m_Parameters.groupManager = standin.GroupManager;
            m_Parameters.taskProcessorHelper = taskProcHelper;

        }

        #endregion Constructors/Destructor

        #region Member variables/Events

        public delegate void DelegateOnWakeupTaskComplete(bool success, TaskId taskId, string StatusMessage);
        
        /// <summary>
        /// Raised on a worker thread, only for completed tasks of the wake-up action. success is
        /// true only when every workstation succeeded; otherwise the message lists the failed
        /// display names.
        /// </summary>
        public event DelegateOnWakeupTaskComplete OpenWolTaskEvent;

        public ServerStandin Standin { get; private set; }

        private Parameters m_Parameters;

        private Tracing m_Tracer;

        public Parameters Parameters
        {
            get
            {
                return m_Parameters;
            }
        }

        /// <summary>
        /// Ids of tasks this instance enqueued. Every access locks the list itself, because
        /// HandleTaskEvent reads and removes entries on worker threads.
        /// </summary>
        private List<TaskId> m_CurrentTasksList = new List<TaskId>();

        /// <summary>
        /// Null when Parameters or the core loadin is missing, or when the loadin's configuration
        /// is not a CoreConfiguration. WakeUpWorkstations reads it inside its try block, so a null
        /// here ends in a logged exception and a null task id.
        /// </summary>
        private CoreConfiguration CoreServerConfig
        {
            get
            {
                CoreConfiguration config = null;
                if ((m_Parameters != null) && (m_Parameters.coreLoadin != null))
                {
                    config = m_Parameters.coreLoadin.ServerConfiguration as CoreConfiguration;
                }
                return config;
            }
        }

        #endregion

        #region WakeupAPI Methods

        /// <summary>
        /// Prefix match on machine names. Example: "lab" becomes the filter MachineName like
        /// 'lab%', matching names such as lab01 and lab-pc. A null or empty name becomes '%' and
        /// matches every row.
        /// </summary>
        public override string[] GetWorkstations(string wksName)
        {
            List<string> matches = GetFilteredWksNames("MachineName", "'" + EscapeFilterValue(wksName, true) + "%'", "like", false, 0, 0);
            if (matches == null || matches.Count == 0)
            {
                return null;
            }
            return matches.ToArray();            
        }

        public override string[] GetAllWorkstations()
        {
            List<string> wksNames = GetFilteredWksNames("MachineName", null, null, false, 0, 0);            
            if (wksNames == null || wksNames.Count == 0)
            {
                return null;
            }
            return wksNames.ToArray();
        }

        /// <summary>
        /// Exact match on the IpAddresses column; when several rows match, the first name in filter
        /// order is returned.
        /// </summary>
        public override string GetWorkstationByIP(string ip)
        {
            List<string> wksNames = GetFilteredWksNames("IpAddresses", "'" + EscapeFilterValue(ip, false) + "'", "=", false, 0, 0);            
            if (wksNames == null || wksNames.Count == 0)
            {
                return null;
            }
            m_Tracer.Assert(wksNames.Count != 1, "There are more than one workstations with same Ip Address.");            
            return wksNames[0];
        }

        public override string[] GetWorkstationsBySubnet(string ip, byte subMin, byte subMax)
        {
            string ipPartial = ip.Substring(0, ip.LastIndexOf('.') + 1);
            List<string> wksNames = GetFilteredWksNames("IpAddresses", "'" + EscapeFilterValue(ipPartial, true) + "%'", "like", true, subMin, subMax);                        
            if (wksNames == null || wksNames.Count == 0)
            {
                return null;
            }
            return wksNames.ToArray();
        }

        /// <summary>
        /// Group names match case-insensitively and the first match wins. Membership comes from
        /// evaluating the group's filter against every workstation's status. Member ids are then
        /// turned into names with a MachineId in ('id1','id2') filter. Returns null when the group
        /// is unknown, has no members, or no member id is in the table.
        /// </summary>
        public override string[] GetWorkstationsInGroup(string groupName)
        {
            List<GroupId> groupIds = m_Parameters.groupManager.GetAllGroups();
            GroupInfo groupInfo = null;
            List<string> matches = null;

            foreach (GroupId gId in groupIds)
            {
                GroupInfo info = m_Parameters.groupManager.GetGroupInfo(gId);
                if (info != null && info.Name.Equals(groupName, StringComparison.CurrentCultureIgnoreCase))
                {
                    groupInfo = info;
                    break;
                }
            }

            // Status data for all workstations is loaded even when no group matched; in that case
            // the loop adds nothing.
            StatusDataResult res = m_Parameters.groupManager.DataStore.GetStatusDataAll();

            List<WorkstationId> items = new List<WorkstationId>();
            foreach ( KeyValuePair<WorkstationId,WorkstationStatus> st in res.Data)
            {
                if (groupInfo != null && groupInfo.Filter.Evaluate(st.Value))
                {
                    items.Add(st.Key);
                }
            }

            if (groupInfo != null)
            {
                if (items == null || items.Count == 0)
                {
                    return null;
                }
                StringBuilder sb = new StringBuilder();
                foreach (WorkstationId wksId in items)
                {
                    sb.Append("'" + EscapeFilterValue(wksId.ToString(), false) + "',");
                }
                string outstr = sb.ToString();
                // Drops the trailing comma left by the loop, e.g. 'a','b', becomes 'a','b'.
                outstr = outstr.Substring(0, outstr.Length - 1);
                matches = GetFilteredWksNames("MachineId", "(" + outstr + ")", "in", false, 0, 0);
            }

            if (matches != null)
            {
                return matches.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Walks each group returned by GetAllGroups and all of its descendants, collecting
        /// distinct non-empty names in visit order. Any exception during the walk discards the
        /// partial list and returns null, and an empty result also returns null.
        /// </summary>
        public override string[] GetWorkstationGroups()
        {
            List<string> groupNames = new List<string>();

            try
            {
                List<GroupId> groupIds = m_Parameters.groupManager.GetAllGroups();
                foreach (GroupId groupId in groupIds)
                {
                    GetWorkstationGroups(groupId, ref groupNames);
                }
            }
            catch
            {
                return null;
            }

            if (groupNames.Count != 0)
            {
                return groupNames.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Returns null when no task was created. That happens when wksNames is null or empty, when the data
        /// store lookup fails, or when any exception is thrown; exceptions are logged, not
        /// rethrown.
        /// </summary>
        public override TaskId WakeUpWorkstations(string[] wksNames)        
        {
            // Can be an empty list when none of the names exists in the table; that list still
            // goes on to CreateTask.
            List<WorkstationInfo> wksInfos = GetWorkStationsToEnqueue(wksNames);

            Task task = null;
            try
            {
                if (wksInfos != null)
                {
                    CoreLoadin loadin = m_Parameters.coreLoadin;

                    // Get parameters for any action
                    TaskActionParams parameters = null;
                    string queryString = ConsoleResourceMgr.GetString("tag_wlv_WakeupWorkstationsQuery");
                    string queryTitle = ConsoleResourceMgr.GetString("tag_wlv_WakeupWorkstationsQueryTitle");
                    // Maximum wait time and whether to wait for ping both come from the core
                    // configuration.
                    parameters = WakeupActionProcessor.GetActionParams(CoreServerConfig.MaxWaitTimeForWorkstationWakeup, CoreServerConfig.WakeupActionWaitsForPing);


                    // The factory's membership getter is replaced with a fixed name before each
                    // task is created.
                    m_Parameters.serverStandin.TaskProcessor.Factory.SetMembershipManagerGetter(() => "Obvilix Web WOL");
                    task = m_Parameters.serverStandin.TaskProcessor.Factory.CreateTask(parameters, new TaskWorkstations(wksInfos), ETaskTense.Planned, new ActionBehaviour());

                    m_Parameters.serverStandin.TaskProcessor.EnqueueTask(task);

                    // The id is recorded before subscribing, so events delivered right after
                    // subscription find it; HandleTaskEvent ignores ids that are not recorded.
                    if (task != null)
                    {
                        lock (m_CurrentTasksList) { m_CurrentTasksList.Add(task.Id); }
                    }

                    m_Parameters.taskProcessorHelper.SubscribeToTaskEvents(task.Id, ETaskEventType.All, this);
                }
            }
            catch (PipeException pipe)
            {
                m_Tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", pipe);
            }
            catch (ConsoleCommunicationException cce)
            {
                m_Tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", cce);
            }
            catch (Exception e)
            {
                m_Tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", e);
            }
            return task != null ? task.Id : null;
        }

        /// <summary>
        /// Any exception from the group lookup or the wake-up gives null. An unknown or empty group
        /// yields null names, which WakeUpWorkstations also turns into a null task id.
        /// </summary>
        public override TaskId WakeUpWorkstationsFromGroup(string wksGroupName)
        {
            try
            {
                string[] wksNames = GetWorkstationsInGroup(wksGroupName);
                return WakeUpWorkstations(wksNames);
            }
            catch (Exception )
            {
                return null;
            }
        }


        #endregion WakeupAPI Methods

        #region Helper methods

        /// <summary>
        /// Escapes a value so it can be placed inside a quoted filter literal
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isLikePattern"></param>
        /// <returns></returns>
        private static string EscapeFilterValue(string value, bool isLikePattern)
        {
            // Null and empty both become an empty string, so callers end up with '' for exact
            // matches or '%' for like patterns.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                // Example: o'neil_50% as a like pattern becomes o''neil_50[%]. Single quotes are
                // doubled in both modes. *, %, [ and ] are bracketed only for like patterns, where
                // they would otherwise act as wildcards or brackets.
                if (c == '\'')
                {
                    sb.Append("''");
                }
                else if (isLikePattern && (c == '*' || c == '%' || c == '[' || c == ']'))
                {
                    sb.Append('[').Append(c).Append(']');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Filters the workstaton names on the basis of passed parameters
        /// </summary>
        /// <param name="columnToFilter"></param>
        /// <param name="valueToMatch"></param>
        /// <param name="comparisonOperator"></param>
        /// <param name="filterByIPAddress"></param>
        /// <param name="minimumSubnet"></param>
        /// <param name="maximumSubnet"></param>
        /// <returns></returns>
        private List<string> GetFilteredWksNames(string columnToFilter, string valueToMatch, string comparisonOperator,
                                                    bool filterByIPAddress, int minimumSubnet, int maximumSubnet)
        {
            // Loads the whole installed managed workstations table on every call and filters it in
            // memory. Returns null if the data store throws DataStoreException or no row passes
            // the filter. Otherwise it returns the non-empty machine names of the passing rows,
            // which can still be an empty list.
            DataTable wksTable = new DataTable();
            List<string> filteredWksNames = new List<string>();

            try
            {
                using (WebWakeupDataStoreAccess ds = new WebWakeupDataStoreAccess())
                {
                    wksTable = ds.GetInstalledManagedWorkstations(null);
                }
            }
            catch (DataStoreException ex)
            {
                m_Tracer.Error(ex);
                return null;
            }

            string columnName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_MachineName";
            string filterableColumnName = columnToFilter;
            // MachineId is used unprefixed; any other column name, such as IpAddresses, gets the
            // status table prefix added in front.
            if (!columnToFilter.Equals("MachineId", StringComparison.CurrentCultureIgnoreCase))
            {
                filterableColumnName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_" + columnToFilter;
            }

            DataRow[] filteredRows = null;
            // A filter is applied only when both operator and value are given; otherwise every row
            // is copied, which is how GetAllWorkstations lists all names.
            if (!string.IsNullOrEmpty(comparisonOperator) && !string.IsNullOrEmpty(valueToMatch))
            {
                string filterExp = string.Format("{0} {1} {2}", filterableColumnName, comparisonOperator, valueToMatch);
                m_Tracer.Trace("filter exp : " + filterExp);
                filteredRows = wksTable.Select(filterExp);
            }
            else
            {
                filteredRows = new DataRow[wksTable.Rows.Count];
                wksTable.Rows.CopyTo(filteredRows, 0);
            }

            if (filteredRows == null || filteredRows.Length == 0)
            {
                return null;
            }

            string workstationName = string.Empty;
            foreach (DataRow filteredRow in filteredRows)
            {
                workstationName = filteredRow[columnName] as string;

                // Object to wake must HAVE a workstation name
                if (!string.IsNullOrEmpty(workstationName))
                {
                    // Check for the IPAddress/MacAddress                   
                    if (filterByIPAddress)
                    {
                        string ipAddr = filteredRow[filterableColumnName] as string;
                        int subnetVal = Convert.ToInt32(ipAddr.Substring(ipAddr.LastIndexOf('.') + 1));
                        if (subnetVal < minimumSubnet || subnetVal > maximumSubnet)
                        {
                            continue;
                        }
                    }
                    filteredWksNames.Add(workstationName);
                }
            }
            return filteredWksNames;
        }

        /// <summary>
        /// Depth-first: adds this group's name if it is not already listed, then recurses into each
        /// child. IndexOf compares case-sensitively, so names that differ only in case are both
        /// kept. A null GroupInfo throws, and the caller turns that into a null result.
        /// </summary>
        private void GetWorkstationGroups(GroupId groupId, ref List<string> groupNames)
        {
            GroupInfo groupInfo = m_Parameters.groupManager.GetGroupInfo(groupId);
           
            if ( !string.IsNullOrEmpty(groupInfo.Name) && groupNames.IndexOf(groupInfo.Name) == -1)
            {
                groupNames.Add(groupInfo.Name);
            }
            
            List<GroupId> childIds = m_Parameters.groupManager.GetGroupChildren(groupId);

            if ( childIds.Count > 0 )
            {
                foreach ( GroupId id in childIds )
                {
                    GetWorkstationGroups(id, ref groupNames);
                }
            }      
        }

        /// <summary>
        /// Returns null when wksNames is null or empty or the data store fails. Otherwise it returns only
        /// the names that exist in the installed-workstation table. Names are compared with 'in',
        /// so they must match exactly.
        /// </summary>
        private List<WorkstationInfo> GetWorkStationsToEnqueue(string[] wksNames)
        {
            List<WorkstationInfo> wksInfoList = new List<WorkstationInfo>();
            StringBuilder sb = new StringBuilder();
            if (wksNames == null || wksNames.Length == 0)
            {
                return null;
            }

            foreach (string wks in wksNames)
            {
                sb.Append("'" + EscapeFilterValue(wks, false) + "',");
            }            

            string matchStr = sb.ToString();
            // Example: names a and b'c give ('a','b''c'); the trailing comma is dropped before the
            // parentheses are added.
            matchStr = "(" + matchStr.Substring(0, matchStr.Length - 1) + ")";            

            DataTable filteredWksTable = new DataTable();

            try
            {
                using (WebWakeupDataStoreAccess ds = new WebWakeupDataStoreAccess())
                {
                    filteredWksTable = ds.GetInstalledManagedWorkstations(null);
                }                            
            }
            catch (DataStoreException ex)
            {
                m_Tracer.Error(ex);                
                return null;
            }

            string columnNameForWksName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_MachineName";
            DataRow[] rows = null;

            rows = filteredWksTable.Select(columnNameForWksName + " in " + matchStr);

            string name = string.Empty;
            string machineId = string.Empty;
            WorkstationInfo wksInfo;
            // Each matching row becomes a WorkstationInfo built from the unprefixed MachineId
            // column and the name; rows without a name are skipped.
            foreach (DataRow wksRow in rows)
            {
                name = wksRow[columnNameForWksName] as string;
                machineId = wksRow["MachineId"] as string;

                if (!string.IsNullOrEmpty(name))
                {                    
                    wksInfo = new WorkstationInfo(new WorkstationId(machineId), name);
                    wksInfoList.Add(wksInfo);
                }      
            }
            return wksInfoList;                       
        }        

        #endregion

        #region Implementation of ITaskEventSubscriber interface

        /// <summary>
        /// Hands each notification to a new thread and returns at once; an exception while starting
        /// that thread is swallowed.
        /// </summary>
        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            try
            {
                TaskResult res = new TaskResult();
                res.TaskId = taskId;
                res.TaskEventType = taskEventType;
                ParameterizedThreadStart ts = new ParameterizedThreadStart(HandleTaskEvent);
                Thread th = new Thread(ts);
                th.Start(res);
            }
            catch(Exception ex)
            {
                string str = ex.Message;
            }
        }

        /// <summary>
        /// Ignores events for tasks this instance did not enqueue or has already seen complete.
        /// Task status and per-workstation status are then fetched, and any exception or a null
        /// status ends handling silently.
        /// </summary>
        private void HandleTaskEvent(object obj)
        {
            TaskResult stateObj = (TaskResult)obj;
            TaskId taskId = stateObj.TaskId;
            ETaskEventType taskEventType = stateObj.TaskEventType;

            lock (m_CurrentTasksList)
            {
                if (m_CurrentTasksList.Count == 0 || !m_CurrentTasksList.Contains(taskId))
                {
                    return;
                }
            }

            string statusMessage = string.Empty;
            bool isWakeupTask = false;
            bool wakeupTaskStatus = false;
            

            TaskStatus taskStatus = null;
            TaskWorkstations taskWorkStations = null;
            try
            {
                taskStatus = m_Parameters.serverStandin.TaskProcessor.GetTaskStatus(taskId);
                taskWorkStations = m_Parameters.serverStandin.TaskProcessor.GetTaskWorkstationsStatus(taskId);
            }
            catch(Exception)
            {
                return;
            }
            if (taskStatus == null)
            {
                return;
            }

            // Flags are tested in this order, so an event that carries TaskCompleted along with
            // another flag is handled as a completion. Removing the id here means later events for
            // this task are ignored.
            if ((taskEventType & ETaskEventType.TaskCompleted) == ETaskEventType.TaskCompleted)
            {
                lock (m_CurrentTasksList) { m_CurrentTasksList.Remove(taskId); }
                if (m_Parameters.wakeUpActionInfo != null && taskStatus.TaskActionParams.ActionId.Equals(m_Parameters.wakeUpActionInfo.ActionId))
                {
                    isWakeupTask = true;
                    if (!taskWorkStations.AllWorkstationsSucceeded)
                    {
                        // Example: failed workstations pc1 and pc2 produce "Unable to wake
                        // following workstations pc1,pc2."
                        string[] failedMachineList = new String[taskWorkStations.Failed.Count()];
                        int count = 0;
                        foreach (WorkstationTaskStatus wts in taskWorkStations.Failed)
                        {
                            failedMachineList[count++] = wts.WorkstationDisplayName;
                        }
                        statusMessage = string.Format("Unable to wake following workstations {0}.", string.Join(",", failedMachineList));
                    }
                    else
                    {
                        wakeupTaskStatus = true;
                    }                                        
                }
            
            }
            else if ((taskEventType & ETaskEventType.WakeupFailed) == ETaskEventType.WakeupFailed)
            {
                // The message depends on the workstation count: a single workstation, all of
                // several failed, or only some failed. Each message states the task's expiry time.
                if (taskWorkStations.Count == 1)
                {
                    statusMessage = string.Format("The selected workstation is offline. The specified action will be automatically repeated until {0}" +
                        " or until the workstation comes online.", taskStatus.ExpiryTime);
                }
                else if (taskWorkStations.AllWorkstationsFailed)
                {
                    statusMessage = string.Format("All of the selected workstations are offline. The specified action will be automatically repeated until {0}"+
                        " or until the workstations become available.", taskStatus.ExpiryTime);
                }
                else
                {
                    statusMessage = string.Format("Some target computers are offline. The Configuration has been applied to online computers and will automatically retry" +
                        " offline computers until {0} or until all offline computers come online.", taskStatus.ExpiryTime);
                }
            }
            else if ((taskEventType & ETaskEventType.WorkstationAssignedActionPersistedFailed) == ETaskEventType.WorkstationAssignedActionPersistedFailed)
            {
                 statusMessage = string.Format("Unable to retrieve settings for {0}. \nReason: The computer is currently unavailable.",
                                                                               taskWorkStations.All[0].WorkstationDisplayName);
            }            
            else
            {
                statusMessage = string.Format("Got an unexpected event type for task: {0}", taskId.ToString());                
            }
            
            // Only completed wake-up tasks reach subscribers; messages built for the other event
            // types are not delivered.
            if (OpenWolTaskEvent != null)
            {
                if (isWakeupTask)
                {
                    OpenWolTaskEvent(wakeupTaskStatus, taskId, statusMessage);
                }
            }
        }
        #endregion
    }
}
