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

        /// <summary>
        /// CoreStatus sends an EDatabaseStatus through this type, so it names the same values.
        /// </summary>
        GetMachineNameFailed,
        NotInstalled,
        Installed
	}
}
