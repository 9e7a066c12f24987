namespace Obvilix.Console.Common
{
    using System;

    internal partial class CoreResources 
    {
        internal static string tag_asn_ColumnValue_SeverityLow
        {
            get
            {
                return ResourceManager.GetString("tag_asn_ColumnValue_SeverityLow", resourceCulture);
            }
        }
        
        internal static string tag_asn_ColumnValue_SeverityMedium
        {
            get
            {
                return ResourceManager.GetString("tag_asn_ColumnValue_SeverityMedium", resourceCulture);
            }
        }
        
        internal static string tag_asn_ColumnValue_StatusAcknowledged
        {
            get
            {
                return ResourceManager.GetString("tag_asn_ColumnValue_StatusAcknowledged", resourceCulture);
            }
        }
        
        internal static string tag_asn_ColumnValue_StatusClosed
        {
            get
            {
                return ResourceManager.GetString("tag_asn_ColumnValue_StatusClosed", resourceCulture);
            }
        }
        
        internal static string tag_asn_ColumnValue_StatusNew
        {
            get
            {
                return ResourceManager.GetString("tag_asn_ColumnValue_StatusNew", resourceCulture);
            }
        }
        
        internal static string tag_asn_EmailServerTabName
        {
            get
            {
                return ResourceManager.GetString("tag_asn_EmailServerTabName", resourceCulture);
            }
        }
        
        internal static string tag_asn_ProductName_Uninstalled
        {
            get
            {
                return ResourceManager.GetString("tag_asn_ProductName_Uninstalled", resourceCulture);
            }
        }
        
        internal static string tag_asn_StatusTabName
        {
            get
            {
                return ResourceManager.GetString("tag_asn_StatusTabName", resourceCulture);
            }
        }
        
        internal static string tag_bl_ErrorBuildingTree
        {
            get
            {
                return ResourceManager.GetString("tag_bl_ErrorBuildingTree", resourceCulture);
            }
        }
        
        internal static string tag_bl_ErrorFindingDN
        {
            get
            {
                return ResourceManager.GetString("tag_bl_ErrorFindingDN", resourceCulture);
            }
        }
        
        internal static string tag_bl_NoContainersFoundTemplate
        {
            get
            {
                return ResourceManager.GetString("tag_bl_NoContainersFoundTemplate", resourceCulture);
            }
        }
        
        internal static string tag_bl_RetrievingLdapTemplate
        {
            get
            {
                return ResourceManager.GetString("tag_bl_RetrievingLdapTemplate", resourceCulture);
            }
        }
        
        internal static string tag_cab_Day
        {
            get
            {
                return ResourceManager.GetString("tag_cab_Day", resourceCulture);
            }
        }
        
        internal static string tag_cab_Days
        {
            get
            {
                return ResourceManager.GetString("tag_cab_Days", resourceCulture);
            }
        }
        
        internal static string tag_cab_False
        {
            get
            {
                return ResourceManager.GetString("tag_cab_False", resourceCulture);
            }
        }
        
        internal static string tag_cab_Hour
        {
            get
            {
                return ResourceManager.GetString("tag_cab_Hour", resourceCulture);
            }
        }
        
        internal static string tag_cab_Hours
        {
            get
            {
                return ResourceManager.GetString("tag_cab_Hours", resourceCulture);
            }
        }
        
        internal static string tag_cab_Minute
        {
            get
            {
                return ResourceManager.GetString("tag_cab_Minute", resourceCulture);
            }
        }
        
        internal static string tag_cab_Minutes
        {
            get
            {
                return ResourceManager.GetString("tag_cab_Minutes", resourceCulture);
            }
        }
        
        internal static string tag_cab_NotAvailable
        {
            get
            {
                return ResourceManager.GetString("tag_cab_NotAvailable", resourceCulture);
            }
        }
        
        internal static string tag_cab_True
        {
            get
            {
                return ResourceManager.GetString("tag_cab_True", resourceCulture);
            }
        }
        
        internal static string tag_caf_ValidationErrorDlgTitle
        {
            get
            {
                return ResourceManager.GetString("tag_caf_ValidationErrorDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_CantAddAcctInfoToMsi
        {
            get
            {
                return ResourceManager.GetString("tag_CantAddAcctInfoToMsi", resourceCulture);
            }
        }
        
        internal static string tag_CantCreateAccount
        {
            get
            {
                return ResourceManager.GetString("tag_CantCreateAccount", resourceCulture);
            }
        }
        
        internal static string tag_CantCreateAccountExists
        {
            get
            {
                return ResourceManager.GetString("tag_CantCreateAccountExists", resourceCulture);
            }
        }
        
        internal static string tag_CantCreateAccountWindowsErr
        {
            get
            {
                return ResourceManager.GetString("tag_CantCreateAccountWindowsErr", resourceCulture);
            }
        }
        
        internal static string tag_CantCreateInstallFile
        {
            get
            {
                return ResourceManager.GetString("tag_CantCreateInstallFile", resourceCulture);
            }
        }
        
        internal static string tag_CantFindHostDomain
        {
            get
            {
                return ResourceManager.GetString("tag_CantFindHostDomain", resourceCulture);
            }
        }
        
        internal static string tag_CantSetWmiPermissions
        {
            get
            {
                return ResourceManager.GetString("tag_CantSetWmiPermissions", resourceCulture);
            }
        }
        
        internal static string tag_cc_BadPasswordDontMatch
        {
            get
            {
                return ResourceManager.GetString("tag_cc_BadPasswordDontMatch", resourceCulture);
            }
        }
        
        internal static string tag_cc_CoreConsoleProductName
        {
            get
            {
                return ResourceManager.GetString("tag_cc_CoreConsoleProductName", resourceCulture);
            }
        }
        
        internal static string tag_cc_CredentialsNotValid
        {
            get
            {
                return ResourceManager.GetString("tag_cc_CredentialsNotValid", resourceCulture);
            }
        }
        
        internal static string tag_cc_LoginCredentialsForBlank
        {
            get
            {
                return ResourceManager.GetString("tag_cc_LoginCredentialsForBlank", resourceCulture);
            }
        }
        
        internal static string tag_cc_MultiWksSelectedDefaultMsg
        {
            get
            {
                return ResourceManager.GetString("tag_cc_MultiWksSelectedDefaultMsg", resourceCulture);
            }
        }
        
        internal static string tag_cc_PasswordIsRequired
        {
            get
            {
                return ResourceManager.GetString("tag_cc_PasswordIsRequired", resourceCulture);
            }
        }
        
        internal static string tag_cc_TestCredentialsFailedForMulti
        {
            get
            {
                return ResourceManager.GetString("tag_cc_TestCredentialsFailedForMulti", resourceCulture);
            }
        }
        
        internal static string tag_cc_TestCredentialsFailedForSingle
        {
            get
            {
                return ResourceManager.GetString("tag_cc_TestCredentialsFailedForSingle", resourceCulture);
            }
        }
        
        internal static string tag_cc_TestCredentialsSucceededForMulti
        {
            get
            {
                return ResourceManager.GetString("tag_cc_TestCredentialsSucceededForMulti", resourceCulture);
            }
        }
        
        internal static string tag_cc_TestCredentialsSucceededForSingle
        {
            get
            {
                return ResourceManager.GetString("tag_cc_TestCredentialsSucceededForSingle", resourceCulture);
            }
        }
        
        internal static string tag_cc_TestCredentialsSucceededForSome
        {
            get
            {
                return ResourceManager.GetString("tag_cc_TestCredentialsSucceededForSome", resourceCulture);
            }
        }
        
        internal static string tag_cc_TestingCredentialsForMulti
        {
            get
            {
                return ResourceManager.GetString("tag_cc_TestingCredentialsForMulti", resourceCulture);
            }
        }
        
        internal static string tag_cc_TestingCredentialsForSingle
        {
            get
            {
                return ResourceManager.GetString("tag_cc_TestingCredentialsForSingle", resourceCulture);
            }
        }
        
        internal static string tag_ccd_ReleaseCustomHtmlText
        {
            get
            {
                return ResourceManager.GetString("tag_ccd_ReleaseCustomHtmlText", resourceCulture);
            }
        }
        
        internal static string tag_ci_ServerNameNeeded
        {
            get
            {
                return ResourceManager.GetString("tag_ci_ServerNameNeeded", resourceCulture);
            }
        }
        
        internal static string tag_ci_TargetOUNeeded
        {
            get
            {
                return ResourceManager.GetString("tag_ci_TargetOUNeeded", resourceCulture);
            }
        }
        
        internal static string tag_ci_UsernameNeeded
        {
            get
            {
                return ResourceManager.GetString("tag_ci_UsernameNeeded", resourceCulture);
            }
        }
        
        internal static string tag_cl_ActionAgentPush
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ActionAgentPush", resourceCulture);
            }
        }
        
        internal static string tag_cl_ActionAgentPushDescription
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ActionAgentPushDescription", resourceCulture);
            }
        }
        
        internal static string tag_cl_ActionEmailReport
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ActionEmailReport", resourceCulture);
            }
        }
        
        internal static string tag_cl_ActionEmailReportDesc
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ActionEmailReportDesc", resourceCulture);
            }
        }
        
        internal static string tag_cl_ActionPrintReport
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ActionPrintReport", resourceCulture);
            }
        }
        
        internal static string tag_cl_ActionPrintReportDesc
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ActionPrintReportDesc", resourceCulture);
            }
        }
        
        internal static string tag_cl_ActiveTaskColumnName
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ActiveTaskColumnName", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertDetails_AgentServiceStarted
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertDetails_AgentServiceStarted", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertDetails_AgentUninstalled
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertDetails_AgentUninstalled", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertDetails_AgentUpgraded
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertDetails_AgentUpgraded", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertDetails_Invalid
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertDetails_Invalid", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDesc_AgentUninstalled
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDesc_AgentUninstalled", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDesc_AgentUpgraded
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDesc_AgentUpgraded", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDesc_AlertEmailFail
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDesc_AlertEmailFail", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDesc_LowDiskSpace
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDesc_LowDiskSpace", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDesc_ServiceStarted
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDesc_ServiceStarted", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDesc_SqlExpressNearCapacity
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDesc_SqlExpressNearCapacity", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDetails_AffectedWorkstations
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDetails_AffectedWorkstations", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDetails_EmailSubject
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDetails_EmailSubject", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDetails_FailedToSendEmail
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDetails_FailedToSendEmail", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDetails_LowDiskSpace
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDetails_LowDiskSpace", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelDetails_SqlExpressNearCapacity
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelDetails_SqlExpressNearCapacity", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelName_AgentUninstalled
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelName_AgentUninstalled", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelName_AgentUpgraded
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelName_AgentUpgraded", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelName_AlertEmailFail
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelName_AlertEmailFail", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelName_LowDiskSpace
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelName_LowDiskSpace", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelName_ServiceStarted
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelName_ServiceStarted", resourceCulture);
            }
        }
        
        internal static string tag_cl_AlertModelName_SqlExpressNearCapacity
        {
            get
            {
                return ResourceManager.GetString("tag_cl_AlertModelName_SqlExpressNearCapacity", resourceCulture);
            }
        }
        
        internal static string tag_cl_ChooseAgentInstallerDialogTitle
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ChooseAgentInstallerDialogTitle", resourceCulture);
            }
        }
        
        internal static string tag_cl_CloudWksAgentVersion
        {
            get
            {
                return ResourceManager.GetString("tag_cl_CloudWksAgentVersion", resourceCulture);
            }
        }
        
        internal static string tag_cl_ColumnCurrentUser
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ColumnCurrentUser", resourceCulture);
            }
        }
        
        internal static string tag_cl_ColumnIPAddress
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ColumnIPAddress", resourceCulture);
            }
        }
        
        internal static string tag_cl_ColumnLastLogoffTime
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ColumnLastLogoffTime", resourceCulture);
            }
        }
        
        internal static string tag_cl_ColumnMACAddress
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ColumnMACAddress", resourceCulture);
            }
        }
        
        internal static string tag_cl_ColumnMachineType
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ColumnMachineType", resourceCulture);
            }
        }
        
        internal static string tag_cl_ColumnNameOsType
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ColumnNameOsType", resourceCulture);
            }
        }
        
        internal static string tag_cl_ColumnWorkstation
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ColumnWorkstation", resourceCulture);
            }
        }
        
        internal static string tag_cl_ColumnWorkstationPort
        {
            get
            {
                return ResourceManager.GetString("tag_cl_ColumnWorkstationPort", resourceCulture);
            }
        }
        
        internal static string tag_cl_CoreAgentInstallerMsi
        {
            get
            {
                return ResourceManager.GetString("tag_cl_CoreAgentInstallerMsi", resourceCulture);
            }
        }
        
        internal static string tag_cl_CoreWksAgentVersion
        {
            get
            {
                return ResourceManager.GetString("tag_cl_CoreWksAgentVersion", resourceCulture);
            }
        }
        
        internal static string tag_cl_DateNoteCreated
        {
            get
            {
                return ResourceManager.GetString("tag_cl_DateNoteCreated", resourceCulture);
            }
        }
        
        internal static string tag_cl_EnterpriseConsoleCore
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EnterpriseConsoleCore", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_AboutToHibernate
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_AboutToHibernate", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_AboutToLogoffUser
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_AboutToLogoffUser", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_AboutToShutdown
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_AboutToShutdown", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_AboutToStandby
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_AboutToStandby", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_AboutToStandbyOrHibernate
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_AboutToStandbyOrHibernate", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_ChangeCredentialsFailed
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_ChangeCredentialsFailed", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_ChangedCredentials
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_ChangedCredentials", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_FailedToHibernate
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_FailedToHibernate", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_FailedToShutdown
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_FailedToShutdown", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_FailedToStandby
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_FailedToStandby", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_FailedToSwitchToNewConsole
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_FailedToSwitchToNewConsole", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_JoinedFromOtherConsole
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_JoinedFromOtherConsole", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_JoinFromOtherConsoleAborted
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_JoinFromOtherConsoleAborted", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_JoiningFromOtherConsole
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_JoiningFromOtherConsole", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_LeftForNewConsole
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_LeftForNewConsole", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_ResumeFromHibernate
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_ResumeFromHibernate", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_ResumeFromStandby
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_ResumeFromStandby", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_ResumeFromStandbyOrHibernate
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_ResumeFromStandbyOrHibernate", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_ServiceStarted
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_ServiceStarted", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_ServiceStopped
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_ServiceStopped", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_Uninstall
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_Uninstall", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_UninstallFailed
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_UninstallFailed", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_Unknown
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_Unknown", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_Upgrade
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_Upgrade", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_UpgradeFailed
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_UpgradeFailed", resourceCulture);
            }
        }
        
        internal static string tag_cl_EwiEvent_Wokeup
        {
            get
            {
                return ResourceManager.GetString("tag_cl_EwiEvent_Wokeup", resourceCulture);
            }
        }
        
        internal static string tag_cl_fileToInstallMustBeMsi
        {
            get
            {
                return ResourceManager.GetString("tag_cl_fileToInstallMustBeMsi", resourceCulture);
            }
        }
        
        internal static string tag_cl_GetOsInfoFailedOnWksError
        {
            get
            {
                return ResourceManager.GetString("tag_cl_GetOsInfoFailedOnWksError", resourceCulture);
            }
        }
        
        internal static string tag_cl_InstallAndUpgradeCoreAgentWarning
        {
            get
            {
                return ResourceManager.GetString("tag_cl_InstallAndUpgradeCoreAgentWarning", resourceCulture);
            }
        }
        
        internal static string tag_cl_InvalidOsInfoSyntaxError
        {
            get
            {
                return ResourceManager.GetString("tag_cl_InvalidOsInfoSyntaxError", resourceCulture);
            }
        }
        
        internal static string tag_cl_InvalidOsInfoVersionError
        {
            get
            {
                return ResourceManager.GetString("tag_cl_InvalidOsInfoVersionError", resourceCulture);
            }
        }
        
        internal static string tag_cl_InvalidOsVersionInfoError
        {
            get
            {
                return ResourceManager.GetString("tag_cl_InvalidOsVersionInfoError", resourceCulture);
            }
        }
        
        internal static string tag_cl_LastEventDateTime
        {
            get
            {
                return ResourceManager.GetString("tag_cl_LastEventDateTime", resourceCulture);
            }
        }
        
        internal static string tag_cl_LastWksEvent
        {
            get
            {
                return ResourceManager.GetString("tag_cl_LastWksEvent", resourceCulture);
            }
        }
        
        internal static string tag_cl_MachineType_Desktop
        {
            get
            {
                return ResourceManager.GetString("tag_cl_MachineType_Desktop", resourceCulture);
            }
        }
        
        internal static string tag_cl_MachineType_Laptop
        {
            get
            {
                return ResourceManager.GetString("tag_cl_MachineType_Laptop", resourceCulture);
            }
        }
        
        internal static string tag_cl_MachineType_Server
        {
            get
            {
                return ResourceManager.GetString("tag_cl_MachineType_Server", resourceCulture);
            }
        }
        
        internal static string tag_cl_MachineType_Unknown
        {
            get
            {
                return ResourceManager.GetString("tag_cl_MachineType_Unknown", resourceCulture);
            }
        }
        
        internal static string tag_cl_MacOs_NotX_Name
        {
            get
            {
                return ResourceManager.GetString("tag_cl_MacOs_NotX_Name", resourceCulture);
            }
        }
        
        internal static string tag_cl_MacOsXName
        {
            get
            {
                return ResourceManager.GetString("tag_cl_MacOsXName", resourceCulture);
            }
        }
        
        internal static string tag_cl_Note
        {
            get
            {
                return ResourceManager.GetString("tag_cl_Note", resourceCulture);
            }
        }
        
        internal static string tag_cl_Notes_DateNoteCreated
        {
            get
            {
                return ResourceManager.GetString("tag_cl_Notes_DateNoteCreated", resourceCulture);
            }
        }
        
        internal static string tag_cl_Notes_Note
        {
            get
            {
                return ResourceManager.GetString("tag_cl_Notes_Note", resourceCulture);
            }
        }
        
        internal static string tag_cl_notification_allOnlineWorkstationsCompleted
        {
            get
            {
                return ResourceManager.GetString("tag_cl_notification_allOnlineWorkstationsCompleted", resourceCulture);
            }
        }
        
        internal static string tag_cl_OfflineStatusValue
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OfflineStatusValue", resourceCulture);
            }
        }
        
        internal static string tag_cl_OnlineStatusValue
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OnlineStatusValue", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsBits32
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsBits32", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsBits64
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsBits64", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeServer2003
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeServer2003", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeServer2008
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeServer2008", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeServer2008R2
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeServer2008R2", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeVista
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeVista", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWin10
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWin10", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWin2K
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWin2K", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWin7
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWin7", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWin7RC1
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWin7RC1", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWin8
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWin8", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWin8_1
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWin8_1", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWin8RP
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWin8RP", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWinServer2012
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWinServer2012", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWinServer2012R2
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWinServer2012R2", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWinServer2012RP
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWinServer2012RP", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWinServer2016
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWinServer2016", resourceCulture);
            }
        }
        
        internal static string tag_cl_OsTypeWinXp
        {
            get
            {
                return ResourceManager.GetString("tag_cl_OsTypeWinXp", resourceCulture);
            }
        }
        
        internal static string tag_cl_PendingStatusValue
        {
            get
            {
                return ResourceManager.GetString("tag_cl_PendingStatusValue", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canCreateNote
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canCreateNote", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canEditPropertiesDatabase
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canEditPropertiesDatabase", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canEditPropertiesServer
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canEditPropertiesServer", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canEditPropertiesWol
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canEditPropertiesWol", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canGenerateAlertReports
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canGenerateAlertReports", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canManageLdap
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canManageLdap", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canModifyAlertModels
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canModifyAlertModels", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canModifyAlertState
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canModifyAlertState", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canModifyFilter
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canModifyFilter", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canModifyGroup
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canModifyGroup", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canModifyTask
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canModifyTask", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canRemoteConnect
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canRemoteConnect", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canRemoteLaunch
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canRemoteLaunch", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canSendMessage
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canSendMessage", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canUpdateWindows
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canUpdateWindows", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canViewNote
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canViewNote", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canViewPropertiesDatabase
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canViewPropertiesDatabase", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canViewPropertiesServer
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canViewPropertiesServer", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_canViewPropertiesWol
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_canViewPropertiesWol", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_checkWorkstationsOnlineStatus
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_checkWorkstationsOnlineStatus", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_configAgent
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_configAgent", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_editTasks
        {
            get
            {
                return ResourceManager.GetString("tag_cl_priv_desc_editTasks", resourceCulture);
            }
        }
    }
}
