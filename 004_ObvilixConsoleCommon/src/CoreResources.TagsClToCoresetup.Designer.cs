namespace Obvilix.Console.Common
{
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class CoreResources {
        
        internal static string tag_cl_priv_desc_exportCertificate {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_exportCertificate", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_forceFullStatusRefresh {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_forceFullStatusRefresh", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_GetStatus {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_GetStatus", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_importCertificate {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_importCertificate", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_install {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_install", resourceCulture);
            }
        }

        internal static string tag_cl_priv_desc_manageLdap {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_manageLdap", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_manageUsers {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_manageUsers", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_remWks {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_remWks", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_shutdown {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_shutdown", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_upgrade {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_upgrade", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_desc_wakeup {
            get {
                return ResourceManager.GetString("tag_cl_priv_desc_wakeup", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canEditPropertiesCertificates {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canEditPropertiesCertificates", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canEditPropertiesDatabase {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canEditPropertiesDatabase", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canEditPropertiesServer {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canEditPropertiesServer", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canEditPropertiesWol {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canEditPropertiesWol", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canGenerateAlertReports {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canGenerateAlertReports", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canMakeNote {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canMakeNote", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canManageLdap {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canManageLdap", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canModifyAlertModels {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canModifyAlertModels", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canModifyAlertState {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canModifyAlertState", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canModifyFilter {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canModifyFilter", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canModifyGroup {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canModifyGroup", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canModifyTask {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canModifyTask", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canRemoteConnect {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canRemoteConnect", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canRemoteLaunch {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canRemoteLaunch", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canSendMessage {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canSendMessage", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canUpdateWindows {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canUpdateWindows", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canViewNote {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canViewNote", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canViewPropertiesCertificates {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canViewPropertiesCertificates", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canViewPropertiesDatabase {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canViewPropertiesDatabase", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canViewPropertiesServer {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canViewPropertiesServer", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_canViewPropertiesWol {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_canViewPropertiesWol", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_checkWorkstationsOnlineStatus {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_checkWorkstationsOnlineStatus", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_configAgent {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_configAgent", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_editTasks {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_editTasks", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_exportCertificate {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_exportCertificate", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_GetStatus {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_GetStatus", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_importCertificate {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_importCertificate", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_install {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_install", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_manageLdap {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_manageLdap", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_manageUsers {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_manageUsers", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_remWks {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_remWks", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_shutdown {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_shutdown", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_upgrade {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_upgrade", resourceCulture);
            }
        }
        
        internal static string tag_cl_priv_name_wakeup {
            get {
                return ResourceManager.GetString("tag_cl_priv_name_wakeup", resourceCulture);
            }
        }
        
        internal static string tag_cl_PrivGroup_FCAdministrators {
            get {
                return ResourceManager.GetString("tag_cl_PrivGroup_FCAdministrators", resourceCulture);
            }
        }
        
        internal static string tag_cl_PrivGroup_FCGuests {
            get {
                return ResourceManager.GetString("tag_cl_PrivGroup_FCGuests", resourceCulture);
            }
        }
        
        internal static string tag_cl_PrivGroup_FCPowerUsers {
            get {
                return ResourceManager.GetString("tag_cl_PrivGroup_FCPowerUsers", resourceCulture);
            }
        }
        
        internal static string tag_cl_PrivGroup_FCUsers {
            get {
                return ResourceManager.GetString("tag_cl_PrivGroup_FCUsers", resourceCulture);
            }
        }
        
        internal static string tag_cl_PushAgentQueryMulti {
            get {
                return ResourceManager.GetString("tag_cl_PushAgentQueryMulti", resourceCulture);
            }
        }
        
        internal static string tag_cl_PushAgentQuerySingle {
            get {
                return ResourceManager.GetString("tag_cl_PushAgentQuerySingle", resourceCulture);
            }
        }
        
        internal static string tag_cl_PushAgentQueryTitle {
            get {
                return ResourceManager.GetString("tag_cl_PushAgentQueryTitle", resourceCulture);
            }
        }
        
        internal static string tag_cl_RestartRequired {
            get {
                return ResourceManager.GetString("tag_cl_RestartRequired", resourceCulture);
            }
        }
        
        internal static string tag_cl_StatusColumnName {
            get {
                return ResourceManager.GetString("tag_cl_StatusColumnName", resourceCulture);
            }
        }
        
        internal static string tag_cl_TaskNameAgentPush {
            get {
                return ResourceManager.GetString("tag_cl_TaskNameAgentPush", resourceCulture);
            }
        }
        
        internal static string tag_cl_TaskNameTestCredentials {
            get {
                return ResourceManager.GetString("tag_cl_TaskNameTestCredentials", resourceCulture);
            }
        }
        
        internal static string tag_cl_TaskNameUninstallWksAgent {
            get {
                return ResourceManager.GetString("tag_cl_TaskNameUninstallWksAgent", resourceCulture);
            }
        }
        
        internal static string tag_cl_TaskNameUpgradeWksAgent {
            get {
                return ResourceManager.GetString("tag_cl_TaskNameUpgradeWksAgent", resourceCulture);
            }
        }
        
        internal static string tag_cl_unableToRetrieveMsiProperty {
            get {
                return ResourceManager.GetString("tag_cl_unableToRetrieveMsiProperty", resourceCulture);
            }
        }
        
        internal static string tag_cl_UninstallWarning {
            get {
                return ResourceManager.GetString("tag_cl_UninstallWarning", resourceCulture);
            }
        }
        
        internal static string tag_cl_Unmanaged {
            get {
                return ResourceManager.GetString("tag_cl_Unmanaged", resourceCulture);
            }
        }
        
        internal static string tag_cl_UpgradeCodeNotForCoreAgentInstaller {
            get {
                return ResourceManager.GetString("tag_cl_UpgradeCodeNotForCoreAgentInstaller", resourceCulture);
            }
        }
        
        internal static string tag_clar_cannotInstallOnWin2000 {
            get {
                return ResourceManager.GetString("tag_clar_cannotInstallOnWin2000", resourceCulture);
            }
        }
        
        internal static string tag_clar_cannotInstallOnWinXpSpTooLow {
            get {
                return ResourceManager.GetString("tag_clar_cannotInstallOnWinXpSpTooLow", resourceCulture);
            }
        }
        
        internal static string tag_clar_CloudProductNeedToDiable {
            get {
                return ResourceManager.GetString("tag_clar_CloudProductNeedToDiable", resourceCulture);
            }
        }
        
        internal static string tag_clar_CloudVersionOfthisProductInstalled {
            get {
                return ResourceManager.GetString("tag_clar_CloudVersionOfthisProductInstalled", resourceCulture);
            }
        }
        
        internal static string tag_clar_CommunicationError {
            get {
                return ResourceManager.GetString("tag_clar_CommunicationError", resourceCulture);
            }
        }
        
        internal static string tag_clar_configAgent_invalidConfigXml {
            get {
                return ResourceManager.GetString("tag_clar_configAgent_invalidConfigXml", resourceCulture);
            }
        }
        
        internal static string tag_clar_CreateProcessError {
            get {
                return ResourceManager.GetString("tag_clar_CreateProcessError", resourceCulture);
            }
        }
        
        internal static string tag_clar_dns_resolve_Failed {
            get {
                return ResourceManager.GetString("tag_clar_dns_resolve_Failed", resourceCulture);
            }
        }
        
        internal static string tag_clar_EndpointNotFound {
            get {
                return ResourceManager.GetString("tag_clar_EndpointNotFound", resourceCulture);
            }
        }
        
        internal static string tag_clar_obvilixEwiClassNotFound {
            get {
                return ResourceManager.GetString("tag_clar_obvilixEwiClassNotFound", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_Exception {
            get {
                return ResourceManager.GetString("tag_clar_installError_Exception", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_LogonFailed {
            get {
                return ResourceManager.GetString("tag_clar_installError_LogonFailed", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_MethodFailed {
            get {
                return ResourceManager.GetString("tag_clar_installError_MethodFailed", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_MsiError1603 {
            get {
                return ResourceManager.GetString("tag_clar_installError_MsiError1603", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_NoFilesToUpload {
            get {
                return ResourceManager.GetString("tag_clar_installError_NoFilesToUpload", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_SendFileFailed {
            get {
                return ResourceManager.GetString("tag_clar_installError_SendFileFailed", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_VersionLessThanWks {
            get {
                return ResourceManager.GetString("tag_clar_installError_VersionLessThanWks", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_VersionReadFailed {
            get {
                return ResourceManager.GetString("tag_clar_installError_VersionReadFailed", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_VersionSameAsWks {
            get {
                return ResourceManager.GetString("tag_clar_installError_VersionSameAsWks", resourceCulture);
            }
        }
        
        internal static string tag_clar_installError_WmiError {
            get {
                return ResourceManager.GetString("tag_clar_installError_WmiError", resourceCulture);
            }
        }
        
        internal static string tag_clar_InsufficientDiskSpace {
            get {
                return ResourceManager.GetString("tag_clar_InsufficientDiskSpace", resourceCulture);
            }
        }
        
        internal static string tag_clar_InsufficientPrivileges {
            get {
                return ResourceManager.GetString("tag_clar_InsufficientPrivileges", resourceCulture);
            }
        }
        
        internal static string tag_clar_internalError {
            get {
                return ResourceManager.GetString("tag_clar_internalError", resourceCulture);
            }
        }
        
        internal static string tag_clar_LogonFailure {
            get {
                return ResourceManager.GetString("tag_clar_LogonFailure", resourceCulture);
            }
        }
        
        internal static string tag_clar_MachineInMaintenanceMode {
            get {
                return ResourceManager.GetString("tag_clar_MachineInMaintenanceMode", resourceCulture);
            }
        }
        
        internal static string tag_clar_macOsWorkstationCannotControlled {
            get {
                return ResourceManager.GetString("tag_clar_macOsWorkstationCannotControlled", resourceCulture);
            }
        }
        
        internal static string tag_clar_methodNotImplemented {
            get {
                return ResourceManager.GetString("tag_clar_methodNotImplemented", resourceCulture);
            }
        }
        
        internal static string tag_clar_noWolRelayForTargetContacted {
            get {
                return ResourceManager.GetString("tag_clar_noWolRelayForTargetContacted", resourceCulture);
            }
        }
        
        internal static string tag_clar_pingFailedForWolRelayForTarget {
            get {
                return ResourceManager.GetString("tag_clar_pingFailedForWolRelayForTarget", resourceCulture);
            }
        }
        
        internal static string tag_clar_ProductNotInstalled {
            get {
                return ResourceManager.GetString("tag_clar_ProductNotInstalled", resourceCulture);
            }
        }
        
        internal static string tag_clar_RemoteLaunch_OtherError {
            get {
                return ResourceManager.GetString("tag_clar_RemoteLaunch_OtherError", resourceCulture);
            }
        }
        
        internal static string tag_clar_RestartValidator_EventNotConfirmed {
            get {
                return ResourceManager.GetString("tag_clar_RestartValidator_EventNotConfirmed", resourceCulture);
            }
        }
        
        internal static string tag_clar_RestartValidator_NotRestarted {
            get {
                return ResourceManager.GetString("tag_clar_RestartValidator_NotRestarted", resourceCulture);
            }
        }
        
        internal static string tag_clar_SendFileTimedOut {
            get {
                return ResourceManager.GetString("tag_clar_SendFileTimedOut", resourceCulture);
            }
        }
        
        internal static string tag_clar_setReportPeriodFailed {
            get {
                return ResourceManager.GetString("tag_clar_setReportPeriodFailed", resourceCulture);
            }
        }
        
        internal static string tag_clar_ShutdownValidator_EventNotConfirmed {
            get {
                return ResourceManager.GetString("tag_clar_ShutdownValidator_EventNotConfirmed", resourceCulture);
            }
        }
        
        internal static string tag_clar_ShutdownValidator_EventNotReceived {
            get {
                return ResourceManager.GetString("tag_clar_ShutdownValidator_EventNotReceived", resourceCulture);
            }
        }
        
        internal static string tag_clar_switchServer_CertMismatch {
            get {
                return ResourceManager.GetString("tag_clar_switchServer_CertMismatch", resourceCulture);
            }
        }
        
        internal static string tag_clar_switchServer_Failed {
            get {
                return ResourceManager.GetString("tag_clar_switchServer_Failed", resourceCulture);
            }
        }
        
        internal static string tag_clar_SyncAction_UnexpectedStatus {
            get {
                return ResourceManager.GetString("tag_clar_SyncAction_UnexpectedStatus", resourceCulture);
            }
        }
        
        internal static string tag_clar_SyncAction_ValidationTimedOut {
            get {
                return ResourceManager.GetString("tag_clar_SyncAction_ValidationTimedOut", resourceCulture);
            }
        }
        
        internal static string tag_clar_UnauthorizedAccessToFile {
            get {
                return ResourceManager.GetString("tag_clar_UnauthorizedAccessToFile", resourceCulture);
            }
        }
        
        internal static string tag_clar_undesiredEventOrStatus {
            get {
                return ResourceManager.GetString("tag_clar_undesiredEventOrStatus", resourceCulture);
            }
        }
        
        internal static string tag_clar_uninstallError_Exception {
            get {
                return ResourceManager.GetString("tag_clar_uninstallError_Exception", resourceCulture);
            }
        }
        
        internal static string tag_clar_uninstallError_MethodFailed {
            get {
                return ResourceManager.GetString("tag_clar_uninstallError_MethodFailed", resourceCulture);
            }
        }
        
        internal static string tag_clar_uninstallError_StorageSpaceInUse {
            get {
                return ResourceManager.GetString("tag_clar_uninstallError_StorageSpaceInUse", resourceCulture);
            }
        }
        
        internal static string tag_clar_uninstallError_StorageSpaceMethodFailed {
            get {
                return ResourceManager.GetString("tag_clar_uninstallError_StorageSpaceMethodFailed", resourceCulture);
            }
        }
        
        internal static string tag_clar_uninstallError_WmiError {
            get {
                return ResourceManager.GetString("tag_clar_uninstallError_WmiError", resourceCulture);
            }
        }
        
        internal static string tag_clar_UpdatesNotInstalled {
            get {
                return ResourceManager.GetString("tag_clar_UpdatesNotInstalled", resourceCulture);
            }
        }
        
        internal static string tag_clar_WakeupValidator_ActionNotConfirmed {
            get {
                return ResourceManager.GetString("tag_clar_WakeupValidator_ActionNotConfirmed", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentAdminAccessError {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentAdminAccessError", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentAlreadyInstalled {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentAlreadyInstalled", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentConnectionFailure {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentConnectionFailure", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentDoesNotSupportThisAction {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentDoesNotSupportThisAction", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentInstalledSoCannotPush {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentInstalledSoCannotPush", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentNotPresent {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentNotPresent", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentOnConsoleComputerNotSupported {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentOnConsoleComputerNotSupported", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentRestartRequired {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentRestartRequired", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentTooNew {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentTooNew", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentTooOld {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentTooOld", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksAgentUninstalled {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentUninstalled", resourceCulture);
            }
        }

        internal static string tag_clar_wksAgentVersionLessThanConsole {
            get {
                return ResourceManager.GetString("tag_clar_wksAgentVersionLessThanConsole", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksCannotFindAgentVersion {
            get {
                return ResourceManager.GetString("tag_clar_wksCannotFindAgentVersion", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksInstallerConfigError_CannotAddAcctInfoToMsi {
            get {
                return ResourceManager.GetString("tag_clar_wksInstallerConfigError_CannotAddAcctInfoToMsi", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksInstallerConfigError_ServerCannotGenerateWksInstallerForCustomization {
            get {
                return ResourceManager.GetString("tag_clar_wksInstallerConfigError_ServerCannotGenerateWksInstallerForCustomization", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksInstallerConfigError_ServerCannotRetrievePublicKey {
            get {
                return ResourceManager.GetString("tag_clar_wksInstallerConfigError_ServerCannotRetrievePublicKey", resourceCulture);
            }
        }
        
        internal static string tag_clar_wksNotManagedByThisConsole {
            get {
                return ResourceManager.GetString("tag_clar_wksNotManagedByThisConsole", resourceCulture);
            }
        }
        
        internal static string tag_clar_wmiException {
            get {
                return ResourceManager.GetString("tag_clar_wmiException", resourceCulture);
            }
        }
        
        internal static string tag_clar_wmiExceptionClassNotFound {
            get {
                return ResourceManager.GetString("tag_clar_wmiExceptionClassNotFound", resourceCulture);
            }
        }
        
        internal static string tag_clar_wmiLostConnection {
            get {
                return ResourceManager.GetString("tag_clar_wmiLostConnection", resourceCulture);
            }
        }
        
        internal static string tag_clar_wmiNotConnected {
            get {
                return ResourceManager.GetString("tag_clar_wmiNotConnected", resourceCulture);
            }
        }
        
        internal static string tag_consoleCSC_InitFailedCreatingLoadins {
            get {
                return ResourceManager.GetString("tag_consoleCSC_InitFailedCreatingLoadins", resourceCulture);
            }
        }
        
        internal static string tag_consoleCSC_InitFailedDuplexClients {
            get {
                return ResourceManager.GetString("tag_consoleCSC_InitFailedDuplexClients", resourceCulture);
            }
        }
        
        internal static string tag_consoleCSC_InitFailedInitLoadins {
            get {
                return ResourceManager.GetString("tag_consoleCSC_InitFailedInitLoadins", resourceCulture);
            }
        }
        
        internal static string tag_ConsoleInitFailed_DatabaseCanNotBeCreated {
            get {
                return ResourceManager.GetString("tag_ConsoleInitFailed_DatabaseCanNotBeCreated", resourceCulture);
            }
        }
        
        internal static string tag_ConsoleInitFailed_DatabaseDowngradeNotSupported {
            get {
                return ResourceManager.GetString("tag_ConsoleInitFailed_DatabaseDowngradeNotSupported", resourceCulture);
            }
        }
        
        internal static string tag_ConsoleInitFailed_DatabaseUpgradeFailed {
            get {
                return ResourceManager.GetString("tag_ConsoleInitFailed_DatabaseUpgradeFailed", resourceCulture);
            }
        }
        
        internal static string tag_ConsoleInitFailed_NoDatabaseServerChosen {
            get {
                return ResourceManager.GetString("tag_ConsoleInitFailed_NoDatabaseServerChosen", resourceCulture);
            }
        }
        
        internal static string tag_ConsoleInitFailed_NoDatabaseServers {
            get {
                return ResourceManager.GetString("tag_ConsoleInitFailed_NoDatabaseServers", resourceCulture);
            }
        }
        
        internal static string tag_ConsoleInitFailed_SqlServerServiceRestart {
            get {
                return ResourceManager.GetString("tag_ConsoleInitFailed_SqlServerServiceRestart", resourceCulture);
            }
        }
        
        internal static string tag_coreServer_lostConnection_Reconnecting {
            get {
                return ResourceManager.GetString("tag_coreServer_lostConnection_Reconnecting", resourceCulture);
            }
        }
        
        internal static string tag_coreServerConnect_connectionMessage {
            get {
                return ResourceManager.GetString("tag_coreServerConnect_connectionMessage", resourceCulture);
            }
        }
        
        internal static string tag_coreServerConnect_ConnectionWithDifferentUserAlreadyExists {
            get {
                return ResourceManager.GetString("tag_coreServerConnect_ConnectionWithDifferentUserAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_coreServerConnect_ConnectionWithSameUserAlreadyExists {
            get {
                return ResourceManager.GetString("tag_coreServerConnect_ConnectionWithSameUserAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_coreServerConnect_title {
            get {
                return ResourceManager.GetString("tag_coreServerConnect_title", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_ConnectedToMessage {
            get {
                return ResourceManager.GetString("tag_coreServerNode_ConnectedToMessage", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_connectedViewTitle {
            get {
                return ResourceManager.GetString("tag_coreServerNode_connectedViewTitle", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_connectErrorCannotFindServer {
            get {
                return ResourceManager.GetString("tag_coreServerNode_connectErrorCannotFindServer", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_connectErrorInvalidLogin {
            get {
                return ResourceManager.GetString("tag_coreServerNode_connectErrorInvalidLogin", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_connectErrorLost {
            get {
                return ResourceManager.GetString("tag_coreServerNode_connectErrorLost", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_connectErrorTitle {
            get {
                return ResourceManager.GetString("tag_coreServerNode_connectErrorTitle", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_disconnectedViewMessage {
            get {
                return ResourceManager.GetString("tag_coreServerNode_disconnectedViewMessage", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_disconnectedViewTitle {
            get {
                return ResourceManager.GetString("tag_coreServerNode_disconnectedViewTitle", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_notInitializedViewMessage {
            get {
                return ResourceManager.GetString("tag_coreServerNode_notInitializedViewMessage", resourceCulture);
            }
        }
        
        internal static string tag_coreServerNode_notInitializedViewTitle {
            get {
                return ResourceManager.GetString("tag_coreServerNode_notInitializedViewTitle", resourceCulture);
            }
        }

        internal static string tag_coreServiceClient_statusCreatingObjects {
            get {
                return ResourceManager.GetString("tag_coreServiceClient_statusCreatingObjects", resourceCulture);
            }
        }
        
        internal static string tag_coreServiceClient_statusTestingConnection {
            get {
                return ResourceManager.GetString("tag_coreServiceClient_statusTestingConnection", resourceCulture);
            }
        }
        
        internal static string tag_coreServiceClient_validateLoadins {
            get {
                return ResourceManager.GetString("tag_coreServiceClient_validateLoadins", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_apply_settings {
            get {
                return ResourceManager.GetString("tag_coresetup_apply_settings", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_certificate_success_config {
            get {
                return ResourceManager.GetString("tag_coresetup_certificate_success_config", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_certificate_success_create {
            get {
                return ResourceManager.GetString("tag_coresetup_certificate_success_create", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_config_certificate {
            get {
                return ResourceManager.GetString("tag_coresetup_config_certificate", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_create_config_certificate {
            get {
                return ResourceManager.GetString("tag_coresetup_create_config_certificate", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_db_about_to_create {
            get {
                return ResourceManager.GetString("tag_coresetup_db_about_to_create", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_db_create_complete {
            get {
                return ResourceManager.GetString("tag_coresetup_db_create_complete", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_finalize {
            get {
                return ResourceManager.GetString("tag_coresetup_finalize", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_loadin_already_in_progress {
            get {
                return ResourceManager.GetString("tag_coresetup_loadin_already_in_progress", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_loadin_file_not_found {
            get {
                return ResourceManager.GetString("tag_coresetup_loadin_file_not_found", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_loadin_install {
            get {
                return ResourceManager.GetString("tag_coresetup_loadin_install", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_loadin_install_fail {
            get {
                return ResourceManager.GetString("tag_coresetup_loadin_install_fail", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_loadin_install_success {
            get {
                return ResourceManager.GetString("tag_coresetup_loadin_install_success", resourceCulture);
            }
        }
    }
}
