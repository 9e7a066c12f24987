using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AntiExecutableLoadin
    {
        /// <summary>
        /// The user the console is connected as; "Unknown" (AELoadinConstants.Unknown) while none
        /// is known, which the callers replace by the local Windows user.
        /// </summary>
        public string ConnectedUserName
        {
            get { return string.IsNullOrEmpty(_ConnectedUserName) ? AELoadinConstants.Unknown : _ConnectedUserName; }
        }

        /// <summary>
        /// The server the console is connected to, as recorded in _ConnectedServerId.
        /// </summary>
        public string ConnectedServerIp
        {
            get { return _ConnectedServerId; }
        }

        /// <summary>
        /// After a policy has been saved or imported: the stored settings are replaced, the
        /// hidden group filter is rebuilt for the new policy timestamp and the workstations on
        /// the policy are sent the new settings (as the copy-over-existing-policy action does).
        /// </summary>
        public void ReassignPolicy(Policy policy)
        {
            if (policy == null || policy.Settings == null)
            {
                return;
            }
            PolicySettings settings = policy.Settings;
            if (_PolicyNameToSettings != null && _PolicyNameToSettings.ContainsKey(settings.Name))
            {
                _PolicyNameToSettings[settings.Name] = settings;
            }
            UpdateHiddenPolicyGroupFilter(base.OwnerConsole.GroupsManager, settings);
            SyncWksPolicySettings(settings, false);
        }

        /// <summary>
        /// The central list was saved and changed this policy: its workstations get the new
        /// settings.
        /// </summary>
        private void antiExecutableCentralList_ListSaved(PolicySettings policySettings)
        {
            if (policySettings == null)
            {
                return;
            }
            UpdateHiddenPolicyGroupFilter(base.OwnerConsole.GroupsManager, policySettings);
            SyncWksPolicySettings(policySettings, false);
        }

        /// <summary>
        /// Drops the group membership subscription made by SubscribeGroupEventsThreadProc.
        /// </summary>
        private void UnsubscribeToEvents()
        {
            try
            {
                if (OwnerServer != null && OwnerServer.GroupsManager != null)
                {
                    OwnerServer.GroupsManager.UnsubscribeGroupEvents(GroupMembershipChangedEventHandler);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Trace("Exception in UnsubscribeToEvents(): " + ex.Message);
            }
        }

        /// <summary>
        /// This machine's first IPv4 address, which marks the policies this console has locked;
        /// the host name when it has none.
        /// </summary>
        private string GetLocalhostIpAddress()
        {
            string hostName = Dns.GetHostName();
            try
            {
                IPAddress address = Dns.GetHostAddresses(hostName).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                {
                    return address.ToString();
                }
            }
            catch (SocketException ex)
            {
                m_tracer.Trace("Exception in GetLocalhostIpAddress(): " + ex.Message);
            }
            return hostName;
        }

        /// <summary>
        /// Turns the agent events of one workstation into report records: the event code comes
        /// from the description (GetEventType), the user id from the reporting database. With
        /// bSkipUnknownEvents, events that give no code are left out.
        /// </summary>
        private void GetEventLogRecord(ReportingDatabaseHandler rdbHandler, WorkstationId wksId, List<ProductEvent> events, bool bSkipUnknownEvents, ref List<LogRecord> o_records)
        {
            if (events == null)
            {
                return;
            }
            if (o_records == null)
            {
                o_records = new List<LogRecord>();
            }
            foreach (ProductEvent productEvent in events)
            {
                XElement root = null;
                if (!string.IsNullOrEmpty(productEvent.XmlData))
                {
                    try
                    {
                        root = XElement.Parse(productEvent.XmlData);
                    }
                    catch (System.Xml.XmlException ex)
                    {
                        m_tracer.Trace("GetEventLogRecord: event data is not XML: " + ex.Message);
                    }
                }

                string strDescription = root != null ? root.ElementValue<string>(AEConfigXmlTagConstant.DESCRIPTION) : null;
                string strEventName = root != null ? root.ElementValue<string>("NAME") : null;
                string strFilePath;
                int eventType = GetEventType(strDescription, strEventName ?? string.Empty, out strFilePath);
                if (eventType == 0 && bSkipUnknownEvents)
                {
                    continue;
                }

                LogRecord record = new LogRecord();
                record.EventType = eventType;
                record.TimeStamp = productEvent.LogTime;
                record.FilePath = strFilePath;
                record.FileName = string.IsNullOrEmpty(strFilePath) ? null : System.IO.Path.GetFileName(strFilePath.Trim('(', ')'));
                if (root != null)
                {
                    record.UserName = root.ElementValue<string>(AEConfigXmlTagConstant.USERNAME);
                    record.ComputerName = root.ElementValue<string>(AEConfigXmlTagConstant.COMPUTERNAME);
                    record.FileHash = root.ElementValue<string>(AEConfigXmlTagConstant.FILEHASH);
                }
                int iUserId = 0;
                if (GetUserIdInsertItIfNotFound(rdbHandler, record.UserName, record.ComputerName, ref iUserId))
                {
                    record.UserId = iUserId;
                }
                o_records.Add(record);
            }
        }
    }
}
