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
        UserCanceled = 5
	}
}
