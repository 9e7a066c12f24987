/*
 * Pairs a workstation id with a list of its IP adapters; the list starts out empty.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
	public class NetAdapters
	{
		public WorkstationId wksId;
		public List<IpAdapter> adapters = new List<IpAdapter>();
	}
}
