namespace Obvilix.Common.Services
{
    public enum ESqlServerStatus
    {
        /// <summary>
        /// Unknown is 0, so an unset status reads as Unknown.
        /// </summary>
        Unknown = 0,
        Offline = 1,
        Online = 2,
        NotConfigured = 3,
        RunningWithoutPermissions = 4,

        /// <summary>
        /// The names the core host and the console use for the entries above.
        /// </summary>
        NotChecked = Unknown,
        NotRunning = Offline,
        RunningWithPermissions = Online
	}
}
