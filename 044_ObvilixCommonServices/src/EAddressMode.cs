namespace Obvilix.Common.Services
{
    /// <summary>
    /// Values are 0 and 1, so an unset field means ConnectByIp.
    /// </summary>
    public enum EAddressMode
    {
        ConnectByIp,
        ConnectByName,

        /// <summary>
        /// The names the address lists use for trying the workstation name before its IPs.
        /// </summary>
        PreferHostname = ConnectByName,
        eLocalADAddress = ConnectByName
	}
}
