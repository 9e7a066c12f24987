namespace Obvilix.Common.Services
{
    public enum EPackageManagerErrorCodes
    {
        /// <summary>
        /// Numbers are fixed explicitly. 0 means success and is the default.
        /// </summary>
        OK = 0,
        FileNotFound = 1,
        InsufficientPermissions = 2,
        TimeoutExpired = 3,
        Exception = 4,
        UserCanceled = 5,
        MgrFailure = 6,
        EPMEC_PM_CONFIG_ERROR = 7,
        OtherErrors = 8,
        UnknownError = 9,

        /// <summary>
        /// The names the site, IIS and wakeup service managers use; every success is OK, which
        /// is what the core configuration server tests for.
        /// </summary>
        Success = OK,
        MgrSuccess = OK,
        EPMEC_NO_ERROR = OK,
        ExeNotFound = FileNotFound,
        AccessDenied = InsufficientPermissions,
        ProcessTimedOut = TimeoutExpired
	}
}
