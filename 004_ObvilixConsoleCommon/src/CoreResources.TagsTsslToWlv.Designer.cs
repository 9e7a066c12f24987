namespace Obvilix.Console.Common {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class CoreResources {
        
        /// <summary>
        ///   Looks up a localized string similar to % of Success.
        /// </summary>
        internal static string tag_tssl_PctSuccess {
            get {
                return ResourceManager.GetString("tag_tssl_PctSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pending.
        /// </summary>
        internal static string tag_tssl_Pending {
            get {
                return ResourceManager.GetString("tag_tssl_Pending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Remaining.
        /// </summary>
        internal static string tag_tssl_RemainingTime {
            get {
                return ResourceManager.GetString("tag_tssl_RemainingTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Schedule.
        /// </summary>
        internal static string tag_tssl_Schedule {
            get {
                return ResourceManager.GetString("tag_tssl_Schedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Started at.
        /// </summary>
        internal static string tag_tssl_StartedAt {
            get {
                return ResourceManager.GetString("tag_tssl_StartedAt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Succeeded.
        /// </summary>
        internal static string tag_tssl_Succeeded {
            get {
                return ResourceManager.GetString("tag_tssl_Succeeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Summary.
        /// </summary>
        internal static string tag_tssl_Summary {
            get {
                return ResourceManager.GetString("tag_tssl_Summary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duration.
        /// </summary>
        internal static string tag_tssl_TaskDuration {
            get {
                return ResourceManager.GetString("tag_tssl_TaskDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Created By.
        /// </summary>
        internal static string tag_tssl_TaskOwner {
            get {
                return ResourceManager.GetString("tag_tssl_TaskOwner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TASK STATUS.
        /// </summary>
        internal static string tag_tssl_TaskStatusFirstColumnTitle {
            get {
                return ResourceManager.GetString("tag_tssl_TaskStatusFirstColumnTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Workstations.
        /// </summary>
        internal static string tag_tssl_TotalWorsktations {
            get {
                return ResourceManager.GetString("tag_tssl_TotalWorsktations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VALUE.
        /// </summary>
        internal static string tag_tssl_ValueColumnTitle {
            get {
                return ResourceManager.GetString("tag_tssl_ValueColumnTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot Show the Number Summaries For Group Action.
        /// </summary>
        internal static string tag_tsslv_NoNumberSummariesForGroupActionTasks {
            get {
                return ResourceManager.GetString("tag_tsslv_NoNumberSummariesForGroupActionTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reports and Task Status.
        /// </summary>
        internal static string tag_tswl_ColumnInfo {
            get {
                return ResourceManager.GetString("tag_tswl_ColumnInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Details.
        /// </summary>
        internal static string tag_tswl_ColumnStatus {
            get {
                return ResourceManager.GetString("tag_tswl_ColumnStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Workstation.
        /// </summary>
        internal static string tag_tswl_ColumnWorkstation {
            get {
                return ResourceManager.GetString("tag_tswl_ColumnWorkstation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete all the workstations and tasks?.
        /// </summary>
        internal static string tag_tswlv_DeleteAllWks_DeleteTask_QueryMsg {
            get {
                return ResourceManager.GetString("tag_tswlv_DeleteAllWks_DeleteTask_QueryMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete the selected workstations ?.
        /// </summary>
        internal static string tag_tswlv_DeleteWksQueryMsg {
            get {
                return ResourceManager.GetString("tag_tswlv_DeleteWksQueryMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete All Workstations.
        /// </summary>
        internal static string tag_tswlv_DeleteWksQueryTitle {
            get {
                return ResourceManager.GetString("tag_tswlv_DeleteWksQueryTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Workstations.
        /// </summary>
        internal static string tag_tswlv_deleteWorkstationsAction {
            get {
                return ResourceManager.GetString("tag_tswlv_deleteWorkstationsAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You cannot delete agent from the group action task. Please go to group action task to delete agent from the group action task..
        /// </summary>
        internal static string tag_tswlv_GroupActionTask_RedirectToGroupAction {
            get {
                return ResourceManager.GetString("tag_tswlv_GroupActionTask_RedirectToGroupAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for confirmation.
        /// </summary>
        internal static string tag_tswlv_waitingForConfirmation {
            get {
                return ResourceManager.GetString("tag_tswlv_waitingForConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete all the tasks?.
        /// </summary>
        internal static string tag_ttn_DeleteAllTasksQuery {
            get {
                return ResourceManager.GetString("tag_ttn_DeleteAllTasksQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete All Tasks.
        /// </summary>
        internal static string tag_ttn_DeleteAllTasksQueryTitle {
            get {
                return ResourceManager.GetString("tag_ttn_DeleteAllTasksQueryTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show Obvilix System Tasks.
        /// </summary>
        internal static string tag_ttn_ShowObvilixSystemTasks {
            get {
                return ResourceManager.GetString("tag_ttn_ShowObvilixSystemTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passwords are different.
        /// </summary>
        internal static string tag_uam_BadPasswordDontMatch {
            get {
                return ResourceManager.GetString("tag_uam_BadPasswordDontMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password contains illegal characters.
        /// </summary>
        internal static string tag_uam_BadPasswordIllegalChars {
            get {
                return ResourceManager.GetString("tag_uam_BadPasswordIllegalChars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password is too short.
        /// </summary>
        internal static string tag_uam_BadPasswordTooShort {
            get {
                return ResourceManager.GetString("tag_uam_BadPasswordTooShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username contains invalid characters.
        /// </summary>
        internal static string tag_uam_BadUsernameInvalidChars {
            get {
                return ResourceManager.GetString("tag_uam_BadUsernameInvalidChars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username cannot be the local Administrator.
        /// </summary>
        internal static string tag_uam_UsernameCannotBeMachineName {
            get {
                return ResourceManager.GetString("tag_uam_UsernameCannotBeMachineName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active Filter.
        /// </summary>
        internal static string tag_ugn_AddActiveFilter {
            get {
                return ResourceManager.GetString("tag_ugn_AddActiveFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Rule.
        /// </summary>
        internal static string tag_ugn_AddRuleTitle {
            get {
                return ResourceManager.GetString("tag_ugn_AddRuleTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign all connected workstations to the current authorized user group based on the active user group filter..
        /// </summary>
        internal static string tag_ugn_AddWksByFilterActionDescription {
            get {
                return ResourceManager.GetString("tag_ugn_AddWksByFilterActionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign Connected Workstations to Authorized User Group By Active Filter.
        /// </summary>
        internal static string tag_ugn_AddWksByFilterActionDisplayName {
            get {
                return ResourceManager.GetString("tag_ugn_AddWksByFilterActionDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create a new subgroup of the selected workstation group..
        /// </summary>
        internal static string tag_ugn_CreateSubgroupActionDescription {
            get {
                return ResourceManager.GetString("tag_ugn_CreateSubgroupActionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Subgroup.
        /// </summary>
        internal static string tag_ugn_CreateSubgroupActionDisplayName {
            get {
                return ResourceManager.GetString("tag_ugn_CreateSubgroupActionDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authorized User Groups.
        /// </summary>
        internal static string tag_ugn_CustomWorkstationGroups {
            get {
                return ResourceManager.GetString("tag_ugn_CustomWorkstationGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete {0}?.
        /// </summary>
        internal static string tag_ugn_DeleteGroupQuery {
            get {
                return ResourceManager.GetString("tag_ugn_DeleteGroupQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Group.
        /// </summary>
        internal static string tag_ugn_DeleteGroupQueryTitle {
            get {
                return ResourceManager.GetString("tag_ugn_DeleteGroupQueryTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected group and subgroups contain task(s) and user(s). Deleting the user and task(s) will also cause the deletion of authorized user group and subgroups. {0}. 
        ///Are you sure you want to continue?.
        /// </summary>
        internal static string tag_ugn_DeleteGroupWithTasksMessage {
            get {
                return ResourceManager.GetString("tag_ugn_DeleteGroupWithTasksMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You cannot delete a restricted authorized user group..
        /// </summary>
        internal static string tag_ugn_DeleteLockedGroup {
            get {
                return ResourceManager.GetString("tag_ugn_DeleteLockedGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Authorized User Group.
        /// </summary>
        internal static string tag_ugn_DeleteLockedGroupTitle {
            get {
                return ResourceManager.GetString("tag_ugn_DeleteLockedGroupTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tasks are assigned to this authorized user group and therefore cannot be deleted. A group with a task cannot be edited too. To edit this authorized user group, you must cancel the task..
        /// </summary>
        internal static string tag_ugn_EditGroupInUse {
            get {
                return ResourceManager.GetString("tag_ugn_EditGroupInUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Authorized User Group.
        /// </summary>
        internal static string tag_ugn_EditGroupInUseTitle {
            get {
                return ResourceManager.GetString("tag_ugn_EditGroupInUseTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You cannot edit a parent group filtering rule when subgroups exist. Please delete subgroups first..
        /// </summary>
        internal static string tag_ugn_EditLockedRule {
            get {
                return ResourceManager.GetString("tag_ugn_EditLockedRule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Filtering Rules.
        /// </summary>
        internal static string tag_ugn_EditLockedRuleTitle {
            get {
                return ResourceManager.GetString("tag_ugn_EditLockedRuleTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string tag_ugn_ErrorTitle {
            get {
                return ResourceManager.GetString("tag_ugn_ErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Error.
        /// </summary>
        internal static string tag_ugn_GroupEditErrorMsgTitle {
            get {
                return ResourceManager.GetString("tag_ugn_GroupEditErrorMsgTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tasks are assigned to this group or its subgroups and therefore the group and its subgroups cannot be deleted. To edit this group or its subgroups, you must cancel the task..
        /// </summary>
        internal static string tag_ugn_GroupInUseMessage {
            get {
                return ResourceManager.GetString("tag_ugn_GroupInUseMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Subgroup.
        /// </summary>
        internal static string tag_ugn_GroupInUseTitle {
            get {
                return ResourceManager.GetString("tag_ugn_GroupInUseTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Provided name already exists..
        /// </summary>
        internal static string tag_ugn_NameAlreadyExists {
            get {
                return ResourceManager.GetString("tag_ugn_NameAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage your workstation groups and perform certain actions..
        /// </summary>
        internal static string tag_ugn_ProductDescriptionBar {
            get {
                return ResourceManager.GetString("tag_ugn_ProductDescriptionBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Properties.
        /// </summary>
        internal static string tag_ugn_Properties {
            get {
                return ResourceManager.GetString("tag_ugn_Properties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Readonly.
        /// </summary>
        internal static string tag_ugn_Readonly {
            get {
                return ResourceManager.GetString("tag_ugn_Readonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Readonly - Editing is not allowed.
        /// </summary>
        internal static string tag_ugn_ReadonlyEditing {
            get {
                return ResourceManager.GetString("tag_ugn_ReadonlyEditing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rule(s) already exist in selected group. 
        ///They cannot be added for the same group..
        /// </summary>
        internal static string tag_ugn_RulesAlreadyExist {
            get {
                return ResourceManager.GetString("tag_ugn_RulesAlreadyExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select All Workstations.
        /// </summary>
        internal static string tag_ugn_SelectAllWks {
            get {
                return ResourceManager.GetString("tag_ugn_SelectAllWks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subgroup.
        /// </summary>
        internal static string tag_ugn_SubGroupNodeDisplayName {
            get {
                return ResourceManager.GetString("tag_ugn_SubGroupNodeDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authorized User Group.
        /// </summary>
        internal static string tag_ugn_UserGroupLvdDisplayName {
            get {
                return ResourceManager.GetString("tag_ugn_UserGroupLvdDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Active Filter.
        /// </summary>
        internal static string tag_ugn_ViewActiveFilter {
            get {
                return ResourceManager.GetString("tag_ugn_ViewActiveFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can't change your own password, use settings in User Menu.
        /// </summary>
        internal static string tag_um_CannotChangeCurrentUserPassword {
            get {
                return ResourceManager.GetString("tag_um_CannotChangeCurrentUserPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can&apos;t deactivate yourself.
        /// </summary>
        internal static string tag_um_CannotDeactivateLoginUser {
            get {
                return ResourceManager.GetString("tag_um_CannotDeactivateLoginUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can&apos;t delete yourself.
        /// </summary>
        internal static string tag_um_CannotDeleteLoginUser {
            get {
                return ResourceManager.GetString("tag_um_CannotDeleteLoginUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password change failed.
        /// </summary>
        internal static string tag_um_ChangePasswordFailed {
            get {
                return ResourceManager.GetString("tag_um_ChangePasswordFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current password is incorrect.
        /// </summary>
        internal static string tag_um_ChangePasswordFailed_InvalidOldPassword {
            get {
                return ResourceManager.GetString("tag_um_ChangePasswordFailed_InvalidOldPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password changed successfully.
        /// </summary>
        internal static string tag_um_ChangePasswordSucceeded {
            get {
                return ResourceManager.GetString("tag_um_ChangePasswordSucceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active.
        /// </summary>
        internal static string tag_um_ColumnActive {
            get {
                return ResourceManager.GetString("tag_um_ColumnActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active.
        /// </summary>
        internal static string tag_um_ColumnActive1 {
            get {
                return ResourceManager.GetString("tag_um_ColumnActive1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email.
        /// </summary>
        internal static string tag_um_ColumnEmail {
            get {
                return ResourceManager.GetString("tag_um_ColumnEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        internal static string tag_um_ColumnPassword {
            get {
                return ResourceManager.GetString("tag_um_ColumnPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Columns header row is not present in selected file.
        /// </summary>
        internal static string tag_um_ColumnsHeaderNotPresent {
            get {
                return ResourceManager.GetString("tag_um_ColumnsHeaderNotPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_um_ColumnUser {
            get {
                return ResourceManager.GetString("tag_um_ColumnUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_um_ColumnUser1 {
            get {
                return ResourceManager.GetString("tag_um_ColumnUser1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete {0}?.
        /// </summary>
        internal static string tag_um_ConfirmUserDelete {
            get {
                return ResourceManager.GetString("tag_um_ConfirmUserDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CSV Files (*.csv)|*.csv.
        /// </summary>
        internal static string tag_um_CsvFileFilter {
            get {
                return ResourceManager.GetString("tag_um_CsvFileFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UserExportList.csv.
        /// </summary>
        internal static string tag_um_DefaultExportFileName {
            get {
                return ResourceManager.GetString("tag_um_DefaultExportFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Name or Email.
        /// </summary>
        internal static string tag_um_DefaultUserOrEmailSearchText {
            get {
                return ResourceManager.GetString("tag_um_DefaultUserOrEmailSearchText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email dentity is required to login.
        /// </summary>
        internal static string tag_um_EmailRequired {
            get {
                return ResourceManager.GetString("tag_um_EmailRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users failed to export.
        /// </summary>
        internal static string tag_um_ExportFailed {
            get {
                return ResourceManager.GetString("tag_um_ExportFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users exported to CSV successfully.
        /// </summary>
        internal static string tag_um_ExportSuccessful {
            get {
                return ResourceManager.GetString("tag_um_ExportSuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to import users.
        /// </summary>
        internal static string tag_um_ImportFailed {
            get {
                return ResourceManager.GetString("tag_um_ImportFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Records Failed: {0}.
        /// </summary>
        internal static string tag_um_ImportFailedCount {
            get {
                return ResourceManager.GetString("tag_um_ImportFailedCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Records Imported with Validation Warnings: {0}.
        /// </summary>
        internal static string tag_um_ImportPartialCount {
            get {
                return ResourceManager.GetString("tag_um_ImportPartialCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Records Imported Successfully: {0}.
        /// </summary>
        internal static string tag_um_ImportSuccessCount {
            get {
                return ResourceManager.GetString("tag_um_ImportSuccessCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Records Processed: {0}.
        /// </summary>
        internal static string tag_um_ImportTotalCount {
            get {
                return ResourceManager.GetString("tag_um_ImportTotalCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Records Unchanged: {0}.
        /// </summary>
        internal static string tag_um_ImportUnchangedCount {
            get {
                return ResourceManager.GetString("tag_um_ImportUnchangedCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid column header.
        /// </summary>
        internal static string tag_um_InvalidColumnHeader {
            get {
                return ResourceManager.GetString("tag_um_InvalidColumnHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User name format should only be: email.
        /// </summary>
        internal static string tag_um_InvalidEmailFormat {
            get {
                return ResourceManager.GetString("tag_um_InvalidEmailFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid .csv export format found.
        /// </summary>
        internal static string tag_um_InvalidExportFormat {
            get {
                return ResourceManager.GetString("tag_um_InvalidExportFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid .csv import format found.
        /// </summary>
        internal static string tag_um_InvalidImportFormat {
            get {
                return ResourceManager.GetString("tag_um_InvalidImportFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User name format should only be: username or email.
        /// </summary>
        internal static string tag_um_InvalidUserNameFormat {
            get {
                return ResourceManager.GetString("tag_um_InvalidUserNameFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Password is required.
        /// </summary>
        internal static string tag_um_NewPasswordMissing {
            get {
                return ResourceManager.GetString("tag_um_NewPasswordMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No results to show.
        /// </summary>
        internal static string tag_um_NoResultToShow {
            get {
                return ResourceManager.GetString("tag_um_NoResultToShow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No valid user record found.
        /// </summary>
        internal static string tag_um_NoUsersFoundInImport {
            get {
                return ResourceManager.GetString("tag_um_NoUsersFoundInImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current Password is required.
        /// </summary>
        internal static string tag_um_OldPasswordMissing {
            get {
                return ResourceManager.GetString("tag_um_OldPasswordMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password is required.
        /// </summary>
        internal static string tag_um_PasswordMissing {
            get {
                return ResourceManager.GetString("tag_um_PasswordMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Re-entered password is different.
        /// </summary>
        internal static string tag_um_ReenteredPasswordMismatch {
            get {
                return ResourceManager.GetString("tag_um_ReenteredPasswordMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed.
        /// </summary>
        internal static string tag_um_ResultFailed {
            get {
                return ResourceManager.GetString("tag_um_ResultFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Imported with Validation Warnings.
        /// </summary>
        internal static string tag_um_ResultPartiallyImported {
            get {
                return ResourceManager.GetString("tag_um_ResultPartiallyImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Imported Successfully.
        /// </summary>
        internal static string tag_um_ResultSuccess {
            get {
                return ResourceManager.GetString("tag_um_ResultSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unchanged.
        /// </summary>
        internal static string tag_um_ResultUnchanged {
            get {
                return ResourceManager.GetString("tag_um_ResultUnchanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Role does not exist.
        /// </summary>
        internal static string tag_um_RoleDoesNotExists {
            get {
                return ResourceManager.GetString("tag_um_RoleDoesNotExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User info could not be saved.
        /// </summary>
        internal static string tag_um_SaveEditUserFailed {
            get {
                return ResourceManager.GetString("tag_um_SaveEditUserFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User could not be saved.
        /// </summary>
        internal static string tag_um_SaveFailed {
            get {
                return ResourceManager.GetString("tag_um_SaveFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a user to edit.
        /// </summary>
        internal static string tag_um_SelectUserToEdit {
            get {
                return ResourceManager.GetString("tag_um_SelectUserToEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select one or more user to delete.
        /// </summary>
        internal static string tag_um_SelectUserToRemove {
            get {
                return ResourceManager.GetString("tag_um_SelectUserToRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a strong password.
        /// </summary>
        internal static string tag_um_StrongPasswordRequired {
            get {
                return ResourceManager.GetString("tag_um_StrongPasswordRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create User.
        /// </summary>
        internal static string tag_um_title_CreateUser {
            get {
                return ResourceManager.GetString("tag_um_title_CreateUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit User.
        /// </summary>
        internal static string tag_um_title_EditUser {
            get {
                return ResourceManager.GetString("tag_um_title_EditUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string tag_um_treenode_None {
            get {
                return ResourceManager.GetString("tag_um_treenode_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User could not be created.
        /// </summary>
        internal static string tag_um_UnableToCreateUser {
            get {
                return ResourceManager.GetString("tag_um_UnableToCreateUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user already exists.
        /// </summary>
        internal static string tag_um_UserAlreadyExists {
            get {
                return ResourceManager.GetString("tag_um_UserAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User created successfully.
        /// </summary>
        internal static string tag_um_UserCreatedSuccessfully {
            get {
                return ResourceManager.GetString("tag_um_UserCreatedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User does not have role for Obvilix Core Console.
        /// </summary>
        internal static string tag_um_UserHasNoRoleForFcc {
            get {
                return ResourceManager.GetString("tag_um_UserHasNoRoleForFcc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User info not updated.
        /// </summary>
        internal static string tag_um_UserInfoNotUpdated {
            get {
                return ResourceManager.GetString("tag_um_UserInfoNotUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum username length is {0}.
        /// </summary>
        internal static string tag_um_UserNameExceedsMaxLen {
            get {
                return ResourceManager.GetString("tag_um_UserNameExceedsMaxLen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User name and Email Identities are required.
        /// </summary>
        internal static string tag_um_UserNameMissing {
            get {
                return ResourceManager.GetString("tag_um_UserNameMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} of {1}.
        /// </summary>
        internal static string tag_um_UsersCount {
            get {
                return ResourceManager.GetString("tag_um_UsersCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Info Updated Successfully.
        /// </summary>
        internal static string tag_um_UserUpdatedSuccessfully {
            get {
                return ResourceManager.GetString("tag_um_UserUpdatedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Info Update Failed but user deleted successfully..
        /// </summary>
        internal static string tag_um_UserUpdationFailedButUserDeleted {
            get {
                return ResourceManager.GetString("tag_um_UserUpdationFailedButUserDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to does not support action.
        /// </summary>
        internal static string tag_uwap_DOESNOTSUPPORTACTION {
            get {
                return ResourceManager.GetString("tag_uwap_DOESNOTSUPPORTACTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to download failed.
        /// </summary>
        internal static string tag_uwap_DOWNLOAD_FAILED {
            get {
                return ResourceManager.GetString("tag_uwap_DOWNLOAD_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///                install not allowed.
        /// </summary>
        internal static string tag_uwap_INSTALL_NOT_ALLOWED {
            get {
                return ResourceManager.GetString("tag_uwap_INSTALL_NOT_ALLOWED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///                    no connection.
        /// </summary>
        internal static string tag_uwap_NO_CONNECTION {
            get {
                return ResourceManager.GetString("tag_uwap_NO_CONNECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to not downloaded.
        /// </summary>
        internal static string tag_uwap_NOTDOWNLOADED {
            get {
                return ResourceManager.GetString("tag_uwap_NOTDOWNLOADED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to post-reboot.
        /// </summary>
        internal static string tag_uwap_postreboot {
            get {
                return ResourceManager.GetString("tag_uwap_postreboot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to pre-reboot.
        /// </summary>
        internal static string tag_uwap_prereboot {
            get {
                return ResourceManager.GetString("tag_uwap_prereboot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///                update package not found.
        /// </summary>
        internal static string tag_uwap_PT_HTTP_STATUS_NOT_FOUND {
            get {
                return ResourceManager.GetString("tag_uwap_PT_HTTP_STATUS_NOT_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///                name not resolved.
        /// </summary>
        internal static string tag_uwap_PT_WINHTTP_NAME_NOT_RESOLVED {
            get {
                return ResourceManager.GetString("tag_uwap_PT_WINHTTP_NAME_NOT_RESOLVED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///                    faild: Windows Update service stop.
        /// </summary>
        internal static string tag_uwap_SERVICE_STOP {
            get {
                return ResourceManager.GetString("tag_uwap_SERVICE_STOP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///                    timeout.
        /// </summary>
        internal static string tag_uwap_TIME_OUT {
            get {
                return ResourceManager.GetString("tag_uwap_TIME_OUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot stop Windows Update service.
        /// </summary>
        internal static string tag_uwap_UpdateServiceStopError {
            get {
                return ResourceManager.GetString("tag_uwap_UpdateServiceStopError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows could not install the updates.
        /// </summary>
        internal static string tag_uwap_UpdateWindowsInstallError {
            get {
                return ResourceManager.GetString("tag_uwap_UpdateWindowsInstallError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot open WindowsUpdateAgent.exe.
        /// </summary>
        internal static string tag_uwap_UpdateWindowsLaunchError {
            get {
                return ResourceManager.GetString("tag_uwap_UpdateWindowsLaunchError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot decode WindowsUpdateAgent version.
        /// </summary>
        internal static string tag_uwap_UpdateWindowsWuaVersionError {
            get {
                return ResourceManager.GetString("tag_uwap_UpdateWindowsWuaVersionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot decode WindowsUpdateAgent information.
        /// </summary>
        internal static string tag_uwap_UpdateWindowsXmlError {
            get {
                return ResourceManager.GetString("tag_uwap_UpdateWindowsXmlError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WSUS server address:.
        /// </summary>
        internal static string tag_uwap_wsusServerAddress {
            get {
                return ResourceManager.GetString("tag_uwap_wsusServerAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WSUS target group:.
        /// </summary>
        internal static string tag_uwap_wsusTargetGroup {
            get {
                return ResourceManager.GetString("tag_uwap_wsusTargetGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Windows.
        /// </summary>
        internal static string tag_uwf_DialogTitle {
            get {
                return ResourceManager.GetString("tag_uwf_DialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sever address must not be empty..
        /// </summary>
        internal static string tag_uwf_InvalidWsusAddress {
            get {
                return ResourceManager.GetString("tag_uwf_InvalidWsusAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote UAC is not disabled. This might cause the install to fail..
        /// </summary>
        internal static string tag_wipc_RemoteUacNotDisabledWarning_Message {
            get {
                return ResourceManager.GetString("tag_wipc_RemoteUacNotDisabledWarning_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote UAC Implications.
        /// </summary>
        internal static string tag_wipc_RemoteUacNotDisabledWarning_Title {
            get {
                return ResourceManager.GetString("tag_wipc_RemoteUacNotDisabledWarning_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate a machine-specific report on what software is installed, the last startup and shutdown time.  Delivers the report in HTML format..
        /// </summary>
        internal static string tag_wlv_ActionAlertReportDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionAlertReportDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alert Report.
        /// </summary>
        internal static string tag_wlv_ActionAlertReportDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionAlertReportDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_wlv_ActionChangeServerToReportToDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionChangeServerToReportToDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change FCC Server to Report To.
        /// </summary>
        internal static string tag_wlv_ActionChangeServerToReportToDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionChangeServerToReportToDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check workstation online status.
        /// </summary>
        internal static string tag_wlv_ActionCheckWorkstaionsOnlineStatus {
            get {
                return ResourceManager.GetString("tag_wlv_ActionCheckWorkstaionsOnlineStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check Workstaion Online Status.
        /// </summary>
        internal static string tag_wlv_ActionCheckWorkstaionsOnlineStatusDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionCheckWorkstaionsOnlineStatusDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change the login credentials used for remote agent installation..
        /// </summary>
        internal static string tag_wlv_ActionConfigCredentialsDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionConfigCredentialsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Remote Install Login Credentials.
        /// </summary>
        internal static string tag_wlv_ActionConfigCredentialsDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionConfigCredentialsDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No description.
        /// </summary>
        internal static string tag_wlv_ActionConfigLoggingDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionConfigLoggingDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get Log.
        /// </summary>
        internal static string tag_wlv_ActionConfigLoggingDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionConfigLoggingDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate a report on what software is installed, the last startup time.  Delivers the report in HTML format..
        /// </summary>
        internal static string tag_wlv_ActionGenerateReportDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionGenerateReportDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate Report.
        /// </summary>
        internal static string tag_wlv_ActionGenerateReportDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionGenerateReportDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get the current info from the workstation.
        /// </summary>
        internal static string tag_wlv_ActionGetStatus {
            get {
                return ResourceManager.GetString("tag_wlv_ActionGetStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get Status.
        /// </summary>
        internal static string tag_wlv_ActionGetStatusDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionGetStatusDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install MSI.
        /// </summary>
        internal static string tag_wlv_ActionInstallMiscMsi {
            get {
                return ResourceManager.GetString("tag_wlv_ActionInstallMiscMsi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install MSI files on client.
        /// </summary>
        internal static string tag_wlv_ActionInstallMiscMsiDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionInstallMiscMsiDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Associate a note with this workstation..
        /// </summary>
        internal static string tag_wlv_ActionMakeNoteDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionMakeNoteDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Make Note.
        /// </summary>
        internal static string tag_wlv_ActionMakeNoteDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionMakeNoteDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No description.
        /// </summary>
        internal static string tag_wlv_ActionRemoteConnectDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionRemoteConnectDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Connect.
        /// </summary>
        internal static string tag_wlv_ActionRemoteConnectDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionRemoteConnectDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No description.
        /// </summary>
        internal static string tag_wlv_ActionRemoteLaunchDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionRemoteLaunchDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to East Remote Connect.
        /// </summary>
        internal static string tag_wlv_ActionRemoteLaunchDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionRemoteLaunchDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove workstation from the Database.
        /// </summary>
        internal static string tag_wlv_ActionRemoveFromDbDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionRemoveFromDbDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Agent.
        /// </summary>
        internal static string tag_wlv_ActionRemoveFromDbDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionRemoveFromDbDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Agent from Group.
        /// </summary>
        internal static string tag_wlv_ActionRemoveFromGroup {
            get {
                return ResourceManager.GetString("tag_wlv_ActionRemoveFromGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove selected workstations from group..
        /// </summary>
        internal static string tag_wlv_ActionRemoveFromGroupDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionRemoveFromGroupDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send Wake On LAN Packets.
        /// </summary>
        internal static string tag_wlv_ActionSendWOLEmail {
            get {
                return ResourceManager.GetString("tag_wlv_ActionSendWOLEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Control.
        /// </summary>
        internal static string tag_wlv_ActionTakeOverWorkstationDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionTakeOverWorkstationDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Control.
        /// </summary>
        internal static string tag_wlv_ActionTakeOverWorkstationDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionTakeOverWorkstationDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstall Core.
        /// </summary>
        internal static string tag_wlv_ActionUninstallCore {
            get {
                return ResourceManager.GetString("tag_wlv_ActionUninstallCore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstall Agent from workstation.
        /// </summary>
        internal static string tag_wlv_ActionUninstallCoreDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionUninstallCoreDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage updates remotely..
        /// </summary>
        internal static string tag_wlv_ActionUpdateWindowsDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionUpdateWindowsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Windows.
        /// </summary>
        internal static string tag_wlv_ActionUpdateWindowsDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ActionUpdateWindowsDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade Core.
        /// </summary>
        internal static string tag_wlv_ActionUpgradeCore {
            get {
                return ResourceManager.GetString("tag_wlv_ActionUpgradeCore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade Agent on workstation.
        /// </summary>
        internal static string tag_wlv_ActionUpgradeCoreDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ActionUpgradeCoreDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Description.
        /// </summary>
        internal static string tag_wlv_AdvancedGroupDescription {
            get {
                return ResourceManager.GetString("tag_wlv_AdvancedGroupDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to My Authorized User Group.
        /// </summary>
        internal static string tag_wlv_AdvancedGroupDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_AdvancedGroupDisplayName", resourceCulture);
            }
        }
    }
}
