/*
 * Declares a parameterless void callback type named for server config reloads.
 */
namespace Obvilix.Server.Common
{
	public delegate void ServerConfigReloadHanlder();
}
