/*
 * Logon provider choice; only the default, value 0, is defined.
 */
namespace Obvilix.Server.DiscoveryGroupsManager
{
	public enum LogonProvider
	{
		Default = 0,
	}
}
