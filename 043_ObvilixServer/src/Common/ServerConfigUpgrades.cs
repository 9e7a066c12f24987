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
		/// This class tracks each ServerConfig upgrade
		/// </summary>
		internal class Upgrade
		{
			/// <summary>
			/// The upgrades in this series, usually one per version
			/// </summary>
			List<Action<ServerConfig>> Upgrades { get; set; }

			/// <summary>
			/// The version of this upgrade
			/// </summary>
			public int Version { get; private set; }
			
			/// <summary>
			/// Creates an instance of an upgrade pair
			/// </summary>
			/// <param name="version">The version of the upgrade</param>
			/// <param name="upgrades">The upgrades for the specified version</param>
			public Upgrade(int version, List<Action<ServerConfig>> upgrades)
			{
				// Version orders this series among other upgrades; the list is kept as given.
				Version = version;
				Upgrades = upgrades;
			}

			/// <summary>
			/// Applies all versions in this upgrade
			/// </summary>
			public void Apply(ServerConfig config)
			{
				// Actions run in list order on the same config, so a later action sees the changes
				// of earlier ones; an empty list leaves the config unchanged.
				foreach(Action<ServerConfig> upgrade in Upgrades)
				{
					upgrade(config);
				}
			}
		}
	}
}
