namespace Obvilix.Console.Common {
    using System;
    
    
    internal partial class CoreResources {
        
        internal static string tag_coresetup_loadin_install_timeout {
            get {
                return ResourceManager.GetString("tag_coresetup_loadin_install_timeout", resourceCulture);
            }
        }
        
        internal static string tag_coresetup_loadin_installing {
            get {
                return ResourceManager.GetString("tag_coresetup_loadin_installing", resourceCulture);
            }
        }
        
        internal static string tag_cpc_BackupFailedMessage {
            get {
                return ResourceManager.GetString("tag_cpc_BackupFailedMessage", resourceCulture);
            }
        }
        
        internal static string tag_cpc_BackupFailedTitle {
            get {
                return ResourceManager.GetString("tag_cpc_BackupFailedTitle", resourceCulture);
            }
        }
        
        internal static string tag_cpc_ChangeDatabaseMessage {
            get {
                return ResourceManager.GetString("tag_cpc_ChangeDatabaseMessage", resourceCulture);
            }
        }
        
        internal static string tag_cpc_ChangeDatabaseTitle {
            get {
                return ResourceManager.GetString("tag_cpc_ChangeDatabaseTitle", resourceCulture);
            }
        }
        
        internal static string tag_cpc_DbBrowseForServers {
            get {
                return ResourceManager.GetString("tag_cpc_DbBrowseForServers", resourceCulture);
            }
        }
        
        internal static string tag_cpc_MaximalValueIs {
            get {
                return ResourceManager.GetString("tag_cpc_MaximalValueIs", resourceCulture);
            }
        }
        
        internal static string tag_cpc_MinimalValueIs {
            get {
                return ResourceManager.GetString("tag_cpc_MinimalValueIs", resourceCulture);
            }
        }
        
        internal static string tag_cpc_ServerCertExportFailed {
            get {
                return ResourceManager.GetString("tag_cpc_ServerCertExportFailed", resourceCulture);
            }
        }
        
        internal static string tag_cpc_ServerCertRetrieveFailed {
            get {
                return ResourceManager.GetString("tag_cpc_ServerCertRetrieveFailed", resourceCulture);
            }
        }
        
        internal static string tag_cpc_WrongFomat {
            get {
                return ResourceManager.GetString("tag_cpc_WrongFomat", resourceCulture);
            }
        }
        
        internal static string tag_crd_WksAlreadyInGroupReplaceQuery {
            get {
                return ResourceManager.GetString("tag_crd_WksAlreadyInGroupReplaceQuery", resourceCulture);
            }
        }
        
        internal static string tag_CreatedMsiOk {
            get {
                return ResourceManager.GetString("tag_CreatedMsiOk", resourceCulture);
            }
        }
        
        internal static string tag_crn_ConnectToServerAction {
            get {
                return ResourceManager.GetString("tag_crn_ConnectToServerAction", resourceCulture);
            }
        }
        
        internal static string tag_crn_ConnectToServerDescription {
            get {
                return ResourceManager.GetString("tag_crn_ConnectToServerDescription", resourceCulture);
            }
        }
        
        internal static string tag_crn_DiscoveredWorkstationsOrgNodeName {
            get {
                return ResourceManager.GetString("tag_crn_DiscoveredWorkstationsOrgNodeName", resourceCulture);
            }
        }
        
        internal static string tag_crn_GroupNotFound {
            get {
                return ResourceManager.GetString("tag_crn_GroupNotFound", resourceCulture);
            }
        }
        
        internal static string tag_crn_WorkstationsOrgNodeName {
            get {
                return ResourceManager.GetString("tag_crn_WorkstationsOrgNodeName", resourceCulture);
            }
        }
        
        internal static string tag_cs_AccessDenied {
            get {
                return ResourceManager.GetString("tag_cs_AccessDenied", resourceCulture);
            }
        }
        
        internal static string tag_cs_AddDatabaseAccessFailedWithPasswordPolicyError {
            get {
                return ResourceManager.GetString("tag_cs_AddDatabaseAccessFailedWithPasswordPolicyError", resourceCulture);
            }
        }
        
        internal static string tag_cs_AddDatabaseAccessFailedWithServerPrincipalExistsError {
            get {
                return ResourceManager.GetString("tag_cs_AddDatabaseAccessFailedWithServerPrincipalExistsError", resourceCulture);
            }
        }
        
