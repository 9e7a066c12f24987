using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
	/// <summary>
	/// The product events logged for a set of workstations: the raw table as read from the store
	/// and, built from it on first use by the derived class, the events keyed by workstation.
	/// </summary>
	[ Serializable ]
	public abstract class LogHistoryResult
	{
		protected LogHistoryResult(WorkstationId workstation, DataTable table)
			: this(new List<WorkstationId> { workstation }, table)
		{
		}

		protected LogHistoryResult(List<WorkstationId> workstations, DataTable table)
		{
			Workstations = workstations;
			Table = table;
		}

		/// <summary>
		/// The workstations asked for; only those with logged events are keys of DataMap.
		/// </summary>
		protected List<WorkstationId> Workstations { get; private set; }

		protected DataTable Table { get; private set; }

		/// <summary>
		/// Filled by InitDataMap.
		/// </summary>
		protected Dictionary<WorkstationId, List<ProductEvent>> Map { get; set; }

		/// <summary>
		/// The events of each workstation, in the table's row order. Built from the table the first
		/// time it is read.
		/// </summary>
		public Dictionary<WorkstationId, List<ProductEvent>> DataMap
		{
			get
			{
				if (Map == null)
				{
					InitDataMap(Table);
				}
				return Map;
			}
		}

		protected abstract void InitDataMap(DataTable table);
	}
}
