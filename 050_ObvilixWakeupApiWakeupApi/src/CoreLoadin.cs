using System;
using System.Collections.Generic;
using System.Globalization;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Core;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The core product's loadin: the status items every managed workstation reports to the core
    /// (name, addresses, last agent event, status flags) and those the server keeps for it, the
    /// core's privileges and roles, and the core's wake-up action, which it runs as a task on the
    /// server it is initialized with. It is also the core's action handler on the server.
    /// </summary>
    public class CoreLoadin : Loadin, IActionHandler
    {
        private readonly ProductInfo m_ProductInfo;
        private readonly List<StatusItemInfo> m_StatusInfo = new List<StatusItemInfo>();
        private readonly List<ActionInfo> m_Actions = new List<ActionInfo>();
        private readonly List<Privilege> m_Privileges = new List<Privilege>();
        private readonly List<PrivilegeGroup> m_PrivilegeGroups = new List<PrivilegeGroup>();
        private INetworkCommunication m_NetComm;
        private readonly Tracing m_Tracer = new Tracing("CoreConsole", "CoreLoadin");

        public CoreLoadin(CultureInfo localeToUse, bool allowUI)
            : base(localeToUse, allowUI)
        {
            ProductId core = ObvilixCoreConstants.CoreLoadinProductId;
            m_ProductInfo = new ProductInfo(core, ConsoleResourceMgr.GetString("tag_cl_EnterpriseConsoleCore"), EReleaseType.Shipping, DateTime.Now,
                new VersionNumber(ConsoleConstants.AssemblyVersion), null, null, null, null, null, null);

            AddStatusItem(ConsoleConstants.coreStatusItemName_MachineName, StatusItemType._String, StatusItemOptions.ShowInListColumn | StatusItemOptions.Storable, "tag_cl_ColumnWorkstation");
            AddStatusItem(ConsoleConstants.coreStatusItemName_IpAddresses, StatusItemType._String, StatusItemOptions.ShowInListColumn | StatusItemOptions.Storable, "tag_cl_ColumnIPAddress");
            AddStatusItem(ConsoleConstants.coreStatusItemName_MacAddresses, StatusItemType._String, StatusItemOptions.ShowInListColumn | StatusItemOptions.Storable, "tag_cl_ColumnMACAddress");
            AddStatusItem(ConsoleConstants.coreStatusItemName_WksAgentLastEvent, StatusItemType._Int32, StatusItemOptions.ShowInListColumn | StatusItemOptions.Storable | StatusItemOptions.RequiresDisplayStringLookup, "tag_cl_LastWksEvent");
            AddStatusItem(ConsoleConstants.coreStatusItemName_CoreEventDateTime, StatusItemType._DateTime, StatusItemOptions.ShowInListColumn | StatusItemOptions.Storable, "tag_cl_LastEventDateTime");
            AddStatusItem(ConsoleConstants.coreStatusItemName_Version, StatusItemType._String, StatusItemOptions.ShowInListColumn | StatusItemOptions.Storable, "tag_cl_CoreWksAgentVersion");
            AddStatusItem(ConsoleConstants.coreStatusItemName_StatusFlags, StatusItemType._Int32, StatusItemOptions.Storable, null);
            // Written by the agent's reports and by discovery, and the server id by the server on
            // each update; read by the task processor and the workstation management.
            AddStatusItem(ConsoleConstants.coreStatusItemName_IpAdapters, StatusItemType._String, StatusItemOptions.Storable, null);
            AddStatusItem(ConsoleConstants.coreStatusItemName_WksPortNo, StatusItemType._Int32, StatusItemOptions.Storable, null);
            AddStatusItem(ConsoleConstants.coreStatusItemName_IsDiscovered, StatusItemType._Bool, StatusItemOptions.Storable, null);
            AddStatusItem(ConsoleConstants.coreStatusItemName_MachineNetBiosName, StatusItemType._String, StatusItemOptions.Storable, null);
            AddStatusItem(ConsoleConstants.coreStatusItemName_WorkgroupNetBios, StatusItemType._String, StatusItemOptions.Storable, null);
            AddStatusItem(ConsoleConstants.coreStatusItemName_DomainDns, StatusItemType._String, StatusItemOptions.Storable, null);
            AddStatusItem(ConsoleConstants.coreStatusItemName_ServerId, StatusItemType._String, StatusItemOptions.Storable, null);
            // Online state and the running task are worked out by the server, not reported by the
            // agent.
            AddStatusItem(ConsoleConstants.coreStatusItemName_WorkstationStatus, StatusItemType._Int32, StatusItemOptions.ShowInListColumn | StatusItemOptions.Computed, "tag_cl_StatusColumnName");
            AddStatusItem(ConsoleConstants.coreStatusItemName_ActiveTaskStatus, StatusItemType._String, StatusItemOptions.ShowInListColumn | StatusItemOptions.Computed, "tag_cl_ActiveTaskColumnName");
            AddStatusItem(ConsoleConstants.coreStatusItemName_LastOnlineUpdatedTime, StatusItemType._DateTime, StatusItemOptions.Computed, null);
            AddStatusItem(ConsoleConstants.coreStatusItemName_BestAddress, StatusItemType._String, StatusItemOptions.Computed, null);

            Privilege wakeup = new Privilege(core, ConsoleConstants.canWakeupPrivName, ConsoleResourceMgr.GetString("tag_cl_priv_desc_wakeup"), ConsoleResourceMgr.GetString("tag_cl_priv_name_wakeup"));
            m_Privileges.Add(wakeup);
            Privilege editServer = new Privilege(core, ConsoleConstants.canEditPropertiesServerPrivName, ConsoleResourceMgr.GetString("tag_cl_priv_desc_canEditPropertiesServer"), ConsoleResourceMgr.GetString("tag_cl_priv_name_canEditPropertiesServer"));
            m_Privileges.Add(editServer);
            // The core's roles, each holding the privileges of the one before it; the
            // administrator's is the role ConsoleConstants.CoreAdminRole names.
            AddPrivilegeGroup("Guest", "tag_cl_PrivGroup_FCGuests");
            AddPrivilegeGroup("User", "tag_cl_PrivGroup_FCUsers", wakeup);
            AddPrivilegeGroup("PowerUser", "tag_cl_PrivGroup_FCPowerUsers");
            AddPrivilegeGroup(ConsoleConstants.TopLevelAdminGroupNamePostFix, "tag_cl_PrivGroup_FCAdministrators", editServer);
            m_Actions.Add(new ActionInfo(core, CoreLoadinConstants.wakeupActionId,
                ConsoleResourceMgr.GetString("tag_wlv_WakeupActionDisplayName"), ConsoleResourceMgr.GetString("tag_wlv_WakeupActionDescription"),
                ActionMenu.ContextMenu,
                ActionAttributes.Visible | ActionAttributes.SingleWorkstationAction | ActionAttributes.MultiWorkstationAction | ActionAttributes.CanRunImmediate | ActionAttributes.CanBeScheduled,
                new ActionBehaviour(), new List<ConsoleNode> { ConsoleNode.SelectedWorkstationResultNode, ConsoleNode.SelectedWorkstationsResultNodes },
                ReportAttributes.None, "Wakeup", wakeup));
        }

        private void AddPrivilegeGroup(string name, string displayNameTag, params Privilege[] added)
        {
            var privileges = new List<Privilege>();
            if (m_PrivilegeGroups.Count > 0)
            {
                privileges.AddRange(m_PrivilegeGroups[m_PrivilegeGroups.Count - 1].Privileges);
            }
            privileges.AddRange(added);
            m_PrivilegeGroups.Add(new PrivilegeGroup(name, ObvilixCoreConstants.CoreLoadinProductId.ToString(), ConsoleResourceMgr.GetString(displayNameTag), privileges));
        }

        private void AddStatusItem(string name, StatusItemType type, StatusItemOptions options, string displayNameTag)
        {
            string displayName = displayNameTag == null ? string.Empty : ConsoleResourceMgr.GetString(displayNameTag);
            m_StatusInfo.Add(new StatusItemInfo(new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, name), options, displayName, displayName, string.Empty, type, 0));
        }

        /// <summary>
        /// The text of an agent event: the resource its Description names; an undefined code
        /// shows as the unknown event.
        /// </summary>
        public string GetCoreAgentEventDisplayString(ECoreAgentEvent coreAgentEvent)
        {
            if (!Enum.IsDefined(typeof(ECoreAgentEvent), coreAgentEvent))
            {
                coreAgentEvent = ECoreAgentEvent.EwiEvent_Unknown;
            }
            return coreAgentEvent.GetDescription();
        }

        /// <summary>
        /// The workstation's status flags name no state that changes an event's text, so this
        /// gives the same text as the overload without them.
        /// </summary>
        public string GetCoreAgentEventDisplayString(ECoreAgentEvent coreAgentEvent, ObvilixStatusFlags statusFlags)
        {
            return GetCoreAgentEventDisplayString(coreAgentEvent);
        }

        #region Loadin

        public override ProductInfo ProductInfo
        {
            get { return m_ProductInfo; }
        }

        public override IList<StatusItemInfo> StatusInfo
        {
            get { return m_StatusInfo; }
        }

        public override IList<Privilege> ProductPrivileges
        {
            get { return m_Privileges; }
        }

        public override IList<PrivilegeGroup> DefaultPrivilegeGroups
        {
            get { return m_PrivilegeGroups; }
        }

        public override ICollection<ActionInfo> Actions
        {
            get { return m_Actions; }
        }

        protected override IList<CorePropertyPage> PropertyPages
        {
            get { return new List<CorePropertyPage>(); }
        }

        public override IEnumerable<IconInfo> ActionIcons
        {
            get { return new List<IconInfo>(); }
        }

        public override IEnumerable<IconInfo> ProductIcons
        {
            get { return new List<IconInfo>(); }
        }

        public override HelpContexts HelpContexts
        {
            get { return null; }
        }

        public override string HelpFilepath
        {
            get { return null; }
        }

        public override void Shutdown(int maxWaitMs)
        {
        }

        /// <summary>
        /// The last agent event shows as its text; every other item as its value.
        /// </summary>
        public override string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus)
        {
            StatusItem item = workstationStatus[columnInfo.StatusItemId];
            if (item == null || item.Value == null || item.Value is DBNull)
            {
                return columnInfo.NoValueDisplayString;
            }
            if (columnInfo.StatusItemId.Id == ConsoleConstants.coreStatusItemName_WksAgentLastEvent)
            {
                return GetCoreAgentEventDisplayString((ECoreAgentEvent)Convert.ToInt32(item.Value));
            }
            return item.Value.ToString();
        }

        public override string GetEventDescription(int eventId)
        {
            return GetCoreAgentEventDisplayString((ECoreAgentEvent)eventId);
        }

        /// <summary>
        /// Queues the wake-up of the workstations on the server's task processor, waiting and
        /// pinging as the server's core configuration says. The core has no other workstation
        /// action here.
        /// </summary>
        public override void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense)
        {
            if (!CoreLoadinConstants.wakeupActionId.Equals(actionInfo.ActionId))
            {
                throw new NotSupportedException("The core loadin has no workstation action " + actionInfo.ActionId);
            }
            CoreConfiguration config = (CoreConfiguration)ServerConfiguration;
            TaskActionParams parameters = WakeupActionProcessor.GetActionParams(config.MaxWaitTimeForWorkstationWakeup, config.WakeupActionWaitsForPing);
            parameters.TaskName = ConsoleResourceMgr.GetString("tag_wlv_TaskNameWakeup");
            ITaskProcessor taskProcessor = OwnerServer.TaskProcessor;
            Task task = taskProcessor.Factory.CreateTask(parameters, selectedWorkstations, tense, actionInfo.DefaultBehaviour);
            m_Tracer.Trace("Enqueueing wake-up task for " + selectedWorkstations.Count + " workstation(s)");
            taskProcessor.EnqueueTask(task);
        }

        public override void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations)
        {
            throw new NotSupportedException("The core loadin has no report here");
        }

        public override void HandleReportAction(ActionId actionId, ReportInfo reportInfo)
        {
            throw new NotSupportedException("The core loadin has no report here");
        }

        [Obsolete("Please use HandleProductAction(ActionId, IConsoleScopeNode) instead")]
        public override void HandleProductAction(ActionId actionId)
        {
            throw new NotSupportedException("The core loadin has no product action here");
        }

        #endregion

        #region IActionHandler

        public void Initialize(CultureInfo localeInfo, INetworkCommunication netComm)
        {
            m_NetComm = netComm;
        }

        public string GetTaskResultMessage(int taskResultCode)
        {
            if (taskResultCode == (int)WolActionFailureCode.failed)
            {
                return ConsoleResourceMgr.GetString("tag_wol_FailedSendWOL");
            }
            return ((WolActionFailureCode)taskResultCode).ToString();
        }

        /// <summary>
        /// The wake-up's processor; the core has no other action here, so any other id gives null.
        /// </summary>
        public ActionProcessor GetActionProcessor(ActionId actionId)
        {
            if (CoreLoadinConstants.wakeupActionId.Equals(actionId))
            {
                return new WakeupActionProcessor(m_NetComm);
            }
            m_Tracer.Error("The core loadin has no action processor for " + actionId);
            return null;
        }

        /// <summary>
        /// The core puts no condition of its own on the actions of any product.
        /// </summary>
        public bool OkToProcessAction(TaskActionParams taskActionParams, WorkstationId workstationId, WorkstationStatus workstationLKS, out TaskActionResult doNotProcessReason)
        {
            doNotProcessReason = null;
            return true;
        }

        #endregion
    }
}
