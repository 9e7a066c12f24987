/*
 * Builds, in one method, the anti-executable loadin's privilege catalogue, its four default role
 * groups, and the ActionInfo descriptors for its console actions, and stores them in fields of the
 * partial AntiExecutableLoadin class. AddActionsAndPrivilege works in a fixed order. It first
 * creates every Privilege, then copies them into the Guest, User, PowerUser and Administrator
 * groups, then builds each ActionInfo with the Privilege (or list of privileges) that guards it.
 * Most actions go into m_antiExecutableActions, while the export report, central list and policy
 * actions are kept in their own fields. The same Privilege objects are shared by reference between
 * m_definedAEPrivileges, the groups and the actions, and each call replaces all three lists with
 * new ones.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.ManagementConsole;

using Obvilix.Console.SDK;



namespace Obvilix.Console.MMC.AntiExecutable
{
	public partial class AntiExecutableLoadin : Loadin, IActionHandler
	{
        /// <summary>
        /// Creates new objects for m_antiExecutableActions, m_definedAEPrivileges and
        /// m_defaultPrivilegeGroups and reassigns each single-action field, so anything still
        /// holding the old lists keeps the objects from the previous call. The steps must stay in
        /// this order: every privilege has to exist before the groups copy it and before an
        /// ActionInfo receives it. All user-visible text comes from AEResourceManager by resource
        /// key. The key strings given to Privilege and the string argument before each action's
        /// privilege (such as "AE_On") are passed through exactly as written.
        /// </summary>
        private void AddActionsAndPrivilege()
        {
            // A fresh list on every call, so calling the method twice gives one set of actions
            // rather than two copies of each.
            m_antiExecutableActions = new List<ActionInfo>();
            // Starts as ContextMenu and is shared by every action below until it is switched to
            // ActionsPane for install, uninstall and license, and then to SelectedView for the
            // report actions at the end.
            ActionMenu actionMenu = ActionMenu.ContextMenu;
            // This four-node list (Computer, Workstation, Tag, Report) is handed to most actions
            // below. The export report, SyncWksPolicy and InitializeAEClient each pass a new empty
            // list instead.
            List<ConsoleNode> executionContexts = new List<ConsoleNode>();
            // The default-constructed value is passed to every action built with this variable
            // until it is set to ReportAttributes.None just before the report actions.
            ReportAttributes reportAttributes = new ReportAttributes();
            executionContexts.Add(ConsoleNode.Computer);
            executionContexts.Add(ConsoleNode.Workstation);
            executionContexts.Add(ConsoleNode.Tag);
            executionContexts.Add(ConsoleNode.Report);

            // Privilege strings
            m_definedAEPrivileges = new List<Privilege>();
            // Each Privilege is built from the product id, a key string, and two localized texts
            // looked up in AEResourceManager. Although these names start with m_, they are locals
            // of this method. Only m_privCanEditProperties, assigned further down without a
            // declaration, lives outside it.
            Privilege m_privCanReportHandling = new Privilege(AELoadinConstants.AEProductId,
                                                              "canReportHandling",
                                                              AEResourceManager.GetString("tag_Priv_desc_AEReport"),
                                                              AEResourceManager.GetString("tag_Priv_comment_AEReport"));

            // The enable and disable protection privileges are separate objects, so a role can be
            // allowed to switch protection on without being allowed to switch it off.
            Privilege m_privCanEnableProtection = new Privilege(AELoadinConstants.AEProductId,
                                                              "canEnableProtection",
                                                              AEResourceManager.GetString("tag_Priv_desc_EnableProtection"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_EnableProtection"));
            Privilege m_privCanDisableProtection = new Privilege(AELoadinConstants.AEProductId,
                                                              "canDisableProtection",
                                                              AEResourceManager.GetString("tag_Priv_desc_DisableProtection"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_DisableProtection"));
            // Guards the maintenance action only. There is no matching disable-maintenance
            // privilege or action in this method.
            Privilege m_privCanEnableMaintenance = new Privilege(AELoadinConstants.AEProductId,
                                                              "canEnableMaintenance",
                                                              AEResourceManager.GetString("tag_Priv_desc_EnableMaintenance"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_EnableMaintenance"));
            // The keyboard and mouse privileges pair with the two KeyboardMouse actions below, one
            // privilege per direction.
            Privilege m_privCanEnableKeyboardMouse = new Privilege(AELoadinConstants.AEProductId,
                                                              "canEnableKeyboardMouse",
                                                              AEResourceManager.GetString("tag_Priv_desc_EnableKeyboardMouse"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_EnableKeyboardMouse"));
            Privilege m_privCanDisableKeyboardMouse = new Privilege(AELoadinConstants.AEProductId,
                                                              "canDisableKeyboardMouse",
                                                              AEResourceManager.GetString("tag_Priv_desc_DisableKeyboardMouse"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_DisableKeyboardMouse"));
            // Its texts use the same tag_wlv_ManageAEUsers resource keys that label the
            // ManageAEUsers action, so editing those resources changes both the privilege and the
            // menu entry.
            Privilege m_privCanConfigureAEUsers = new Privilege(AELoadinConstants.AEProductId,
                                                              "canManageAEUsers",
                                                              AEResourceManager.GetString("tag_wlv_ManageAEUsers"),
                                                              AEResourceManager.GetString("tag_wlv_ManageAEUsersDescription"));
            // One privilege guards both the set-config and the get-config actions defined later.
            Privilege m_privCanSetAEConfig = new Privilege(AELoadinConstants.AEProductId,
                                                              "canSetAEConfig",
                                                              AEResourceManager.GetString("tag_Priv_desc_SetAEConfig"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_SetAEConfig"));
            // Install and uninstall are held only by the Administrator group. PowerUser never
            // receives them.
            Privilege m_privCanUninstallAntiExecutable = new Privilege(AELoadinConstants.AEProductId,
                                                              "canUninstallAntiExecutable",
                                                              AEResourceManager.GetString("tag_Priv_desc_UninstallAntiExecutable"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_UninstallAntiExecutable"));
            Privilege m_privCanInstallAntiExecutable = new Privilege(AELoadinConstants.AEProductId,
                                                              "canInstallAntiExecutable",
                                                              AEResourceManager.GetString("tag_Priv_desc_InstallAntiExecutable"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_InstallAntiExecutable"));
            // One enable privilege guards all six enable-TEM actions below (5, 15, 30, 45, 60 and
            // custom). Disabling TEM is guarded separately by the next privilege.
            Privilege m_privCanEnableTEM = new Privilege(AELoadinConstants.AEProductId,
                                                              "canEnableTEM",
                                                              AEResourceManager.GetString("tag_Priv_desc_EnableTEM"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_EnableTEM"));
            Privilege m_privCanDisableTEM = new Privilege(AELoadinConstants.AEProductId,
                                                              "canDisableTEM",
                                                              AEResourceManager.GetString("tag_Priv_desc_DisableTEM"),
                                                              AEResourceManager.GetString("tag_Priv_Comment_DisableTEM"));
            // Each privilege from here down to m_privCanInitializeWhitelistScan is left out of
            // m_definedAEPrivileges. They are granted only through the PowerUser and Administrator
            // groups and are required by their matching report or scan actions.
            Privilege m_privCanTEMReport = new Privilege(AELoadinConstants.AEProductId,
                                                              "canTEMReportHandling",
                                                              AEResourceManager.GetString("tag_Priv_desc_AETEMReport"),
                                                              AEResourceManager.GetString("tag_Priv_comment_AETEMReport"));
            Privilege m_privCanLCLReport = new Privilege(AELoadinConstants.AEProductId,
                                                             "canLCLReportHandling",
                                                             AEResourceManager.GetString("tag_wlv_LocalControlListReport"),
                                                             AEResourceManager.GetString("tag_Priv_comment_LCLReport"));
            // The file and publisher report privileges use different key strings and resource
            // texts, so they can be granted independently, although every default group that has
            // one also has the other.
            Privilege m_privCanCCLFileReport = new Privilege(AELoadinConstants.AEProductId,
                                                             "canAddToCCLFileReportHandling",
                                                             AEResourceManager.GetString("tag_wlv_CentralControlListFileReport"),
                                                             AEResourceManager.GetString("tag_Priv_comment_AddToCCLFileReport"));
            Privilege m_privCanCCLPubReport = new Privilege(AELoadinConstants.AEProductId,
                                                             "canAddToCCLPubReportHandling",
                                                             AEResourceManager.GetString("tag_wlv_CentralControlListPublisherReport"),
                                                             AEResourceManager.GetString("tag_Priv_comment_AddToCCLPublisherReport"));
            Privilege m_privCanMVPReport = new Privilege(AELoadinConstants.AEProductId,
                                                              "canMVPReportHandling",
                                                              AEResourceManager.GetString("tag_Priv_desc_AEMVPReport"),
                                                              AEResourceManager.GetString("tag_Priv_comment_AEMVPReport"));
            Privilege m_privCanMVMReport = new Privilege(AELoadinConstants.AEProductId,
                                                              "canMVMReportHandling",
                                                              AEResourceManager.GetString("tag_Priv_desc_AEMVMReport"),
                                                              AEResourceManager.GetString("tag_Priv_comment_AEMVMReport"));
            // Shares the tag_InitiateLCL display and description keys with the InitiateLCL action
            // below.
            Privilege m_privCanInitializeWhitelistScan = new Privilege(AELoadinConstants.AEProductId,
                                                              "canInitializeWhitelistScan",
                                                              AEResourceManager.GetString("tag_InitiateLCL"),
                                                              AEResourceManager.GetString("tag_InitiateLCL_Description"));
            // Guards the central-list action and the AntiExecutableNewPolicy action. The key
            // string here has no "can" prefix, unlike the privileges above.
            Privilege m_privCanConfigureAE = new Privilege(AELoadinConstants.AEProductId,
                                                            "ConfigureAE",
                                                            AEResourceManager.GetString("tag_Priv_comment_ConfigureAE"),
                                                            AEResourceManager.GetString("tag_wlv_configureAEDescription"));

            // View and Edit policy share the tag_PolicyDetailsDescription text and differ by key
            // and display name. PowerUser is given View. Administrator is given Edit and has View
            // removed, which matches the two policy control center actions built later.
            Privilege m_privCanViewPolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "ViewPolicyDetails",
                                                            AEResourceManager.GetString("tag_wlv_ViewPolicyDetailsDisplayName"),
                                                            AEResourceManager.GetString("tag_PolicyDetailsDescription"));
            Privilege m_privCanEditPolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "EditPolicyDetails",
                                                            AEResourceManager.GetString("tag_wlv_EditPolicyDetailsDisplayName"),
                                                            AEResourceManager.GetString("tag_PolicyDetailsDescription"));
            // The New, Copy, Rename and Delete privileges are granted to PowerUser and
            // Administrator. The actions of the same names below, however, are given the whole
            // m_definedAEPrivileges list rather than these single privileges.
            Privilege m_privCanNewPolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "NewPolicy",
                                                            AEResourceManager.GetString("tag_wlv_NewPolicyDisplayName"),
                                                            AEResourceManager.GetString("tag_NewPolicyDescription"));
            Privilege m_privCanCopyPolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "CopyPolicy",
                                                            AEResourceManager.GetString("tag_wlv_CopyPolicyDisplayName"),
                                                            AEResourceManager.GetString("tag_CopyPolicyDescription"));
            Privilege m_privCanRenamePolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "RenamePolicy",
                                                            AEResourceManager.GetString("tag_wlv_RenamePolicyDisplayName"),
                                                            AEResourceManager.GetString("tag_RenamePolicyDescription")); 
            Privilege m_privCanDeletePolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "DeletePolicy",
                                                            AEResourceManager.GetString("tag_wlv_DeletePolicyDisplayName"),
                                                            AEResourceManager.GetString("tag_DeletePolicyDescription")); 
            Privilege m_privCanImportPolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "ImportPolicy",
                                                            AEResourceManager.GetString("tag_wlv_ImportPolicyPrivilegeDisplayName"),
                                                            AEResourceManager.GetString("tag_ImportPolicyDescription"));
            // Has the same display and description resources as ImportPolicy, so the two look
            // identical to a user and differ only in the key string. Only ImportPolicy goes into
            // m_definedAEPrivileges. PowerUser gets this one, and Administrator gets ImportPolicy.
            Privilege m_privCanImportPolicyForPowerUser = new Privilege(AELoadinConstants.AEProductId,
                                                            "ImportPolicyForPowerUser",
                                                            AEResourceManager.GetString("tag_wlv_ImportPolicyPrivilegeDisplayName"),
                                                            AEResourceManager.GetString("tag_ImportPolicyDescription"));
            Privilege m_privCanExportPolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "ExportPolicy",
                                                            AEResourceManager.GetString("tag_wlv_ExportPolicyPrivilegeDisplayName"),
                                                            AEResourceManager.GetString("tag_ExportPolicyDescription"));
            // Reassign policy guards three actions below: ReassignPolicy, SyncWksPolicy and
            // InitializeAEClient.
            Privilege m_privCanReassignPolicy = new Privilege(AELoadinConstants.AEProductId,
                                                            "ReassignPolicy",
                                                            AEResourceManager.GetString("tag_wlv_ReassignPolicyDisplayName"),
                                                            AEResourceManager.GetString("tag_ReassignPolicyDescription")); 
            

            // Assigned to a field, not a local, with key canSetLicense. It is added to
            // m_definedAEPrivileges and the Administrator group and guards the SetLicense action
            // near the end.
            m_privCanEditProperties = new Privilege(AELoadinConstants.AEProductId, "canSetLicense",
                AEResourceManager.GetString("tag_Priv_desc_SetLicense"), AEResourceManager.GetString("tag_Priv_Comment_SetLicense"));

            // Add to  AE Privilege list
            m_definedAEPrivileges.Add(m_privCanViewPolicy);
            // After these adds the list holds 22 privileges in this order. The nine created above
            // but not added are EditPolicy, ImportPolicyForPowerUser, the six report privileges
            // from TEM to MVM, and InitializeWhitelistScan.
            m_definedAEPrivileges.Add(m_privCanNewPolicy);
            m_definedAEPrivileges.Add(m_privCanCopyPolicy);
            m_definedAEPrivileges.Add(m_privCanRenamePolicy);
            m_definedAEPrivileges.Add(m_privCanDeletePolicy);
            m_definedAEPrivileges.Add(m_privCanImportPolicy);
            m_definedAEPrivileges.Add(m_privCanExportPolicy);
            m_definedAEPrivileges.Add(m_privCanReassignPolicy);
            m_definedAEPrivileges.Add(m_privCanReportHandling);
			// Protection, maintenance, keyboard and mouse, users, config, install and TEM
			// privileges follow the policy group and report handling in the list.
			m_definedAEPrivileges.Add(m_privCanEnableProtection);
			m_definedAEPrivileges.Add(m_privCanDisableProtection);
            m_definedAEPrivileges.Add(m_privCanEnableMaintenance);
            m_definedAEPrivileges.Add(m_privCanEnableKeyboardMouse);
            m_definedAEPrivileges.Add(m_privCanDisableKeyboardMouse);
            m_definedAEPrivileges.Add(m_privCanConfigureAEUsers);
            m_definedAEPrivileges.Add(m_privCanSetAEConfig);
            m_definedAEPrivileges.Add(m_privCanUninstallAntiExecutable);
            m_definedAEPrivileges.Add(m_privCanInstallAntiExecutable);
            m_definedAEPrivileges.Add(m_privCanEnableTEM);
            m_definedAEPrivileges.Add(m_privCanDisableTEM);
            m_definedAEPrivileges.Add(m_privCanConfigureAE);
            // The finished list is also passed as a whole to the export report and to the New,
            // Copy, Rename and Delete policy actions. Adding or removing an entry here therefore
            // changes what those actions are given.
            m_definedAEPrivileges.Add(m_privCanEditProperties);
            

            // Default privileges

            m_defaultPrivilegeGroups = new List<PrivilegeGroup>();

            // Each PrivilegeGroup takes a group key, the product id as a string, a localized role
            // name, and its own new List<Privilege>, so adding to one group never touches another
            // group's list.
            PrivilegeGroup guestPrivilegeGroup = new PrivilegeGroup("Guest",
                                            AELoadinConstants.AEProductId.ToString(),
                                                AEResourceManager.GetString("tag_PrivRole_Guest"),
                                                new List<Privilege>());
            // Guest ends with exactly one privilege: report handling.
            guestPrivilegeGroup.Privileges.Add(m_privCanReportHandling);

            // User is created with an empty list and filled from Guest in the next step.
            PrivilegeGroup userPrivilegeGroup = new PrivilegeGroup("User",
                                            AELoadinConstants.AEProductId.ToString(),
                                                AEResourceManager.GetString("tag_PrivRole_User"),
                                                new List<Privilege>());
            // AddRange copies Guest's current entries, the same Privilege objects, into User's own
            // list, so User also holds only report handling. A privilege added to Guest after this
            // line would not reach User.
            userPrivilegeGroup.Privileges.AddRange(guestPrivilegeGroup.Privileges);
            

            // PowerUser is created empty and then filled from User plus its own additions.
            PrivilegeGroup powerUserPrivilegeGroup = new PrivilegeGroup("PowerUser",
                                            AELoadinConstants.AEProductId.ToString(),
                                                AEResourceManager.GetString("tag_PrivRole_PowerUser"),
                                                new List<Privilege>());
            // Starts from User's single entry and adds the 25 privileges below, for 26 in all.
            powerUserPrivilegeGroup.Privileges.AddRange(userPrivilegeGroup.Privileges);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanViewPolicy);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanNewPolicy);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanCopyPolicy);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanRenamePolicy);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanDeletePolicy);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanReassignPolicy);
            // PowerUser gets the power-user import rather than ImportPolicy. It does not get
            // EditPolicy, install, uninstall or canSetLicense, which only Administrator adds.
            powerUserPrivilegeGroup.Privileges.Add(m_privCanImportPolicyForPowerUser);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanExportPolicy);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanEnableProtection);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanDisableProtection);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanEnableMaintenance);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanEnableKeyboardMouse);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanDisableKeyboardMouse);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanConfigureAEUsers);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanSetAEConfig);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanEnableTEM);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanDisableTEM);
            // The report and scan privileges missing from m_definedAEPrivileges enter the default
            // roles here, from the TEM report down to the whitelist scan.
            powerUserPrivilegeGroup.Privileges.Add(m_privCanTEMReport);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanLCLReport);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanCCLFileReport);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanCCLPubReport);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanMVPReport);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanMVMReport);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanInitializeWhitelistScan);
            powerUserPrivilegeGroup.Privileges.Add(m_privCanConfigureAE);

            // Administrator is created empty and filled from PowerUser's finished list.
            PrivilegeGroup administratorPrivilegeGroup = new PrivilegeGroup("Administrator",
                                            AELoadinConstants.AEProductId.ToString(),
                                                AEResourceManager.GetString("tag_PrivRole_Administrator"),
                                                new List<Privilege>());
            // This must run after PowerUser is complete, because AddRange takes a snapshot of
            // PowerUser's 26 entries at this moment. Anything added to PowerUser later would not
            // appear in Administrator.
            administratorPrivilegeGroup.Privileges.AddRange(powerUserPrivilegeGroup.Privileges);
            // List.Remove drops the first matching entry. Removing View and the power-user import
            // leaves 24, and the five adds below bring Administrator to 29, trading View for Edit
            // and the power-user import for ImportPolicy.
            administratorPrivilegeGroup.Privileges.Remove(m_privCanViewPolicy);
            administratorPrivilegeGroup.Privileges.Remove(m_privCanImportPolicyForPowerUser);
            administratorPrivilegeGroup.Privileges.Add(m_privCanEditPolicy);
            administratorPrivilegeGroup.Privileges.Add(m_privCanImportPolicy);
            administratorPrivilegeGroup.Privileges.Add(m_privCanInstallAntiExecutable);
            administratorPrivilegeGroup.Privileges.Add(m_privCanUninstallAntiExecutable);
            // canSetLicense goes only to Administrator, so only that role holds the privilege the
            // SetLicense action needs.
            administratorPrivilegeGroup.Privileges.Add(m_privCanEditProperties);
            
            // The groups are stored from least to most privileged: Guest, User, PowerUser,
            // Administrator.
            m_defaultPrivilegeGroups.Add(guestPrivilegeGroup);
            m_defaultPrivilegeGroups.Add(userPrivilegeGroup);
            m_defaultPrivilegeGroups.Add(powerUserPrivilegeGroup);
            m_defaultPrivilegeGroups.Add(administratorPrivilegeGroup);

            // Behaviour shared by the protection, maintenance, keyboard and mouse,
            // user-management, LCL scan, reassign, set-config, install and uninstall actions.
            // ActiveTime is set explicitly to 24 hours with new TimeSpan(24, 0, 0), and behaviour
            // configuration is turned on.
            ActionBehaviour additionalInfoCfg = new ActionBehaviour(AELoadinConstants.ActionBehaviour_ActiveTime);
            additionalInfoCfg.ActiveTime = new TimeSpan(24, 0, 0);
            additionalInfoCfg.EnableBehaviourConfiguration = true;

            // Behaviour shared by the TEM, central-list, policy, get-config, sync, client-init and
            // report actions. Only custom action behaviour is turned off, and the other settings
            // keep their defaults.
            ActionBehaviour statusActionCfg = new ActionBehaviour();
            statusActionCfg.EnableCustomActionBehaviour = false;

            // Turns off active time, behaviour configuration, custom behaviour and the always-show
            // prompt.
            ActionBehaviour noWaitActCfg = new ActionBehaviour();
            noWaitActCfg.EnableActiveTime = false;
            noWaitActCfg.EnableBehaviourConfiguration = false;
            noWaitActCfg.EnableCustomActionBehaviour = false;
            noWaitActCfg.AlwaysShowBehaviourPrompt = false;

            // This report takes some parameteres from the user
            m_exportAEReportAction = new ActionInfo(AELoadinConstants.AEProductId,
                                            new ActionId(AELoadinConstants.AEProductId,"exportReport"),
                                            AEResourceManager.GetString("tag_wlv_exportReport"),
                                            AEResourceManager.GetString("tag_wlv_exportReportDesc"),
                                            ActionMenu.SelectedView,
                                            ActionAttributes.Interactive,//task does not have any context parameters
                                            statusActionCfg,
                                            new List<ConsoleNode>(),
                                            ReportAttributes.None,
                                            "",
                                            m_definedAEPrivileges);

            // These four locals are overwritten for each action below. Every ActionInfo reads them
            // at construction, so each block has to set the ones it passes before building temp,
            // or it would inherit the previous action's values.
            string strDisplayName;
            string strDescription;
            ActionAttributes actionAttributes;
            ActionInfo temp;

            // Each block from here on follows the same pattern: look up the display and
            // description texts, set the flags, construct temp, optionally set a submenu path,
            // then add temp to the list or keep it in a field.
            strDisplayName = AEResourceManager.GetString("tag_wlv_EnableProtection");
            strDescription = AEResourceManager.GetString("tag_wlv_EnableProtectionDescription");
            // The flags are combined with bitwise OR. ServiceDitributed is spelled the way the
            // enum declares it.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed;

            // The arguments are, in order: product id, action id, display name, description, menu,
            // flags, behaviour, execution contexts, report attributes, a string such as "AE_On",
            // and the required privilege.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.EnableProtectionActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "AE_On", m_privCanEnableProtection);

            // Enable and disable protection share the tag_wlv_Protection submenu path, which
            // groups them under one entry.
            temp.SetSubmenuPath (AEResourceManager.GetString("tag_wlv_Protection")); 
			m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_DisableProtection");
            strDescription = AEResourceManager.GetString("tag_wlv_DisableProtectionDescription");
            // Disable protection has the same flags as enable plus RequiresPassword.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar |
                ActionAttributes.ServiceDitributed | ActionAttributes.RequiresPassword;
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.DisableProtectionActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "AE_Off", m_privCanDisableProtection);

            temp.SetSubmenuPath (AEResourceManager.GetString("tag_wlv_Protection")); 
            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_EnableMaintenance");
            strDescription = AEResourceManager.GetString("tag_wlv_EnableMaintenanceDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed;
            // Maintenance sets no submenu path, so it is not grouped with Protection even though
            // it has the same flags as enable protection.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.SetMaintenanceActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "AE_MaintenanceMode", m_privCanEnableMaintenance);
			
            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_EnableKeyboardMouse");
            strDescription = AEResourceManager.GetString("tag_wlv_EnableKeyboardMouseDescription");
            // The keyboard and mouse actions leave out ServiceDitributed, unlike the protection
            // and maintenance actions.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.EnableKeyboardMouseActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "KeyboardMouseLock", m_privCanEnableKeyboardMouse);

            // Both keyboard and mouse actions sit under the tag_wlv_KeyboardMouse submenu path.
            temp.SetSubmenuPath (AEResourceManager.GetString("tag_wlv_KeyboardMouse"));
            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_DisableKeyboardMouse");
            strDescription = AEResourceManager.GetString("tag_wlv_DisableKeyboardMouseDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar;
            // Passes the same "KeyboardMouseLock" string as the enable action. Only the action id,
            // the texts and the privilege differ.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.DisableKeyboardMouseActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "KeyboardMouseLock", m_privCanDisableKeyboardMouse);

            temp.SetSubmenuPath (AEResourceManager.GetString("tag_wlv_KeyboardMouse"));
            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_ManageAEUsers");
            strDescription = AEResourceManager.GetString("tag_wlv_ManageAEUsersDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar;
            // Passes "ConfigWkstn", the same string used by the set-config and get-config actions,
            // and has no submenu path.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.ManageAEUsersActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "ConfigWkstn", m_privCanConfigureAEUsers);

            m_antiExecutableActions.Add(temp);
            //-----TEM5

            strDisplayName = AEResourceManager.GetString("tag_wlv_EnableTEM5");
            // All six enable-TEM actions share this description, the RequiresPassword flag,
            // m_privCanEnableTEM, and statusActionCfg rather than the 24-hour behaviour. They
            // differ only in display key and action id.
            strDescription = AEResourceManager.GetString("tag_wlv_EnableTEMDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed | ActionAttributes.RequiresPassword;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.EnableTEM5ActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_TEM", m_privCanEnableTEM);

            // Every TEM action, including disable and custom, uses the tag_wlv_TEMode submenu
            // path.
            temp.SetSubmenuPath(AEResourceManager.GetString("tag_wlv_TEMode"));
            m_antiExecutableActions.Add(temp);
           

            //-----TEM15

            strDisplayName = AEResourceManager.GetString("tag_wlv_EnableTEM15");
            // Only the display key and the action id change from the previous TEM block.
            strDescription = AEResourceManager.GetString("tag_wlv_EnableTEMDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed | ActionAttributes.RequiresPassword;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.EnableTEM15ActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_TEM", m_privCanEnableTEM);

            temp.SetSubmenuPath(AEResourceManager.GetString("tag_wlv_TEMode"));
            m_antiExecutableActions.Add(temp);
            

            //-----TEM30

            strDisplayName = AEResourceManager.GetString("tag_wlv_EnableTEM30");
            // Same description key as the other TEM blocks. Only the display key and action id
            // differ.
            strDescription = AEResourceManager.GetString("tag_wlv_EnableTEMDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed | ActionAttributes.RequiresPassword;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.EnableTEM30ActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_TEM", m_privCanEnableTEM);

            temp.SetSubmenuPath(AEResourceManager.GetString("tag_wlv_TEMode"));
            m_antiExecutableActions.Add(temp);
            

            //-----TEM45

            strDisplayName = AEResourceManager.GetString("tag_wlv_EnableTEM45");
            // Same pattern again, with the display key and action id changed.
            strDescription = AEResourceManager.GetString("tag_wlv_EnableTEMDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed | ActionAttributes.RequiresPassword;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.EnableTEM45ActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_TEM", m_privCanEnableTEM);

            temp.SetSubmenuPath(AEResourceManager.GetString("tag_wlv_TEMode"));
            m_antiExecutableActions.Add(temp);
           

            //-----TEM60

            strDisplayName = AEResourceManager.GetString("tag_wlv_EnableTEM60");
            // Last of the fixed TEM actions. Its flags, behaviour and privilege match the blocks
            // above.
            strDescription = AEResourceManager.GetString("tag_wlv_EnableTEMDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed | ActionAttributes.RequiresPassword;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.EnableTEM60ActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_TEM", m_privCanEnableTEM);

            temp.SetSubmenuPath(AEResourceManager.GetString("tag_wlv_TEMode"));
            m_antiExecutableActions.Add(temp);
            

            //Custom TEM
            strDisplayName = AEResourceManager.GetString("tag_wlv_CustomEnableTEM");
            strDescription = AEResourceManager.GetString("tag_wlv_EnableTEMDescription");
            // Custom TEM is the only TEM action with the Optional flag. Its behaviour, privilege
            // and submenu match the fixed TEM actions.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed | ActionAttributes.Optional | ActionAttributes.RequiresPassword;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.CustomEnableTEMActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_TEM", m_privCanEnableTEM);

            temp.SetSubmenuPath(AEResourceManager.GetString("tag_wlv_TEMode"));
            m_antiExecutableActions.Add(temp);
            

            //-----Disable TEM

            strDisplayName = AEResourceManager.GetString("tag_wlv_DisableTEM");
            strDescription = AEResourceManager.GetString("tag_wlv_DisableTEMDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed | ActionAttributes.RequiresPassword;

            // Disable TEM keeps the TEM submenu, string and flags but needs m_privCanDisableTEM
            // instead of the enable privilege.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.DisableTEMActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_TEM", m_privCanDisableTEM);

            temp.SetSubmenuPath(AEResourceManager.GetString("tag_wlv_TEMode"));
            m_antiExecutableActions.Add(temp);
            

            strDisplayName = AEResourceManager.GetString("tag_InitiateLCL");
            strDescription = AEResourceManager.GetString("tag_InitiateLCL_Description");
            // The scan uses the 24-hour additionalInfoCfg and is guarded by
            // m_privCanInitializeWhitelistScan, which only PowerUser and Administrator hold.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.InitiateLCLScan,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "AE_On", m_privCanInitializeWhitelistScan);
            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_aeMenuItem_ManageCentralList");
            strDescription = AEResourceManager.GetString("tag_aeMenuItem_ManageCentralListDescription");
            // PolicyTemplateTool appears on this action and on the two import actions only.
            actionAttributes = ActionAttributes.PolicyTemplateTool | ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution
                     | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed;

            // Guarded by m_privCanConfigureAE, which is in m_definedAEPrivileges and is held by
            // PowerUser and Administrator.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.AntiExecutableManageCentralList,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_On", m_privCanConfigureAE);

            // Kept in m_ManageCentralList rather than added to m_antiExecutableActions.
            m_ManageCentralList = temp;
            
            strDisplayName = AEResourceManager.GetString("tag_NewPolicyDlg_TitleTxt");
            strDescription = AEResourceManager.GetString("tag_wlv_NewPolicyDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed;
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.AntiExecutableNewPolicy,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_On", m_privCanConfigureAE);

            // This value in m_NewPolicyAction is replaced when the field is assigned again further
            // down.
            m_NewPolicyAction = temp;

            strDisplayName = AEResourceManager.GetString("tag_wlv_ReassignPolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_wlv_ReassignPolicyDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.DirectExecution | ActionAttributes.SingleSelect | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed;
            // Reassign policy uses the 24-hour behaviour and ServiceDitributed and is guarded by
            // m_privCanReassignPolicy.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.ReassignPolicy,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanReassignPolicy);

            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_ReassignPolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_wlv_ReassignPolicyDescription");
            // These flags are not what SyncWksPolicy is built with: the call below passes
            // ActionAttributes.None directly, and this value is overwritten before its next use.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.DirectExecution | ActionAttributes.SingleSelect | ActionAttributes.DisplayInToolbar;
            // SyncWksPolicy reuses the reassign texts and privilege but is registered with
            // ActionMenu.IdleView, ActionAttributes.None and a new empty context list.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.SyncWksPolicy,
                strDisplayName, strDescription, ActionMenu.IdleView, ActionAttributes.None,
                statusActionCfg, new List<ConsoleNode>(), reportAttributes, "AE_ProdIcon", m_privCanReassignPolicy);

            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_InitializeAEClient");
            strDescription = AEResourceManager.GetString("tag_wlv_InitializeAEClientDescription");
            // Client initialization has no Interactive flag, passes an empty context list and is
            // guarded by the reassign-policy privilege.
            actionAttributes = ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion;
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.InitializeAEClient,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, new List<ConsoleNode>(), reportAttributes, "AE_ProdIcon", m_privCanReassignPolicy);

            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_SetAEConfig");
            strDescription = AEResourceManager.GetString("tag_wlv_SetAEConfigDescription");
            // Set config has no DisplayInToolbar or ServiceDitributed, and it uses the 24-hour
            // behaviour.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DependsOnVersion;
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.ConfigAntiExecutableActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "ConfigWkstn", m_privCanSetAEConfig);

            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_SetAEConfig");
            strDescription = AEResourceManager.GetString("tag_wlv_SetAEConfigDescription");
            // Get config reuses the set-config texts, string and privilege but passes
            // ActionAttributes.None and statusActionCfg, so the actionAttributes local is not read
            // here.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.GetAEConfigActionId,
                strDisplayName, strDescription, actionMenu, ActionAttributes.None,
                statusActionCfg, executionContexts, reportAttributes, "ConfigWkstn", m_privCanSetAEConfig);

            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_PolicyDetailsDisplayName");
            strDescription = AEResourceManager.GetString("tag_wlv_policyControlCenterDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion ;

            // The two policy control center actions share texts, flags and behaviour and differ by
            // id and privilege. This one needs EditPolicy (Administrator), and the next needs
            // ViewPolicy (PowerUser). Neither is added to m_antiExecutableActions.
            m_policyControlCenterAction = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.PolicyControlCenter, strDisplayName, strDescription,
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_privCanEditPolicy);


            strDisplayName = AEResourceManager.GetString("tag_wlv_PolicyDetailsDisplayName");
            strDescription = AEResourceManager.GetString("tag_wlv_policyControlCenterDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion ;

            // The view variant is kept in m_policyViewControlCenterAction.
            m_policyViewControlCenterAction = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.ViewPolicyControlCenter, strDisplayName, strDescription,
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_privCanViewPolicy);

            strDisplayName = AEResourceManager.GetString("tag_wlv_NewPolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_wlv_NewPolicyDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar ;

            // Replaces the AntiExecutableNewPolicy action stored earlier, so from here on
            // m_NewPolicyAction holds the NewPolicy action. This action and the copy, rename and
            // delete actions are given the whole m_definedAEPrivileges list instead of a single
            // privilege.
            m_NewPolicyAction = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.NewPolicy, strDisplayName, strDescription,
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_definedAEPrivileges);


            strDisplayName = AEResourceManager.GetString("tag_wlv_CopyPolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_CopyPolicyDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar ;

            // Copy, Rename and Delete repeat the New pattern: same flags, statusActionCfg, the
            // shared contexts and the full privilege list, each kept in its own field.
            m_CopyPolicyAction = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.CopyPolicy, strDisplayName, strDescription, 
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_definedAEPrivileges);


            strDisplayName = AEResourceManager.GetString("tag_wlv_RenamePolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_RenamePolicyDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar ;

            // Rename uses tag_RenamePolicyDescription, the same resource as the rename privilege's
            // description.
            m_RenamePolicyAction = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.RenamePolicy, strDisplayName, strDescription,
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_definedAEPrivileges);


            strDisplayName = AEResourceManager.GetString("tag_wlv_DeletePolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_DeletePolicyDescription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar ;

            // Delete is the last of the four policy actions that receive the full privilege list.
            m_DeletePolicyAction = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.DeletePolicy, strDisplayName, strDescription,
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_definedAEPrivileges);

            strDisplayName = AEResourceManager.GetString("tag_wlv_ImportPolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_wlv_ImportPolicyDiscription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.DirectExecution | ActionAttributes.PolicyTemplateTool ;

            // Import for power user and Import share texts and flags and have no SingleSelect. The
            // group a user belongs to decides which one applies: PowerUser holds
            // ImportPolicyForPowerUser, and Administrator holds ImportPolicy.
            m_ImportPolicyActionForPowerUser = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.ImportPolicyForPowerUser, strDisplayName, strDescription,
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_privCanImportPolicyForPowerUser);

            strDisplayName = AEResourceManager.GetString("tag_wlv_ImportPolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_wlv_ImportPolicyDiscription");
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.DirectExecution | ActionAttributes.PolicyTemplateTool ;

            // Same as the action above except for the action id and the privilege.
            m_ImportPolicyAction = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.ImportPolicy, strDisplayName, strDescription,
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_privCanImportPolicy);


            strDisplayName = AEResourceManager.GetString("tag_wlv_ExportPolicyDisplayName");
            strDescription = AEResourceManager.GetString("tag_wlv_ExportPolicyDiscription");
            // Export has Optional and no SingleSelect or DisplayInToolbar, and it is kept in
            // m_ExportPolicyAction.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.DirectExecution | ActionAttributes.Optional ;

            m_ExportPolicyAction = new ActionInfo(AELoadinConstants.AEProductId,
                AELoadinConstants.ExportPolicy, strDisplayName, strDescription,
                ActionMenu.ContextMenu, actionAttributes, statusActionCfg, executionContexts,
                ReportAttributes.None, "AE_On", m_privCanExportPolicy);



            // The toolbar button defers the calls to actionsPane
            strDisplayName = AEResourceManager.GetString("tag_wlv_InstallAntiExecutable");
            // The install texts are attached, below, to UpgradeAntiExecutableActionId.
            strDescription = AEResourceManager.GetString("tag_wlv_InstallAntiExecutableDescription");
            // actionMenu switches to ActionsPane here and stays there for the uninstall and
            // license actions.
            actionMenu = ActionMenu.ActionsPane;
            // Install is the only action with both the Install and Background flags.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution | ActionAttributes.DisplayInToolbar |
                                ActionAttributes.DependsOnVersion  | ActionAttributes.Install| ActionAttributes.Background |  ActionAttributes.ServiceDitributed;

            // Uses the 24-hour behaviour and needs m_privCanInstallAntiExecutable, held only by
            // Administrator.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.UpgradeAntiExecutableActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "AE_Install", m_privCanInstallAntiExecutable);
            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_UninstallAntiExecutable");
            strDescription = AEResourceManager.GetString("tag_wlv_UninstallAntiExecutableDescription");
            actionMenu = ActionMenu.ActionsPane;
            // Uninstall carries the Uninstall flag but not Background.
            actionAttributes = ActionAttributes.Interactive | ActionAttributes.SingleSelect | ActionAttributes.DirectExecution |
                                ActionAttributes.Uninstall | ActionAttributes.DependsOnVersion | ActionAttributes.DisplayInToolbar | ActionAttributes.ServiceDitributed;

            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.UninstallAntiExecutableActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                additionalInfoCfg, executionContexts, reportAttributes, "AE_Uninstall", m_privCanUninstallAntiExecutable);
            m_antiExecutableActions.Add(temp);

            // new TimeSpan(1, 0, 0, 0, 0) means one day and zero hours, minutes, seconds and
            // milliseconds, the same length as the 24 hours in additionalInfoCfg. Here it goes
            // through the constructor, and both configuration switches are turned off.
            ActionBehaviour licenseActCfg = new ActionBehaviour(new TimeSpan(1, 0, 0, 0, 0));
            licenseActCfg.EnableBehaviourConfiguration = false;
            licenseActCfg.EnableCustomActionBehaviour = false;

            strDisplayName = AEResourceManager.GetString("tag_wlv_SetLicense");
            strDescription = AEResourceManager.GetString("tag_wlv_SetLicenseDescription");
            actionMenu = ActionMenu.ActionsPane;
            // The license action has no Interactive flag.
            actionAttributes = ActionAttributes.SingleSelect | ActionAttributes.DirectExecution |
                                ActionAttributes.DependsOnVersion | ActionAttributes.DisplayInToolbar;

            // Guarded by m_privCanEditProperties (key canSetLicense), which only Administrator
            // holds.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.SetLicenseActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                licenseActCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanEditProperties);

            m_antiExecutableActions.Add(temp);

			// Report Actions now !

			actionMenu = ActionMenu.SelectedView;
            // The report actions use ReportAttributes.None instead of the default-constructed
            // value used above, and actionMenu is now SelectedView.
            reportAttributes = ReportAttributes.None;

            strDisplayName = AEResourceManager.GetString("tag_wlv_ActivityReport");
            strDescription = AEResourceManager.GetString("tag_wlv_ActivityReportDescription");
            // Only the activity report has AvailabilityTriggered.
            actionAttributes = ActionAttributes.DirectExecution | ActionAttributes.Interactive | ActionAttributes.SingleSelect |
                                ActionAttributes.DisplayInToolbar | ActionAttributes.AvailabilityTriggered |
                                ActionAttributes.DependsOnVersion;

			// Guarded by report handling, the one privilege every default group holds, including
			// Guest and User.
			temp = new ActionInfo (AELoadinConstants.AEProductId, AELoadinConstants.AEReportActionId,
				strDisplayName, strDescription, actionMenu, actionAttributes,
				statusActionCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanReportHandling);
			m_antiExecutableActions.Add (temp);
            // The same object is also kept in m_AEReportActionInfo, so it can be reached both
            // through the list and directly.
            m_AEReportActionInfo = temp;

			strDisplayName = AEResourceManager.GetString("tag_wlv_TEMReport");
			strDescription = AEResourceManager.GetString("tag_wlv_TEMReportDescription");
			actionAttributes = ActionAttributes.DirectExecution | ActionAttributes.Interactive | ActionAttributes.SingleSelect |
								ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion;
			// Each remaining report has its own privilege. These are held by PowerUser and
			// Administrator but not by Guest or User.
			temp = new ActionInfo (AELoadinConstants.AEProductId, AELoadinConstants.TEMReportActionId,
				strDisplayName, strDescription, actionMenu, actionAttributes,
				statusActionCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanTEMReport);
			
			m_antiExecutableActions.Add (temp);

			strDisplayName = AEResourceManager.GetString("tag_wlv_MVPReport");
			strDescription = AEResourceManager.GetString("tag_wlv_MVPReportDescription");
			actionAttributes = ActionAttributes.DirectExecution | ActionAttributes.Interactive | ActionAttributes.SingleSelect |
								ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion;
			// The most-violated program and machine reports share flags and behaviour and differ
			// by id, texts and privilege.
			temp = new ActionInfo (AELoadinConstants.AEProductId, AELoadinConstants.MostViolatedProgReportActionId,
				strDisplayName, strDescription, actionMenu, actionAttributes,
				statusActionCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanMVPReport);
			

			m_antiExecutableActions.Add (temp);

			strDisplayName = AEResourceManager.GetString("tag_wlv_MVMReport");
			strDescription = AEResourceManager.GetString("tag_wlv_MVMReportDescription");
			actionAttributes = ActionAttributes.DirectExecution | ActionAttributes.Interactive | ActionAttributes.SingleSelect |
								ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion;
			temp = new ActionInfo (AELoadinConstants.AEProductId, AELoadinConstants.MostViolatedMachineReportActionId,
				strDisplayName, strDescription, actionMenu, actionAttributes,
				statusActionCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanMVMReport);
			
			m_antiExecutableActions.Add (temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_LocalControlListReport");
            strDescription = AEResourceManager.GetString("tag_wlv_LCLReportDescription");
            actionAttributes = ActionAttributes.DirectExecution | ActionAttributes.Interactive | ActionAttributes.SingleSelect |
                                ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion;
            // The local control list report uses the privilege whose display text is the same
            // tag_wlv_LocalControlListReport resource.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.LocalControlListReportActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanLCLReport);

            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_CentralControlListFileReport");
            strDescription = AEResourceManager.GetString("tag_wlv_CCLFileReportDescription");
            actionAttributes = ActionAttributes.DirectExecution | ActionAttributes.Interactive | ActionAttributes.SingleSelect |
                                ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion;
            // The central control list file and publisher reports follow the same pattern with
            // their own ids and privileges.
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.CCLFileReportActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanCCLFileReport);

            m_antiExecutableActions.Add(temp);

            strDisplayName = AEResourceManager.GetString("tag_wlv_CentralControlListPublisherReport");
            strDescription = AEResourceManager.GetString("tag_wlv_CCLPublisherReportDescription");
            actionAttributes = ActionAttributes.DirectExecution | ActionAttributes.Interactive | ActionAttributes.SingleSelect |
                                ActionAttributes.DisplayInToolbar | ActionAttributes.DependsOnVersion;
            temp = new ActionInfo(AELoadinConstants.AEProductId, AELoadinConstants.CCLPublisherReportActionId,
                strDisplayName, strDescription, actionMenu, actionAttributes,
                statusActionCfg, executionContexts, reportAttributes, "AE_ProdIcon", m_privCanCCLPubReport);

            // This is the last of the 29 actions this method adds to m_antiExecutableActions.
            m_antiExecutableActions.Add(temp);


        }

	}

   
}
