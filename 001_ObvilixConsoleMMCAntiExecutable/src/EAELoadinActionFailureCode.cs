/*
 * Lists the failure codes a load-in action can report. Each code is tied by a DescriptionAttribute
 * to a string tag that code elsewhere can read by reflection to choose a message. Every value is
 * explicit and declaration order does not follow value order, so reordering members changes
 * nothing. Renumbering one changes the value that any comparison or bounds check sees.
 */
using System;
using System.ComponentModel;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    public enum EAELoadinActionFailureCode
    {
        /// <summary>
        /// Declaration order is not value order: accessDenied is 7004, while invalid, at 7000, is
        /// the lowest real code.
        /// </summary>
        [Description("tag_tar_accessDenied")]
        accessDenied = 7004,

        [Description("tag_tar_failed")]
        failed = 7002,

        [Description("tag_tar_invalid")]
        invalid = 7000,

        /// <summary>
        /// no_failure lies inside the 7000..7043 span, so a check against the Min and Max bounds
        /// accepts it like any failure; only a comparison by value tells it apart.
        /// </summary>
        [Description("tag_tar_no_failure")]
        no_failure = 7001,

        [Description("tag_tar_systemMgmtException")]
        systemManagementException = 7005,

        [Description("tag_tar_taskCancelled")]
        taskCancelled = 7003,

        [Description("tag_tar_WksHasInvalidLicense")]
        WksHasInvalidLicense = 7006,

        /// <summary>
        /// This code carries the same description tag as WksHasInvalidLicense, so both resolve to
        /// one message tag.
        /// </summary>
        [Description("tag_tar_WksHasInvalidLicense")]
        InvalidLicenseToSet = 7007,

        [Description("tag_tar_WmiError_MethodNotImplemented")]
        WmiError_MethodNotImplemented = 7008,

        [Description("tag_clar_uninstallError_Exception")]
        uninstallError_Exception = 7009,

        [Description("tag_clar_uninstallError_MethodFailed")]
        uninstallError_MethodFailed = 7010,

        [Description("tag_clar_uninstallError_WmiError")]
        uninstallError_WmiError = 7011,

        [Description("tag_clar_uninstallError_ProtectionEnable")]
        uninstallError_ProtectionEnable = 7012,

        [Description("tag_clar_uninstallError_NotAnAeAdmin")]
        uninstallError_NotAnAeAdmin = 7013,

        [Description("tag_clar_installError_SendFileFailed")]
        installError_SendFileFailed = 7014,

        [Description("tag_clar_installError_WmiError")]
        installError_WmiError = 7015,

        [Description("tag_clar_installError_Exception")]
        installError_Exception = 7016,

        [Description("tag_clar_installError_MsiError1603")]
        installError_MsiError1603 = 7017,

        [Description("tag_clar_installError_MethodFailed")]
        installError_MethodFailed = 7018,

        [Description("tag_clar_installError_NoFilesToUpload")]
        installError_NoFilesToUpload = 7019,

        [Description("tag_tar_AENotFoundOnTarget")]
        AENotFoundOnTarget = 7020,

        [Description("tag_tar_Exception")]
        Exception = 7021,

        [Description("tag_clar_installError_DiffVersionFound")]
        installError_DiffVersionFound = 7022,

        [Description("tag_clar_installError_SameVersionFound")]
        installError_SameVersionFound = 7023,

        [Description("tag_clar_installError_NewerVersionFound")]
        installError_NewerVersionFound = 7024,

        [Description("tag_clar_installError_WksCredentialFailed")]
        installError_CredentialFailed = 7025,

        [Description("tag_tar_InstallNotAllowed_ProtectionIsEnabled")]
        Error_InstallNotAllowed = 7026,

        [Description("tag_tar_UninstallNotAllowed_ProtectionIsEnabled")]
        Error_UnInstallNotAllowed = 7027,

        [Description("tag_clar_TEModeError_ProtectionDisable")]
        TEModeError_ProtectionDisable = 7028,

        [Description("tag_clar_TEMDisableNotAllowed_OnlyTEMEnble")]
        TEMDisableNotAllowed_OnlyTEMEnble = 7029,

        [Description("tag_clar_WMIAuthentication_Failed")]
        WMIAuthentication_Failed = 7030,

        [Description("tag_clar_WMIGetInvocationId_Failed")]
        WMIGetInvocationId_Failed = 7031,

        [Description("tag_clar_NotInstallIFoldScan")]
        Installer_NotInstallIFoldScan = 7032,

        [Description("tag_clar_commonError_WksActionTimeOut")]
        commonError_WksActionTimeOut = 7033,

        [Description("tag_clar_NotReScanFoldScan")]
        Rescan_NotInstallIFoldScan = 7034,

        [Description("tag_clar_commonError_InCorrectWksStatus")]
        commonError_InCorrectWksStatus = 7035,

        [Description("tag_tar_RestartRequired_ActionNotAllowed")]
        Error_RestartRequired_ActionNotAllowed = 7036,

        [Description("tag_clar_Policy_NotFound")]
        Error_Policy_NotFound = 7037,

        /// <summary>
        /// The next code is 7040, so 7039 has no member, yet it still lies strictly between the Min
        /// and Max bounds.
        /// </summary>
        [Description("tag_clar_Error_AVScanFailed")]
        Error_AVScanFailed = 7038,

        // Codes the install, uninstall and reassign processors report.
        [Description("tag_clar_uninstallError_MSIAlreadyInProcess")]
        uninstallError_MSIAlreadyInProcess = 7040,

        [Description("tag_clar_installError_ProgramBlocked")]
        installError_ProgramBlocked = 7041,

        [Description("tag_clar_ManifestAccess_Denied")]
        ManifestAccess_Denied = 7042,

        [Description("tag_clar_InstalledProductProperties_NotFound")]
        InstalledProductProperties_NotFound = 7043,

        /// <summary>
        /// These two bounds sit one past each end of the real codes (6999 and 7044). A check
        /// written as strictly between them accepts exactly 7000..7043. Adding a code past 7043
        /// means raising the maximum.
        /// </summary>
        MaxAELoadinActionFailureCode = 7044,
        /// <summary>
        /// The two bounds are ordinary members, so Enum.GetValues and Enum.GetNames return them
        /// alongside the real codes, and a loop over all values meets 6999 and 7044 too.
        /// </summary>
        MinAELoadinActionFailureCode = 6999
    }
}