        internal static string tag_cs_AddDatabaseAccessFailedWithUnrecognizedError {
            get {
                return ResourceManager.GetString("tag_cs_AddDatabaseAccessFailedWithUnrecognizedError", resourceCulture);
            }
        }
        
        internal static string tag_cs_AddDatabaseAccessFailedWithUserExistsButCouldNotAddRoleError {
            get {
                return ResourceManager.GetString("tag_cs_AddDatabaseAccessFailedWithUserExistsButCouldNotAddRoleError", resourceCulture);
            }
        }
        
        internal static string tag_cs_AddDatabaseAccessFailedWithWindowsAuthOnlyError {
            get {
                return ResourceManager.GetString("tag_cs_AddDatabaseAccessFailedWithWindowsAuthOnlyError", resourceCulture);
            }
        }
        
        internal static string tag_cs_AddDatabaseAccessFailedWithWindowsPrincipalNotFoundError {
            get {
                return ResourceManager.GetString("tag_cs_AddDatabaseAccessFailedWithWindowsPrincipalNotFoundError", resourceCulture);
            }
        }
        
        internal static string tag_cs_AskAuthDBAdmin {
            get {
                return ResourceManager.GetString("tag_cs_AskAuthDBAdmin", resourceCulture);
            }
        }
        
        internal static string tag_cs_AskForAuthDBAdmin {
            get {
                return ResourceManager.GetString("tag_cs_AskForAuthDBAdmin", resourceCulture);
            }
        }
        
