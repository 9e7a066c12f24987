/*
 * Logon kinds with explicit codes: 2 to 5, then 7 to 9.
 */
namespace Obvilix.Server.DiscoveryGroupsManager
{
	public enum LogonType
	{
		Interactive = 2,
		Network,
		Batch,
		Service,
		Unlock = 7,
		NetworkCleartText,
		NewCredentials
	}
}
