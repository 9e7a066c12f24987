namespace Obvilix.Console.Common {
    using System;
    internal partial class CoreResources {
        
        internal static string tag_swd_InitCancelledTooSoonMessage {
            get {
                return ResourceManager.GetString("tag_swd_InitCancelledTooSoonMessage", resourceCulture);
            }
        }
        
        internal static string tag_swd_InitCancelledTooSoonTitle {
            get {
                return ResourceManager.GetString("tag_swd_InitCancelledTooSoonTitle", resourceCulture);
            }
        }
        
        internal static string tag_swd_ReportingAccountHelperText {
            get {
                return ResourceManager.GetString("tag_swd_ReportingAccountHelperText", resourceCulture);
            }
        }
        
        internal static string tag_tar_accessDenied {
            get {
                return ResourceManager.GetString("tag_tar_accessDenied", resourceCulture);
            }
        }
        
        internal static string tag_tar_activeTimeExpired {
            get {
                return ResourceManager.GetString("tag_tar_activeTimeExpired", resourceCulture);
            }
        }
        
        internal static string tag_tar_AeProtectionMustBeDisabled {
            get {
                return ResourceManager.GetString("tag_tar_AeProtectionMustBeDisabled", resourceCulture);
            }
        }
        
        internal static string tag_tar_blankUsername {
            get {
                return ResourceManager.GetString("tag_tar_blankUsername", resourceCulture);
            }
        }
        
        internal static string tag_tar_comException {
            get {
                return ResourceManager.GetString("tag_tar_comException", resourceCulture);
            }
        }
        
        internal static string tag_tar_connectedAtLeastOneButNoGuidMatch {
            get {
                return ResourceManager.GetString("tag_tar_connectedAtLeastOneButNoGuidMatch", resourceCulture);
            }
        }
        
        internal static string tag_tar_CoreSerivceShutdown {
            get {
                return ResourceManager.GetString("tag_tar_CoreSerivceShutdown", resourceCulture);
            }
        }
        
        internal static string tag_tar_DatabaseError {
            get {
                return ResourceManager.GetString("tag_tar_DatabaseError", resourceCulture);
            }
        }
        
        internal static string tag_tar_DfWorkstationMustBeThawed {
            get {
                return ResourceManager.GetString("tag_tar_DfWorkstationMustBeThawed", resourceCulture);
            }
        }
        
        internal static string tag_tar_E_NewCredentialsFailed {
            get {
                return ResourceManager.GetString("tag_tar_E_NewCredentialsFailed", resourceCulture);
            }
        }
        
        internal static string tag_tar_EwiNotFoundOnTarget {
            get {
                return ResourceManager.GetString("tag_tar_EwiNotFoundOnTarget", resourceCulture);
            }
        }
        
        internal static string tag_tar_failed {
            get {
                return ResourceManager.GetString("tag_tar_failed", resourceCulture);
            }
        }
        
        internal static string tag_tar_InternalError {
            get {
                return ResourceManager.GetString("tag_tar_InternalError", resourceCulture);
            }
        }
        
        internal static string tag_tar_invalid {
            get {
                return ResourceManager.GetString("tag_tar_invalid", resourceCulture);
            }
        }
        
        internal static string tag_tar_invalidNamespace {
            get {
                return ResourceManager.GetString("tag_tar_invalidNamespace", resourceCulture);
            }
        }
        
        internal static string tag_tar_LogConfig_Failed {
            get {
                return ResourceManager.GetString("tag_tar_LogConfig_Failed", resourceCulture);
            }
        }
        
        internal static string tag_tar_NewConsole {
            get {
                return ResourceManager.GetString("tag_tar_NewConsole", resourceCulture);
            }
        }
        
        internal static string tag_tar_NewConsole_AccessDenied {
            get {
                return ResourceManager.GetString("tag_tar_NewConsole_AccessDenied", resourceCulture);
            }
        }
        
        internal static string tag_tar_NewConsole_ConsoleFailure {
            get {
                return ResourceManager.GetString("tag_tar_NewConsole_ConsoleFailure", resourceCulture);
            }
        }
        
        internal static string tag_tar_NewConsole_NoConnect {
            get {
                return ResourceManager.GetString("tag_tar_NewConsole_NoConnect", resourceCulture);
            }
        }
        
        internal static string tag_tar_NewConsole_NotAConsole {
            get {
                return ResourceManager.GetString("tag_tar_NewConsole_NotAConsole", resourceCulture);
            }
        }
        
        internal static string tag_tar_no_failure {
            get {
                return ResourceManager.GetString("tag_tar_no_failure", resourceCulture);
            }
        }
        
        internal static string tag_tar_noObvilixNamespace {
            get {
                return ResourceManager.GetString("tag_tar_noObvilixNamespace", resourceCulture);
            }
        }
        
        internal static string tag_tar_notFoundInDatabase {
            get {
                return ResourceManager.GetString("tag_tar_notFoundInDatabase", resourceCulture);
            }
        }
        
        internal static string tag_tar_OldConsole {
            get {
                return ResourceManager.GetString("tag_tar_OldConsole", resourceCulture);
            }
        }
        
        internal static string tag_tar_OldConsole_AccessDenied {
            get {
                return ResourceManager.GetString("tag_tar_OldConsole_AccessDenied", resourceCulture);
            }
        }
        
        internal static string tag_tar_OldConsole_ConsoleFailure {
            get {
                return ResourceManager.GetString("tag_tar_OldConsole_ConsoleFailure", resourceCulture);
            }
        }
        
        internal static string tag_tar_OldConsole_NoConnect {
            get {
                return ResourceManager.GetString("tag_tar_OldConsole_NoConnect", resourceCulture);
            }
        }
        
        internal static string tag_tar_OldConsole_NotAConsole {
            get {
                return ResourceManager.GetString("tag_tar_OldConsole_NotAConsole", resourceCulture);
            }
        }
        
        internal static string tag_tar_pingFailed {
            get {
                return ResourceManager.GetString("tag_tar_pingFailed", resourceCulture);
            }
        }
        
        internal static string tag_tar_pingFailed_hostNotFound {
            get {
                return ResourceManager.GetString("tag_tar_pingFailed_hostNotFound", resourceCulture);
            }
        }
        
        internal static string tag_tar_pingFailed_hostNotResponding {
            get {
                return ResourceManager.GetString("tag_tar_pingFailed_hostNotResponding", resourceCulture);
            }
        }
        
        internal static string tag_tar_pingFailed_timeout {
            get {
                return ResourceManager.GetString("tag_tar_pingFailed_timeout", resourceCulture);
            }
        }
        
        internal static string tag_tar_pingFailedForAllIps {
            get {
                return ResourceManager.GetString("tag_tar_pingFailedForAllIps", resourceCulture);
            }
        }
        
        internal static string tag_tar_rpcTimeout {
            get {
                return ResourceManager.GetString("tag_tar_rpcTimeout", resourceCulture);
            }
        }
        
        internal static string tag_tar_sessionNegotiationError {
            get {
                return ResourceManager.GetString("tag_tar_sessionNegotiationError", resourceCulture);
            }
        }
        
        internal static string tag_tar_Success {
            get {
                return ResourceManager.GetString("tag_tar_Success", resourceCulture);
            }
        }
        
        internal static string tag_tar_systemManagementException {
            get {
                return ResourceManager.GetString("tag_tar_systemManagementException", resourceCulture);
            }
        }
        
        internal static string tag_tar_taskCancelled {
            get {
                return ResourceManager.GetString("tag_tar_taskCancelled", resourceCulture);
            }
        }
        
        internal static string tag_tar_taskMissedTriggerTime {
            get {
                return ResourceManager.GetString("tag_tar_taskMissedTriggerTime", resourceCulture);
            }
        }
        
        internal static string tag_tar_trialOrBetaHasExpired {
            get {
                return ResourceManager.GetString("tag_tar_trialOrBetaHasExpired", resourceCulture);
            }
        }
        
        internal static string tag_tar_unableToConnectAnyIpAddress {
            get {
                return ResourceManager.GetString("tag_tar_unableToConnectAnyIpAddress", resourceCulture);
            }
        }
        
        internal static string tag_tar_unauthorizedAccessException {
            get {
                return ResourceManager.GetString("tag_tar_unauthorizedAccessException", resourceCulture);
            }
        }
        
        internal static string tag_tar_Uninitialized {
            get {
                return ResourceManager.GetString("tag_tar_Uninitialized", resourceCulture);
            }
        }
        
        internal static string tag_tar_Win32ShutdownError {
            get {
                return ResourceManager.GetString("tag_tar_Win32ShutdownError", resourceCulture);
            }
        }
        
        internal static string tag_tar_wksAddressNotFound {
            get {
                return ResourceManager.GetString("tag_tar_wksAddressNotFound", resourceCulture);
            }
        }
        
        internal static string tag_tar_WksCertificateMismatch {
            get {
                return ResourceManager.GetString("tag_tar_WksCertificateMismatch", resourceCulture);
            }
        }
        
        internal static string tag_tar_wksGuidCouldNotRetrieve {
            get {
                return ResourceManager.GetString("tag_tar_wksGuidCouldNotRetrieve", resourceCulture);
            }
        }
        
        internal static string tag_tar_wksGuidFailedVerification {
            get {
                return ResourceManager.GetString("tag_tar_wksGuidFailedVerification", resourceCulture);
            }
        }
        
        internal static string tag_tar_wksNameNotFound {
            get {
                return ResourceManager.GetString("tag_tar_wksNameNotFound", resourceCulture);
            }
        }
        
        internal static string tag_tar_wksNotManagedByThisConsole {
            get {
                return ResourceManager.GetString("tag_tar_wksNotManagedByThisConsole", resourceCulture);
            }
        }
        
        internal static string tag_tar_WksProductServiceNotInstalled {
            get {
                return ResourceManager.GetString("tag_tar_WksProductServiceNotInstalled", resourceCulture);
            }
        }
        
        internal static string tag_tar_WksProductServiceNotRegistered {
            get {
                return ResourceManager.GetString("tag_tar_WksProductServiceNotRegistered", resourceCulture);
            }
        }
        
        internal static string tag_tar_WksProductServiceNotRunning {
            get {
                return ResourceManager.GetString("tag_tar_WksProductServiceNotRunning", resourceCulture);
            }
        }
        
        internal static string tag_tar_WksServiceNotInstalled {
            get {
                return ResourceManager.GetString("tag_tar_WksServiceNotInstalled", resourceCulture);
            }
        }
        
        internal static string tag_tar_WksServiceNotRegistered {
            get {
                return ResourceManager.GetString("tag_tar_WksServiceNotRegistered", resourceCulture);
            }
        }
        
        internal static string tag_tar_WksServiceNotRunning {
            get {
                return ResourceManager.GetString("tag_tar_WksServiceNotRunning", resourceCulture);
            }
        }
        
        internal static string tag_tar_WksThreadNotResponding {
            get {
                return ResourceManager.GetString("tag_tar_WksThreadNotResponding", resourceCulture);
            }
        }
        
        internal static string tag_tar_WmiError_MethodNotImplemented {
            get {
                return ResourceManager.GetString("tag_tar_WmiError_MethodNotImplemented", resourceCulture);
            }
        }
        
        internal static string tag_tar_WorkstationExecutingAnotherTask {
            get {
                return ResourceManager.GetString("tag_tar_WorkstationExecutingAnotherTask", resourceCulture);
            }
        }
        
        internal static string tag_tar_WsProtectionMustBeDisabled {
            get {
                return ResourceManager.GetString("tag_tar_WsProtectionMustBeDisabled", resourceCulture);
            }
        }
        
        internal static string tag_task_view_Working {
            get {
                return ResourceManager.GetString("tag_task_view_Working", resourceCulture);
            }
        }
        
        internal static string tag_taskState_WaitingForMachineToComeOnline {
            get {
                return ResourceManager.GetString("tag_taskState_WaitingForMachineToComeOnline", resourceCulture);
            }
        }
        
        internal static string tag_taskState_WaitingForMachineToReboot {
            get {
                return ResourceManager.GetString("tag_taskState_WaitingForMachineToReboot", resourceCulture);
            }
        }
        
        internal static string tag_taskState_waitingForThread {
            get {
                return ResourceManager.GetString("tag_taskState_waitingForThread", resourceCulture);
            }
        }
        
        internal static string tag_taskState_wakeupComplete {
            get {
                return ResourceManager.GetString("tag_taskState_wakeupComplete", resourceCulture);
            }
        }
        
        internal static string tag_taskState_wakeupStarted {
            get {
                return ResourceManager.GetString("tag_taskState_wakeupStarted", resourceCulture);
            }
        }
        
        internal static string tag_thn_dateNodeAllPrevious {
            get {
                return ResourceManager.GetString("tag_thn_dateNodeAllPrevious", resourceCulture);
            }
        }
        
        internal static string tag_thn_dateNodeEarlierThisWeek {
            get {
                return ResourceManager.GetString("tag_thn_dateNodeEarlierThisWeek", resourceCulture);
            }
        }
        
        internal static string tag_thn_dateNodeLastWeek {
            get {
                return ResourceManager.GetString("tag_thn_dateNodeLastWeek", resourceCulture);
            }
        }
        
        internal static string tag_thn_dateNodeToday {
            get {
                return ResourceManager.GetString("tag_thn_dateNodeToday", resourceCulture);
            }
        }
        
        internal static string tag_thn_dateNodeYesterday {
            get {
                return ResourceManager.GetString("tag_thn_dateNodeYesterday", resourceCulture);
            }
        }
        
        internal static string tag_tmar_ErrorNoDescForResultCode {
            get {
                return ResourceManager.GetString("tag_tmar_ErrorNoDescForResultCode", resourceCulture);
            }
        }
        
        internal static string tag_tn_Active {
            get {
                return ResourceManager.GetString("tag_tn_Active", resourceCulture);
            }
        }
        
        internal static string tag_tn_ActiveTasksNodeName {
            get {
                return ResourceManager.GetString("tag_tn_ActiveTasksNodeName", resourceCulture);
            }
        }
        
        internal static string tag_tn_AllWorkstations {
            get {
                return ResourceManager.GetString("tag_tn_AllWorkstations", resourceCulture);
            }
        }
        
        internal static string tag_tn_AskUserCancelTasks {
            get {
                return ResourceManager.GetString("tag_tn_AskUserCancelTasks", resourceCulture);
            }
        }
        
        internal static string tag_tn_AskUserCancelTasksTitle {
            get {
                return ResourceManager.GetString("tag_tn_AskUserCancelTasksTitle", resourceCulture);
            }
        }
        
        internal static string tag_tn_AskUserDeleteTasks {
            get {
                return ResourceManager.GetString("tag_tn_AskUserDeleteTasks", resourceCulture);
            }
        }
        
        internal static string tag_tn_AskUserDeleteTasksTitle {
            get {
                return ResourceManager.GetString("tag_tn_AskUserDeleteTasksTitle", resourceCulture);
            }
        }
        
        internal static string tag_tn_CannotDeleteLockedTask {
            get {
                return ResourceManager.GetString("tag_tn_CannotDeleteLockedTask", resourceCulture);
            }
        }
        
        internal static string tag_tn_CannotDeleteLockedTasks {
            get {
                return ResourceManager.GetString("tag_tn_CannotDeleteLockedTasks", resourceCulture);
            }
        }
        
        internal static string tag_tn_CannotDeleteOtherUsersTask {
            get {
                return ResourceManager.GetString("tag_tn_CannotDeleteOtherUsersTask", resourceCulture);
            }
        }
        
        internal static string tag_tn_CannotDeleteOtherUsersTasks {
            get {
                return ResourceManager.GetString("tag_tn_CannotDeleteOtherUsersTasks", resourceCulture);
            }
        }
        
        internal static string tag_tn_DeleteAllTasksActionDescription {
            get {
                return ResourceManager.GetString("tag_tn_DeleteAllTasksActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_tn_DeleteAllTasksActionDisplayName {
            get {
                return ResourceManager.GetString("tag_tn_DeleteAllTasksActionDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_tn_DeleteAllTasksActionDisplayNameScheduled {
            get {
                return ResourceManager.GetString("tag_tn_DeleteAllTasksActionDisplayNameScheduled", resourceCulture);
            }
        }
        
        internal static string tag_tn_DeleteLockedTask {
            get {
                return ResourceManager.GetString("tag_tn_DeleteLockedTask", resourceCulture);
            }
        }
        
        internal static string tag_tn_DeleteScheduledDescription {
            get {
                return ResourceManager.GetString("tag_tn_DeleteScheduledDescription", resourceCulture);
            }
        }
        
        internal static string tag_tn_EditScheduledTask_Schedule {
            get {
                return ResourceManager.GetString("tag_tn_EditScheduledTask_Schedule", resourceCulture);
            }
        }
        
        internal static string tag_tn_EditScheduledTask_Schedule_StatusBarText {
            get {
                return ResourceManager.GetString("tag_tn_EditScheduledTask_Schedule_StatusBarText", resourceCulture);
            }
        }
        
        internal static string tag_tn_Failed {
            get {
                return ResourceManager.GetString("tag_tn_Failed", resourceCulture);
            }
        }
        
        internal static string tag_tn_HistoryTasksNodeName {
            get {
                return ResourceManager.GetString("tag_tn_HistoryTasksNodeName", resourceCulture);
            }
        }
        
        internal static string tag_tn_ListViewDisplayName {
            get {
                return ResourceManager.GetString("tag_tn_ListViewDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_tn_NodeDisplayName {
            get {
                return ResourceManager.GetString("tag_tn_NodeDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_tn_Pending {
            get {
                return ResourceManager.GetString("tag_tn_Pending", resourceCulture);
            }
        }
        
        internal static string tag_tn_RenameTaskMessage {
            get {
                return ResourceManager.GetString("tag_tn_RenameTaskMessage", resourceCulture);
            }
        }
        
        internal static string tag_tn_RenameTaskTitle {
            get {
                return ResourceManager.GetString("tag_tn_RenameTaskTitle", resourceCulture);
            }
        }
        
        internal static string tag_tn_ScheduledTaskNameCannotBeEmptyError {
            get {
                return ResourceManager.GetString("tag_tn_ScheduledTaskNameCannotBeEmptyError", resourceCulture);
            }
        }
        
        internal static string tag_tn_ScheduledTaskNameHasBadChar {
            get {
                return ResourceManager.GetString("tag_tn_ScheduledTaskNameHasBadChar", resourceCulture);
            }
        }
        
        internal static string tag_tn_ScheduledTasksNodeName {
            get {
                return ResourceManager.GetString("tag_tn_ScheduledTasksNodeName", resourceCulture);
            }
        }
        
        internal static string tag_tn_ShowSystemTasksActionDescription {
            get {
                return ResourceManager.GetString("tag_tn_ShowSystemTasksActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_tn_ShowSystemTasksActionDisplayName {
            get {
                return ResourceManager.GetString("tag_tn_ShowSystemTasksActionDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_tn_Succeeded {
            get {
                return ResourceManager.GetString("tag_tn_Succeeded", resourceCulture);
            }
        }
        
        internal static string tag_tn_SystemTaskDisplayName {
            get {
                return ResourceManager.GetString("tag_tn_SystemTaskDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_tn_taskActionNotRecognizedError {
            get {
                return ResourceManager.GetString("tag_tn_taskActionNotRecognizedError", resourceCulture);
            }
        }
        
        internal static string tag_tn_TaskInUseMessage {
            get {
                return ResourceManager.GetString("tag_tn_TaskInUseMessage", resourceCulture);
            }
        }
        
        internal static string tag_tn_TaskInUseMessageTitle {
            get {
                return ResourceManager.GetString("tag_tn_TaskInUseMessageTitle", resourceCulture);
            }
        }
        
        internal static string tag_tn_taskNameInvalidDueToBadChars {
            get {
                return ResourceManager.GetString("tag_tn_taskNameInvalidDueToBadChars", resourceCulture);
            }
        }
        
        internal static string tag_tn_UserTaskDisplayName {
            get {
                return ResourceManager.GetString("tag_tn_UserTaskDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_tn_Workstation {
            get {
                return ResourceManager.GetString("tag_tn_Workstation", resourceCulture);
            }
        }
        
        internal static string tag_tn_Workstations {
            get {
                return ResourceManager.GetString("tag_tn_Workstations", resourceCulture);
            }
        }
        
        internal static string tag_tp_ExecuteDoomedTaskOnCoreServer {
            get {
                return ResourceManager.GetString("tag_tp_ExecuteDoomedTaskOnCoreServer", resourceCulture);
            }
        }
        
        internal static string tag_tp_ExecutingTaskOnCoreServer {
            get {
                return ResourceManager.GetString("tag_tp_ExecutingTaskOnCoreServer", resourceCulture);
            }
        }
        
        internal static string tag_tp_MayExecuteDoomedTaskOnCoreServer {
            get {
                return ResourceManager.GetString("tag_tp_MayExecuteDoomedTaskOnCoreServer", resourceCulture);
            }
        }
        
        internal static string tag_tp_MayExecuteTaskOnCoreServer {
            get {
                return ResourceManager.GetString("tag_tp_MayExecuteTaskOnCoreServer", resourceCulture);
            }
        }
        
        internal static string tag_tph_scheduledTaskFailed {
            get {
                return ResourceManager.GetString("tag_tph_scheduledTaskFailed", resourceCulture);
            }
        }
        
        internal static string tag_tph_scheduledTaskFailedTitle {
            get {
                return ResourceManager.GetString("tag_tph_scheduledTaskFailedTitle", resourceCulture);
            }
        }
        
        internal static string tag_tph_ScheduledTaskNameConflictPrompt {
            get {
                return ResourceManager.GetString("tag_tph_ScheduledTaskNameConflictPrompt", resourceCulture);
            }
        }
        
        internal static string tag_tph_ScheduledTaskNameConflictTitle {
            get {
                return ResourceManager.GetString("tag_tph_ScheduledTaskNameConflictTitle", resourceCulture);
            }
        }
        
        internal static string tag_tpp_WinTaskSchedTaskCreatorFmt {
            get {
                return ResourceManager.GetString("tag_tpp_WinTaskSchedTaskCreatorFmt", resourceCulture);
            }
        }
        
        internal static string tag_tpp_WinTaskSchedTaskNameFmt {
            get {
                return ResourceManager.GetString("tag_tpp_WinTaskSchedTaskNameFmt", resourceCulture);
            }
        }
        
        internal static string tag_tps_invalid {
            get {
                return ResourceManager.GetString("tag_tps_invalid", resourceCulture);
            }
        }
        
        internal static string tag_tps_processing {
            get {
                return ResourceManager.GetString("tag_tps_processing", resourceCulture);
            }
        }
        
        internal static string tag_tps_queued {
            get {
                return ResourceManager.GetString("tag_tps_queued", resourceCulture);
            }
        }
        
        internal static string tag_tps_waitingForAvailbleWorkstations {
            get {
                return ResourceManager.GetString("tag_tps_waitingForAvailbleWorkstations", resourceCulture);
            }
        }
        
        internal static string tag_tps_waitingForOffline {
            get {
                return ResourceManager.GetString("tag_tps_waitingForOffline", resourceCulture);
            }
        }
        
        internal static string tag_trn_DeleteActionDescription {
            get {
                return ResourceManager.GetString("tag_trn_DeleteActionDescription", resourceCulture);
            }
        }
        
        internal static string tag_trn_DeleteActionDisplayName {
            get {
                return ResourceManager.GetString("tag_trn_DeleteActionDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_trn_DisplayName {
            get {
                return ResourceManager.GetString("tag_trn_DisplayName", resourceCulture);
            }
        }
        
        internal static string tag_ts_active {
            get {
                return ResourceManager.GetString("tag_ts_active", resourceCulture);
            }
        }
        
        internal static string tag_ts_ActiveTime_Days {
            get {
                return ResourceManager.GetString("tag_ts_ActiveTime_Days", resourceCulture);
            }
        }
        
        internal static string tag_ts_ActiveTime_Hours {
            get {
                return ResourceManager.GetString("tag_ts_ActiveTime_Hours", resourceCulture);
            }
        }
        
        internal static string tag_ts_ActiveTime_Minutes {
            get {
                return ResourceManager.GetString("tag_ts_ActiveTime_Minutes", resourceCulture);
            }
        }
        
        internal static string tag_ts_ActiveTimeLessthanMinimum {
            get {
                return ResourceManager.GetString("tag_ts_ActiveTimeLessthanMinimum", resourceCulture);
            }
        }
        
        internal static string tag_ts_AllDays {
            get {
                return ResourceManager.GetString("tag_ts_AllDays", resourceCulture);
            }
        }
        
        internal static string tag_ts_AllMonths {
            get {
                return ResourceManager.GetString("tag_ts_AllMonths", resourceCulture);
            }
        }
        
        internal static string tag_ts_AllWeeks {
            get {
                return ResourceManager.GetString("tag_ts_AllWeeks", resourceCulture);
            }
        }
        
        internal static string tag_ts_cannotRun {
            get {
                return ResourceManager.GetString("tag_ts_cannotRun", resourceCulture);
            }
        }
        
        internal static string tag_ts_EnterTaskName {
            get {
                return ResourceManager.GetString("tag_ts_EnterTaskName", resourceCulture);
            }
        }
        
        internal static string tag_ts_failed {
            get {
                return ResourceManager.GetString("tag_ts_failed", resourceCulture);
            }
        }
        
        internal static string tag_ts_Fifth {
            get {
                return ResourceManager.GetString("tag_ts_Fifth", resourceCulture);
            }
        }
        
        internal static string tag_ts_First {
            get {
                return ResourceManager.GetString("tag_ts_First", resourceCulture);
            }
        }
        
        internal static string tag_ts_Fourth {
            get {
                return ResourceManager.GetString("tag_ts_Fourth", resourceCulture);
            }
        }
        
        internal static string tag_ts_Friday {
            get {
                return ResourceManager.GetString("tag_ts_Friday", resourceCulture);
            }
        }
        
        internal static string tag_ts_invalid {
            get {
                return ResourceManager.GetString("tag_ts_invalid", resourceCulture);
            }
        }
        
        internal static string tag_ts_InvalidDayOfMonth {
            get {
                return ResourceManager.GetString("tag_ts_InvalidDayOfMonth", resourceCulture);
            }
        }
        
        internal static string tag_ts_Last {
            get {
                return ResourceManager.GetString("tag_ts_Last", resourceCulture);
            }
        }
        
        internal static string tag_ts_Monday {
            get {
                return ResourceManager.GetString("tag_ts_Monday", resourceCulture);
            }
        }
        
        internal static string tag_ts_pending {
            get {
                return ResourceManager.GetString("tag_ts_pending", resourceCulture);
            }
        }
        
        internal static string tag_ts_Saturday {
            get {
                return ResourceManager.GetString("tag_ts_Saturday", resourceCulture);
            }
        }
        
        internal static string tag_ts_Second {
            get {
                return ResourceManager.GetString("tag_ts_Second", resourceCulture);
            }
        }
        
        internal static string tag_ts_SelectDay {
            get {
                return ResourceManager.GetString("tag_ts_SelectDay", resourceCulture);
            }
        }
        
        internal static string tag_ts_SelectMonth {
            get {
                return ResourceManager.GetString("tag_ts_SelectMonth", resourceCulture);
            }
        }
        
        internal static string tag_ts_succeeded {
            get {
                return ResourceManager.GetString("tag_ts_succeeded", resourceCulture);
            }
        }
        
        internal static string tag_ts_Sunday {
            get {
                return ResourceManager.GetString("tag_ts_Sunday", resourceCulture);
            }
        }
        
        internal static string tag_ts_taskConfiguration {
            get {
                return ResourceManager.GetString("tag_ts_taskConfiguration", resourceCulture);
            }
        }
        
        internal static string tag_ts_Third {
            get {
                return ResourceManager.GetString("tag_ts_Third", resourceCulture);
            }
        }
        
        internal static string tag_ts_Thursday {
            get {
                return ResourceManager.GetString("tag_ts_Thursday", resourceCulture);
            }
        }
        
        internal static string tag_ts_TimePassed {
            get {
                return ResourceManager.GetString("tag_ts_TimePassed", resourceCulture);
            }
        }
        
        internal static string tag_ts_Tuesday {
            get {
                return ResourceManager.GetString("tag_ts_Tuesday", resourceCulture);
            }
        }
        
        internal static string tag_ts_Wednesday {
            get {
                return ResourceManager.GetString("tag_ts_Wednesday", resourceCulture);
            }
        }
        
        internal static string tag_tse_EveryDayTrigger {
            get {
                return ResourceManager.GetString("tag_tse_EveryDayTrigger", resourceCulture);
            }
        }

        internal static string tag_tse_EveryFewDaysTrigger {
            get {
                return ResourceManager.GetString("tag_tse_EveryFewDaysTrigger", resourceCulture);
            }
        }
        
        internal static string tag_tslv_owner {
            get {
                return ResourceManager.GetString("tag_tslv_owner", resourceCulture);
            }
        }
        
        internal static string tag_tsn_cancelled {
            get {
                return ResourceManager.GetString("tag_tsn_cancelled", resourceCulture);
            }
        }
        
        internal static string tag_tsn_cutAllWksAction {
            get {
                return ResourceManager.GetString("tag_tsn_cutAllWksAction", resourceCulture);
            }
        }
        
        internal static string tag_tsn_cutAllWksAtOriginQueryMsg {
            get {
                return ResourceManager.GetString("tag_tsn_cutAllWksAtOriginQueryMsg", resourceCulture);
            }
        }
        
        internal static string tag_tsn_ListViewDisplayName {
            get {
                return ResourceManager.GetString("tag_tsn_ListViewDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_tsn_waitingForConfirmation {
            get {
                return ResourceManager.GetString("tag_tsn_waitingForConfirmation", resourceCulture);
            }
        }
        
        internal static string tag_tssl_Active {
            get {
                return ResourceManager.GetString("tag_tssl_Active", resourceCulture);
            }
        }
        
        internal static string tag_tssl_ColumnCompletedAt {
            get {
                return ResourceManager.GetString("tag_tssl_ColumnCompletedAt", resourceCulture);
            }
        }
        
        internal static string tag_tssl_ColumnCreatedAt {
            get {
                return ResourceManager.GetString("tag_tssl_ColumnCreatedAt", resourceCulture);
            }
        }
        
        internal static string tag_tssl_ColumnNextRunTime {
            get {
                return ResourceManager.GetString("tag_tssl_ColumnNextRunTime", resourceCulture);
            }
        }
        
        internal static string tag_tssl_ColumnNum {
            get {
                return ResourceManager.GetString("tag_tssl_ColumnNum", resourceCulture);
            }
        }
        
        internal static string tag_tssl_ColumnPercentage {
            get {
                return ResourceManager.GetString("tag_tssl_ColumnPercentage", resourceCulture);
            }
        }
        
        internal static string tag_tssl_ColumnStatus {
            get {
                return ResourceManager.GetString("tag_tssl_ColumnStatus", resourceCulture);
            }
        }
        
        internal static string tag_tssl_CreatedAt {
            get {
                return ResourceManager.GetString("tag_tssl_CreatedAt", resourceCulture);
            }
        }
        
        internal static string tag_tssl_ElapsedTime {
            get {
                return ResourceManager.GetString("tag_tssl_ElapsedTime", resourceCulture);
            }
        }
        
        internal static string tag_tssl_Failed {
            get {
                return ResourceManager.GetString("tag_tssl_Failed", resourceCulture);
            }
        }
        
        internal static string tag_tssl_FinishedAt {
            get {
                return ResourceManager.GetString("tag_tssl_FinishedAt", resourceCulture);
            }
        }
        
        internal static string tag_tssl_MostCommonFailureReason {
            get {
                return ResourceManager.GetString("tag_tssl_MostCommonFailureReason", resourceCulture);
            }
        }
        
        internal static string tag_tssl_NextRuntime {
            get {
                return ResourceManager.GetString("tag_tssl_NextRuntime", resourceCulture);
            }
        }
        
        internal static string tag_tssl_NotScheduleToRun {
            get {
                return ResourceManager.GetString("tag_tssl_NotScheduleToRun", resourceCulture);
            }
        }
        
        internal static string tag_tssl_Pct {
            get {
                return ResourceManager.GetString("tag_tssl_Pct", resourceCulture);
            }
        }
    }
}