        internal static string tag_cs_CantAccessDBServerDlgTitle {
            get {
                return ResourceManager.GetString("tag_cs_CantAccessDBServerDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_cs_CantCreateDBDlgTitle {
            get {
                return ResourceManager.GetString("tag_cs_CantCreateDBDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_cs_cantInitConsoleWithoutCreatingDB {
            get {
                return ResourceManager.GetString("tag_cs_cantInitConsoleWithoutCreatingDB", resourceCulture);
            }
        }
        
        internal static string tag_cs_CertificateName {
            get {
                return ResourceManager.GetString("tag_cs_CertificateName", resourceCulture);
            }
        }
        
        internal static string tag_cs_CertificateNameAlreadyExists {
            get {
                return ResourceManager.GetString("tag_cs_CertificateNameAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_cs_CertificatePassword {
            get {
                return ResourceManager.GetString("tag_cs_CertificatePassword", resourceCulture);
            }
        }
        
        internal static string tag_cs_CertificatePswIncorrect {
            get {
                return ResourceManager.GetString("tag_cs_CertificatePswIncorrect", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConfigStepsFailed {
            get {
                return ResourceManager.GetString("tag_cs_ConfigStepsFailed", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConfigurationSteps {
            get {
                return ResourceManager.GetString("tag_cs_ConfigurationSteps", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConnectionToDBServerFailed {
            get {
                return ResourceManager.GetString("tag_cs_ConnectionToDBServerFailed", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConnectionToDBServerFailedWithAccountDisabledError {
            get {
                return ResourceManager.GetString("tag_cs_ConnectionToDBServerFailedWithAccountDisabledError", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConnectionToDBServerFailedWithNotReachableError {
            get {
                return ResourceManager.GetString("tag_cs_ConnectionToDBServerFailedWithNotReachableError", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConnectionToDBServerFailedWithPasswordChangeRequiredError {
            get {
                return ResourceManager.GetString("tag_cs_ConnectionToDBServerFailedWithPasswordChangeRequiredError", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConnectionToDBServerFailedWithUnrecognizedError {
            get {
                return ResourceManager.GetString("tag_cs_ConnectionToDBServerFailedWithUnrecognizedError", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConnectionToDBServerFailedWithWindowsAuthOnlyError {
            get {
                return ResourceManager.GetString("tag_cs_ConnectionToDBServerFailedWithWindowsAuthOnlyError", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConnectionToDBServerFailedWithWindowsPrincipalError {
            get {
                return ResourceManager.GetString("tag_cs_ConnectionToDBServerFailedWithWindowsPrincipalError", resourceCulture);
            }
        }
        
        internal static string tag_cs_ConsoleInitFailedTitle {
            get {
                return ResourceManager.GetString("tag_cs_ConsoleInitFailedTitle", resourceCulture);
            }
        }
        
        internal static string tag_cs_CoreAdminUserInvalid {
            get {
                return ResourceManager.GetString("tag_cs_CoreAdminUserInvalid", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateCoreDatabaseCaption {
            get {
                return ResourceManager.GetString("tag_cs_CreateCoreDatabaseCaption", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateCoreDatabaseMessage {
            get {
                return ResourceManager.GetString("tag_cs_CreateCoreDatabaseMessage", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateDBConnection {
            get {
                return ResourceManager.GetString("tag_cs_CreateDBConnection", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateMembershipDatabaseCaption {
            get {
                return ResourceManager.GetString("tag_cs_CreateMembershipDatabaseCaption", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateMembershipDatabaseMessage {
            get {
                return ResourceManager.GetString("tag_cs_CreateMembershipDatabaseMessage", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateNewDBOnServer {
            get {
                return ResourceManager.GetString("tag_cs_CreateNewDBOnServer", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateNewDBOnServerDlgTitle {
            get {
                return ResourceManager.GetString("tag_cs_CreateNewDBOnServerDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateReportingDatabaseCaption {
            get {
                return ResourceManager.GetString("tag_cs_CreateReportingDatabaseCaption", resourceCulture);
            }
        }
        
        internal static string tag_cs_CreateReportingDatabaseMessage {
            get {
                return ResourceManager.GetString("tag_cs_CreateReportingDatabaseMessage", resourceCulture);
            }
        }
        
        internal static string tag_cs_DatabaseError {
            get {
                return ResourceManager.GetString("tag_cs_DatabaseError", resourceCulture);
            }
        }
        
        internal static string tag_cs_DefaultCertificateName {
            get {
                return ResourceManager.GetString("tag_cs_DefaultCertificateName", resourceCulture);
            }
        }
        
        internal static string tag_cs_DiscoveryTimedOut {
            get {
                return ResourceManager.GetString("tag_cs_DiscoveryTimedOut", resourceCulture);
            }
        }
        
        internal static string tag_cs_ErrorOfAuthDBAdmin {
            get {
                return ResourceManager.GetString("tag_cs_ErrorOfAuthDBAdmin", resourceCulture);
            }
        }
        
        internal static string tag_cs_ExportPublicKeyFileExists {
            get {
                return ResourceManager.GetString("tag_cs_ExportPublicKeyFileExists", resourceCulture);
            }
        }
        
        internal static string tag_cs_FailedToCommunicateWithService {
            get {
                return ResourceManager.GetString("tag_cs_FailedToCommunicateWithService", resourceCulture);
            }
        }
        
        internal static string tag_cs_FailedToCreateorUpdateTableDefinition {
            get {
                return ResourceManager.GetString("tag_cs_FailedToCreateorUpdateTableDefinition", resourceCulture);
            }
        }
        
        internal static string tag_cs_FailedToInit_UnauthAccess {
            get {
                return ResourceManager.GetString("tag_cs_FailedToInit_UnauthAccess", resourceCulture);
            }
        }
        
        internal static string tag_cs_FailedToPopulateMappingTable {
            get {
                return ResourceManager.GetString("tag_cs_FailedToPopulateMappingTable", resourceCulture);
            }
        }
        
        internal static string tag_cs_FailedToResetODBCache {
            get {
                return ResourceManager.GetString("tag_cs_FailedToResetODBCache", resourceCulture);
            }
        }
        
        internal static string tag_cs_FailedToUpgradeTableDefinition {
            get {
                return ResourceManager.GetString("tag_cs_FailedToUpgradeTableDefinition", resourceCulture);
            }
        }
        
        internal static string tag_cs_ObvilixCoreAdminPassword {
            get {
                return ResourceManager.GetString("tag_cs_ObvilixCoreAdminPassword", resourceCulture);
            }
        }
        
        internal static string tag_cs_ObvilixCoreAdminUser {
            get {
                return ResourceManager.GetString("tag_cs_ObvilixCoreAdminUser", resourceCulture);
            }
        }
        
        internal static string tag_cs_ObvilixCoreSetupTitle {
            get {
                return ResourceManager.GetString("tag_cs_ObvilixCoreSetupTitle", resourceCulture);
            }
        }
        
        internal static string tag_cs_FileAlreadyExists {
            get {
                return ResourceManager.GetString("tag_cs_FileAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_cs_Hidden {
            get {
                return ResourceManager.GetString("tag_cs_Hidden", resourceCulture);
            }
        }
        
        internal static string tag_cs_ImportCertificateErrorCaption {
            get {
                return ResourceManager.GetString("tag_cs_ImportCertificateErrorCaption", resourceCulture);
            }
        }
        
        internal static string tag_cs_ImportCertificateRrror {
            get {
                return ResourceManager.GetString("tag_cs_ImportCertificateRrror", resourceCulture);
            }
        }
        
        internal static string tag_cs_IncorrectCertificatePassword {
            get {
                return ResourceManager.GetString("tag_cs_IncorrectCertificatePassword", resourceCulture);
            }
        }
        
        internal static string tag_cs_InitialWizardPrivateKeyFolder {
            get {
                return ResourceManager.GetString("tag_cs_InitialWizardPrivateKeyFolder", resourceCulture);
            }
        }
        
        internal static string tag_cs_InitialWizardPublicKeyFolder {
            get {
                return ResourceManager.GetString("tag_cs_InitialWizardPublicKeyFolder", resourceCulture);
            }
        }
        
        internal static string tag_cs_InitWizardAborted {
            get {
                return ResourceManager.GetString("tag_cs_InitWizardAborted", resourceCulture);
            }
        }
        
        internal static string tag_cs_InitWizardCaption {
            get {
                return ResourceManager.GetString("tag_cs_InitWizardCaption", resourceCulture);
            }
        }
        
        internal static string tag_cs_InitWizardLabel {
            get {
                return ResourceManager.GetString("tag_cs_InitWizardLabel", resourceCulture);
            }
        }
        
        internal static string tag_cs_InitWizardStepFailed {
            get {
                return ResourceManager.GetString("tag_cs_InitWizardStepFailed", resourceCulture);
            }
        }
        
        internal static string tag_cs_InvalidCertificateError {
            get {
                return ResourceManager.GetString("tag_cs_InvalidCertificateError", resourceCulture);
            }
        }
        
        internal static string tag_cs_InvalidCertificateNameFormat {
            get {
                return ResourceManager.GetString("tag_cs_InvalidCertificateNameFormat", resourceCulture);
            }
        }
        
        internal static string tag_cs_loadin_dll_not_found {
            get {
                return ResourceManager.GetString("tag_cs_loadin_dll_not_found", resourceCulture);
            }
        }
        
        internal static string tag_cs_LoginId {
            get {
                return ResourceManager.GetString("tag_cs_LoginId", resourceCulture);
            }
        }
        
        internal static string tag_cs_LookingForDBServers {
            get {
                return ResourceManager.GetString("tag_cs_LookingForDBServers", resourceCulture);
            }
        }
        
        internal static string tag_cs_MissingDBConfigInfo {
            get {
                return ResourceManager.GetString("tag_cs_MissingDBConfigInfo", resourceCulture);
            }
        }
        
        internal static string tag_cs_MissingExportPublicKeyFile {
            get {
                return ResourceManager.GetString("tag_cs_MissingExportPublicKeyFile", resourceCulture);
            }
        }
        
        internal static string tag_cs_MissingImportCertificateFile {
            get {
                return ResourceManager.GetString("tag_cs_MissingImportCertificateFile", resourceCulture);
            }
        }
        
        internal static string tag_cs_MissingPrivateKeyFile {
            get {
                return ResourceManager.GetString("tag_cs_MissingPrivateKeyFile", resourceCulture);
            }
        }
        
        internal static string tag_cs_MissingPublicKeyFile {
            get {
                return ResourceManager.GetString("tag_cs_MissingPublicKeyFile", resourceCulture);
            }
        }
        
        internal static string tag_cs_multipleInstancesError {
            get {
                return ResourceManager.GetString("tag_cs_multipleInstancesError", resourceCulture);
            }
        }
        
        internal static string tag_cs_NoAccessToDBServer {
            get {
                return ResourceManager.GetString("tag_cs_NoAccessToDBServer", resourceCulture);
            }
        }
        
        internal static string tag_cs_OverwriteFile {
            get {
                return ResourceManager.GetString("tag_cs_OverwriteFile", resourceCulture);
            }
        }
        
        internal static string tag_cs_OverwritePfxFile {
            get {
                return ResourceManager.GetString("tag_cs_OverwritePfxFile", resourceCulture);
            }
        }
        
        internal static string tag_cs_PrinterNotFound {
            get {
                return ResourceManager.GetString("tag_cs_PrinterNotFound", resourceCulture);
            }
        }
        
        internal static string tag_cs_PrivateKeyFileExists {
            get {
                return ResourceManager.GetString("tag_cs_PrivateKeyFileExists", resourceCulture);
            }
        }
        
        internal static string tag_cs_PrivateKeyLocation {
            get {
                return ResourceManager.GetString("tag_cs_PrivateKeyLocation", resourceCulture);
            }
        }
        
        internal static string tag_cs_PropertiesSheetTitle {
            get {
                return ResourceManager.GetString("tag_cs_PropertiesSheetTitle", resourceCulture);
            }
        }
        
        internal static string tag_cs_PswStrength {
            get {
                return ResourceManager.GetString("tag_cs_PswStrength", resourceCulture);
            }
        }
        
        internal static string tag_cs_PublicKeyFileExists {
            get {
                return ResourceManager.GetString("tag_cs_PublicKeyFileExists", resourceCulture);
            }
        }
        
        internal static string tag_cs_PublicKeyLocation {
            get {
                return ResourceManager.GetString("tag_cs_PublicKeyLocation", resourceCulture);
            }
        }
        
        internal static string tag_cs_RestartCoreSetup {
            get {
                return ResourceManager.GetString("tag_cs_RestartCoreSetup", resourceCulture);
            }
        }
        
        internal static string tag_cs_ServerNotAccessible {
            get {
                return ResourceManager.GetString("tag_cs_ServerNotAccessible", resourceCulture);
            }
        }
        
        internal static string tag_cs_SqlAuthInstance {
            get {
                return ResourceManager.GetString("tag_cs_SqlAuthInstance", resourceCulture);
            }
        }
        
        internal static string tag_cs_SqlDatabaseName {
            get {
                return ResourceManager.GetString("tag_cs_SqlDatabaseName", resourceCulture);
            }
        }
        
        internal static string tag_cs_SQLMustBeInstalled {
            get {
                return ResourceManager.GetString("tag_cs_SQLMustBeInstalled", resourceCulture);
            }
        }
        
        internal static string tag_cs_SqlServer_Instance {
            get {
                return ResourceManager.GetString("tag_cs_SqlServer_Instance", resourceCulture);
            }
        }
        
        internal static string tag_cs_SqlServerAuth {
            get {
                return ResourceManager.GetString("tag_cs_SqlServerAuth", resourceCulture);
            }
        }
        
        internal static string tag_cs_UserNotHaveDBAccessPermission {
            get {
                return ResourceManager.GetString("tag_cs_UserNotHaveDBAccessPermission", resourceCulture);
            }
        }
        
        internal static string tag_cs_WhereToSaveFile {
            get {
                return ResourceManager.GetString("tag_cs_WhereToSaveFile", resourceCulture);
            }
        }
        
        internal static string tag_cs_WindowsAuth {
            get {
                return ResourceManager.GetString("tag_cs_WindowsAuth", resourceCulture);
            }
        }
        
        internal static string tag_cs_WrongOrMissingFileName {
            get {
                return ResourceManager.GetString("tag_cs_WrongOrMissingFileName", resourceCulture);
            }
        }
        
        internal static string tag_csc_VersionMismatch_OldConsole {
            get {
                return ResourceManager.GetString("tag_csc_VersionMismatch_OldConsole", resourceCulture);
            }
        }
        
        internal static string tag_csc_VersionMismatch_OldServer {
            get {
                return ResourceManager.GetString("tag_csc_VersionMismatch_OldServer", resourceCulture);
            }
        }
        
        internal static string tag_csn_ChangePasswordActionDescription {
            get {
                return ResourceManager.GetString("tag_csn_ChangePasswordActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_csn_ChangePasswordActionName {
            get {
                return ResourceManager.GetString("tag_csn_ChangePasswordActionName", resourceCulture);
            }
        }
        
        internal static string tag_csn_CheckPathAndTryAgain {
            get {
                return ResourceManager.GetString("tag_csn_CheckPathAndTryAgain", resourceCulture);
            }
        }
        
        internal static string tag_csn_ConnectActionDescription {
            get {
                return ResourceManager.GetString("tag_csn_ConnectActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_csn_ConnectActionName {
            get {
                return ResourceManager.GetString("tag_csn_ConnectActionName", resourceCulture);
            }
        }
        
        internal static string tag_csn_CreateAgentActionDescription {
            get {
                return ResourceManager.GetString("tag_csn_CreateAgentActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_csn_CreateAgentActionName {
            get {
                return ResourceManager.GetString("tag_csn_CreateAgentActionName", resourceCulture);
            }
        }
        
        internal static string tag_csn_DisconnectActionDescription {
            get {
                return ResourceManager.GetString("tag_csn_DisconnectActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_csn_DisconnectActionName {
            get {
                return ResourceManager.GetString("tag_csn_DisconnectActionName", resourceCulture);
            }
        }
        
        internal static string tag_csn_ExportCertificateActionDescription {
            get {
                return ResourceManager.GetString("tag_csn_ExportCertificateActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_csn_ExportCertificateActionName {
            get {
                return ResourceManager.GetString("tag_csn_ExportCertificateActionName", resourceCulture);
            }
        }
        
        internal static string tag_csn_FCSDisconnected {
            get {
                return ResourceManager.GetString("tag_csn_FCSDisconnected", resourceCulture);
            }
        }
        
        internal static string tag_csn_ImportCertificateActionDescription {
            get {
                return ResourceManager.GetString("tag_csn_ImportCertificateActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_csn_ImportCertificateActionName {
            get {
                return ResourceManager.GetString("tag_csn_ImportCertificateActionName", resourceCulture);
            }
        }
        
        internal static string tag_csn_ManageUsersActionDescription {
            get {
                return ResourceManager.GetString("tag_csn_ManageUsersActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_csn_ManageUsersActionName {
            get {
                return ResourceManager.GetString("tag_csn_ManageUsersActionName", resourceCulture);
            }
        }
        
        internal static string tag_csn_PathNotExist {
            get {
                return ResourceManager.GetString("tag_csn_PathNotExist", resourceCulture);
            }
        }
        
        internal static string tag_csn_PermissionDenied {
            get {
                return ResourceManager.GetString("tag_csn_PermissionDenied", resourceCulture);
            }
        }
        
        internal static string tag_csn_Reconnecting {
            get {
                return ResourceManager.GetString("tag_csn_Reconnecting", resourceCulture);
            }
        }
        
        internal static string tag_csn_SaveAs {
            get {
                return ResourceManager.GetString("tag_csn_SaveAs", resourceCulture);
            }
        }
        
        internal static string tag_csn_ServerExceedsNoOfConnections {
            get {
                return ResourceManager.GetString("tag_csn_ServerExceedsNoOfConnections", resourceCulture);
            }
        }
        
        internal static string tag_csn_StopReconnectActionDescription {
            get {
                return ResourceManager.GetString("tag_csn_StopReconnectActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_csn_StopReconnectActionName {
            get {
                return ResourceManager.GetString("tag_csn_StopReconnectActionName", resourceCulture);
            }
        }
        
        internal static string tag_daad_MaximumAuthRetriesReached {
            get {
                return ResourceManager.GetString("tag_daad_MaximumAuthRetriesReached", resourceCulture);
            }
        }
        
        internal static string tag_daad_PromptEnterPassword {
            get {
                return ResourceManager.GetString("tag_daad_PromptEnterPassword", resourceCulture);
            }
        }
        
        internal static string tag_daad_ReEnterWindowsUserNameFormat {
            get {
                return ResourceManager.GetString("tag_daad_ReEnterWindowsUserNameFormat", resourceCulture);
            }
        }
        
        internal static string tag_daad_UserNamePwdNotHaveAccess {
            get {
                return ResourceManager.GetString("tag_daad_UserNamePwdNotHaveAccess", resourceCulture);
            }
        }
        
        internal static string tag_daad_ValidationErrorDlgTitle {
            get {
                return ResourceManager.GetString("tag_daad_ValidationErrorDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_dbpc_SqlServerAuthTooltip {
            get {
                return ResourceManager.GetString("tag_dbpc_SqlServerAuthTooltip", resourceCulture);
            }
        }
        
        internal static string tag_dbpc_WindowsAuthTooltip {
            get {
                return ResourceManager.GetString("tag_dbpc_WindowsAuthTooltip", resourceCulture);
            }
        }
        
        internal static string tag_deactivate_user_warning {
            get {
                return ResourceManager.GetString("tag_deactivate_user_warning", resourceCulture);
            }
        }
        
        internal static string tag_dp_DBPropTakeEffectOnConsoleRestart {
            get {
                return ResourceManager.GetString("tag_dp_DBPropTakeEffectOnConsoleRestart", resourceCulture);
            }
        }
        
        internal static string tag_dp_DeferDBPropChangesDlgTitle {
            get {
                return ResourceManager.GetString("tag_dp_DeferDBPropChangesDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_dpc_CantCreateDBDlgTitle {
            get {
                return ResourceManager.GetString("tag_dpc_CantCreateDBDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_dpc_CantUpdateDBPropWithoutPermission {
            get {
                return ResourceManager.GetString("tag_dpc_CantUpdateDBPropWithoutPermission", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionFailedDlgTitle {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionFailedDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionSucceededDlgTitle {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionSucceededDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionToDBServerFailedWithAccountDisabledError {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionToDBServerFailedWithAccountDisabledError", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionToDBServerFailedWithLoginFailedError {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionToDBServerFailedWithLoginFailedError", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionToDBServerFailedWithNotReachableError {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionToDBServerFailedWithNotReachableError", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionToDBServerFailedWithPasswordChangeRequiredError {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionToDBServerFailedWithPasswordChangeRequiredError", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionToDBServerFailedWithUnrecognizedError {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionToDBServerFailedWithUnrecognizedError", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionToDBServerFailedWithWindowsAuthOnlyError {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionToDBServerFailedWithWindowsAuthOnlyError", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ConnectionToDBServerFailedWithWindowsPrincipalError {
            get {
                return ResourceManager.GetString("tag_dpc_ConnectionToDBServerFailedWithWindowsPrincipalError", resourceCulture);
            }
        }
        
        internal static string tag_dpc_DatabaseCanNotBeCreated {
            get {
                return ResourceManager.GetString("tag_dpc_DatabaseCanNotBeCreated", resourceCulture);
            }
        }
        
        internal static string tag_dpc_PasswordNotMatchConfirmation {
            get {
                return ResourceManager.GetString("tag_dpc_PasswordNotMatchConfirmation", resourceCulture);
            }
        }
        
        internal static string tag_dpc_PromptEnterPassword {
            get {
                return ResourceManager.GetString("tag_dpc_PromptEnterPassword", resourceCulture);
            }
        }
        
        internal static string tag_dpc_PromptEnterUserName {
            get {
                return ResourceManager.GetString("tag_dpc_PromptEnterUserName", resourceCulture);
            }
        }
        
        internal static string tag_dpc_PromptForServerInstance {
            get {
                return ResourceManager.GetString("tag_dpc_PromptForServerInstance", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ServerInstanceFormat {
            get {
                return ResourceManager.GetString("tag_dpc_ServerInstanceFormat", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ServerStatusUnknwonMessage {
            get {
                return ResourceManager.GetString("tag_dpc_ServerStatusUnknwonMessage", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ServerStatusUnknwonTitle {
            get {
                return ResourceManager.GetString("tag_dpc_ServerStatusUnknwonTitle", resourceCulture);
            }
        }
        
        internal static string tag_dpc_SqlServerServiceRestart {
            get {
                return ResourceManager.GetString("tag_dpc_SqlServerServiceRestart", resourceCulture);
            }
        }
        
        internal static string tag_dpc_SuccessfulDBConnect {
            get {
                return ResourceManager.GetString("tag_dpc_SuccessfulDBConnect", resourceCulture);
            }
        }
        
        internal static string tag_dpc_ValidationErrorDlgTitle {
            get {
                return ResourceManager.GetString("tag_dpc_ValidationErrorDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_dpc_WizardMustBeRunMessage {
            get {
                return ResourceManager.GetString("tag_dpc_WizardMustBeRunMessage", resourceCulture);
            }
        }
        
        internal static string tag_dpc_WizardMustBeRunTitle {
            get {
                return ResourceManager.GetString("tag_dpc_WizardMustBeRunTitle", resourceCulture);
            }
        }
    }
}
