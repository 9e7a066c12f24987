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
        /// The states the database manager returns: the server could not be reached, the
        /// database is missing, or it is there (Empty above when it has no tables).
        /// </summary>
        GetMachineNameFailed,
        NotInstalled,
        Installed,

        /// <summary>
        /// The names the core host, the console and the security database deployment read for
        /// those states.
        /// </summary>
        Available = Installed,
        Configured = Installed,
        Ok = Installed,
        NotFound = NotInstalled,
        ElementNotFound = NotInstalled,
        Error = GetMachineNameFailed
	}
}
