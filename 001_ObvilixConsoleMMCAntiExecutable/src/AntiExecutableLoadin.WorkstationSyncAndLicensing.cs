/*
 * Keeps policy, licensing and client setup in step across managed workstations by using hidden
 * groups and queued tasks. Server start moves license keys from the registry into the encrypted
 * configuration, creates the hidden groups and opens the RDB service host. It then starts the
 * alert checks, a background thread that handles group backlogs and subscribes to membership
 * events, and a repeating timer. Each timer tick re-pushes every policy to its group, reassigns
 * the default policy to workstations caught by the existence-check group, and queues license
 * tasks. Console start loads the policies and builds the configuration dialog, and Actions hides
 * the keyboard/mouse actions when the platform reports it does them itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.ServiceModel;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.TaskManagement;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.Console.Ae.Server.Datastore;
using Obvilix.Console.Ae.Server.Common;
using System.Reflection;
using System.Management;
using Obvilix.Console.Ae.Server;

namespace Obvilix.Console.MMC.AntiExecutable
{
    using Obvilix.Console.SDK.TaskStateProcessing;

    public partial class AntiExecutableLoadin : Loadin, IActionHandler
    {
        private void StartWksSyncThreadProc()
        {
            // The period is both the first delay and the interval, so the first sync runs one full
            // period after start, not at once. The timer is kept in a field because a
            // System.Threading.Timer with no live reference can be collected and stop firing.
            System.TimeSpan dueTime = m_aeServerConfiguration.SyncWksSettingsPeriod;
            TimerCallback timerDelegate = SyncWksSettingsProc;
            m_syncWksSettingsProcTimer = new Timer(timerDelegate, null, dueTime, dueTime);
        }

        // Will call the database to check if any workstation did not receive the current policy
        // Create task against each workstation with there policy
        public void SyncWksSettingsProc(object SyncWksSettingsProcParam)
        {
            // Runs on a thread-pool thread on each timer tick; the state argument is always null
            // and is not read. AssignDefaultPolicyToWksIfRequired and
            // EnqueueSetLicenseKeyTaskIfRequired do not test OwnerServer themselves and rely on
            // this early return.
            if (OwnerServer == null)
            {
                return;
            }
            // A new handler is built on every tick from the current connection string.
            ReportingDatabaseHandler rdbHndlr = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);

            // Get all policy and for each policy check for non compliant workstation and update the client.
            Dictionary<string, PolicySettings> policyDictionary = rdbHndlr.GetAllPolicySettings();

            // Each policy is pushed on its own. A policy whose hidden group is absent or empty is
            // skipped inside SyncPolicy without stopping the loop.
            foreach (PolicySettings policySettings in policyDictionary.Values)
            {
                SyncPolicy(policySettings);
            }

            // Runs after all named policies have been pushed, then licensing runs last on the same
            // tick.
            AssignDefaultPolicyToWksIfRequired();
            EnqueueSetLicenseKeyTaskIfRequired();
        }

        /// <summary>
        /// Queues one reassign task covering every workstation now in the policy's hidden group,
        /// named "faehpc-" plus the policy Id; for Id 7 the group is "faehpc-7". Nothing is queued
        /// when that group is missing or has no workstations.
        /// </summary>
        private void SyncPolicy(PolicySettings policySettings)
        {
            if (OwnerServer == null)
            {
                return;
            }
            // check if group already exists.
            GroupId policyGroupId;
            // The name match is exact and case-sensitive, and only children of the loadin's own
            // group are searched.
            if (!IsGroupExist(OwnerServer.GroupsManager, "faehpc-" + policySettings.Id.ToString(), out policyGroupId))
            {
                return;
            }

            var policyGroupContents = OwnerServer.GroupsManager.GetGroupContents(policyGroupId);

            // Null contents or a zero count means no task for this policy on this tick.
            if (policyGroupContents != null && policyGroupContents.Workstations.Count != 0)
            {
                // TotalMilliseconds gives a double; a two-minute timeout becomes 120000.
                var timeoutInMS = m_aeServerConfiguration.ConfigureAEOrUninstallTimeOut.TotalMilliseconds;
                // Carries the sync action id, the timeout and the policy's alert-image-modified
                // flag into the task parameters.
                ReassignPolicyActionParams reassignPolicyActionParams = new ReassignPolicyActionParams(AELoadinConstants.SyncWksPolicy, timeoutInMS, policySettings.AlertsSettings.IsAlertImageModified);
                reassignPolicyActionParams.TaskName = AEResourceManager.GetString("tag_task_ReassignPolicyDisplayName");
                reassignPolicyActionParams.PolicyName = policySettings.Name;
                // A fresh Guid per tick, so each pushed task carries its own id.
                reassignPolicyActionParams.PolicyTaskGuid = Guid.NewGuid().ToString();
                TaskWorkstations taskWorkstations = OwnerServer.TaskProcessor.Factory.CreateTaskWorkstations(policyGroupContents.Workstations);

                // Get the behaviour from our action definition, we are using the default behaviour that is attached to this action. Before enqueing a task this behaviour
                // will be customized based on the user's settings.
                ActionBehaviour behaviour = null;
                // SingleOrDefault returns null when no action has this id and throws if more than
                // one does; that exception is not caught here.
                ActionInfo actionInfo = Actions.SingleOrDefault(a => AELoadinConstants.SyncWksPolicy.Equals(a.ActionId));
                if (actionInfo != null)
                {
                    behaviour = actionInfo.DefaultBehaviour;
                }

                // create a default behaviour if none defined in action definition
                if (behaviour == null)
                {
                    behaviour = new ActionBehaviour();
                    behaviour.EnableCustomActionBehaviour = false;
                }

                // Only a positive configured count overrides the parallel setting; zero or a
                // negative value leaves the behaviour's own value.
                if (m_aeServerConfiguration != null && m_aeServerConfiguration.ReassignPolicyMaxParallelThreads > 0)
                {
                    behaviour.RecommendedParallelWorkstations = m_aeServerConfiguration.ReassignPolicyMaxParallelThreads;
                }
                // ETaskTense.Now asks for an immediate run; a null task is simply not enqueued.
                Task task = OwnerServer.TaskProcessor.Factory.CreateTask(reassignPolicyActionParams, taskWorkstations, ETaskTense.Now, behaviour);

                if (task != null)
                {
                    OwnerServer.TaskProcessor.EnqueueTask(task);
                }
            }
        }

        /// <summary>
        /// Re-pushes the default policy to whatever workstations the existence-check group holds.
        /// If that group was never created, nothing happens.
        /// </summary>
        private void AssignDefaultPolicyToWksIfRequired()
        {
            GroupId existenceCheckGroupId;
            if (!IsGroupExist(OwnerServer.GroupsManager, AELoadinConstants.PolicyExistenceClauseGroupName, out existenceCheckGroupId))
            {
                return;
            }

            var timeoutInMS = m_aeServerConfiguration.ConfigureAEOrUninstallTimeOut.TotalMilliseconds;
            // Passes false for the alert-image flag, unlike SyncPolicy, which takes it from the
            // policy.
            ReassignPolicyActionParams reassignPolicyActionParams = new ReassignPolicyActionParams(AELoadinConstants.SyncWksPolicy, timeoutInMS, false);
            reassignPolicyActionParams.TaskName = AEResourceManager.GetString("tag_task_ReassignPolicyDisplayName");

            ReportingDatabaseHandler rdbHndlr = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);

            // The default policy is looked up by name; if it is missing, nothing is queued on
            // this tick.
            PolicySettings policySettings = rdbHndlr.GetPolicySettings(AELoadinConstants.defaultPolicyName);
            if (policySettings == null)
            {
                return;
            }
            reassignPolicyActionParams.PolicyName = policySettings.Name;
            reassignPolicyActionParams.PolicyTaskGuid = Guid.NewGuid().ToString();

            // Passes the group id rather than a workstation list, so AddTaskOnAllWksInGroup
            // resolves the members itself; display options are zero.
            AddTaskOnAllWksInGroup(OwnerServer, existenceCheckGroupId, reassignPolicyActionParams, 0, true);
        }

        /// <summary>
        /// Hands every member of the auto-license group to EnqueueAutoLicenseTaskOnWks, which
        /// decides per workstation whether a key is still needed.
        /// </summary>
        private void EnqueueSetLicenseKeyTaskIfRequired()
        {
            var groupsManager = OwnerServer.GroupsManager;

            GroupId aeLicenseGroupId;
            if (!IsGroupExist(groupsManager, AELoadinConstants.AELicenseGroupName, out aeLicenseGroupId))
            {
                return;
            }

            GroupContents aeLicenseGroupContents = groupsManager.GetGroupContents(aeLicenseGroupId);
            if (aeLicenseGroupContents != null && aeLicenseGroupContents.Workstations.Count > 0)
            {
                EnqueueAutoLicenseTaskOnWks(aeLicenseGroupContents.Workstations);
            }
        }

        /// <summary>
        /// Creates the hidden installed group once, with a single rule made of an uninstall-event
        /// clause (not equal to 1600) and a version clause (greater than the given version). Any
        /// exception is traced and swallowed, so server start continues without the group.
        /// </summary>
        private void CreateInstalledLiceseSubGroup()
        {
            try
            {

                var groupsManager = OwnerServer.GroupsManager;
                // check if group already exists.
                GroupId aeInstalledGroupId;
                // An existing group stops the method here, so repeated starts do not add
                // duplicates. On this path m_InstalledgroupInfo is not assigned.
                if (IsGroupExist(groupsManager, AELoadinConstants.AEInstalledGroupName, out aeInstalledGroupId))
                {
                    return;
                }

                var InstalledGroupFilter = groupsManager.Factory.CreateFilter();

                Rule rule = groupsManager.Factory.CreateRule();
                VersionNumber AE350Version = new VersionNumber("3.60.2121.426");


                rule.Add(groupsManager.Factory.CreateIntClause(AELoadinConstants.m_sidAEUnInstallEvent, EClauseOperations.NotEqualTo, 1600L));
                rule.Add(groupsManager.Factory.CreateVersionClause(AELoadinConstants.m_sidAEVersion, EClauseOperations.GreaterThan, AE350Version));
                InstalledGroupFilter.AddRule(rule);
                // The group info is kept in m_InstalledgroupInfo because
                // SubscribeGroupEventsThreadProc and the membership handler compare event groups
                // against its Id.
                m_InstalledgroupInfo = groupsManager.Factory.CreateProductGroup(AELoadinConstants.AEProductId, AELoadinConstants.AEInstalledGroupName, InstalledGroupFilter);

                m_InstalledgroupInfo.Name = AELoadinConstants.AEInstalledGroupName;
                // Hidden groups are not shown in the console tree but are still evaluated and
                // queried by this code.
                m_InstalledgroupInfo.Visible = false;
                groupsManager.AddGroup(m_InstalledgroupInfo);

            }
            catch (Exception e)
            {
                m_tracer.Trace("Exception in CreateInstalledLiceseSubGroup: " + e.Message);
            }
        }

        // This group is used to verify client verify the user is changed outside of the console in which case we
        // can reinstall the the original profile.
        private void CreatePolicyExistenceCheckSubGroup(IWorkstationGroupsManager groupManager)
        {
            // Builds the hidden group that AssignDefaultPolicyToWksIfRequired targets. Its one
            // rule joins a PolicyExistenceClause on the workstation's policy id, checked against
            // the reporting database, with a test that status-flag bit 6 is set. It does not check
            // whether the group already exists; server Initialize does that before calling it.
            var filter = groupManager.Factory.CreateFilter();
            var rule = groupManager.Factory.CreateRule();

            // check if the policy was removed
            rule.Add(new PolicyExistenceClause(m_sidAePolicyId, OwnerServer.RDBConnectionString));

            // check if the policy is already valid
            rule.Add(new BitClause(m_sidAeStatusFlags, EBitClauseOperations.Set, 6));

            filter.AddRule(rule);

            GroupInfo groupInfo = null;
            groupInfo = groupManager.Factory.CreateProductGroup(AELoadinConstants.AEProductId, AELoadinConstants.PolicyExistenceClauseGroupName, filter);

            groupInfo.Name = AELoadinConstants.PolicyExistenceClauseGroupName;
            groupInfo.Visible = false;
            // TimeSpan(0, 15, 0) sets the group's content refresh period to fifteen minutes.
            groupInfo.ContentRefreshPeriod = new TimeSpan(0, 15, 0);
            groupManager.AddGroup(groupInfo);
        }

        /// <summary>
        /// Walks the loadin group's children in order and calls GetGroupInfo on each one; the first
        /// child whose name equals groupName exactly wins. When none matches, it returns false and
        /// groupId stays null.
        /// </summary>
        public bool IsGroupExist(IWorkstationGroupsManager groupManager, string groupName, out GroupId groupId)
        {
            groupId = null;
            bool isGroupExist = false;

            var availableGroupIds = groupManager.GetGroupChildren(AELoadinConstants.AELoadinGroupId);
            foreach (var UiGroupId in availableGroupIds)
            {
                var groupInfo = groupManager.GetGroupInfo(UiGroupId);
                if (groupInfo.Name.Equals(groupName))
                {
                    groupId = UiGroupId;
                    isGroupExist = true;
                    break;
                }
            }
            return isGroupExist;
        }

        /// <summary>
        /// Runs once at server start. It fills an empty web-server setting with a default, moves
        /// license values left in the registry into encrypted configuration fields, and records the
        /// new product version after an upgrade. The configuration is saved only when one of these
        /// steps changed something.
        /// </summary>
        private void SaveRequiredConfigData(bool bUpgraded)
        {
            bool configChanged = false;
            if (OwnerServer != null && m_aeServerConfiguration != null)
            {
                // Only an empty or null setting is replaced; any existing value is kept.
                if (string.IsNullOrEmpty(m_aeServerConfiguration.IdentiFileWebServerURL))
                {

                    m_aeServerConfiguration.IdentiFileWebServerURL = "http://updates.example/req/Redirector.aspx?id=500&q=";
                    configChanged = true;
                }

                // Opened writable because the values are deleted after reading. A missing key
                // gives null, and both license blocks are then skipped.
                var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obvilix\Obvilix Core 3\Console", true);

                if (regKey != null && regKey.GetValue("AEWksLicVal") != null)
                {
                    string strWksEncryptedLic = regKey.GetValue("AEWksLicVal").ToString();
                    string strEntWksEncryptedLic = "";
                    // The workstation value is checked against the FarLabsId product code; only a
                    // valid, non-trial key is encrypted and stored as the enterprise key.
                    if (GetEntServerLicenseKey(strWksEncryptedLic, ref strEntWksEncryptedLic, AELoadinConstants.FarLabsId))
                    {
                        this.m_aeServerConfiguration.AEEnterpriseLicenseKey = strEntWksEncryptedLic;
                        configChanged = true;
                    }
                    // The registry value is deleted whether or not it was valid, so a rejected key
                    // is not tried again on the next start.
                    regKey.DeleteValue("AEWksLicVal");
                }

                // get it from reg, encrypt it
                if (regKey != null && regKey.GetValue("AEServerLicVal") != null)
                {
                    string strWksEncLic = regKey.GetValue("AEServerLicVal").ToString();
                    string strEntSerEncryptedLic = "";
                    // The server value is checked against the product code "ASE" and stored as the
                    // server key only if it passes.
                    if (GetEntServerLicenseKey(strWksEncLic, ref strEntSerEncryptedLic, "ASE"))
                    {
                        m_aeServerConfiguration.AEServerLicenseKey = strEntSerEncryptedLic;
                        configChanged = true;
                    }
                    regKey.DeleteValue("AEServerLicVal");
                }

                // The caller passes true when the stored ProductVersion differs from
                // AssemblyVersion, so the new version is written and saved once.
                if (bUpgraded)
                {
                    m_aeServerConfiguration.ProductVersion = AELoadinConstants.AssemblyVersion;
                    configChanged = true;
                }

                if (configChanged)
                {
                    SaveConfiguration(OwnerServer);
                }
            }
        }

        /// <summary>
        /// Returns true only when the input is non-empty and IsLicenseKeyValid accepts it for the
        /// given product; the output then holds the encrypted form. Otherwise the output is left as
        /// the caller passed it, which is an empty string at both call sites.
        /// </summary>
        bool GetEntServerLicenseKey(string i_strLicData, ref string o_strEntEncryptedLic, string i_ProductId)
        {
            bool bConfigChange = false;
            if (string.IsNullOrEmpty(i_strLicData))
                return bConfigChange;

            // encrypt Wks lic and make it the entLic key
            if (IsLicenseKeyValid(i_strLicData, i_ProductId))
            {

                MsiHelper.EncryptString(i_strLicData, out o_strEntEncryptedLic);
                bConfigChange = true;
            }
            return bConfigChange;
        }

        /// <summary>
        /// Decrypts the stored key and accepts it only if the decryption reports success and the
        /// plain key is valid for the loadin's own product id.
        /// </summary>
        private bool IsOldLicenseKeyValid(string i_strEncryptedLic)
        {
            bool bRet = false;
            string strDecryptedKey;
            if (!string.IsNullOrEmpty(i_strEncryptedLic) && MsiHelper.DecryptString(i_strEncryptedLic, out strDecryptedKey))
            {
                if (IsLicenseKeyValid(strDecryptedKey, AELoadinConstants.AEProductId.ToString()))
                {
                    bRet = true;
                }
            }
            return bRet;
        }


        /// <summary>
        /// Accepts a key only if AELicenseHelper, built from the executing assembly's version and
        /// the current time, reports it as valid and not a trial. Any exception is traced and
        /// yields false, for example Convert.ToByte overflowing when a version part exceeds 255.
        /// </summary>
        private bool IsLicenseKeyValid(string i_strLisenceKey, string i_strProductCode)
        {
            bool bRet = false;
            if (string.IsNullOrEmpty(i_strLisenceKey) || string.IsNullOrEmpty(i_strProductCode))
                return bRet;

            try
            {
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                String nMajVerNo = v.Major.ToString();
                String nMinVerNo = v.Minor.ToString();

                if (string.IsNullOrEmpty(i_strLisenceKey))
                    return bRet;
                AELicenseHelper licRes = null;
                // Integer division keeps the first digit of a two-digit minor number: version 3.60
                // gives major 3 and minor 6, and a minor of 9 gives 0.
                int value = Convert.ToInt32(nMinVerNo);
                value /= 10;

                // The value is the current moment as a UTC Windows file time, which counts
                // 100-nanosecond ticks since 1601.
                Int64 timeUTCFromReg = Convert.ToInt64(DateTime.Now.ToFileTimeUtc());

                licRes = new AELicenseHelper(i_strLisenceKey, Convert.ToByte(nMajVerNo), Convert.ToByte(value), i_strProductCode, timeUTCFromReg, 1);

                if (licRes != null)
                {
                    Lic_LicenseKeyType ptype = Lic_LicenseKeyType.Lic_LT_First;
                    string plicenseKey = "";
                    bool trial = false;

                    // A trial key is rejected even when the helper reports it as valid.
                    if (licRes.IsValidLicense(ref ptype, ref plicenseKey, ref trial) && (trial == false))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                m_tracer.Trace("Exception is in Initialize server IsLicenseKeyValid: " + e.Message);
            }
            return bRet;
        }

        /// <summary>
        /// Creates the hidden auto-license group once, with two rules on the version and
        /// license-key status items. The first rule holds version-greater-than plus not-contains
        /// clauses for each decrypted configured key. The second holds the same version clause plus
        /// a contains clause with an empty string. The key strings are fixed into the filter at
        /// creation time, and once the group exists this method returns before rebuilding it.
        /// </summary>
        private void CreateAutoLicenseAECustomGroup()
        {
            try
            {
                var groupsManager = OwnerServer.GroupsManager;

                // check if group already exists.
                GroupId aeLicenseGroupId;
                if (IsGroupExist(groupsManager, AELoadinConstants.AELicenseGroupName, out aeLicenseGroupId))
                {
                    return;
                }

                var AELicenseGroupfilter = groupsManager.Factory.CreateFilter();

                Rule rule = groupsManager.Factory.CreateRule();
                Rule licenseDecryptionRule = groupsManager.Factory.CreateRule();

                string strDecryptEntWksKey = "";
                string strDecryptEntSerKey = "";
                // Both configured keys are decrypted here; the success results of DecryptString
                // are not checked.
                MsiHelper.DecryptString(m_aeServerConfiguration.AEEnterpriseLicenseKey, out strDecryptEntWksKey);
                MsiHelper.DecryptString(m_aeServerConfiguration.AEServerLicenseKey, out strDecryptEntSerKey);

                VersionNumber AE350Version = new VersionNumber("3.60.2121.426");

                rule.Add(groupsManager.Factory.CreateVersionClause(AELoadinConstants.m_sidAEVersion, EClauseOperations.GreaterThan, AE350Version));
                rule.Add(groupsManager.Factory.CreateStringClause(AELoadinConstants.m_sidAELicenseKey, EClauseOperations.NotContains, strDecryptEntWksKey, EStringCompareOptions.IgnoreCase));
                rule.Add(groupsManager.Factory.CreateStringClause(AELoadinConstants.m_sidAELicenseKey, EClauseOperations.NotContains, strDecryptEntSerKey, EStringCompareOptions.IgnoreCase));
                AELicenseGroupfilter.AddRule(rule);

                licenseDecryptionRule.Add(groupsManager.Factory.CreateVersionClause(AELoadinConstants.m_sidAEVersion, EClauseOperations.GreaterThan, AE350Version));
                licenseDecryptionRule.Add(groupsManager.Factory.CreateStringClause(AELoadinConstants.m_sidAELicenseKey, EClauseOperations.Contains, string.Empty, EStringCompareOptions.IgnoreCase)); ;

                AELicenseGroupfilter.AddRule(licenseDecryptionRule);

                // The group info is kept in m_grpInfoWks.
                m_grpInfoWks = groupsManager.Factory.CreateProductGroup(AELoadinConstants.AEProductId, AELoadinConstants.AELicenseGroupName, AELicenseGroupfilter);

                m_grpInfoWks.Name = AELoadinConstants.AELicenseGroupName;
                m_grpInfoWks.Visible = false;
                groupsManager.AddGroup(m_grpInfoWks);
            }
            catch (Exception e)
            {
                m_tracer.Trace("Exception in CreateAutoLicenseAECustomGroup: " + e.Message);
            }
        }

        /// <summary>
        /// A background thread does not keep the process alive, and Initialize returns without
        /// waiting for it.
        /// </summary>
        private void CreateThreadToSubscribeGroupEvents()
        {
            Thread groupEventsSubscriptionThread = new Thread(SubscribeGroupEventsThreadProc);
            groupEventsSubscriptionThread.IsBackground = true;
            groupEventsSubscriptionThread.Start();
        }

        /// <summary>
        /// First queues work for workstations already in the installed group and the uninitialized
        /// group, then subscribes, so later joins go through GroupMembershipChangedEventHandler.
        /// Each backlog step is skipped when its group reference is null.
        /// </summary>
        public void SubscribeGroupEventsThreadProc()
        {
            if (OwnerServer == null)
            {
                return;
            }
            if (m_InstalledgroupInfo != null)
            {
                GroupContents groupContents = OwnerServer.GroupsManager.GetGroupContents(m_InstalledgroupInfo.Id);
                if (groupContents != null && groupContents.Workstations.Count > 0)
                {
                    EnqueueAutoLicenseTaskOnWks(groupContents.Workstations);
                }
            }

            // check for initialize ae clients group contents in case if loadin upgraded / uninstalled etc.
            if (_UnInitializedWorkstationsGroupId != null)
            {
                GroupContents unInitializedWorkstationsGroupContents = OwnerServer.GroupsManager.GetGroupContents(_UnInitializedWorkstationsGroupId);
                if (unInitializedWorkstationsGroupContents != null && unInitializedWorkstationsGroupContents.Workstations.Count > 0)
                {
                    InitializeAEClientActionParams param = null;
                    SetInitializeAEClientActionParams(out param);
                    // Zero is the only integer literal C# converts to an enum without a cast.
                    Obvilix.Console.SDK.EDisplayOptions displayOptions = 0;
                    AddTaskOnAllWksInGroup(OwnerServer, _UnInitializedWorkstationsGroupId, param, displayOptions, false);
                }
            }

            OwnerServer.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GroupMembershipChanged, GroupMembershipChangedEventHandler);
        }

        /// <summary>
        /// Builds initialize parameters from both decrypted configured keys, the
        /// configure/uninstall timeout and a fresh Guid, so each call yields a distinct task id.
        /// </summary>
        private void SetInitializeAEClientActionParams(out InitializeAEClientActionParams param)
        {
            string strDecryptedEntWksLic = "";
            string strDecryptedEntSerLic = "";
            MsiHelper.DecryptString(m_aeServerConfiguration.AEEnterpriseLicenseKey, out strDecryptedEntWksLic);
            MsiHelper.DecryptString(m_aeServerConfiguration.AEServerLicenseKey, out strDecryptedEntSerLic);
            var timeoutInMS = m_aeServerConfiguration.ConfigureAEOrUninstallTimeOut.TotalMilliseconds;
            param = new InitializeAEClientActionParams(strDecryptedEntWksLic, strDecryptedEntSerLic, timeoutInMS);
            param.PolicyTaskGuid = Guid.NewGuid().ToString();
            param.TaskName = AEResourceManager.GetString("tag_task_InitializeAEClient");
        }

        /// <summary>
        /// Only joins are handled. Joins to the installed group get a license task, joins to the
        /// uninitialized group get an initialize task, and joins to any other group are ignored.
        /// Any exception is traced and that event is dropped.
        /// </summary>
        public void GroupMembershipChangedEventHandler(object sender, Obvilix.Console.SDK.Groups.GroupEventArgs args)
        {
            try
            {
                if (args.WorkstationsJoining.Count >= 1)
                {
                    if (args.AffectedGroup.CompareTo(m_InstalledgroupInfo.Id) == 0)
                    {
                        // Blocks the event-delivering thread for five seconds before the task is
                        // queued.
                        Thread.Sleep(5000);
                        EnqueueAutoLicenseTaskOnWks(args.WorkstationsJoining);
                    }
                    else if (args.AffectedGroup.CompareTo(_UnInitializedWorkstationsGroupId) == 0)
                    {
                        Thread.Sleep(5000);
                        InitializeAEClientActionParams param = null;
                        SetInitializeAEClientActionParams(out param);
                        Obvilix.Console.SDK.EDisplayOptions displayOptions = 0;
                        AddInitialzeTask(OwnerServer, args.WorkstationsJoining, param, displayOptions);
                    }
                }
            }
            catch (Exception e)
            {
                m_tracer.Trace("Exception is in GroupMembershipChangedEventHandler :" + e.Message);
            }
        }


        // List of license keys contains only the enterprise and the server license key
        private void EnqueueAutoLicenseTaskOnWks(List<WorkstationId> wksIdList)
        {
            // Keeps only workstations that still need a key. A workstation is skipped when its
            // reported key equals either decrypted configured key, ignoring case, or when its
            // uninstall status is 1600. The uninstall check runs only when a key value was
            // reported. Each remaining workstation gets the server key if its OS is a server type
            // and that key is valid, otherwise the enterprise key if valid. All selected
            // workstations share one SetLicense task.
            try
            {
                if (wksIdList.Count >= 1)
                {
                    TaskActionParams taskParams = null;
                    SetLicenseActionParams param = null;
                    // Used only for the per-workstation OS lookups below.
                    AEDBHandler aeDBHandler = new AEDBHandler(OwnerServer.CreateDataStoreAccessHelper());
                    var wksList = new List<WorkstationId>();
                    bool bIsValidServerLic = false;
                    bool bIsValidWksLic = false;
                    string strDecryptedEntWkslic = "";
                    string strDecryptedEntSerlic = "";
                    // Key validity is worked out once per call, not once per workstation; an empty
                    // configured key leaves its flag false.
                    if (!string.IsNullOrEmpty(m_aeServerConfiguration.AEServerLicenseKey))
                    {
                        MsiHelper.DecryptString(m_aeServerConfiguration.AEServerLicenseKey, out strDecryptedEntSerlic);
                        bIsValidServerLic = IsLicenseKeyValid(strDecryptedEntSerlic, "ASE");
                    }
                    if (!string.IsNullOrEmpty(m_aeServerConfiguration.AEEnterpriseLicenseKey))
                    {
                        MsiHelper.DecryptString(m_aeServerConfiguration.AEEnterpriseLicenseKey, out strDecryptedEntWkslic);
                        bIsValidWksLic = IsLicenseKeyValid(strDecryptedEntWkslic, AELoadinConstants.FarLabsId);
                    }
                    DataStoreAccessHelper dataStore = OwnerServer.CreateDataStoreAccessHelper();

                    // One status query covers the whole list, and the loop then indexes the result
                    // by workstation and status item.
                    var res = dataStore.GetStatusData(wksIdList);

                    foreach (var wksId in wksIdList)
                    {
                        var statItemEnt = res.Data[wksId][AELoadinConstants.m_sidAELicenseKey];
                        var statItemUninst = res.Data[wksId][AELoadinConstants.m_sidAEUnInstallEvent];
                        bool bValueExists = false;
                        if (statItemEnt != null && statItemEnt.Value != null && !(statItemEnt.Value is DBNull))
                        {
                            if (!String.IsNullOrEmpty(statItemEnt.ToString()))
                            {
                                string strEntLicenseKey = statItemEnt.ToString();
                                // A reported "ABC-123" against a configured "abc-123" counts as
                                // already licensed.
                                if (strEntLicenseKey.Equals(strDecryptedEntWkslic, StringComparison.CurrentCultureIgnoreCase) || strEntLicenseKey.Equals(strDecryptedEntSerlic, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    bValueExists = true;
                                }
                            }

                            if (statItemUninst != null && statItemUninst.Value != null && !(statItemUninst.Value is DBNull))
                            {
                                int value = -1;
                                // The value is parsed through its string form, so any numeric
                                // storage type works; a non-numeric value leaves the workstation
                                // included.
                                if (Int32.TryParse(Convert.ToString(statItemUninst.Value), out value))
                                {
                                    if (value == 1600)
                                    {
                                        bValueExists = true;
                                    }
                                }
                            }
                        }
                        if (!bValueExists)
                        {
                            if (IsWorkstationOSIsServer(wksId, aeDBHandler))
                            {
                                if (!string.IsNullOrEmpty(m_aeServerConfiguration.AEServerLicenseKey))
                                {
                                    if (bIsValidServerLic)
                                        wksList.Add(wksId);

                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(m_aeServerConfiguration.AEEnterpriseLicenseKey))
                                {
                                    if (bIsValidWksLic)
                                        wksList.Add(wksId);
                                }
                            }
                        }
                    }

                    // An empty selection queues nothing.
                    if (wksList.Count >= 1)
                    {
                        TaskWorkstations taskWks = OwnerServer.TaskProcessor.Factory.CreateTaskWorkstations(wksList);

                        // AutoLicenseAEClient returns false when both decrypted keys are empty,
                        // and no task is then created.
                        if (AutoLicenseAEClient(taskWks.WorkstationIds, ref param))
                        {
                            taskParams = param;
                            taskParams.TaskName = AEResourceManager.GetString("tag_task_SetLicense");
                            // No behaviour is passed, so this task uses the default behaviour,
                            // unlike SyncPolicy.
                            var task = OwnerServer.TaskProcessor.Factory.CreateTask(taskParams, taskWks, ETaskTense.Now);
                            if (task != null)
                            {
                                OwnerServer.TaskProcessor.EnqueueTask(task);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only traced. Members of the license group are offered again on the
                // next timer tick through EnqueueSetLicenseKeyTaskIfRequired.
                m_tracer.Trace("Exception is occured in EnqueueAutoLicenseTaskOnWks" + e.Message);
            }

        }

        // List of license keys contains only the enterprise and the server license key
        // AE clienet in workstation will only check for its type of license key
        private bool AutoLicenseAEClient(List<WorkstationId> selectedWorkstations, ref SetLicenseActionParams o_param)
        {
            // Returns true only when at least one decrypted key is non-empty. The parameters then
            // carry both keys, one of which may be empty, and use GeneralTaskTimeOut rather than
            // the configure/uninstall timeout.
            bool bRetVal = false;
            if ((!string.IsNullOrEmpty(m_aeServerConfiguration.AEServerLicenseKey)) || (!string.IsNullOrEmpty(m_aeServerConfiguration.AEEnterpriseLicenseKey)))
            {
                string strDecryptedEntWksLic = "";
                string strDecryptedEntSerLic = "";
                MsiHelper.DecryptString(m_aeServerConfiguration.AEEnterpriseLicenseKey, out strDecryptedEntWksLic);
                MsiHelper.DecryptString(m_aeServerConfiguration.AEServerLicenseKey, out strDecryptedEntSerLic);

                if ((!string.IsNullOrEmpty(strDecryptedEntWksLic)) || (!string.IsNullOrEmpty(strDecryptedEntSerLic)))
                {
                    var timeoutMS = m_aeServerConfiguration.GeneralTaskTimeOut.TotalMilliseconds;
                    o_param = new SetLicenseActionParams(AELoadinConstants.SetLicenseActionId, strDecryptedEntWksLic, strDecryptedEntSerLic, timeoutMS);
                    bRetVal = true;
                }

            }
            return bRetVal;
        }

        // if workstation Os info is not there in Database, default is Workstation Key
        // Work flow is AutoLicenseAEClient alse check for null string so not handle this scenario here
        private bool IsWorkstationOSIsServer(WorkstationId i_wksId, AEDBHandler i_wksInfoHelper)
        {
            // A null id returns false. Only the four listed server OS types count as server;
            // InvalidOSType and every other value count as workstation.
            bool bIsOsServer = false;
            if (i_wksId == null)
                return bIsOsServer;

            WksOsInfo wksInfo = i_wksInfoHelper.GetWorkstationOsInfo(i_wksId);

            if (wksInfo.OsType != OsType.InvalidOSType)
            {
                if (wksInfo.OsType == OsType.WinServer2012 || wksInfo.OsType == OsType.WinServer2003 || wksInfo.OsType == OsType.WinServer2008 || wksInfo.OsType == OsType.WinServer2008R2)
                {
                    bIsOsServer = true;
                }
            }

            return bIsOsServer;
        }

        public override void Initialize(ICoreConsoleMultiServer multiServerOwnerConsole)
        {
            // The multi-server console path only runs the base initialization.
            base.Initialize(multiServerOwnerConsole);
        }

        /// <summary>
        /// Console side, for the loadin of one server connection: policies and the central list
        /// are reached through that server's RDBService, and the configuration dialog is made
        /// once and shown again by the configure and manage-users actions.
        /// </summary>
        public override void Initialize(ICoreConsole ownerConsole)
        {
            base.Initialize(ownerConsole);
            // Must run before Actions is read, because the flag it sets decides which actions are
            // returned.
            CheckPlatformImplementsLockKbm(ownerConsole);
            _PolicyManager = new PolicyManager(ownerConsole, ProductInfo);
            try
            {
                // A null result keeps the existing dictionary. An exception is traced and the
                // dialog is still built with whatever the field already held.
                _PolicyNameToSettings = _PolicyManager.GetAllPolicySettings() ?? _PolicyNameToSettings;
            }
            catch (Exception e)
            {
                m_tracer.Error("AntiExecutableLoadin::Initialize cannot read the policies", e);
            }
            // A connected user name of "Unknown" is replaced by the local Windows user name.
            m_AEConfigDlg = new AEConfigUI(ownerConsole, ProductInfo, _PolicyNameToSettings, ConnectedUserName.Equals("Unknown") ? Environment.UserName : ConnectedUserName);
            m_AEConfigDlg.WmiHelper = m_WmiHelper;
            m_AEConfigDlg.TaskTimeOutPeriod = m_aeServerConfiguration.ConfigureAEOrUninstallTimeOut.TotalMilliseconds;
            // Raising DataRetrieved on the dialog runs antiExecutableCentralList_ListSaved.
            m_AEConfigDlg.DataRetrieved += antiExecutableCentralList_ListSaved;
        }

        /// <summary>
        /// Server side: the reporting database and the hidden groups the jobs use, RDBService for
        /// the consoles, the licence alerts, the group events and the periodic workstation sync.
        /// </summary>
        public override void Initialize(ICoreServer ownerServer)
        {
            // Order matters here: SaveRequiredConfigData stores the registry keys before
            // CreateAutoLicenseAECustomGroup decrypts them into the group filter. The groups are
            // also created before the subscription thread reads m_InstalledgroupInfo.
            base.Initialize(ownerServer);
            CheckPlatformImplementsLockKbm(ownerServer);
            RemoveExpiredLicKey();
            SaveRequiredConfigData(!AELoadinConstants.AssemblyVersion.Equals(m_aeServerConfiguration.ProductVersion));
            UnlockAllPolicies();
            try
            {
                // These steps share one try block. A failure in any of them skips the remaining
                // steps in the block, but the service host, alerts, event thread and timer still
                // start.
                InitReportingDatabase(ownerServer);
                InitializeCustomGroups();
                GroupId existenceCheckGroupId;
                // The existence check is done here because CreatePolicyExistenceCheckSubGroup does
                // not check for itself.
                if (!IsGroupExist(ownerServer.GroupsManager, AELoadinConstants.PolicyExistenceClauseGroupName, out existenceCheckGroupId))
                {
                    CreatePolicyExistenceCheckSubGroup(ownerServer.GroupsManager);
                }
                CreateAutoLicenseAECustomGroup();
                CreateInstalledLiceseSubGroup();
                // The connection string reaches MigrateEventDataThreadProc as its thread start
                // parameter; being a background thread, it does not keep the process alive.
                new Thread(MigrateEventDataThreadProc) { IsBackground = true }.Start(ownerServer.RDBConnectionString);
            }
            catch (Exception e)
            {
                m_tracer.Error("AntiExecutableLoadin::Initialize cannot prepare the reporting database", e);
            }

            try
            {
                _RDBService = new RDBService(ownerServer);
                // Passing an object to ServiceHost hosts that single instance for all calls.
                RDBServiceHost = new ServiceHost(_RDBService);
                Obvilix.Core.Extensions.ServiceFactory factory = new Obvilix.Core.Extensions.ServiceFactory(ownerServer, ProductInfo);
                System.ServiceModel.Channels.Binding binding = factory.BindingFactory.CreateBinding();
                RDBServiceHost.AddServiceEndpoint(typeof(IRDBServiceContract), binding, factory.MakeEndpointAddress(binding, AELoadinConstants.RDBServiceName));
                factory.ConfigureServiceHost(RDBServiceHost);
                // An open failure is traced, and alerts, group events and the timer still start
                // after it.
                RDBServiceHost.Open();
            }
            catch (Exception e)
            {
                m_tracer.Error("AntiExecutableLoadin::Initialize cannot open " + AELoadinConstants.RDBServiceName, e);
            }

            Dictionary<AlertModelId, AlertModelBase> alertModels = new Dictionary<AlertModelId, AlertModelBase>();
            // Registers one alert model, for license expiry, keyed by product id and the
            // license-expired status; the manager checks at the configured CheckTime.
            alertModels[new AlertModelId(AELoadinConstants.AEProductId, (int)AEAlertStatus.AEStatusLicenseExpired)] = new LicenseExpiryStatusAlerts(ownerServer, m_aeServerConfiguration);
            m_AlertModelManager = new AlertModelManager(alertModels, m_aeServerConfiguration.AlertsConfiguration.CheckTime);
            m_AlertModelManager.SubscribeForAlerts();
            CreateThreadToSubscribeGroupEvents();
            StartWksSyncThreadProc();
        }

        /// <summary>
        /// Builds the loadin's product info, status items, icon lists, actions and help path.
        /// </summary>
        private void InitializeLoadin()
        {
            m_AELoadinSettings = new AELoadinSettings();

            string loadinName = AEResourceManager.GetString("tag_ae_ProductName");
            string description = AEResourceManager.GetString("tag_ae_ProductDescription");
            // The path is joined by plain concatenation, so AEDataDir must end with a separator.
            string loadinIconResource = m_AELoadinSettings.AEDataDir + "Images\\Anti-ExecutableLogo.jpg";
            VersionNumber version = new VersionNumber(AELoadinConstants.AssemblyVersion);
            VersionNumber expiry = new VersionNumber(2, 0, 0, 0, 0);


            m_antiExecutableLoadinInfo = new ProductInfo(AELoadinConstants.AEProductId,
                    loadinName,
                    AELoadinConstants.ReleaseType,
                    DateTime.Now,
                    version,
                    expiry,
                    null,
                    AELoadinConstants.FarLabsId,
                    description,
                    loadinIconResource,
                    "Obvilix Anti-Executable Workstation");

            m_antiExecutableLoadinInfo.SetMotto(AEResourceManager.GetString("tag_ae_ProductMotto"));

            AddStatusItems();

            m_antiExecutableActionIcons = new List<IconInfo>();
            m_antiExecutableProductIcons = new List<IconInfo>();

            // add icons for this product in the Workstation Tree in Console UI main view
            string[] iconResourcesProdCol = { "AE_ProdIcon" };

            // Product icons and action icons go into separate lists, each entry tagged with its
            // resource name.
            foreach (string resource in iconResourcesProdCol)
            {
                IconInfo iconInfo = new IconInfo();
                iconInfo.tag = resource;
                iconInfo.icon = AEResourceManager.GetIcon(resource);
                m_antiExecutableProductIcons.Add(iconInfo);
            }

            // add icons for this product actions in the Workstation Tree in Console UI main view
            string[] iconResourcesActionCol = 
            {
                "ConfigWkstn",
                "AE_Uninstall",
                "AE_Install",  
                "AE_StealthMode",
                "KeyboardMouseLock",    
                "AE_On",
                "AE_Off",   
                "WhiteList",
                "AE_MaintenanceMode",
                "AE_TEM",
                "AE_ProdIcon",
                "Policy"
            };

            foreach (string resource in iconResourcesActionCol)
            {
                IconInfo iconInfo = new IconInfo();
                iconInfo.tag = resource;
                iconInfo.icon = AEResourceManager.GetIcon(resource);

                m_antiExecutableActionIcons.Add(iconInfo);
            }

            AddActionsAndPrivilege();

            // Ends with a backslash so the language folder can be appended; with "en" the help
            // file resolves to the assembly folder's "en" subfolder.
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";

            // add help context file relative to the loadin directory
            m_helpFilepath = directory + AEResourceManager.TwoLetterLanguageName + "\\Obvilix_Anti-Executable_Enterprise.chm";
            m_helpContexts = new HelpContexts();
            m_helpContexts.ContextMap[ConsoleNode.Workstation] = m_helpFilepath;
        }

        private void CheckPlatformImplementsLockKbm(ICoreBase platform)
        {
            // Cleared first, so the flag ends true only if the capability is found on this call.
            m_platformImplementsLockKbmImmediate = false;

            // Reflection lets this run against a platform object with no ObvilixCoreCapabilities
            // property; GetMethods lists only public methods, and the flag then stays false.
            MethodInfo[] methods = platform.GetType().GetMethods();

            // Return the first method with the specified name, or null if none is found.
            MethodInfo getMethod = methods.FirstOrDefault(m => m.Name == "get_ObvilixCoreCapabilities");
            if (getMethod != null)
            {
                // Call 'platform.get_ObvilixCoreCapabilities()'
                object result = getMethod.Invoke(platform, null);

                // reflection hazard is here, have to use the type name
                if (result.GetType().Name == "Capability[]" && result is Array)
                {
                        // it is safe to cast a result to an Array
                        Array resultAsArray = (Array) result;
                        foreach (var capability in resultAsArray)
                        {
                            // Each element's Name and Value are read through reflection. Only a
                            // string name equal to the capability text, paired with a boolean
                            // true, sets the flag and ends the loop.
                            PropertyInfo nameProperty = capability.GetType().GetProperty("Name");
                            object name = nameProperty.GetValue(capability, null);

                            PropertyInfo valueProperty = capability.GetType().GetProperty("Value");
                            object value = valueProperty.GetValue(capability, null);

                            // minimize trust on 'platform' implementation
                            if ((name is string) && ((string)name == "IMPLEMENTS_LOCK_KEYBOARD_AND_MOUSE") && (value is bool) && ((bool)value==true))
                            {
                                m_platformImplementsLockKbmImmediate = true;
                                break;
                            }
                        }
                 }
            }
        }

#region IActionHandler Members

        public override ICollection<ActionInfo> Actions
        {
            get
            {
                // RemoveAll runs on every read while the flag is set; later reads find nothing
                // more to remove. The live list is returned, so callers see the removals.
                if (m_platformImplementsLockKbmImmediate)
                {
                    m_antiExecutableActions.RemoveAll(actinfo => actinfo.ActionId == AELoadinConstants.DisableKeyboardMouseActionId || actinfo.ActionId == AELoadinConstants.EnableKeyboardMouseActionId);
                }

                return m_antiExecutableActions;
            }
        }

        #endregion
    }
}
