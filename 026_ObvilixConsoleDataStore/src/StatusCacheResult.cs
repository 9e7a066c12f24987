using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
	/// <summary>
	/// Provides status result from querying.
	/// </summary>
    [Serializable]
	public class StatusCacheResult : StatusDataResult
	{
		/// <summary>
		/// Keyed by workstation; never filled by this class, so it stays empty unless a caller adds
		/// entries.
		/// </summary>
		private Dictionary<WorkstationId, WorkstationStatus> m_Data;
		/// <summary>
		/// Set directly by code in this assembly; the DataTable property returns it as is, so it is
		/// null until assigned.
		/// </summary>
		internal DataTable m_Table;

		/// <summary>Creates StatusResult instance.</summary>
		public StatusCacheResult()
			: base()
		{
			// Created up front so Data is never null, even on an empty result.
			this.m_Data = new Dictionary<WorkstationId, WorkstationStatus>();
		}

		/// <summary>
		/// Does nothing; the cached table and dictionary are set directly.
		/// <param name="table">Stores data returned from SQL query.</param>
		/// </summary>
        protected   override void TableToDictionary(DataTable table)
		{
			
		}

		
		/// <summary>
		/// OfflineStatusData
		/// </summary>
		public override DataTable DataTable { get { return m_Table; } }

		/// <summary>
		/// Dictionary key is WorkstationId, value is WorkstationStatus
		/// </summary>
		public override Dictionary<WorkstationId, WorkstationStatus> Data { get { return m_Data; } }
	}
	
}
