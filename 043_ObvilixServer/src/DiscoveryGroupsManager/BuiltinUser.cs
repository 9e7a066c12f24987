/*
 * Choice of no built-in account, LocalService or NetworkService.
 */
namespace Obvilix.Server.DiscoveryGroupsManager
{
	public enum BuiltinUser
	{
		None,
		LocalService,
		NetworkService
	}
}
