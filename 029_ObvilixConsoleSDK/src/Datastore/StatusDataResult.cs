/*
 * Serializable base for status results whose subclasses expose one DataTable, a per-workstation
 * status dictionary and a protected hook that takes a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
	[ Serializable ]
	public abstract class StatusDataResult
	{
        public abstract DataTable DataTable { get; }
        public abstract Dictionary<WorkstationId, WorkstationStatus> Data { get; }

        protected abstract void TableToDictionary(DataTable table);
	}
}
