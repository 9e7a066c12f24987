namespace Obvilix.Common.Services
{
    /// <summary>
    /// Implicit values from 0. Older is 0 and so the default.
    /// </summary>
    public enum EDatabaseVersion
    {
        Older,
        Current,
        Newer,
        Unknown,
        ElementNotFound,

        /// <summary>
        /// The names the database manager and the console use for the entries above.
        /// </summary>
        Upgradable = Older,
        UpToDate = Current
	}
}
