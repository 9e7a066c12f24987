namespace Obvilix.Common.Services
{
    /// <summary>
    /// Internal to this assembly. Created is 0 and therefore the default.
    /// </summary>
    internal enum ECoreElementStatus
    {
        Created,
        NotCreated,
        Empty,
        Unknown,

        // The states EDatabaseStatus adds, in its order: the same number is sent under both.
        NotFound,
        Available,
        Configured,
        ElementNotFound,
        Error,
        GetMachineNameFailed,
        Installed,
        NotInstalled,
        Ok
	}
}
