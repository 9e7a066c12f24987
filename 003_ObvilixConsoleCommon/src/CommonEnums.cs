using System;
using System.ComponentModel;
using Obvilix.Console.Common;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Values 0 to 2 are pinned explicitly; every later member takes the previous value plus one,
    /// so inserting or reordering members shifts the numbers of all members below and breaks any
    /// stored or serialized integer codes. Add new members only at the end.
    /// </summary>
    [Serializable]
    public enum ETaskManagerActionFailureCode
    {
        /// <summary>
        /// This flag indicates an error result in a bad action failure code.
        /// </summary>
        [Description("tag_tar_invalid")]
        invalid = (0),

        /// <summary>
        /// This is to denote no failure, with successful result.
        /// </summary>
        [Description("tag_tar_no_failure")]
        no_failure = (1),

        /// <summary>
        /// The operation has failed
        /// </summary>
        [Description("tag_tar_failed")]
        failed = (2),

        /// <summary>
        /// Access Denied error. (we may treat it as authentication failure case.)
        /// </summary>
        [Description("tag_tar_accessDenied")]
        accessDenied,

        /// <summary>
        /// System.Management error.
        /// </summary>
        [Description("tag_tar_systemManagementException")]
        systemManagementException,

        /// <summary>
        /// Unauthorized Access error - including RpcServerIsUnavailable, etc.
        /// </summary>
        [Description("tag_tar_unauthorizedAccessException")]
        unauthorizedAccessException,

        /// <summary>
        /// RPC time out error.
        /// </summary>
        [Description("tag_tar_rpcTimeout")]
        rpcTimeout,

        /// <summary>
        /// COM error.
        /// </summary>
        [Description("tag_tar_comException")]
        comException,

        /// <summary>
        /// The ping attempt failed.
        /// </summary>
        [Description("tag_tar_pingFailed")]
        pingFailed,

        /// <summary>
        /// The remote host is required but not found.
        /// </summary>
        [Description("tag_tar_pingFailed_hostNotFound")]
        pingFailed_hostNotFound,

        /// <summary>
        /// The remote host is not responding.
        /// </summary>
        [Description("tag_tar_pingFailed_hostNotResponding")]
        pingFailed_hostNotResponding,

        /// <summary>
        /// The ping attempt timed out.
        /// </summary>
        [Description("tag_tar_pingFailed_timeout")]
        pingFailed_timeout,

        /// <summary>
        /// Obvilix Namespace is missing from WMI on the target machine.
        /// </summary>
        [Description("tag_tar_noObvilixNamespace")]
        noObvilixNamespace,

        /// <summary>
        /// The namespace is not the expected one.
        /// </summary>
        [Description("tag_tar_invalidNamespace")]
        invalidNamespace,

        /// <summary>
        /// The workstation was not found in the console database. 
        /// </summary>
        [Description("tag_tar_notFoundInDatabase")]
        notFoundInDatabase,

        /// <summary>
        /// The workstation is not managed by this console.
        /// </summary>
        [Description("tag_tar_wksNotManagedByThisConsole")]
        wksNotManagedByThisConsole,

        /// <summary>
        /// System was off at time scheduled task was to be executed.
        /// </summary>
        [Description("tag_tar_taskMissedTriggerTime")]
        scheduledTaskMissedTriggerTime,

        /// <summary>
        /// Trial or Beta time expired!
        /// </summary>
        [Description("tag_tar_trialOrBetaHasExpired")]
        trialOrBetaHasExpired,

        /// <summary>
        /// The target workstation's GUID cannot be verified.
        /// </summary>
        [Description("tag_tar_wksGuidFailedVerification")]
        targetWksGuidFailedVerification,

        /// <summary>
        /// The target workstation's GUID cannot be retrieved.
        /// </summary>
        [Description("tag_tar_wksGuidCouldNotRetrieve")]
        targetWksGuidFailedToRetrieve,

        /// <summary>
        /// The address of the target workstation is not contain in the request.
        /// </summary>
        [Description("tag_tar_wksAddressNotFound")]
        wksAddressUnavailable,

        /// <summary>
        /// The name of the target workstation is not contain in the request.
        /// </summary>
        [Description("tag_tar_wksNameNotFound")]
        wksNameUnavailable,

        /// <summary>
        /// The username is blank.
        /// </summary>
        [Description("tag_tar_blankUsername")]
        blankUsername,

        /// <summary>
        /// Each Description holds a text key looked up for a localized message, not the message
        /// itself; renaming a key requires the matching resource entry to be renamed too.
        /// </summary>
        [Description("tag_tar_pingFailedForAllIps")]
        pingFailedForAllIps,

        [Description("tag_tar_unableToConnectAnyIpAddress")]
        unableToConnectAnyIpAddress,

        [Description("tag_tar_connectedAtLeastOneButNoGuidMatch")]
        connectedAtLeastOneButNoGuidMatch,

        [Description("tag_tar_taskCancelled")]
        taskCancelled,

        [Description("tag_tar_DatabaseError")]
        databaseError,

        [Description("tag_tar_EwiNotFoundOnTarget")]
        EwiNotFoundOnTarget,

        [Description("tag_tar_WksThreadNotResponding")]
        wksThreadNotResponding,
        /// <summary>
        /// Returned when the failure cannot be recovered from, so callers should not retry the task
        /// on this code.
        /// </summary>
        [Description("tag_tar_InternalError")]
        internalError, // This is an non-recoverable internal error case.
        [Description("tag_tar_WorkstationExecutingAnotherTask")]
        wksIsBusyWithAnotherAction,
        [Description("tag_tar_WksServiceNotRunning")]
        wksServiceIsNotRunning,
        [Description("tag_tar_WksServiceNotRegistered")]
        wksServiceNotRegistered,
        /// <summary>
        /// Shares its key with systemManagementException, so both codes show the same localized
        /// message while staying distinct values.
        /// </summary>
        [Description("tag_tar_systemManagementException")]
        wmiException,
        [Description("tag_tar_WksServiceNotInstalled")]
        wksServiceNotInstalled,
        [Description("tag_tar_CoreSerivceShutdown")]
        coreServiceShutdown,
        /// <summary>
        /// This key uses a different prefix from the surrounding entries; the lookup must resolve
        /// it from that group of resources.
        /// </summary>
        [Description("tag_securityCommRes_PrivatePublicKeyMismatch")]
        wksCertificateMismatch,
        [Description("tag_tar_activeTimeExpired")]
        activeTimeExpired,
        [Description("tag_tar_WksProductServiceNotRunning")]
        wksProductServiceNotRunning,
        [Description("tag_tar_WksProductServiceNotRegistered")]
        wksProductServiceNotRegistered,
        [Description("tag_tar_WksProductServiceNotInstalled")]
        wksProductServiceNotInstalled,
        /// <summary>
        /// There is already a cloud version of this produce installed in the drive.  Ask the user to 
        /// uninstall the product that is already installed and try restoring again.
        /// </summary>
        [Description("tag_clar_CloudVersionOfthisProductInstalled")]
        cloudVerOfthisProductInstalled,
        /// <summary>
        /// The member and key names are spelled as they stand; correcting them changes the
        /// serialized name and the resource lookup.
        /// </summary>
        [Description("tag_clar_CloudProductNeedToDiable")]
        cloudProductNeedToDiabled,

        /// <summary>
        /// The product is not installed.
        /// </summary>
        [Description("tag_clar_ProductNotInstalled")]
        ProductNotInstalled,

        // The task processor names some codes differently: the same codes under those names.
        [Description("tag_tar_no_failure")]
        ErrorNone = no_failure,
        [Description("tag_tar_taskCancelled")]
        TaskCancelled = taskCancelled,
        [Description("tag_tar_activeTimeExpired")]
        ActiveTimeEnded = activeTimeExpired,
        [Description("tag_tar_taskMissedTriggerTime")]
        ScheduledTaskTooLate = scheduledTaskMissedTriggerTime,
        [Description("tag_tar_WksServiceNotRegistered")]
        wmiWksServiceNotRegistered = wksServiceNotRegistered,

        // Codes only the task processor reports.
        [Description("tag_tar_timeout")]
        timeout = ProductNotInstalled + 1,
        [Description("tag_tar_communicationError")]
        communicationError,
        [Description("tag_tar_taskFailedUnknownReason")]
        taskFailedUnknownReason,
        [Description("tag_tar_wmiInvalidClass")]
        wmiInvalidClass,
        [Description("tag_tar_wmiObjectNotFound")]
        wmiObjectNotFound,
        [Description("tag_tar_workstationActionMailFailedToGetStatus")]
        workstationActionMailFailedToGetStatus,
        [Description("tag_tar_DatastoreServerUnreachableTaskLaunchFailed")]
        DatastoreServerUnreachableTaskLaunchFailed,
        [Description("tag_tar_ServerIdUnknown")]
        ServerIdUnknown,
        [Description("tag_tar_DigitalSigningVerificationFailed")]
        DigitalSigningVerificationFailed,
    }

    #region PropertyValueChangedHandler delegate

    /// <summary>
    /// This is to indicate a property is being changed.
    /// </summary>
    public delegate void PropertyValueChangedHandler(object sender, PropertyChangedEventArgs args);

    #endregion PropertyValueChangedHandler delegate

    #region Network Enums

    /// <summary>
    /// Possible return values for the <see cref="UnmanagedMethods.WNetGetLastError(out uint,
    /// out string, out string, uint, out string)"/> method.
    /// </summary>
    public enum WNetError : uint
    {
        /// <summary>
        /// These values are the Win32 error numbers returned by the network browsing calls, so they
        /// must match the platform codes exactly and not be renumbered.
        /// </summary>
        NO_ERROR = 0,
        INVALID_HANDLE = 6,
        INVALID_PARAMETER = 87,
        MORE_DATA = 234,
        NO_MORE_ITEMS = 259,
        INVALID_ADDRESS = 487,
        NOT_CONTAINER = 1207,
        /// <summary>
        /// When this code is returned, the provider-specific error text has to be fetched
        /// separately with WNetGetLastError.
        /// </summary>
        EXTENDED_ERROR = 1208,
        NO_NETWORK = 1222,
        ERROR_NO_SUCH_LOGON_SESSION = 1312,
        ERROR_LOGON_FAILURE = 1326,
    }

    /// <summary>
    /// Scope of the listing
    /// </summary>
    public enum Scope : uint
    {
        /// <summary>
        /// Values are fixed by the network enumeration API; unlike the type and usage flags, scopes
        /// are not combined bitwise.
        /// </summary>
        CONNECTED = 0x00000001,
        GLOBALNET = 0x00000002,
        REMEMBERED = 0x00000003,
        RECENT = 0x00000004,
        CONTEXT = 0x00000005
    }

    /// <summary>
    /// Flag for resource types
    /// </summary>
    [Flags]
    public enum TypeFlag : uint
    {
        /// <summary>
        /// ANY is zero, so testing HasFlag(ANY) is always true; compare for equality instead.
        /// </summary>
        ANY = 0x00000000,
        DISK = 0x00000001,
        PRINT = 0x00000002,
        RESERVED = 0x00000008,
        /// <summary>
        /// All bits set, so it matches every flag test; check it by equality before testing
        /// individual bits.
        /// </summary>
        UNKNOWN = 0xFFFFFFFF
    }

    /// <summary>
    /// Flag for resource usage types (connectable/container)
    /// </summary>
    [Flags]
    public enum UsageFlag : uint
    {
        CONNECTABLE = 0x00000001,
        CONTAINER = 0x00000002,
        NOLOCALDEVICE = 0x00000004,
        SIBLING = 0x00000008,
        ATTACHED = 0x00000010,
        /// <summary>
        /// Combines CONNECTABLE, CONTAINER and ATTACHED (0x1 | 0x2 | 0x10 = 0x13); NOLOCALDEVICE
        /// and SIBLING are not included.
        /// </summary>
        ALL = (CONNECTABLE | CONTAINER | ATTACHED),
        /// <summary>
        /// The top bit of the 32-bit value; the enum is backed by uint so this fits without sign
        /// issues.
        /// </summary>
        RESERVED = 0x80000000
    }
    #endregion Network Enums

}
