using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
	/// <summary>
	/// Workstation id switches read from the store: each new workstation id with the ids it
	/// replaced, as the raw table and keyed by the new id.
	/// </summary>
	[ Serializable ]
	public abstract class RecentSwitchesIdResult
	{
		public abstract DataTable DataTable { get; }
		public abstract Dictionary<WorkstationId, List<WorkstationId>> Data { get; }
	}
}
