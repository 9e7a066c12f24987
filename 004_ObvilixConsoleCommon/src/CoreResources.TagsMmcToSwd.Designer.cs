namespace Obvilix.Console.Common {
    using System;
    
    
    internal partial class CoreResources {
        
        internal static string tag_mmc_historyTaskSummary_column_finishtime {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_finishtime", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_column_mostcommonfailure {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_mostcommonfailure", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_column_starttime {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_starttime", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_column_succeeded {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_succeeded", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_column_success {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_success", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_column_task {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_task", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_column_workstations {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_column_workstations", resourceCulture);
            }
        }
        
        internal static string tag_mmc_historyTaskSummary_noFailures {
            get {
                return ResourceManager.GetString("tag_mmc_historyTaskSummary_noFailures", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_column_frequency {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_column_frequency", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_column_group {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_column_group", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_column_lastrun {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_column_lastrun", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_column_nextrun {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_column_nextrun", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_column_task {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_column_task", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_column_workstations {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_column_workstations", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_daily {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_daily", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_monthly {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_monthly", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_once {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_once", resourceCulture);
            }
        }
        
        internal static string tag_mmc_scheduledTaskSummary_weekly {
            get {
                return ResourceManager.GetString("tag_mmc_scheduledTaskSummary_weekly", resourceCulture);
            }
        }
        
        internal static string tag_MsgBoxTitleNotice {
            get {
                return ResourceManager.GetString("tag_MsgBoxTitleNotice", resourceCulture);
            }
        }
        
        internal static string tag_msrd_ErrorMessage {
            get {
                return ResourceManager.GetString("tag_msrd_ErrorMessage", resourceCulture);
            }
        }
        
        internal static string tag_msrd_ErrorTitle {
            get {
                return ResourceManager.GetString("tag_msrd_ErrorTitle", resourceCulture);
            }
        }
        
        internal static string tag_msrd_GenerateReportMessage {
            get {
                return ResourceManager.GetString("tag_msrd_GenerateReportMessage", resourceCulture);
            }
        }
        
        internal static string tag_msrd_InvalidServersGroups {
            get {
                return ResourceManager.GetString("tag_msrd_InvalidServersGroups", resourceCulture);
            }
        }
        
        internal static string tag_msrd_NoServers {
            get {
                return ResourceManager.GetString("tag_msrd_NoServers", resourceCulture);
            }
        }
        
        internal static string tag_msrd_PluralWorkstation {
            get {
                return ResourceManager.GetString("tag_msrd_PluralWorkstation", resourceCulture);
            }
        }
        
        internal static string tag_msrd_serverAccessDenied {
            get {
                return ResourceManager.GetString("tag_msrd_serverAccessDenied", resourceCulture);
            }
        }
        
        internal static string tag_msrd_serverDisconnected {
            get {
                return ResourceManager.GetString("tag_msrd_serverDisconnected", resourceCulture);
            }
        }
        
        internal static string tag_msrd_serverMissingLoadin {
            get {
                return ResourceManager.GetString("tag_msrd_serverMissingLoadin", resourceCulture);
            }
        }
        
        internal static string tag_msrd_SingularWorkstation {
            get {
                return ResourceManager.GetString("tag_msrd_SingularWorkstation", resourceCulture);
            }
        }
        
        internal static string tag_msrd_ValidServersGroups {
            get {
                return ResourceManager.GetString("tag_msrd_ValidServersGroups", resourceCulture);
            }
        }
        
        internal static string tag_na_AccountAlreadyExistsError {
            get {
                return ResourceManager.GetString("tag_na_AccountAlreadyExistsError", resourceCulture);
            }
        }
        
        internal static string tag_na_DefaultLoggingAccountName {
            get {
                return ResourceManager.GetString("tag_na_DefaultLoggingAccountName", resourceCulture);
            }
        }
        
        internal static string tag_nd_refreshing {
            get {
                return ResourceManager.GetString("tag_nd_refreshing", resourceCulture);
            }
        }
        
        internal static string tag_nd_retrievingFinished {
            get {
                return ResourceManager.GetString("tag_nd_retrievingFinished", resourceCulture);
            }
        }
        
        internal static string tag_nd_retrievingNetworkInformation {
            get {
                return ResourceManager.GetString("tag_nd_retrievingNetworkInformation", resourceCulture);
            }
        }
        
        internal static string tag_nd_waitingForEnum {
            get {
                return ResourceManager.GetString("tag_nd_waitingForEnum", resourceCulture);
            }
        }
        
        internal static string tag_nnn_NetNeighboursNodeName {
            get {
                return ResourceManager.GetString("tag_nnn_NetNeighboursNodeName", resourceCulture);
            }
        }
        
        internal static string tag_Notes_MultipleWks {
            get {
                return ResourceManager.GetString("tag_Notes_MultipleWks", resourceCulture);
            }
        }
        
        internal static string tag_Notes_NoteSingleWks {
            get {
                return ResourceManager.GetString("tag_Notes_NoteSingleWks", resourceCulture);
            }
        }
        
        internal static string tag_Notes_TitleMultipleWks {
            get {
                return ResourceManager.GetString("tag_Notes_TitleMultipleWks", resourceCulture);
            }
        }
        
        internal static string tag_Notes_TitleSingleWks {
            get {
                return ResourceManager.GetString("tag_Notes_TitleSingleWks", resourceCulture);
            }
        }
        
        internal static string tag_Notes_Various {
            get {
                return ResourceManager.GetString("tag_Notes_Various", resourceCulture);
            }
        }
        
        internal static string tag_NoticeMsgBoxTitle {
            get {
                return ResourceManager.GetString("tag_NoticeMsgBoxTitle", resourceCulture);
            }
        }
        
        internal static string tag_pp_ErrorMsg {
            get {
                return ResourceManager.GetString("tag_pp_ErrorMsg", resourceCulture);
            }
        }
        
        internal static string tag_pp_PortNumberTaken {
            get {
                return ResourceManager.GetString("tag_pp_PortNumberTaken", resourceCulture);
            }
        }
        
        internal static string tag_pp_TitleErrorMsg {
            get {
                return ResourceManager.GetString("tag_pp_TitleErrorMsg", resourceCulture);
            }
        }
        
        internal static string tag_ps_ActionExportReportDescription {
            get {
                return ResourceManager.GetString("tag_ps_ActionExportReportDescription", resourceCulture);
            }
        }
        
        internal static string tag_ps_ActionExportReportDisplayName {
            get {
                return ResourceManager.GetString("tag_ps_ActionExportReportDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_ps_Migrated {
            get {
                return ResourceManager.GetString("tag_ps_Migrated", resourceCulture);
            }
        }
        
        internal static string tag_ReportNameExistsAlready {
            get {
                return ResourceManager.GetString("tag_ReportNameExistsAlready", resourceCulture);
            }
        }
        
        internal static string tag_rlap_Copyright {
            get {
                return ResourceManager.GetString("tag_rlap_Copyright", resourceCulture);
            }
        }
        
        internal static string tag_rlap_DateModification {
            get {
                return ResourceManager.GetString("tag_rlap_DateModification", resourceCulture);
            }
        }
        
        internal static string tag_rlap_FailedToGetRemoteFileOwner {
            get {
                return ResourceManager.GetString("tag_rlap_FailedToGetRemoteFileOwner", resourceCulture);
            }
        }
        
        internal static string tag_rlap_FileSize {
            get {
                return ResourceManager.GetString("tag_rlap_FileSize", resourceCulture);
            }
        }
        
        internal static string tag_rlap_FileSizeBytes {
            get {
                return ResourceManager.GetString("tag_rlap_FileSizeBytes", resourceCulture);
            }
        }
        
        internal static string tag_rlap_FileSizeGb {
            get {
                return ResourceManager.GetString("tag_rlap_FileSizeGb", resourceCulture);
            }
        }
        
        internal static string tag_rlap_FileSizeKb {
            get {
                return ResourceManager.GetString("tag_rlap_FileSizeKb", resourceCulture);
            }
        }
        
        internal static string tag_rlap_FileSizeMb {
            get {
                return ResourceManager.GetString("tag_rlap_FileSizeMb", resourceCulture);
            }
        }
        
        internal static string tag_rlap_FileVersion {
            get {
                return ResourceManager.GetString("tag_rlap_FileVersion", resourceCulture);
            }
        }
        
        internal static string tag_rlap_Manufacturer {
            get {
                return ResourceManager.GetString("tag_rlap_Manufacturer", resourceCulture);
            }
        }
        
        internal static string tag_rlap_Owner {
            get {
                return ResourceManager.GetString("tag_rlap_Owner", resourceCulture);
            }
        }
        
        internal static string tag_rlap_ProductVersion {
            get {
                return ResourceManager.GetString("tag_rlap_ProductVersion", resourceCulture);
            }
        }
        
        internal static string tag_rlf_DialogTile {
            get {
                return ResourceManager.GetString("tag_rlf_DialogTile", resourceCulture);
            }
        }
        
        internal static string tag_rlf_DircetoryLengthExceeded {
            get {
                return ResourceManager.GetString("tag_rlf_DircetoryLengthExceeded", resourceCulture);
            }
        }
        
        internal static string tag_rlf_ErrorBlankPassword {
            get {
                return ResourceManager.GetString("tag_rlf_ErrorBlankPassword", resourceCulture);
            }
        }
        
        internal static string tag_rlf_FailedToUpload {
            get {
                return ResourceManager.GetString("tag_rlf_FailedToUpload", resourceCulture);
            }
        }
        
        internal static string tag_rlf_FileLocationEmpty {
            get {
                return ResourceManager.GetString("tag_rlf_FileLocationEmpty", resourceCulture);
            }
        }
        
        internal static string tag_rlf_FileNameLengthExceeded {
            get {
                return ResourceManager.GetString("tag_rlf_FileNameLengthExceeded", resourceCulture);
            }
        }
        
        internal static string tag_rlf_FileNotExits {
            get {
                return ResourceManager.GetString("tag_rlf_FileNotExits", resourceCulture);
            }
        }
        
        internal static string tag_rlf_FilePathLengthExceeded {
            get {
                return ResourceManager.GetString("tag_rlf_FilePathLengthExceeded", resourceCulture);
            }
        }
        
        internal static string tag_rlf_NotCorrectFileType {
            get {
                return ResourceManager.GetString("tag_rlf_NotCorrectFileType", resourceCulture);
            }
        }
        
        internal static string tag_rlf_UserNameMissing {
            get {
                return ResourceManager.GetString("tag_rlf_UserNameMissing", resourceCulture);
            }
        }
        
        internal static string tag_rn_AskUserCancelSelectedReport {
            get {
                return ResourceManager.GetString("tag_rn_AskUserCancelSelectedReport", resourceCulture);
            }
        }
        
        internal static string tag_rn_AskUserDeleteAllReports {
            get {
                return ResourceManager.GetString("tag_rn_AskUserDeleteAllReports", resourceCulture);
            }
        }
        
        internal static string tag_rn_AskUserDeleteAllReportsTitle {
            get {
                return ResourceManager.GetString("tag_rn_AskUserDeleteAllReportsTitle", resourceCulture);
            }
        }
        
        internal static string tag_rn_AskUserDeleteSelectedRept {
            get {
                return ResourceManager.GetString("tag_rn_AskUserDeleteSelectedRept", resourceCulture);
            }
        }
        
        internal static string tag_rn_AskUserDeleteSelectedReptTitle {
            get {
                return ResourceManager.GetString("tag_rn_AskUserDeleteSelectedReptTitle", resourceCulture);
            }
        }
        
        internal static string tag_rn_CannotFindReportMessage {
            get {
                return ResourceManager.GetString("tag_rn_CannotFindReportMessage", resourceCulture);
            }
        }
        
        internal static string tag_rn_CannotFindReportTitle {
            get {
                return ResourceManager.GetString("tag_rn_CannotFindReportTitle", resourceCulture);
            }
        }
        
        internal static string tag_rn_CantDeleteReptContinueAnyway {
            get {
                return ResourceManager.GetString("tag_rn_CantDeleteReptContinueAnyway", resourceCulture);
            }
        }
        
        internal static string tag_rn_EmailReport {
            get {
                return ResourceManager.GetString("tag_rn_EmailReport", resourceCulture);
            }
        }
        
        internal static string tag_rn_EmailReportDescr {
            get {
                return ResourceManager.GetString("tag_rn_EmailReportDescr", resourceCulture);
            }
        }
        
        internal static string tag_rn_GeneratingReport_NodeSuffix {
            get {
                return ResourceManager.GetString("tag_rn_GeneratingReport_NodeSuffix", resourceCulture);
            }
        }
        
        internal static string tag_rn_GeneratingReport_NodeSuffixEllipsis {
            get {
                return ResourceManager.GetString("tag_rn_GeneratingReport_NodeSuffixEllipsis", resourceCulture);
            }
        }
        
        internal static string tag_rn_GeneratingReport_Status_Title {
            get {
                return ResourceManager.GetString("tag_rn_GeneratingReport_Status_Title", resourceCulture);
            }
        }
        
        internal static string tag_rn_invalidExportReportTypeMessage {
            get {
                return ResourceManager.GetString("tag_rn_invalidExportReportTypeMessage", resourceCulture);
            }
        }
        
        internal static string tag_rn_invalidExportReportTypeTitle {
            get {
                return ResourceManager.GetString("tag_rn_invalidExportReportTypeTitle", resourceCulture);
            }
        }
        
        internal static string tag_rn_MainReportsNodeName {
            get {
                return ResourceManager.GetString("tag_rn_MainReportsNodeName", resourceCulture);
            }
        }
        
        internal static string tag_rn_ReportComplete {
            get {
                return ResourceManager.GetString("tag_rn_ReportComplete", resourceCulture);
            }
        }
        
        internal static string tag_rn_ReportNameAlreadyExists {
            get {
                return ResourceManager.GetString("tag_rn_ReportNameAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_rn_ReportNameIsInvalid {
            get {
                return ResourceManager.GetString("tag_rn_ReportNameIsInvalid", resourceCulture);
            }
        }
        
        internal static string tag_ruleName_ServerRule {
            get {
                return ResourceManager.GetString("tag_ruleName_ServerRule", resourceCulture);
            }
        }
        
        internal static string tag_sacd_Cancel_Button {
            get {
                return ResourceManager.GetString("tag_sacd_Cancel_Button", resourceCulture);
            }
        }
        
        internal static string tag_sacd_ConfigureAgent_When_AutoGenerateInstaller_Dlg_Title {
            get {
                return ResourceManager.GetString("tag_sacd_ConfigureAgent_When_AutoGenerateInstaller_Dlg_Title", resourceCulture);
            }
        }
        
        internal static string tag_sacd_CoreAgentSecurity_ErrorBlankPassword {
            get {
                return ResourceManager.GetString("tag_sacd_CoreAgentSecurity_ErrorBlankPassword", resourceCulture);
            }
        }
        
        internal static string tag_sacd_CoreAgentSecurity_ErrorPwdHasLeadingOrTrailingSpaces {
            get {
                return ResourceManager.GetString("tag_sacd_CoreAgentSecurity_ErrorPwdHasLeadingOrTrailingSpaces", resourceCulture);
            }
        }
        
        internal static string tag_sacd_CoreAgentSecurity_ErrorPwdsDoNotMatch {
            get {
                return ResourceManager.GetString("tag_sacd_CoreAgentSecurity_ErrorPwdsDoNotMatch", resourceCulture);
            }
        }
        
        internal static string tag_sacd_MaxFreq_Reports_Label {
            get {
                return ResourceManager.GetString("tag_sacd_MaxFreq_Reports_Label", resourceCulture);
            }
        }
        
        internal static string tag_sacd_MaxFreq_Reports_Minutes_Label {
            get {
                return ResourceManager.GetString("tag_sacd_MaxFreq_Reports_Minutes_Label", resourceCulture);
            }
        }
        
        internal static string tag_sacd_MaxFreq_Reports_Seconds_Label {
            get {
                return ResourceManager.GetString("tag_sacd_MaxFreq_Reports_Seconds_Label", resourceCulture);
            }
        }
        
        internal static string tag_sacd_NetConn_GroupName {
            get {
                return ResourceManager.GetString("tag_sacd_NetConn_GroupName", resourceCulture);
            }
        }
        
        internal static string tag_sacd_NetConn_ListenForCommandsPort_Label {
            get {
                return ResourceManager.GetString("tag_sacd_NetConn_ListenForCommandsPort_Label", resourceCulture);
            }
        }
        
        internal static string tag_sacd_NetConn_serverAndPort_Label {
            get {
                return ResourceManager.GetString("tag_sacd_NetConn_serverAndPort_Label", resourceCulture);
            }
        }
        
        internal static string tag_sacd_Next_Button {
            get {
                return ResourceManager.GetString("tag_sacd_Next_Button", resourceCulture);
            }
        }
        
        internal static string tag_sacd_OK_Button {
            get {
                return ResourceManager.GetString("tag_sacd_OK_Button", resourceCulture);
            }
        }
        
        internal static string tag_sacd_ServerNamePortTextError_Empty {
            get {
                return ResourceManager.GetString("tag_sacd_ServerNamePortTextError_Empty", resourceCulture);
            }
        }
        
        internal static string tag_sacd_ServerNamePortTextError_IllegalCharactersFound {
            get {
                return ResourceManager.GetString("tag_sacd_ServerNamePortTextError_IllegalCharactersFound", resourceCulture);
            }
        }
        
        internal static string tag_sacd_ServerNamePortTextError_InvalidPortNumber {
            get {
                return ResourceManager.GetString("tag_sacd_ServerNamePortTextError_InvalidPortNumber", resourceCulture);
            }
        }
        
        internal static string tag_sacd_ServerNamePortTextError_MissingPortNumber {
            get {
                return ResourceManager.GetString("tag_sacd_ServerNamePortTextError_MissingPortNumber", resourceCulture);
            }
        }
        
        internal static string tag_sacd_ServerNamePortTextError_MissingServerAddress {
            get {
                return ResourceManager.GetString("tag_sacd_ServerNamePortTextError_MissingServerAddress", resourceCulture);
            }
        }
        
        internal static string tag_sacd_ServerNamePortTextError_NoColonSeparatorForPort {
            get {
                return ResourceManager.GetString("tag_sacd_ServerNamePortTextError_NoColonSeparatorForPort", resourceCulture);
            }
        }
        
        internal static string tag_sacd_ServerNamePortTextError_TooManyColonSeparatorsForPort {
            get {
                return ResourceManager.GetString("tag_sacd_ServerNamePortTextError_TooManyColonSeparatorsForPort", resourceCulture);
            }
        }
        
        internal static string tag_sacd_WOL_CheckboxName {
            get {
                return ResourceManager.GetString("tag_sacd_WOL_CheckboxName", resourceCulture);
            }
        }
        
        internal static string tag_sacd_WOL_GroupName {
            get {
                return ResourceManager.GetString("tag_sacd_WOL_GroupName", resourceCulture);
            }
        }
        
        internal static string tag_sc_CoreServerProductName {
            get {
                return ResourceManager.GetString("tag_sc_CoreServerProductName", resourceCulture);
            }
        }
        
        internal static string tag_scc_DialogTitle {
            get {
                return ResourceManager.GetString("tag_scc_DialogTitle", resourceCulture);
            }
        }
        
        internal static string tag_scc_DomainCannotBeEmpty {
            get {
                return ResourceManager.GetString("tag_scc_DomainCannotBeEmpty", resourceCulture);
            }
        }
        
        internal static string tag_scc_UsernameCannotBeEmpty {
            get {
                return ResourceManager.GetString("tag_scc_UsernameCannotBeEmpty", resourceCulture);
            }
        }
        
        internal static string tag_schitd_Install_Title {
            get {
                return ResourceManager.GetString("tag_schitd_Install_Title", resourceCulture);
            }
        }
        
        internal static string tag_schitd_Label_InstallCoreAgent {
            get {
                return ResourceManager.GetString("tag_schitd_Label_InstallCoreAgent", resourceCulture);
            }
        }
        
        internal static string tag_schitd_Label_UninstallCoreAgent {
            get {
                return ResourceManager.GetString("tag_schitd_Label_UninstallCoreAgent", resourceCulture);
            }
        }
        
        internal static string tag_schitd_Label_UpgradeCoreAgent {
            get {
                return ResourceManager.GetString("tag_schitd_Label_UpgradeCoreAgent", resourceCulture);
            }
        }
        
        internal static string tag_schitd_Uninstall_Title {
            get {
                return ResourceManager.GetString("tag_schitd_Uninstall_Title", resourceCulture);
            }
        }
        
        internal static string tag_schitd_Upgrade_Title {
            get {
                return ResourceManager.GetString("tag_schitd_Upgrade_Title", resourceCulture);
            }
        }
        
        internal static string tag_scr_InvalidSession {
            get {
                return ResourceManager.GetString("tag_scr_InvalidSession", resourceCulture);
            }
        }
        
        internal static string tag_scr_InvokedMethodFailed {
            get {
                return ResourceManager.GetString("tag_scr_InvokedMethodFailed", resourceCulture);
            }
        }
        
        internal static string tag_scr_InvokedUnencryptedFileTransferCommandError {
            get {
                return ResourceManager.GetString("tag_scr_InvokedUnencryptedFileTransferCommandError", resourceCulture);
            }
        }
        
        internal static string tag_scr_InvokeMethodError {
            get {
                return ResourceManager.GetString("tag_scr_InvokeMethodError", resourceCulture);
            }
        }
        
        internal static string tag_scr_InvokeUnencryptedFileTransferError {
            get {
                return ResourceManager.GetString("tag_scr_InvokeUnencryptedFileTransferError", resourceCulture);
            }
        }
        
        internal static string tag_securityCommRes_Error {
            get {
                return ResourceManager.GetString("tag_securityCommRes_Error", resourceCulture);
            }
        }
        
        internal static string tag_securityCommRes_InvalidSecurityProperties {
            get {
                return ResourceManager.GetString("tag_securityCommRes_InvalidSecurityProperties", resourceCulture);
            }
        }
        
        internal static string tag_securityCommRes_InvalidSession {
            get {
                return ResourceManager.GetString("tag_securityCommRes_InvalidSession", resourceCulture);
            }
        }
        
        internal static string tag_securityCommRes_InvalidSession_ExceededNumUses {
            get {
                return ResourceManager.GetString("tag_securityCommRes_InvalidSession_ExceededNumUses", resourceCulture);
            }
        }
        
        internal static string tag_securityCommRes_InvalidSession_TimeExpired {
            get {
                return ResourceManager.GetString("tag_securityCommRes_InvalidSession_TimeExpired", resourceCulture);
            }
        }
        
        internal static string tag_securityCommRes_PrivatePublicKeyMismatch {
            get {
                return ResourceManager.GetString("tag_securityCommRes_PrivatePublicKeyMismatch", resourceCulture);
            }
        }
        
        internal static string tag_securityCommRes_UnknownPrivateKey {
            get {
                return ResourceManager.GetString("tag_securityCommRes_UnknownPrivateKey", resourceCulture);
            }
        }
        
        internal static string tag_securityCommRes_UnknownPublicKey {
            get {
                return ResourceManager.GetString("tag_securityCommRes_UnknownPublicKey", resourceCulture);
            }
        }
        
        internal static string tag_sgn_createTitles {
            get {
                return ResourceManager.GetString("tag_sgn_createTitles", resourceCulture);
            }
        }
        
        internal static string tag_sgn_EnterGroupName {
            get {
                return ResourceManager.GetString("tag_sgn_EnterGroupName", resourceCulture);
            }
        }
        
        internal static string tag_sgn_EnterGroupNameText {
            get {
                return ResourceManager.GetString("tag_sgn_EnterGroupNameText", resourceCulture);
            }
        }
        
        internal static string tag_sgn_GroupNameAlreadyExists {
            get {
                return ResourceManager.GetString("tag_sgn_GroupNameAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_sgn_GroupNameHasBadChar {
            get {
                return ResourceManager.GetString("tag_sgn_GroupNameHasBadChar", resourceCulture);
            }
        }
        
        internal static string tag_sgn_GroupNameIsNullOrEmpty {
            get {
                return ResourceManager.GetString("tag_sgn_GroupNameIsNullOrEmpty", resourceCulture);
            }
        }
        
        internal static string tag_sgn_GroupNameTooLong {
            get {
                return ResourceManager.GetString("tag_sgn_GroupNameTooLong", resourceCulture);
            }
        }
        
        internal static string tag_sgn_renameTitles {
            get {
                return ResourceManager.GetString("tag_sgn_renameTitles", resourceCulture);
            }
        }
        
        internal static string tag_sn_RenameAction {
            get {
                return ResourceManager.GetString("tag_sn_RenameAction", resourceCulture);
            }
        }
        
        internal static string tag_SnapinInitFailureTitle {
            get {
                return ResourceManager.GetString("tag_SnapinInitFailureTitle", resourceCulture);
            }
        }
        
        internal static string tag_sncex_InvalidServerId {
            get {
                return ResourceManager.GetString("tag_sncex_InvalidServerId", resourceCulture);
            }
        }
        
        internal static string tag_sncex_SecurityNegotiationException {
            get {
                return ResourceManager.GetString("tag_sncex_SecurityNegotiationException", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerCannotAcceptRemoteConnections {
            get {
                return ResourceManager.GetString("tag_sncex_ServerCannotAcceptRemoteConnections", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerCertificateNotConfigured {
            get {
                return ResourceManager.GetString("tag_sncex_ServerCertificateNotConfigured", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerDatabaseConnectionNotConfigured {
            get {
                return ResourceManager.GetString("tag_sncex_ServerDatabaseConnectionNotConfigured", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerDatabaseVersionMismatch {
            get {
                return ResourceManager.GetString("tag_sncex_ServerDatabaseVersionMismatch", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerDatabaseVersionNewerThanServer {
            get {
                return ResourceManager.GetString("tag_sncex_ServerDatabaseVersionNewerThanServer", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerDatabaseVersionOlderThanServer {
            get {
                return ResourceManager.GetString("tag_sncex_ServerDatabaseVersionOlderThanServer", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerEnterpriseDBNotConfigured {
            get {
                return ResourceManager.GetString("tag_sncex_ServerEnterpriseDBNotConfigured", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerMembershipDBNotConfigured {
            get {
                return ResourceManager.GetString("tag_sncex_ServerMembershipDBNotConfigured", resourceCulture);
            }
        }
        
        internal static string tag_sncex_ServerReportingDBNotConfigured {
            get {
                return ResourceManager.GetString("tag_sncex_ServerReportingDBNotConfigured", resourceCulture);
            }
        }
        
        internal static string tag_sncex_SqlServerNotCheckedYet {
            get {
                return ResourceManager.GetString("tag_sncex_SqlServerNotCheckedYet", resourceCulture);
            }
        }
        
        internal static string tag_sncex_SqlServerNotRunning {
            get {
                return ResourceManager.GetString("tag_sncex_SqlServerNotRunning", resourceCulture);
            }
        }
        
        internal static string tag_sniex_FailedToStartCoreServices {
            get {
                return ResourceManager.GetString("tag_sniex_FailedToStartCoreServices", resourceCulture);
            }
        }
        
        internal static string tag_sniex_InitializingAlertsManager {
            get {
                return ResourceManager.GetString("tag_sniex_InitializingAlertsManager", resourceCulture);
            }
        }
        
        internal static string tag_sniex_InitializingCoreServices {
            get {
                return ResourceManager.GetString("tag_sniex_InitializingCoreServices", resourceCulture);
            }
        }
        
        internal static string tag_sniex_InitializingDatabase {
            get {
                return ResourceManager.GetString("tag_sniex_InitializingDatabase", resourceCulture);
            }
        }
        
        internal static string tag_sniex_InitializingGroupsManager {
            get {
                return ResourceManager.GetString("tag_sniex_InitializingGroupsManager", resourceCulture);
            }
        }
        
        internal static string tag_sniex_InitializingLoadins {
            get {
                return ResourceManager.GetString("tag_sniex_InitializingLoadins", resourceCulture);
            }
        }
        
        internal static string tag_sniex_InitializingTaskProcessor {
            get {
                return ResourceManager.GetString("tag_sniex_InitializingTaskProcessor", resourceCulture);
            }
        }
        
        internal static string tag_sniex_ServerNotInitialized {
            get {
                return ResourceManager.GetString("tag_sniex_ServerNotInitialized", resourceCulture);
            }
        }
        
        internal static string tag_stp_AlertsInUseDialogueMessage {
            get {
                return ResourceManager.GetString("tag_stp_AlertsInUseDialogueMessage", resourceCulture);
            }
        }
        
        internal static string tag_stp_AlertsInUseDialogueTitle {
            get {
                return ResourceManager.GetString("tag_stp_AlertsInUseDialogueTitle", resourceCulture);
            }
        }
        
        internal static string tag_stp_AskUserDeleteAllAlerts {
            get {
                return ResourceManager.GetString("tag_stp_AskUserDeleteAllAlerts", resourceCulture);
            }
        }
        
        internal static string tag_stp_AskUserDeleteAllAlertsTitle {
            get {
                return ResourceManager.GetString("tag_stp_AskUserDeleteAllAlertsTitle", resourceCulture);
            }
        }
        
        internal static string tag_SuccessfullAccountCreation {
            get {
                return ResourceManager.GetString("tag_SuccessfullAccountCreation", resourceCulture);
            }
        }
        
        internal static string tag_swd_DBConnectionHelperText {
            get {
                return ResourceManager.GetString("tag_swd_DBConnectionHelperText", resourceCulture);
            }
        }
    }
}
