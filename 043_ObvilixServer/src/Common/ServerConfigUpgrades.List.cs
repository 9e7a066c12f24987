using System;
using System.Collections.Generic;

namespace Obvilix.Server.Common
{
	/// <summary>
	/// Upgrades specific properties in ServerConfig in the event that an registry upgrade is effecting a property with complex types
	/// </summary>
	partial class ServerConfigUpgrades
	{
		/// <summary>
		/// All of the upgrades in this server config
		/// </summary>
		public static Upgrade[] Upgrades = new Upgrade[] { 
			new Upgrade(1, new List<Action<ServerConfig>> { 
				delegate(ServerConfig config) { config.TaskProcessor.MaxThreadsPerTask = 200; }, 
				delegate(ServerConfig config) { config.ServiceConfig.MaxItemsInObjectGraph = 655360; } }) 
		};
	}

}
