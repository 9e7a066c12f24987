namespace Obvilix.Console.Common {
    using System;
    
    
    internal partial class CoreResources {
        
        internal static string tag_dpc_WouldYouLikeToReturnAndReview {
            get {
                return ResourceManager.GetString("tag_dpc_WouldYouLikeToReturnAndReview", resourceCulture);
            }
        }
        
        internal static string tag_dsaClient_DownloadingWorkstationData {
            get {
                return ResourceManager.GetString("tag_dsaClient_DownloadingWorkstationData", resourceCulture);
            }
        }
        
        internal static string tag_edit_user_password_warning {
            get {
                return ResourceManager.GetString("tag_edit_user_password_warning", resourceCulture);
            }
        }
        
        internal static string tag_editBehaviour_LongActiveTimeText {
            get {
                return ResourceManager.GetString("tag_editBehaviour_LongActiveTimeText", resourceCulture);
            }
        }
        
        internal static string tag_editBehaviour_LongActiveTimeTitle {
            get {
                return ResourceManager.GetString("tag_editBehaviour_LongActiveTimeTitle", resourceCulture);
            }
        }
        
        internal static string tag_em_InvalidCredentialsForSMTPServer {
            get {
                return ResourceManager.GetString("tag_em_InvalidCredentialsForSMTPServer", resourceCulture);
            }
        }
        
        internal static string tag_em_InvalidEmailFormat {
            get {
                return ResourceManager.GetString("tag_em_InvalidEmailFormat", resourceCulture);
            }
        }
        
        internal static string tag_em_InvalidRecipientsFound {
            get {
                return ResourceManager.GetString("tag_em_InvalidRecipientsFound", resourceCulture);
            }
        }
        
        internal static string tag_em_MustIssueStartTlsFirst {
            get {
                return ResourceManager.GetString("tag_em_MustIssueStartTlsFirst", resourceCulture);
            }
        }
        
        internal static string tag_em_NullEmailMessage {
            get {
                return ResourceManager.GetString("tag_em_NullEmailMessage", resourceCulture);
            }
        }
        
        internal static string tag_em_NullRecipientsFound {
            get {
                return ResourceManager.GetString("tag_em_NullRecipientsFound", resourceCulture);
            }
        }
        
        internal static string tag_em_SMTPServerNotConfigured {
            get {
                return ResourceManager.GetString("tag_em_SMTPServerNotConfigured", resourceCulture);
            }
        }
        
        internal static string tag_EnterpriseConsoleProductDescription {
            get {
                return ResourceManager.GetString("tag_EnterpriseConsoleProductDescription", resourceCulture);
            }
        }
        
        internal static string tag_EnterReportName {
            get {
                return ResourceManager.GetString("tag_EnterReportName", resourceCulture);
            }
        }
        
        internal static string tag_ErrorMsgBoxTitle {
            get {
                return ResourceManager.GetString("tag_ErrorMsgBoxTitle", resourceCulture);
            }
        }
        
        internal static string tag_est_EmailServerSetup {
            get {
                return ResourceManager.GetString("tag_est_EmailServerSetup", resourceCulture);
            }
        }
        
        internal static string tag_est_PromptEnterSmtpPassword {
            get {
                return ResourceManager.GetString("tag_est_PromptEnterSmtpPassword", resourceCulture);
            }
        }
        
        internal static string tag_est_PromptEnterSmtpServerName {
            get {
                return ResourceManager.GetString("tag_est_PromptEnterSmtpServerName", resourceCulture);
            }
        }
        
        internal static string tag_est_PromptEnterSmtpServerPort {
            get {
                return ResourceManager.GetString("tag_est_PromptEnterSmtpServerPort", resourceCulture);
            }
        }
        
        internal static string tag_est_PromptEnterSmtpUserName {
            get {
                return ResourceManager.GetString("tag_est_PromptEnterSmtpUserName", resourceCulture);
            }
        }
        
        internal static string tag_est_TestEmailSentFailed {
            get {
                return ResourceManager.GetString("tag_est_TestEmailSentFailed", resourceCulture);
            }
        }
        
        internal static string tag_est_TestEmailSentSuceessfully {
            get {
                return ResourceManager.GetString("tag_est_TestEmailSentSuceessfully", resourceCulture);
            }
        }
        
        internal static string tag_est_TestEmailSentTimeOut {
            get {
                return ResourceManager.GetString("tag_est_TestEmailSentTimeOut", resourceCulture);
            }
        }
        
        internal static string tag_est_ValidateSMTPCaption {
            get {
                return ResourceManager.GetString("tag_est_ValidateSMTPCaption", resourceCulture);
            }
        }
        
        internal static string tag_est_ValidateSMTPMessage {
            get {
                return ResourceManager.GetString("tag_est_ValidateSMTPMessage", resourceCulture);
            }
        }
        
        internal static string tag_est_ValidationErrorDlgTitle {
            get {
                return ResourceManager.GetString("tag_est_ValidationErrorDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_failedToCreateAccount {
            get {
                return ResourceManager.GetString("tag_failedToCreateAccount", resourceCulture);
            }
        }
        
        internal static string tag_ObvilixCoreConsole {
            get {
                return ResourceManager.GetString("tag_ObvilixCoreConsole", resourceCulture);
            }
        }
        
        internal static string tag_fcs_communicationError {
            get {
                return ResourceManager.GetString("tag_fcs_communicationError", resourceCulture);
            }
        }
        
        internal static string tag_fcs_endpointNotFound {
            get {
                return ResourceManager.GetString("tag_fcs_endpointNotFound", resourceCulture);
            }
        }
        
        internal static string tag_fcs_taskExecuteAccessDenied {
            get {
                return ResourceManager.GetString("tag_fcs_taskExecuteAccessDenied", resourceCulture);
            }
        }
        
        internal static string tag_fcs_taskExecuteAccessGranted {
            get {
                return ResourceManager.GetString("tag_fcs_taskExecuteAccessGranted", resourceCulture);
            }
        }
        
        internal static string tag_ftcr_CannotCreateDestinationFile {
            get {
                return ResourceManager.GetString("tag_ftcr_CannotCreateDestinationFile", resourceCulture);
            }
        }
        
        internal static string tag_ftcr_CommunicationChannelError {
            get {
                return ResourceManager.GetString("tag_ftcr_CommunicationChannelError", resourceCulture);
            }
        }
        
        internal static string tag_ftcr_DestinationFileExists {
            get {
                return ResourceManager.GetString("tag_ftcr_DestinationFileExists", resourceCulture);
            }
        }
        
        internal static string tag_ftcr_FileNotFound {
            get {
                return ResourceManager.GetString("tag_ftcr_FileNotFound", resourceCulture);
            }
        }
        
        internal static string tag_ftcr_GeneralDeleteError {
            get {
                return ResourceManager.GetString("tag_ftcr_GeneralDeleteError", resourceCulture);
            }
        }
        
        internal static string tag_ftcr_GeneralError {
            get {
                return ResourceManager.GetString("tag_ftcr_GeneralError", resourceCulture);
            }
        }
        
        internal static string tag_ftcr_GeneralSendError {
            get {
                return ResourceManager.GetString("tag_ftcr_GeneralSendError", resourceCulture);
            }
        }
        
        internal static string tag_ftcr_SourceFileAccessError {
            get {
                return ResourceManager.GetString("tag_ftcr_SourceFileAccessError", resourceCulture);
            }
        }
        
        internal static string tag_fwsn_NoWks {
            get {
                return ResourceManager.GetString("tag_fwsn_NoWks", resourceCulture);
            }
        }
        
        internal static string tag_gacsn_ActionRemoveFromDbDescription {
            get {
                return ResourceManager.GetString("tag_gacsn_ActionRemoveFromDbDescription", resourceCulture);
            }
        }
        
        internal static string tag_gacsn_ConfigureWorkstationsSubmenuDescription {
            get {
                return ResourceManager.GetString("tag_gacsn_ConfigureWorkstationsSubmenuDescription", resourceCulture);
            }
        }
        
        internal static string tag_gacsn_GroupActionsSubMenuDisplayName {
            get {
                return ResourceManager.GetString("tag_gacsn_GroupActionsSubMenuDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_GeneratingReport_Message {
            get {
                return ResourceManager.GetString("tag_GeneratingReport_Message", resourceCulture);
            }
        }
        
        internal static string tag_GeneratingReport_Title {
            get {
                return ResourceManager.GetString("tag_GeneratingReport_Title", resourceCulture);
            }
        }
        
        internal static string tag_groupName_Servers {
            get {
                return ResourceManager.GetString("tag_groupName_Servers", resourceCulture);
            }
        }
        
        internal static string tag_gwfd_DialogIntroFormatString {
            get {
                return ResourceManager.GetString("tag_gwfd_DialogIntroFormatString", resourceCulture);
            }
        }
        
        internal static string tag_gwfd_DialogTitleFormatString {
            get {
                return ResourceManager.GetString("tag_gwfd_DialogTitleFormatString", resourceCulture);
            }
        }
        
        internal static string tag_ic_ContinueToImportCertificate {
            get {
                return ResourceManager.GetString("tag_ic_ContinueToImportCertificate", resourceCulture);
            }
        }
        
        internal static string tag_ic_ImportCertificateExists {
            get {
                return ResourceManager.GetString("tag_ic_ImportCertificateExists", resourceCulture);
            }
        }
        
        internal static string tag_ic_ImportCertificateSuccessfully {
            get {
                return ResourceManager.GetString("tag_ic_ImportCertificateSuccessfully", resourceCulture);
            }
        }
        
        internal static string tag_ic_ManagedWksDetected {
            get {
                return ResourceManager.GetString("tag_ic_ManagedWksDetected", resourceCulture);
            }
        }
        
        internal static string tag_ic_NumberOfConnectedConsoles {
            get {
                return ResourceManager.GetString("tag_ic_NumberOfConnectedConsoles", resourceCulture);
            }
        }
        
        internal static string tag_idlg_ScheduledTask {
            get {
                return ResourceManager.GetString("tag_idlg_ScheduledTask", resourceCulture);
            }
        }
        
        internal static string tag_ipv_Refresh {
            get {
                return ResourceManager.GetString("tag_ipv_Refresh", resourceCulture);
            }
        }
        
        internal static string tag_ipv_Refreshing {
            get {
                return ResourceManager.GetString("tag_ipv_Refreshing", resourceCulture);
            }
        }
        
        internal static string tag_lastCharIllegal {
            get {
                return ResourceManager.GetString("tag_lastCharIllegal", resourceCulture);
            }
        }
        
        internal static string tag_lastCharIllegal2 {
            get {
                return ResourceManager.GetString("tag_lastCharIllegal2", resourceCulture);
            }
        }
        
        internal static string tag_lastCharIllegalTitle4 {
            get {
                return ResourceManager.GetString("tag_lastCharIllegalTitle4", resourceCulture);
            }
        }
        
        internal static string tag_lat_DefaultEmailRecipientText {
            get {
                return ResourceManager.GetString("tag_lat_DefaultEmailRecipientText", resourceCulture);
            }
        }
        
        internal static string tag_lat_InvalidEmailAddress {
            get {
                return ResourceManager.GetString("tag_lat_InvalidEmailAddress", resourceCulture);
            }
        }
        
        internal static string tag_lat_SubtitleOfTab {
            get {
                return ResourceManager.GetString("tag_lat_SubtitleOfTab", resourceCulture);
            }
        }
        
        internal static string tag_LaterAt {
            get {
                return ResourceManager.GetString("tag_LaterAt", resourceCulture);
            }
        }
        
        internal static string tag_lc_BadPasswordDontMatch {
            get {
                return ResourceManager.GetString("tag_lc_BadPasswordDontMatch", resourceCulture);
            }
        }
        
        internal static string tag_lc_FailedToApplySettings {
            get {
                return ResourceManager.GetString("tag_lc_FailedToApplySettings", resourceCulture);
            }
        }
        
        internal static string tag_lc_FailedToApplySettingsForAll {
            get {
                return ResourceManager.GetString("tag_lc_FailedToApplySettingsForAll", resourceCulture);
            }
        }
        
        internal static string tag_lc_FailedToApplySettingsForSome {
            get {
                return ResourceManager.GetString("tag_lc_FailedToApplySettingsForSome", resourceCulture);
            }
        }
        
        internal static string tag_lc_heartbeat_Days {
            get {
                return ResourceManager.GetString("tag_lc_heartbeat_Days", resourceCulture);
            }
        }
        
        internal static string tag_lc_heartbeat_Hours {
            get {
                return ResourceManager.GetString("tag_lc_heartbeat_Hours", resourceCulture);
            }
        }
        
        internal static string tag_lc_PasswordIsRequired {
            get {
                return ResourceManager.GetString("tag_lc_PasswordIsRequired", resourceCulture);
            }
        }
        
        internal static string tag_lc_Reason {
            get {
                return ResourceManager.GetString("tag_lc_Reason", resourceCulture);
            }
        }
        
        internal static string tag_lc_ReportingFreqNotValid {
            get {
                return ResourceManager.GetString("tag_lc_ReportingFreqNotValid", resourceCulture);
            }
        }
        
        internal static string tag_lc_RetrievingForWksBlank {
            get {
                return ResourceManager.GetString("tag_lc_RetrievingForWksBlank", resourceCulture);
            }
        }
        
        internal static string tag_lc_SetLoggingInfoTaskName {
            get {
                return ResourceManager.GetString("tag_lc_SetLoggingInfoTaskName", resourceCulture);
            }
        }
        
        internal static string tag_lc_SettingsNotValid {
            get {
                return ResourceManager.GetString("tag_lc_SettingsNotValid", resourceCulture);
            }
        }
        
        internal static string tag_lc_StatusMgsRetrievedSettings {
            get {
                return ResourceManager.GetString("tag_lc_StatusMgsRetrievedSettings", resourceCulture);
            }
        }
        
        internal static string tag_lc_StatusMsgApplyingChanges {
            get {
                return ResourceManager.GetString("tag_lc_StatusMsgApplyingChanges", resourceCulture);
            }
        }
        
        internal static string tag_lc_StatusMsgApplyingChangesMultiWks {
            get {
                return ResourceManager.GetString("tag_lc_StatusMsgApplyingChangesMultiWks", resourceCulture);
            }
        }
        
        internal static string tag_lc_StatusMsgFailedToRetrieveSettings {
            get {
                return ResourceManager.GetString("tag_lc_StatusMsgFailedToRetrieveSettings", resourceCulture);
            }
        }
        
        internal static string tag_lc_StatusMsgFailedToRetrieveSettingsFor {
            get {
                return ResourceManager.GetString("tag_lc_StatusMsgFailedToRetrieveSettingsFor", resourceCulture);
            }
        }
        
        internal static string tag_lc_SucceededApplyingSettings {
            get {
                return ResourceManager.GetString("tag_lc_SucceededApplyingSettings", resourceCulture);
            }
        }
        
        internal static string tag_lc_taskNameRetrieveLoggingInfo {
            get {
                return ResourceManager.GetString("tag_lc_taskNameRetrieveLoggingInfo", resourceCulture);
            }
        }
        
        internal static string tag_lc_throttling_Minutes {
            get {
                return ResourceManager.GetString("tag_lc_throttling_Minutes", resourceCulture);
            }
        }
        
        internal static string tag_lc_throttling_Seconds {
            get {
                return ResourceManager.GetString("tag_lc_throttling_Seconds", resourceCulture);
            }
        }
        
        internal static string tag_ldap_AddConn {
            get {
                return ResourceManager.GetString("tag_ldap_AddConn", resourceCulture);
            }
        }
        
        internal static string tag_ldap_AuthenticationNotSupp {
            get {
                return ResourceManager.GetString("tag_ldap_AuthenticationNotSupp", resourceCulture);
            }
        }
        
        internal static string tag_ldap_DeleteGroupFailed {
            get {
                return ResourceManager.GetString("tag_ldap_DeleteGroupFailed", resourceCulture);
            }
        }
        
        internal static string tag_ldap_EditGroupFailed {
            get {
                return ResourceManager.GetString("tag_ldap_EditGroupFailed", resourceCulture);
            }
        }
        
        internal static string tag_ldap_Failed {
            get {
                return ResourceManager.GetString("tag_ldap_Failed", resourceCulture);
            }
        }
        
        internal static string tag_ldap_FailedRetrieve {
            get {
                return ResourceManager.GetString("tag_ldap_FailedRetrieve", resourceCulture);
            }
        }
        
        internal static string tag_ldap_FailedRetrieveFormatErrorCode {
            get {
                return ResourceManager.GetString("tag_ldap_FailedRetrieveFormatErrorCode", resourceCulture);
            }
        }
        
        internal static string tag_ldap_failureTitle {
            get {
                return ResourceManager.GetString("tag_ldap_failureTitle", resourceCulture);
            }
        }
        
        internal static string tag_ldap_GroupLocked {
            get {
                return ResourceManager.GetString("tag_ldap_GroupLocked", resourceCulture);
            }
        }
        
        internal static string tag_ldap_Invalid {
            get {
                return ResourceManager.GetString("tag_ldap_Invalid", resourceCulture);
            }
        }
        
        internal static string tag_ldap_LdapSearchError {
            get {
                return ResourceManager.GetString("tag_ldap_LdapSearchError", resourceCulture);
            }
        }
        
        internal static string tag_ldap_retrieveFailMessage {
            get {
                return ResourceManager.GetString("tag_ldap_retrieveFailMessage", resourceCulture);
            }
        }
        
        internal static string tag_ldap_ServerAlreadyExists {
            get {
                return ResourceManager.GetString("tag_ldap_ServerAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_ldap_ServerAlreadyIn {
            get {
                return ResourceManager.GetString("tag_ldap_ServerAlreadyIn", resourceCulture);
            }
        }
        
        internal static string tag_ldap_ServerUnavailable {
            get {
                return ResourceManager.GetString("tag_ldap_ServerUnavailable", resourceCulture);
            }
        }
        
        internal static string tag_ldap_Success {
            get {
                return ResourceManager.GetString("tag_ldap_Success", resourceCulture);
            }
        }
        
        internal static string tag_ldap_treeViewFailMessage {
            get {
                return ResourceManager.GetString("tag_ldap_treeViewFailMessage", resourceCulture);
            }
        }
        
        internal static string tag_ldap_UpdateConnInfo {
            get {
                return ResourceManager.GetString("tag_ldap_UpdateConnInfo", resourceCulture);
            }
        }
        
        internal static string tag_ldap_WrongCredentials {
            get {
                return ResourceManager.GetString("tag_ldap_WrongCredentials", resourceCulture);
            }
        }
        
        internal static string tag_ldap_WrongDistinguishedName {
            get {
                return ResourceManager.GetString("tag_ldap_WrongDistinguishedName", resourceCulture);
            }
        }
        
        internal static string tag_ldsn_LdapConnectionsScopeNodeName {
            get {
                return ResourceManager.GetString("tag_ldsn_LdapConnectionsScopeNodeName", resourceCulture);
            }
        }
        
        internal static string tag_lgd_adsPath {
            get {
                return ResourceManager.GetString("tag_lgd_adsPath", resourceCulture);
            }
        }
        
        internal static string tag_lgd_context {
            get {
                return ResourceManager.GetString("tag_lgd_context", resourceCulture);
            }
        }
        
        internal static string tag_lgd_ldapDomain {
            get {
                return ResourceManager.GetString("tag_lgd_ldapDomain", resourceCulture);
            }
        }
        
        internal static string tag_lgd_path {
            get {
                return ResourceManager.GetString("tag_lgd_path", resourceCulture);
            }
        }
        
        internal static string tag_lhpc_label_ConsoleIP {
            get {
                return ResourceManager.GetString("tag_lhpc_label_ConsoleIP", resourceCulture);
            }
        }
        
        internal static string tag_lhpc_label_ConsoleName {
            get {
                return ResourceManager.GetString("tag_lhpc_label_ConsoleName", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service_CancelledMsg {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service_CancelledMsg", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service_CannotFindPackMan {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service_CannotFindPackMan", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service_FinishedOKMsg {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service_FinishedOKMsg", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service_InstallationFailed {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service_InstallationFailed", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service_InstallationFailed2 {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service_InstallationFailed2", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service_Missing_DLL {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service_Missing_DLL", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service_ProgressMsg {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service_ProgressMsg", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_WOL_Web_Service_StartMsg {
            get {
                return ResourceManager.GetString("tag_lhpp_WOL_Web_Service_StartMsg", resourceCulture);
            }
        }
        
        internal static string tag_lhpp_Workstation_Installation_title {
            get {
                return ResourceManager.GetString("tag_lhpp_Workstation_Installation_title", resourceCulture);
            }
        }
        
        internal static string tag_loadinManager_downloading {
            get {
                return ResourceManager.GetString("tag_loadinManager_downloading", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_ClearConnectionCacheFinished {
            get {
                return ResourceManager.GetString("tag_lvmd_ClearConnectionCacheFinished", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_ClearConnectionCacheMessage {
            get {
                return ResourceManager.GetString("tag_lvmd_ClearConnectionCacheMessage", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_ClearConnectionCacheTitle {
            get {
                return ResourceManager.GetString("tag_lvmd_ClearConnectionCacheTitle", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_ClearProductCacheFinished {
            get {
                return ResourceManager.GetString("tag_lvmd_ClearProductCacheFinished", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_ClearProductCacheMessage {
            get {
                return ResourceManager.GetString("tag_lvmd_ClearProductCacheMessage", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_ClearProductCacheTitle {
            get {
                return ResourceManager.GetString("tag_lvmd_ClearProductCacheTitle", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_InstalledProductConsoleOutOfDate {
            get {
                return ResourceManager.GetString("tag_lvmd_InstalledProductConsoleOutOfDate", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_InstalledProductConsoleOutOfDate_CentrePane {
            get {
                return ResourceManager.GetString("tag_lvmd_InstalledProductConsoleOutOfDate_CentrePane", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_InstalledProductsDiffer {
            get {
                return ResourceManager.GetString("tag_lvmd_InstalledProductsDiffer", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_InstalledProductServerOutOfDate_CentrePane {
            get {
                return ResourceManager.GetString("tag_lvmd_InstalledProductServerOutOfDate_CentrePane", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_InstalledProductsServerOutOfDate {
            get {
                return ResourceManager.GetString("tag_lvmd_InstalledProductsServerOutOfDate", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_MisMatchDetails {
            get {
                return ResourceManager.GetString("tag_lvmd_MisMatchDetails", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_MisMatchDetailsTitle {
            get {
                return ResourceManager.GetString("tag_lvmd_MisMatchDetailsTitle", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_Product {
            get {
                return ResourceManager.GetString("tag_lvmd_Product", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_RestartConsoleMessage {
            get {
                return ResourceManager.GetString("tag_lvmd_RestartConsoleMessage", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_RestartConsoleTitle {
            get {
                return ResourceManager.GetString("tag_lvmd_RestartConsoleTitle", resourceCulture);
            }
        }
        
        internal static string tag_lvmd_Version {
            get {
                return ResourceManager.GetString("tag_lvmd_Version", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_clumn_ownertype {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_clumn_ownertype", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_active {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_active", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_complete {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_complete", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_elapsed {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_elapsed", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_expiry {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_expiry", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_failed {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_failed", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_pending {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_pending", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_remaining {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_remaining", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_RemainingTime {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_RemainingTime", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_start {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_start", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_status {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_status", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_succeeded {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_succeeded", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_success {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_success", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_task {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_task", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_column_workstations {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_column_workstations", resourceCulture);
            }
        }
        
        internal static string tag_mmc_activeTaskSummaryView_na {
            get {
                return ResourceManager.GetString("tag_mmc_activeTaskSummaryView_na", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_cancelTask {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_cancelTask", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_cancelTaskDescription {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_cancelTaskDescription", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_deleteTask {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_deleteTask", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_deleteTaskDescription {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_deleteTaskDescription", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_openAction {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_openAction", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_openActionDescription {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_openActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_reExecuteTaskAction {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_reExecuteTaskDescription {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskDescription", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_retryAllAction {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_retryAllAction", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_retryAllDescription {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_retryAllDescription", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_retryFailedAction {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_retryFailedAction", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_retryFailedDescription {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_retryFailedDescription", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_retrySucceededAction {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_retrySucceededAction", resourceCulture);
            }
        }
        
        internal static string tag_mmc_baseTaskSummaryView_retrySucceededDescription {
            get {
                return ResourceManager.GetString("tag_mmc_baseTaskSummaryView_retrySucceededDescription", resourceCulture);
            }
        }
        
        internal static string tag_mmc_DuplicateScheduledTaskNameError {
            get {
                return ResourceManager.GetString("tag_mmc_DuplicateScheduledTaskNameError", resourceCulture);
            }
        }
        
        internal static string tag_mmc_DuplicateScheduledTaskNameErrorTry2 {
            get {
                return ResourceManager.GetString("tag_mmc_DuplicateScheduledTaskNameErrorTry2", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_column_duration {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_duration", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_column_failed {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_failed", resourceCulture);
            }
        }
    }
}
