namespace Obvilix.Common.Services
{
    /// <summary>
    /// Implicit values from 0. Created is 0, so an unset field reads Created.
    /// </summary>
    public enum EDatabaseStatus
    {
        Created,
        NotCreated,
        Empty,
        Unknown,

        /// <summary>
        /// The states the database manager, the core host and the console report.
        /// </summary>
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
