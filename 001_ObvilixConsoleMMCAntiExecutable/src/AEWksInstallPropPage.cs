/*
 * Provides a property page that stores encrypted enterprise and server license keys in the server
 * configuration, then retargets the license group in the workstation tree and queues a set-license
 * task for its members. OnApply and OnOK share one sequence: SaveLicenseKey runs first, and only
 * when it stores at least one key do the filter rewrite and the task enqueue follow. The enqueue
 * step reads the keys back from m_AEConfigData, so it depends on SaveLicenseKey having written
 * them there. The page and its embedded control share the same configuration object, and the
 * control supplies the plain-text keys.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;
    using Obvilix.Console.SDK;
    using Obvilix.Console.MMC.AntiExecutable.PropertyPages;
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Console.SDK.Groups;
    using Obvilix.Console.Common;

    public class AEWksInstallPropPage : CoreServerPropertyPage
    {
        /// <summary>
        /// Control hosted by the page; its EntLicenseKey and ServerLicenseKey are the plain-text
        /// keys read on save and in the filter rules.
        /// </summary>
        AEWksInstallPropPageControl m_CreateInstallControl;
        ICoreConsole m_OwnerConsole;
        /// <summary>
        /// Server configuration shared with the control; license keys are stored in it encrypted,
        /// and every later step decrypts them again from here.
        /// </summary>
        AEServerConfiguration m_AEConfigData =  null;
        bool   m_bIsLicenseApplied = false;

        public AEWksInstallPropPage(ICoreConsole i_ownerConsole, string i_strVersion, AEServerConfiguration i_configData,
                                    List<Privilege> viewPrivs, List<Privilege> editPrivs)
            : base(i_configData)
        {
            // The base class's ConfigurationData is cast to the concrete type so the page reads
            // and writes the license key fields directly.
            m_AEConfigData = (AEServerConfiguration)base.ConfigurationData;
            Title = AEResourceManager.GetString("tag_wipp_CreateInstallPropPageTitle");
            m_CreateInstallControl = new AEWksInstallPropPageControl(i_ownerConsole, this, i_strVersion, m_AEConfigData);
            Control = m_CreateInstallControl;
            m_OwnerConsole = i_ownerConsole;

            m_requiredEditPrivileges = editPrivs;
            m_requiredViewPrivileges = viewPrivs;
        }

        protected override bool OnApply()
        {
            if (SaveLicenseKey()) /* Save the license key. */
            {
                // Runs only after a successful save, so the filter and task always reflect the
                // keys just stored.
                UpdateLicenseGroupFilter(); /* Change filter of Auto License group. */
                EnqueueSetLicenseTakRequired(); /* Enqueue set-license task if required. */
            }
            return true;
        }

        /// <summary>
        /// Replaces the whole filter of the license group with a new one built from two rules,
        /// discarding whatever rules it had before; it returns quietly when the group is not found.
        /// </summary>
        void UpdateLicenseGroupFilter()
        {
            IWorkstationGroupsManager groupMgr = m_OwnerConsole.GroupsManager;
            GroupId groupId;
            /*Check if "Auto License" group exist? */
            if (!IsGroupExist(groupMgr, AELoadinConstants.AELicenseGroupName, out groupId))
                return;

            GroupInfo oGroupInfo = groupMgr.GetGroupInfo(groupId);
            oGroupInfo.Filter = groupMgr.Factory.CreateFilter();

            Rule oRule1 = groupMgr.Factory.CreateRule();
            Rule oRule2 = groupMgr.Factory.CreateRule();

            // Minimum client version required by both rules' version clauses.
            VersionNumber AELicensingSupportVersion = new VersionNumber("3.60.2122.426");

            // The first rule matches clients at or above the minimum version whose reported key
            // contains neither of the keys currently entered in the control.
            oRule1.Add(groupMgr.Factory.CreateVersionClause(AELoadinConstants.m_sidAEVersion, EClauseOperations.NotOlderThan, AELicensingSupportVersion));
            oRule1.Add(groupMgr.Factory.CreateStringClause(AELoadinConstants.m_sidAELicenseKey, EClauseOperations.NotContains, m_CreateInstallControl.EntLicenseKey, EStringCompareOptions.IgnoreCase));
            oRule1.Add(groupMgr.Factory.CreateStringClause(AELoadinConstants.m_sidAELicenseKey, EClauseOperations.NotContains, m_CreateInstallControl.ServerLicenseKey, EStringCompareOptions.IgnoreCase));
            oGroupInfo.Filter.AddRule(oRule1);

            // The second rule matches clients at or above the minimum version whose reported key
            // is not equal to the empty string.
            oRule2.Add(groupMgr.Factory.CreateVersionClause(AELoadinConstants.m_sidAEVersion, EClauseOperations.NotOlderThan, AELicensingSupportVersion));
            oRule2.Add(groupMgr.Factory.CreateStringClause(AELoadinConstants.m_sidAELicenseKey, EClauseOperations.NotEquals, string.Empty, EStringCompareOptions.IgnoreCase));
            oGroupInfo.Filter.AddRule(oRule2);

            // The group is locked around the write so the new filter is stored under a valid lock
            // id and released afterwards.
            LockId oLockId1 = groupMgr.Lock(oGroupInfo.Id);
            groupMgr.SetGroupInfo(oLockId1, oGroupInfo.Id, oGroupInfo);
            groupMgr.Unlock(oLockId1, oGroupInfo.Id);
        }

        /// <summary>
        /// Returns true only when a key was encrypted and saved; with no modification flag, or with
        /// both keys empty or failing to encrypt, nothing is written and the callers skip the group
        /// and task steps.
        /// </summary>
        bool SaveLicenseKey()
        {
            if (!LicenseKeyModified)
                return false;

            bool bLicenseApplied = false;
            string encryptedEntText = "";
            string encryptedSvrText = "";
            // Each key is handled on its own, so one empty key still lets the other be saved; an
            // empty key leaves its stored value unchanged.
            if (!string.IsNullOrEmpty(m_CreateInstallControl.EntLicenseKey) && 
                MsiHelper.EncryptString(m_CreateInstallControl.EntLicenseKey, out encryptedEntText)) /* Encrypt license key before saving. */
            {
                m_AEConfigData.AEEnterpriseLicenseKey = encryptedEntText;
                bLicenseApplied = true;
            }
            if (!string.IsNullOrEmpty(m_CreateInstallControl.ServerLicenseKey) &&
                MsiHelper.EncryptString(m_CreateInstallControl.ServerLicenseKey, out encryptedSvrText)) /* Encrypt license key before saving. */
            {
                m_AEConfigData.AEServerLicenseKey = encryptedSvrText;
                bLicenseApplied = true;
            }
            if (bLicenseApplied)
            {
                //Save configuration data by locking and releasing server configuration
                LockId oLockId1 = m_OwnerConsole.Lock(m_AEConfigData);
                m_OwnerConsole.SaveConfiguration(oLockId1, m_AEConfigData);
                m_OwnerConsole.Unlock(oLockId1, m_AEConfigData);
            }
            return bLicenseApplied;
        }
        /// <summary>
        /// Looks only at direct children of the loadin group and compares names with a
        /// case-sensitive Equals; the first match wins, and groupId stays null when no name
        /// matches.
        /// </summary>
        public bool IsGroupExist(IWorkstationGroupsManager groupManager, string groupName, out GroupId groupId)
        {
            groupId = null;
            bool bGroupExists = false;
            
            List<GroupId> allGroups = groupManager.GetGroupChildren(AELoadinConstants.AELoadinGroupId);
            foreach (GroupId loopGrpID in allGroups)
            {
                GroupInfo loopGroup = groupManager.GetGroupInfo(loopGrpID);
                if (loopGroup.Name.Equals(groupName))
                {
                    groupId = loopGrpID;
                    bGroupExists = true;
                    break;
                }
            }
            return bGroupExists;
        }
        protected override void OnCancel()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }
        /// <summary>
        /// Saves only when the page has pending changes; either way it returns true so the page can
        /// close.
        /// </summary>
        protected override bool OnOK()
        {
            if (ApplyEnabled) 
            {
                if (SaveLicenseKey())
                {
                    UpdateLicenseGroupFilter(); /* Change filter of Auto License group. */
                    EnqueueSetLicenseTakRequired(); /* Enqueue set-license task if required. */
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Queues a task only when the license group exists, its contents are returned, and it
        /// holds at least one workstation.
        /// </summary>
        void EnqueueSetLicenseTakRequired()
        {
            IWorkstationGroupsManager groupMgr = m_OwnerConsole.GroupsManager;

            GroupId oAELicenseGroupId;
            if (!IsGroupExist(groupMgr, AELoadinConstants.AELicenseGroupName, out oAELicenseGroupId))
                return;

            GroupContents licenseGroupContents = groupMgr.GetGroupContents(oAELicenseGroupId);
            if (licenseGroupContents != null)
            {
                if(licenseGroupContents.Workstations.Count > 0)
                    EnqueueAutoLicenseTaskOnWks(licenseGroupContents.Workstations);
           }
        }
        /// <summary>
        /// Any exception thrown while reading status data, building or queuing the task is caught
        /// and discarded, so OnApply and OnOK still return true.
        /// </summary>
        void EnqueueAutoLicenseTaskOnWks(List<WorkstationId> wksIdList)
        {
            try
            {
                if (wksIdList.Count >= 1)
                {
                    TaskActionParams pBaseParams = null;
                    SetLicenseActionParams pParams = null;
                    AEDBHandler dbHndlr = new AEDBHandler(m_OwnerConsole.CreateDataStoreAccessHelper());

                    List<WorkstationId> stepOneWks = new List<WorkstationId>();
                    string encEntText = "";
                    string encSvrtext = "";

                    // Both stored keys are decrypted so each workstation's reported key can be
                    // compared against the plain text.
                    if (!string.IsNullOrEmpty(m_AEConfigData.AEServerLicenseKey))
                    {
                        MsiHelper.DecryptString(m_AEConfigData.AEServerLicenseKey, out encSvrtext);
                    }
                            
                    if (!string.IsNullOrEmpty(m_AEConfigData.AEEnterpriseLicenseKey))
                    {
                        MsiHelper.DecryptString(m_AEConfigData.AEEnterpriseLicenseKey, out encEntText);
                    }
        
                    
                    // Status data for all workstations is fetched in one call and then indexed per
                    // workstation and per status id.
                    var statusData = m_OwnerConsole.CreateDataStoreAccessHelper();
                    var result = statusData.GetStatusData(wksIdList);
                    foreach (WorkstationId oWksId in wksIdList)
                    {
                        bool bISLogonError = false;
                        // A workstation is skipped when its reported key already equals either
                        // decrypted key, ignoring case, or when its uninstall status parses to
                        // 1600; the uninstall check runs only when a license key status value is
                        // present.
                        StatusItem statusItemUnInstall = result.Data[oWksId][AELoadinConstants.m_sidAEUnInstallEvent];
                        StatusItem statusItemClntLicenseKey = result.Data[oWksId][AELoadinConstants.m_sidAELicenseKey];
                        if (statusItemClntLicenseKey != null
                            && statusItemClntLicenseKey.Value != null
                            && !(statusItemClntLicenseKey.Value is DBNull))
                        {
                            if (!string.IsNullOrEmpty(statusItemClntLicenseKey.ToString()))
                            {
                                string statusItemLic = statusItemClntLicenseKey.ToString();
                                if (statusItemLic.Equals(encEntText, StringComparison.CurrentCultureIgnoreCase) || statusItemLic.Equals(encSvrtext, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    bISLogonError = true;
                                }

                            }
                            if (statusItemUnInstall != null
                                && statusItemUnInstall.Value != null
                                && !(statusItemUnInstall.Value is DBNull))
                            {
                                int nErrCode = -1;
                                if (int.TryParse(statusItemUnInstall.Value.ToString(), out nErrCode))
                                {
                                    if (nErrCode == 1600)
                                    {
                                        bISLogonError = true;
                                    }
                                }
                            }
                        }
                        if (!bISLogonError)
                        {
                            
                            // Server workstations need a server key and others need an enterprise
                            // key; for example, a server workstation is left out when only the
                            // enterprise key is configured.
                            if (IsWorkstationOSIsServer(oWksId, dbHndlr))
                            {
                                if (!string.IsNullOrEmpty(m_AEConfigData.AEServerLicenseKey))
                                    stepOneWks.Add(oWksId);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(m_AEConfigData.AEEnterpriseLicenseKey))
                                    stepOneWks.Add(oWksId);
                            }
                        }
                    }
                    // One task covers all remaining workstations; it is created only when
                    // parameters could be built, and it is enqueued only when task creation
                    // returns an object.
                    if (stepOneWks.Count >= 1)
                    {
                        TaskWorkstations oStepTwoTskWrkstns = m_OwnerConsole.TaskProcessor.Factory.CreateTaskWorkstations(stepOneWks);
                        // pParams stays null unless this returns true, so the task is built only
                        // from valid parameters.
                        if (AutoLicenseAEClient(oStepTwoTskWrkstns.WorkstationIds, ref pParams))
                        {
                            pBaseParams = pParams;
                            pBaseParams.TaskName = AEResourceManager.GetString("tag_task_SetLicense");
                            Task taskSetLicense = m_OwnerConsole.TaskProcessor.Factory.CreateTask(pBaseParams, oStepTwoTskWrkstns, ETaskTense.Future);
                            if (taskSetLicense != null)
                            {
                                m_OwnerConsole.TaskProcessor.EnqueueTask(taskSetLicense);
                            }
                        }
                    }
                }
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Decrypts both stored keys and builds parameters only when at least one decrypted value
        /// is non-empty; otherwise o_param is left as passed and false is returned.
        /// </summary>
        bool AutoLicenseAEClient(List<WorkstationId> selectedWorkstations, ref SetLicenseActionParams o_param)
        {
            bool retVal = false;

            if (!string.IsNullOrEmpty(m_AEConfigData.AEServerLicenseKey)
             || !string.IsNullOrEmpty(m_AEConfigData.AEEnterpriseLicenseKey))
            {
                string encryptedEntText = "";
                string encryptedSvrtext = "";

                    
                MsiHelper.DecryptString(m_AEConfigData.AEEnterpriseLicenseKey, out encryptedEntText);
                MsiHelper.DecryptString(m_AEConfigData.AEServerLicenseKey, out encryptedSvrtext);
                if ((!string.IsNullOrEmpty(encryptedEntText)) || (!string.IsNullOrEmpty(encryptedSvrtext)))
                {

                    // The general task timeout is passed in milliseconds, so a five-minute timeout
                    // becomes 300000.
                    double timeoutInterval = m_AEConfigData.GeneralTaskTimeOut.TotalMilliseconds;
                    o_param = new SetLicenseActionParams(AELoadinConstants.SetLicenseActionId, encryptedEntText, encryptedSvrtext, timeoutInterval);
                    retVal = true;
                }
            }

            return retVal;
        }

         /// <summary>
         /// Returns true only for the four server OS types listed; a null id, an invalid OS type or
         /// any other type yields false.
         /// </summary>
         bool IsWorkstationOSIsServer(WorkstationId i_wksId, AEDBHandler i_wksInfoHelper)
        {
            bool retVal = false;

            if (i_wksId == null)
            {
                return retVal;
            }
            WksOsInfo wksOsInfo = i_wksInfoHelper.GetWorkstationOsInfo(i_wksId);

            if(wksOsInfo.OsType != OsType.InvalidOSType)
            {
                if(wksOsInfo.OsType == OsType.WinServer2012 || wksOsInfo.OsType == OsType.WinServer2003 
                     || wksOsInfo.OsType == OsType.WinServer2008 || wksOsInfo.OsType == OsType.WinServer2008R2)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        protected override bool QueryCancel()
        {
            return true;
        }
        /// <summary>
        /// SaveLicenseKey does nothing unless this flag is true; nothing in this page sets it.
        /// </summary>
        public bool LicenseKeyModified
        {
            get { return m_bIsLicenseApplied; }
            set { m_bIsLicenseApplied = value; }
        }

        public ICoreConsole Console
        {
            get
            {
                return m_OwnerConsole;
            }
        }

        /// <summary>
        /// Reloads the control's data when the shared configuration changes, guarded against calls
        /// made before the control exists.
        /// </summary>
        protected override void ConfigChanged()
        {
            if (m_CreateInstallControl != null)
            {
                m_CreateInstallControl.RefreshData(true);
            }
        }

        /// <summary>
        /// Maps onto the page's Dirty state, which OnOK uses to decide whether to save.
        /// </summary>
        public bool ApplyEnabled
        {
            set
            {
                Dirty = value;
            }
            get
            {
                return Dirty;
            }

        }

    }
}
