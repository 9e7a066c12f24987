/*
 * Implements SQL CLR stored procedures that run inside SQL Server over the in-process context
 * connection. They read and write product registration, event log, workstation status and
 * change-tracking tables. Most procedures build T-SQL, open the context connection, and either
 * stream rows to the caller through SqlContext.Pipe or run writes, several inside a transaction
 * that is rolled back on failure. LogProductEvent is the main write path: it inserts a log row,
 * then calls the LogToProductTables, UpsertLKSWatchEventItems and FilterIncomingEvent procedures
 * by name. Status writers call UpsertLKSWatchStatusItems, and GetStatusData and
 * GetStatusDataRecentAll read those tracking rows back using a binary TmpStmp bookmark passed by
 * ref. Many history queries expect the caller to have filled a # temporary table on the same
 * session, and they drop it after reading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using System.Security.Principal;
using Microsoft.SqlServer.Server;


public partial class StoredProcedures
{
	///<summary>
	/// Private constants
	/// </summary>
	private static readonly int CommandTimeoutSeconds = 60;
	///<summary>
	/// Private utility methods
	/// </summary>
	private static SqlCommand CreateCommand()
	{
		SqlCommand _cmd = new SqlCommand();
		// Both CreateCommand overloads apply the shared 60-second timeout; commands built directly
		// with new SqlCommand elsewhere keep the provider default instead. Callers of this
		// overload must set Connection and CommandText themselves before executing.
		_cmd.CommandTimeout = CommandTimeoutSeconds;
		return _cmd;
	}
	private static SqlCommand CreateCommand(string command, SqlConnection connection)
	{
		// Binds the text and connection up front but does not open the connection, so every caller
		// still opens it before executing.
		SqlCommand _cmd = new SqlCommand(command, connection);
		_cmd.CommandTimeout = CommandTimeoutSeconds;
		return _cmd;
	}

	/// <summary>
	/// Streams every tbl_Owners row whose ProductId matches as a single productId column; an empty
	/// result set is how a caller sees that the product is not registered.
	/// </summary>
	[SqlProcedure]
	public static void IsProductRegistered(SqlString productId)
	{
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			using (SqlCommand cmd = CreateCommand())
			{
				cmd.Connection = conn;
				cmd.CommandText = "SELECT productId FROM tbl_Owners WHERE ProductId=@productId;";
				cmd.Parameters.AddWithValue("@productId", productId);
				conn.Open();
				// ExecuteAndSend runs the query and forwards its rows straight to the calling
				// client instead of returning them to this code.
				SqlContext.Pipe.ExecuteAndSend(cmd);
				conn.Close();
			}
		}
	}

	/// <summary>
	/// Returns one row with one column, items, holding every ProductAlias mapped to the product
	/// joined by commas; aliases A, B and C give "A,B,C", and no matches give a row with an empty
	/// string rather than no row.
	/// </summary>
	[SqlProcedure]
	public static void GetMappedProductItems(SqlString productGuid)
	{
		string SID = string.Empty;
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			string selectQuery = "SELECT [ProductAlias] FROM [tbl_Map] WHERE [ProductId]=@productGuid;";
			using (SqlCommand cmd = new SqlCommand(selectQuery, conn))
			{
				if (conn.State != ConnectionState.Open)
					conn.Open();
				cmd.Parameters.AddWithValue("@productGuid", productGuid);
				// The adapter buffers all matching rows into the DataTable, which is why the
				// connection can be closed before the rows are joined.
				SqlDataAdapter adapter = new SqlDataAdapter(cmd);
				DataTable dt = new DataTable("SIDs");
				adapter.Fill(dt);
				conn.Close();

				foreach (DataRow row in dt.Rows)
				{
					SID += row["ProductAlias"].ToString() + ",";
				}

				// Each loop pass appends a trailing comma, so TrimEnd removes the last one: "A,B,"
				// becomes "A,B".
				string columns = SID.TrimEnd(new char[] { ',' });
				SID = columns;
				SqlMetaData[] columnStructure = new SqlMetaData[1];
				// The result column is declared as nvarchar with a maximum length of 128
				// characters, so the joined alias list is sent under that declared size.
				columnStructure[0] = new SqlMetaData("items", SqlDbType.NVarChar, 128);
				SqlDataRecord record = new SqlDataRecord(columnStructure);
				record.SetSqlString(0, SID);
				SqlContext.Pipe.Send(record);
			}
		}
	}


	/// <summary>
	/// Copies LogEventId and TransferDate from a caller-filled # temp table into
	/// tbl_EventsToBeDeleted, skipping ids already present, then drops the temp table. The whole
	/// batch runs in one serializable transaction so the NOT EXISTS check and the insert are
	/// covered by the same range locks.
	/// </summary>
	[SqlProcedure]
	public static void MarkEventsTobeDeleted(SqlString tableName)
	{

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{

			SqlTransaction transaction = null;
			try
			{
				SqlCommand cmd = CreateCommand();
				cmd.Connection = conn;
				StringBuilder STR_query = new StringBuilder(255);
				// tableName is passed without the leading '#', which is added here; "Batch1" reads
				// from #Batch1.
				STR_query.AppendFormat("INSERT INTO tbl_EventsToBeDeleted (LogEventId, TransferDate) SELECT b.LogEventId, b.TransferDate FROM #{0} b  WHERE NOT EXISTS (SELECT LogEventId FROM tbl_EventsToBeDeleted WHERE tbl_EventsToBeDeleted.LogEventId=b.LogEventId); ", tableName.ToString());
				// The drop is part of the same batch, so after a successful call the temp table no
				// longer exists for the caller.
				STR_query.AppendFormat(" DROP TABLE #{0};", tableName.ToString());
				cmd.CommandText = STR_query.ToString();
				conn.Open();
				// The transaction is begun after Open because BeginTransaction needs an open
				// connection.
				transaction = conn.BeginTransaction(IsolationLevel.Serializable);
				cmd.Transaction = transaction;
				SqlContext.Pipe.ExecuteAndSend(cmd);
				transaction.Commit();
			}
			catch (Exception e)
			{
				if (transaction != null)
				{
					// Rollback undoes both the insert and the temp-table drop, leaving the
					// caller's temp table in place after a failure.
					transaction.Rollback();
				}
				throw e;
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == ConnectionState.Open)
					{
						conn.Close();
					}
				}
			}
		}
	}

	/// <summary>
	/// Streams the ProductId and ProductTableName pair of every registered product in one result
	/// set.
	/// </summary>
	[SqlProcedure]
	public static void GetProductTableNamesCache()
	{
		SqlConnection conn = null;
		SqlCommand cmd = null;
		string query = "SELECT ProductId, ProductTableName FROM tbl_Owners;";
		try
		{
			conn = new SqlConnection("context connection=true");
			cmd = new SqlCommand(query, conn);
			cmd.CommandType = CommandType.Text;
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
		}
		catch (Exception ex)
		{
			throw;
		}
		finally
		{
			// Runs whether or not the send succeeded, closing and disposing the connection before
			// the command.
			if (conn != null)
			{
				conn.Close();
				conn.Dispose();
				conn = null;
			}
			if (cmd != null)
			{
				cmd.Dispose();
				cmd = null;
			}
		}
	}

	/// <summary>
	/// Streams one row per registered product table, with that table's columns comma-joined, for
	/// every table whose name appears in tbl_Owners.ProductTableName.
	/// </summary>
	[SqlProcedure]
	public static void GetAllProductTableColumnsCache()
	{
		SqlConnection conn = null;
		SqlCommand cmd = null;
		// The CTE lists a (table, column) pair for each column of a registered table, matched by
		// OBJECT_NAME only. The outer query uses FOR XML PATH('') to concatenate ",col" strings
		// per table, skipping MachineId, TmpStmp and WorkstationId, and STUFF removes the leading
		// comma. DISTINCT collapses the per-column rows into one per table, so a table with
		// columns MachineId, A and B yields (T, "A,B").
		string query = ";with tblcols ([TableNames], [ColumnNames]) as ( SELECT [TableNames] = OBJECT_NAME(c.object_id), [ColumnNames] = c.name FROM sys.columns c WHERE Exists (Select ProductTableName FROM [tbl_Owners] WHERE OBJECT_NAME(c.object_id)=[tbl_Owners].ProductTableName ) ) select distinct [TableNames], STUFF(  ( select ',' + [ColumnNames] from tblcols as C1  where C.[TableNames] = C1.[TableNames] AND (C1.[ColumnNames] <> N'MachineId' AND C1.[ColumnNames] <> N'TmpStmp' AND C1.[ColumnNames] <> N'WorkstationId') order by [TableNames] for xml path('')), 1, 1, '') as [ColumnNames] from tblcols as C;";
		try
		{
			conn = new SqlConnection("context connection=true");
			cmd = new SqlCommand(query, conn);
			cmd.CommandType = CommandType.Text;
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
		}
		catch (Exception ex)
		{
			throw;
		}
		finally
		{
			if (conn != null)
			{
				conn.Close();
				conn.Dispose();
				conn = null;
			}
			if (cmd != null)
			{
				cmd.Dispose();
				cmd = null;
			}
		}
	}

	/// <summary>
	/// Inserts the product into tbl_Owners and its id into tbl_Products within one transaction, so
	/// a failure in the second insert also removes the first row.
	/// </summary>
	[SqlProcedure]
	public static void RegisterProduct(SqlString productId, SqlString productVersion, SqlString productTableName)
	{
		SqlTransaction transaction = null;
		using (SqlConnection conn = new SqlConnection("context connection = true"))
		{
			try
			{
				const string QUERY_TEXT1 = "INSERT INTO tbl_Owners (ProductId, ProductVersion, ProductTableName) VALUES (@productId, @productVersion, @productTableName)";
				SqlCommand cmd1 = CreateCommand(QUERY_TEXT1, conn);

				// A new context connection starts closed, so it must be opened before
				// BeginTransaction can be called.
				if (conn.State == ConnectionState.Closed)
					conn.Open();

				transaction = conn.BeginTransaction();

				cmd1.Transaction = transaction;
				cmd1.Parameters.AddWithValue("@productId", productId);
				cmd1.Parameters.AddWithValue("@productVersion", productVersion);
				cmd1.Parameters.AddWithValue("@productTableName", productTableName);
				cmd1.CommandText = QUERY_TEXT1;
				cmd1.CommandType = CommandType.Text;
				cmd1.ExecuteNonQuery();

				// Only ProductGuid is written to tbl_Products here; the history queries later join
				// tbl_LogEvents.ProductNumberId to tbl_Products.ProductId and read ProductGuid
				// back from this row.
				const string QUERY_TEXT2 = "INSERT INTO tbl_Products (ProductGuid) VALUES (@productId);";
				SqlCommand cmd2 = CreateCommand(QUERY_TEXT2, conn);
				cmd2.Transaction = transaction;
				cmd2.Parameters.AddWithValue("@productId", productId);
				cmd2.CommandText = QUERY_TEXT2;
				cmd2.CommandType = CommandType.Text;
				cmd2.ExecuteNonQuery();

				transaction.Commit();
			}
			catch (Exception ex)
			{
				if (transaction != null)
				{
					// Rollback runs only if the transaction was begun; a failure while opening the
					// connection leaves transaction null and is simply rethrown.
					transaction.Rollback();
				}
				throw ex;
			}
			finally
			{
				if (conn.State == ConnectionState.Open)
				{
					conn.Close();
				}
			}
		}
	}

	/// <summary>
	/// Records one incoming event: inserts a tbl_LogEvents row plus optional XML, and updates the
	/// product status table through LogToProductTables in the same ReadUncommitted transaction.
	/// After commit it refreshes change tracking through UpsertLKSWatchEventItems and then runs
	/// FilterIncomingEvent. Returns 0 on success, or the number of the first SqlException error
	/// found in a fixed list, in which case that exception is swallowed.
	/// </summary>
	[SqlProcedure]
	public static int LogProductEvent(
		SqlGuid machineId,
		SqlString actionEventId,
		SqlString productId,
		SqlDateTime coreAgentLogTime,
		SqlString productSequenceNumber,
		SqlXml extraDataXML,
		SqlString mappedLogTime,
		SqlString mappedActionEventId,
		SqlString mappedColumns,
		SqlInt32 productNumberId,
		SqlString serverId)
	{
		// Stays 0 unless the SqlException handler below matches one of its listed error numbers.
		int result = 0;
		long logEventId;
		int errorNumber;
		SqlTransaction transaction = null;
		SqlCommand cmd = null;
		SqlCommand cmdLog = null;
		SqlCommand cmdLogToProducts = null;
		SqlCommand cmdLKS = null;
		SqlCommand cmdFilter = null;
		using (SqlConnection conn = new SqlConnection("context connection = true"))
		{
			try
			{
				conn.Open();

				// All four commands are built on the same connection before any transaction
				// begins; only the first two are enlisted in it below.
				cmdLog = GetLogEventCommand(conn, machineId, actionEventId, productNumberId, productSequenceNumber, coreAgentLogTime);
				cmdLogToProducts = GetLogToProductTablesCommand(conn, machineId, productId, actionEventId, coreAgentLogTime, mappedLogTime, mappedActionEventId);
				cmdLKS = GetUpsertLKSCommand(conn, mappedColumns.ToString(), coreAgentLogTime, serverId);
				cmdFilter = GetFilterIncomingEventCommand(conn, machineId, actionEventId, productNumberId);
				// The XML insert is appended to the log batch so it runs only when the log insert
				// reported no error and can reuse @thisLogEventId. An empty XML string is skipped
				// just like SQL NULL.
				if (!extraDataXML.IsNull && !string.IsNullOrEmpty(extraDataXML.Value))
				{
					cmdLog.CommandText += " IF @errorNumber = 0 BEGIN INSERT INTO tbl_LogExtraData(LogEventId, XMLData) VALUES (@thisLogEventId, @extraDataXML); END";
					cmdLog.Parameters.AddWithValue("@extraDataXML", extraDataXML);
				}
				// The transaction covers only the log insert and the product-table update, so
				// those two either both commit or both roll back.
				transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
				cmdLog.Transaction = transaction;

				cmdLog.ExecuteNonQuery();
				// The output parameters are read after ExecuteNonQuery returns; @thisLogEventId is
				// assigned inside the batch only when @errorNumber is 0.
				logEventId = (long)cmdLog.Parameters["@thisLogEventId"].Value;
				errorNumber = (int)cmdLog.Parameters["@errorNumber"].Value;

				// The product status table is updated only when the log insert itself succeeded.
				if (errorNumber == 0)
				{
					cmdLogToProducts.Transaction = transaction;
					cmdLogToProducts.ExecuteNonQuery();
				}

				// Setting transaction to null after commit keeps the catch blocks from calling
				// Rollback on a transaction that has already been committed.
				transaction.Commit();
				transaction = null;

				// The tracking upsert runs after commit, with no transaction, so a failure here
				// cannot undo the logged event.
				if (errorNumber == 0)
				{
					cmdLKS.Transaction = transaction;
					cmdLKS.ExecuteNonQuery();
				}

				// The new log id is only known after the insert, so it is added to the filter
				// command now; the filter runs whatever errorNumber was.
				cmdFilter.Parameters.AddWithValue("@logEventId", logEventId);
				cmdFilter.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
				// Scans every error in the exception and stops at the first listed number. For
				// example, errors [547, 2601] give result 2601, and the method then returns 2601
				// instead of throwing.
				if (ex != null && ex.Errors != null)
				{
					for (int i = 0; i < ex.Errors.Count; i++)
					{
						int sqlError = ex.Errors[i].Number;
						if (sqlError == 1205 ||
							sqlError == 2601 ||
							sqlError == 207 ||
							sqlError == 4615 ||
							sqlError == 210 ||
							sqlError == 241 ||
							sqlError == 245 ||
							sqlError == 295 ||
							sqlError == 6318 ||
							sqlError == 8169 ||
							sqlError == 11007)
						{
							result = sqlError;
							break;
						}
					}
				}
				// A bare throw rethrows the original SqlException with its stack when no listed
				// number was found.
				if (result == 0)
				{
					throw;
				}
			}
			catch (Exception ex)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
				throw;
			}
			finally
			{
				// Closes the connection if it is still open, then disposes it and every command
				// that was created, whichever path led here.
				if (conn != null)
				{
					if (conn.State != ConnectionState.Closed)
					{
						conn.Close();
					}
					conn.Dispose();
				}
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (cmdLog != null)
				{
					cmdLog.Dispose();
				}
				if (cmdLogToProducts != null)
				{
					cmdLogToProducts.Dispose();
				}
				if (cmdLKS != null)
				{
					cmdLKS.Dispose();
				}
				if (cmdFilter != null)
				{
					cmdFilter.Dispose();
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Builds, without executing, a call to the LogToProductTables stored procedure, passing the
	/// event's machine, product, time and the two mapped column names.
	/// </summary>
	private static SqlCommand GetLogToProductTablesCommand(SqlConnection conn,
		SqlGuid machineId,
		SqlString productId,
		SqlString actionEventId,
		SqlDateTime coreAgentLogTime,
		SqlString mappedLogTime,
		SqlString mappedActionEventId)
	{
		SqlCommand cmd = CreateCommand("LogToProductTables", conn);
		cmd.CommandType = CommandType.StoredProcedure;
		cmd.Parameters.AddWithValue("@machineId", machineId);
		cmd.Parameters.AddWithValue("@productGuidString", productId);
		// ToSqlInt32 parses the text id at build time, so a non-numeric actionEventId fails while
		// LogProductEvent is preparing its commands, before any write.
		cmd.Parameters.AddWithValue("@actionEventId", actionEventId.ToSqlInt32());
		cmd.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
		cmd.Parameters.AddWithValue("@mappedLogTime", mappedLogTime);
		cmd.Parameters.AddWithValue("@mappedActionEventId", mappedActionEventId);
		return cmd;
	}

	/// <summary>
	/// Builds the call to UpsertLKSWatchEventItems; mappedColumns is the comma-separated list that
	/// procedure splits into one tracking row per item.
	/// </summary>
	private static SqlCommand GetUpsertLKSCommand(SqlConnection conn, string mappedColumns, SqlDateTime coreAgentLogTime, SqlString serverId)
	{
		SqlCommand cmd = CreateCommand("UpsertLKSWatchEventItems", conn);
		cmd.CommandType = CommandType.StoredProcedure;
		cmd.Parameters.AddWithValue("@items", mappedColumns);
		cmd.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
		cmd.Parameters.AddWithValue("@serverId", serverId);
		return cmd;
	}

	private static SqlCommand GetFilterIncomingEventCommand(SqlConnection conn, SqlGuid machineId, SqlString actionEventId, SqlInt32 productNumberId)
	{
		SqlCommand cmd = CreateCommand("FilterIncomingEvent", conn);
		cmd.CommandType = CommandType.StoredProcedure;
		cmd.Parameters.AddWithValue("@machineGuid", machineId);
		cmd.Parameters.AddWithValue("@actionEventId", actionEventId.ToSqlInt32());
		cmd.Parameters.AddWithValue("@productNumberId", productNumberId);
		return cmd;
	}

	private static SqlCommand GetLogEventCommand(SqlConnection conn, SqlGuid machineId, SqlString actionEventId, SqlInt32 productNumberId, SqlString productSequenceNumber, SqlDateTime coreAgentLogTime)
	{
		string STR_logQuery = "SET NOCOUNT ON; Declare @serverLogTime DATETIME Set @serverLogTime=CURRENT_TIMESTAMP";
		STR_logQuery += " INSERT INTO tbl_LogEvents(MachineId, ActionEventId, ProductNumberId, LogTime, ProductSequenceNumber, ServerLogTime) VALUES (@machineId, @actionEventId, @productNumberId, @coreAgentLogTime, @productSequenceNumber, @serverLogTime);";
		// @@ERROR must be read in the statement right after the INSERT, because each following
		// statement resets it.
		STR_logQuery += "SET @errorNumber = @@ERROR;";
		// SCOPE_IDENTITY returns the identity created by the INSERT in this batch's scope, not one
		// produced by a trigger.
		STR_logQuery += " IF @errorNumber = 0 BEGIN SET @thisLogEventId = SCOPE_IDENTITY();END ";

		SqlCommand cmd = CreateCommand(STR_logQuery, conn);
		cmd.Parameters.AddWithValue("@machineId", machineId);
		cmd.Parameters.AddWithValue("@actioneventId", actionEventId);
		cmd.Parameters.AddWithValue("@productNumberId", productNumberId);
		cmd.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
		cmd.Parameters.AddWithValue("@productSequenceNumber", productSequenceNumber);
		// The output parameters carry no input value; BigInt and Int match the long and int casts
		// that LogProductEvent applies when reading them.
		cmd.Parameters.Add("@thisLogEventId", SqlDbType.BigInt);
		cmd.Parameters["@thisLogEventId"].Direction = ParameterDirection.Output;
		cmd.Parameters.Add("@errorNumber", SqlDbType.Int);
		cmd.Parameters["@errorNumber"].Direction = ParameterDirection.Output;

		return cmd;
	}

	/// <summary>
	/// Writes the event time and event id into the product's status row for the machine. The table
	/// name comes from the product guid and the target columns come from the two mapping
	/// parameters; the row is updated when the machine already has one and inserted otherwise.
	/// </summary>
	[SqlProcedure]
	public static void LogToProductTables(SqlGuid machineId, SqlString productGuidString, SqlString actionEventId, SqlDateTime coreAgentLogTime, SqlString mappedLogTime, SqlString mappedActionEventId)
	{
		using (SqlConnection conn = new SqlConnection("context connection = true"))
		{
			string strMappedTime = mappedLogTime.ToString();
			string strMappedActionEventTime = mappedActionEventId.ToString();
			// When neither mapping is given nothing is written, since the UPDATE would have no SET
			// list.
			if (!string.IsNullOrEmpty(strMappedTime) || !string.IsNullOrEmpty(strMappedActionEventTime))
			{
				string STR_trimPattern = "{}";
				StringBuilder STR_logSB = new StringBuilder("tbl", 64);
				// Trim removes only leading and trailing braces, and Replace then turns hyphens
				// into underscores: "{AB-CD}" becomes "tblAB_CD_Status" once the suffix is added.
				STR_logSB.Append(productGuidString.ToString().Trim(STR_trimPattern.ToCharArray()));
				STR_logSB.Replace("-", "_");
				STR_logSB.Append("_Status");

				// Three lists are kept in step: column names and parameter names for the INSERT,
				// and "column=@param" pairs for the UPDATE. MachineId goes only into the INSERT
				// lists because it is the row key in the WHERE clause.
				List<string> STR_columnList = new List<string>(15);
				List<string> valueList = new List<string>(15);
				List<string> paramList = new List<string>(15);

				SqlCommand cmd = new SqlCommand();
				cmd.CommandType = CommandType.Text;
				cmd.Connection = conn;

				// MachineId	- required Add with no further checks
				STR_columnList.Add("MachineId");
				paramList.Add("@machineId");
				cmd.Parameters.AddWithValue("@machineId", machineId);

				if (!string.IsNullOrEmpty(strMappedTime))
				{
					// The text of mappedLogTime is used as the column name that receives
					// coreAgentLogTime.
					STR_columnList.Add(strMappedTime);
					valueList.Add(string.Format("{0}=@coreAgentLogTime", strMappedTime));
					paramList.Add("@coreAgentLogTime");
					cmd.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
				}

				if (!string.IsNullOrEmpty(strMappedActionEventTime))
				{
					STR_columnList.Add(strMappedActionEventTime);
					valueList.Add(string.Format("{0}=@actionEventId", strMappedActionEventTime));
					paramList.Add("@actionEventId");
					cmd.Parameters.AddWithValue("@actionEventId", actionEventId);
				}

				STR_columnList.TrimExcess();
				valueList.TrimExcess();
				paramList.TrimExcess();

				string columns2InsertInto = string.Join(",", STR_columnList.ToArray());
				string params2InsertInto = string.Join(",", paramList.ToArray());
				// With both mappings ColA and ColB this builds "INSERT INTO tblX_Status
				// (MachineId,ColA,ColB) VALUES (@machineId,@coreAgentLogTime,@actionEventId);".
				string sqlInsert = string.Format("INSERT INTO {0} ({1}) VALUES ({2});", STR_logSB, columns2InsertInto, params2InsertInto);

				string col2Update = string.Join(", ", valueList.ToArray());
				string sqlUpdate = string.Format("UPDATE {0} SET {1} WHERE MachineId=@machineId", STR_logSB, col2Update);

				// Chooses between the UPDATE and the INSERT on the server in a single batch, keyed
				// on whether a row for @machineId already exists.
				string query = string.Format("IF EXISTS (SELECT MachineId FROM {0} WHERE MachineId=@machineId) BEGIN {1} END ELSE  BEGIN {2} END", STR_logSB, sqlUpdate, sqlInsert);
				cmd.CommandText = query;
				conn.Open();
				cmd.ExecuteNonQuery();
				conn.Close();
			}
		}
	}

	/// <summary>
	/// Streams MachineId from the table the caller names; the name is placed into the text exactly
	/// as given, so it must be a valid table reference as written.
	/// </summary>
	[SqlProcedure]
	public static void GetAllWorkstations(SqlString coreTableName)
	{
		string query = "SELECT MachineId FROM " + coreTableName.ToString();
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query, conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// DISTINCT gives one row per machine, however many events that machine has in the table.
	/// </summary>
	[SqlProcedure]
	public static void GetAllWorkstationsWithEvents(SqlString eventsTableName)
	{
		string query = "SELECT DISTINCT MachineId FROM " + eventsTableName.ToString();
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query, conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// The name column follows the convention table name plus "_MachineName", so "tbl_Core" reads
	/// the column tbl_Core_MachineName.
	/// </summary>
	[SqlProcedure]
	public static void GetAllWksNames(SqlString coreTableName)
	{
		string machineNameColumn = coreTableName.ToString() + "_MachineName";
		string query = "SELECT MachineId, " + machineNameColumn + " FROM " + coreTableName.ToString();
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query, conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Streams only the name column for rows whose MachineId equals the bound workstationId.
	/// </summary>
	[SqlProcedure]
	public static void GetWorkstationName(SqlString coreTableName, SqlString workstationId)
	{
		string machineNameColumn = coreTableName.ToString() + "_MachineName";
		string query = "SELECT " + machineNameColumn + " FROM " + coreTableName.ToString() + " WHERE MachineId = @workstationId";
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query, conn);
			cmd.Parameters.AddWithValue("@workstationId", workstationId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Streams the requested columns of tblName for each machine in a comma-separated id list. It
	/// loads the ids into a session temp table and joins that table with tblName.
	/// </summary>
	[SqlProcedure]
	public static void GetData(SqlString tblName, SqlString columns, SqlString machineIDs)
	{
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			// A fresh guid gives a temp-table name unlikely to clash on the session; hyphens are
			// replaced because they are not allowed in an unquoted identifier.
			string tmpTableName = Guid.NewGuid().ToString();
			tmpTableName = tmpTableName.Replace("-", "_");

			StringBuilder createTempTableQry = new StringBuilder(128);
			// MachineId is the primary key, so a repeated id in the list makes its INSERT fail.
			createTempTableQry.AppendFormat("CREATE TABLE #{0} (MachineId nvarchar(38) PRIMARY KEY)", tmpTableName);
			SqlCommand cmd = CreateCommand(createTempTableQry.ToString(), conn);
			conn.Open();
			cmd.ExecuteNonQuery();

			string ids = machineIDs.ToString();
			ids = ids.Replace(" ", "");
			string[] machineIdList = ids.Split(new char[] { ',' });
			// Spaces were removed before splitting, so "a, b" inserts "a" and "b" with one round
			// trip each; an empty list inserts a single empty id.
			foreach (string machineId in machineIdList)
			{
				SqlCommand insertQuery = CreateCommand();
				insertQuery.Connection = conn;
				insertQuery.CommandText = string.Format("INSERT INTO #{0} (MachineId) VALUES (@machineId)", tmpTableName);
				insertQuery.Parameters.AddWithValue("@machineId", machineId);
				insertQuery.ExecuteNonQuery();
			}

			// columns is inserted verbatim and must be a comma list of columns of tblName, which
			// is aliased as a.
			string query = string.Format("SELECT a.MachineId, {0} FROM {1} a INNER JOIN #{2} b ON a.MachineId=b.MachineId; ", columns, tblName, tmpTableName);
			SqlCommand getData = CreateCommand(query, conn);
			SqlContext.Pipe.ExecuteAndSend(getData);
			conn.Close();
		}
	}

	/// <summary>
	/// Returns through the output parameter the highest TmpStmp among both tracking tables' rows
	/// for the server. GetStatusData calls this procedure by name to get its next bookmark.
	/// </summary>
	[SqlProcedure]
	public static void GetLKSTimestamp(SqlString serverId, out SqlBinary maxTmpStmp)
	{
		string query = "select MAX(t.TmpStmp) from ( select TmpStmp from tbl_LKSWatchEventItems where ServerId=@serverId union all select TmpStmp from tbl_LKSWatchStatusItems where ServerId=@serverId )t;";
		SqlCommand cmd = null;
		SqlConnection conn = null;
		try
		{
			conn = new SqlConnection("context connection=true");
			cmd = new SqlCommand(query, conn);
			cmd.Parameters.AddWithValue("@serverId", serverId);
			conn.Open();
			object result = cmd.ExecuteScalar();
			// MAX over no rows yields NULL, which ExecuteScalar returns as DBNull; eight zero
			// bytes are returned in that case.
			if (result is System.DBNull)
			{
				maxTmpStmp = new byte[8];
			}
			else
			{
				maxTmpStmp = (byte[])result;
			}
			conn.Close();
		}
		finally
		{
			if (cmd != null)
			{
				cmd.Dispose();
			}
			if (conn != null)
			{
				conn.Close();
				conn.Dispose();
			}
		}
	}

	/// <summary>
	/// Streams the ProductGuid of the log event(s) with the highest TmpStmp; several events sharing
	/// that value give several rows, and an empty log gives none.
	/// </summary>
	[SqlProcedure]
	public static void GetLogEventsLastProductId()
	{
		StringBuilder query = new StringBuilder(255);
		query.Append("SELECT p.ProductGuid FROM tbl_LogEvents LE INNER JOIN tbl_Products p on p.ProductId=LE.ProductNumberId " +
		             "WHERE LE.TmpStmp = (SELECT MAX(TmpStmp) FROM tbl_LogEvents )");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Streams every log event for the machines listed in the caller's temp table, ordered by
	/// machine and then time, and drops that table. The LEFT JOIN keeps events without extra data,
	/// with XMLData as NULL, while the INNER JOIN omits events whose ProductNumberId has no
	/// tbl_Products row.
	/// </summary>
	[SqlProcedure]
	public static void GetLogHistory(SqlString tmpTableName)
	{
		string tableName = tmpTableName.ToString();

		StringBuilder query = new StringBuilder(512);
		query.Append("SET NOCOUNT ON;");
		query.AppendFormat("SELECT MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
		                   "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
		                   "WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) " +
		                   "ORDER BY a.MachineId ASC, a.LogTime ASC;", tableName);
		query.AppendFormat("DROP TABLE #{0}", tmpTableName.ToString());

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Same as GetLogHistory but limited to LogTime BETWEEN both bounds, which includes both ends:
	/// a range from 10:00 to 11:00 returns an event logged at exactly 11:00.
	/// </summary>
	[SqlProcedure]
	public static void GetLogHistoryRange(SqlString tmpTableName, SqlDateTime dtFromIncl, SqlDateTime dtToIncl)
	{
		string tableName = tmpTableName.ToString();

		string query = string.Format(
			" SELECT MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
			"INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
			"WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) AND(LogTime BETWEEN @dtFromIncl AND @dtToIncl) " +
			"ORDER BY a.MachineId ASC, a.LogTime ASC;",
			tableName);

		StringBuilder sb = new StringBuilder(512);
		sb.Append("SET NOCOUNT ON;");
		sb.Append(query);
		sb.AppendFormat(" DROP TABLE #{0};", tmpTableName.ToString());

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@dtFromIncl", dtFromIncl);
			cmd.Parameters.AddWithValue("@dtToIncl", dtToIncl);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Streams one machine's newest events strictly before dtEndExcl, newest first. WITH TIES can
	/// return more than maxItems: with maxItems 2 and times 9:00, 8:00 and 8:00, all three rows
	/// come back.
	/// </summary>
	[SqlProcedure]
	public static void GetOlderLogHistory(SqlGuid machineId, SqlDateTime dtEndExcl, SqlInt32 maxItems)
	{
		StringBuilder query = new StringBuilder(512);
		query.Append("SET NOCOUNT ON;");
		query.AppendFormat(" SELECT TOP {0} WITH TIES MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
		                   "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
		                   "WHERE MachineId=@machineId AND LogTime<@dtEndExcl ORDER BY LogTime DESC;", maxItems);

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			cmd.Parameters.AddWithValue("@machineId", machineId);
			cmd.Parameters.AddWithValue("@dtEndExcl", dtEndExcl);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Same as GetLogHistory, further filtered to events whose product guid equals productId; the
	/// caller's temp table is dropped afterwards.
	/// </summary>
	[SqlProcedure]
	public static void GetLogHistoryByProductId(SqlString tmpTableName, SqlGuid productId)
	{
		StringBuilder query = new StringBuilder(512);
		string tableName = tmpTableName.ToString();
		query.Append("SET NOCOUNT ON;");
		query.AppendFormat(" SELECT  MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
		                   "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
		                   "WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) AND (p.ProductGuid = @productId) " +
		                   "ORDER BY a.MachineId ASC, a.LogTime ASC;", tableName);
		query.AppendFormat(" DROP TABLE #{0};", tmpTableName.ToString());

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			cmd.Parameters.AddWithValue("@productId", productId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}


	/// <summary>
	/// Filters on both the product guid, bound from a string, and the action event id.
	/// </summary>
	[SqlProcedure]
	public static void GetLogHistoryByProductIdAndEventId(SqlString tmpTableName, SqlString productId, SqlInt32 actionEventId)
	{
		StringBuilder query = new StringBuilder(512);
		string tableName = tmpTableName.ToString();
		query.Append("SET NOCOUNT ON;");
		query.AppendFormat(" SELECT  MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId, b.XMLData FROM tbl_LogEvents a LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
		                   "INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
		                   "WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) AND (p.ProductGuid = @productId) AND (ActionEventId = @actionEventId) " +
		                   "ORDER BY a.MachineId ASC, a.LogTime ASC;", tableName);
		query.AppendFormat(" DROP TABLE #{0};", tmpTableName.ToString());

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			cmd.Parameters.AddWithValue("@productId", productId);
			// The explicit cast throws when actionEventId is SQL NULL, so that case fails before
			// the query runs.
			cmd.Parameters.AddWithValue("@actionEventId", (int)actionEventId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Uses two caller temp tables: the first lists machines, and the second lists (ProductId,
	/// ActionEventId) pairs. An event is returned when its machine is in the first and its product
	/// guid and event id together match a row of the second, and both tables are dropped
	/// afterwards.
	/// </summary>
	[SqlProcedure]
	public static void GetLogHistoryByProductEventId(SqlString tmpWksTableName, SqlString tmpProductEventsTableName)
	{
		StringBuilder query = new StringBuilder(512);
		query.Append("SET NOCOUNT ON;");
		string query2 =
			" SELECT  MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId,b.XMLData FROM tbl_LogEvents a LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
			"INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
			"WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) AND EXISTS (SELECT TOP 1 * FROM #{1} WHERE p.ProductGuid=#{1}.ProductId AND a.ActionEventId=#{1}.ActionEventId) " +
			"ORDER BY a.MachineId ASC, a.LogTime ASC;";
		query.AppendFormat(query2, tmpWksTableName.ToString(), tmpProductEventsTableName.ToString());
		query.AppendFormat(" DROP TABLE #{0}; DROP TABLE #{1};", tmpWksTableName.ToString(), tmpProductEventsTableName.ToString());

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Adds an inclusive LogTime range to GetLogHistoryByProductEventId; both temp tables are still
	/// dropped in the same batch.
	/// </summary>
	[SqlProcedure]
	public static void GetLogHistoryRangeByProductEventId(SqlString tmpWksTableName, SqlString tmpProductEventsTableName, SqlDateTime dtFromIncl, SqlDateTime dtToIncl)
	{
		StringBuilder query = new StringBuilder(512);
		query.Append("SET NOCOUNT ON;");
		string query2 =
			" SELECT  MachineId, ActionEventId, p.ProductGuid as ProductId, LogTime, ProductSequenceNumber, a.LogEventId,b.XMLData FROM tbl_LogEvents a LEFT OUTER JOIN tbl_LogExtraData b ON a.LogEventId = b.LogEventId " +
			"INNER JOIN tbl_Products p on p.ProductId=a.ProductNumberId " +
			"WHERE EXISTS (SELECT * FROM #{0} WHERE a.MachineId=#{0}.MachineId) AND EXISTS (SELECT TOP 1 * FROM #{1} WHERE p.ProductGuid=#{1}.ProductId AND a.ActionEventId=#{1}.ActionEventId) " +
			"AND (LogTime BETWEEN @dtFromIncl AND @dtToIncl) " +
			"ORDER BY a.MachineId ASC, a.LogTime ASC;";
		query.AppendFormat(query2, tmpWksTableName.ToString(), tmpProductEventsTableName.ToString());
		query.AppendFormat(" DROP TABLE #{0}; DROP TABLE #{1};", tmpWksTableName.ToString(), tmpProductEventsTableName.ToString());

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			cmd.Parameters.AddWithValue("@dtFromIncl", dtFromIncl);
			cmd.Parameters.AddWithValue("@dtToIncl", dtToIncl);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Executes the caller-supplied query text unchanged and streams its results.
	/// </summary>
	[SqlProcedure]
	public static void GetAllManagedWorkstations(SqlString queryStr)
	{
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			using (SqlCommand cmd = CreateCommand(queryStr.ToString(), conn))
			{
				conn.Open();
				SqlContext.Pipe.ExecuteAndSend(cmd);
				conn.Close();
			}
		}
	}

	/// <summary>
	/// Extends a caller-supplied base query with an IN filter on the given column, binding each
	/// listed id as its own parameter. If any argument is NULL, no command runs and no result set
	/// is sent.
	/// </summary>
	[SqlProcedure]
	public static void GetManagedWorkstationsAccordingList(SqlString columnCoreMachineId, SqlString allWks, SqlString wksList)
	{
		if (!wksList.IsNull && !columnCoreMachineId.IsNull && !allWks.IsNull)
		{
			using (SqlConnection conn = new SqlConnection("context connection=true"))
			{
				using (SqlCommand cmd = CreateCommand())
				{
					string ALL_Wks, temp, query;
					ALL_Wks = allWks.ToString();
					// Drops the final character of the base query, normally its terminating ';',
					// so " AND (...)" can follow; allWks must be non-empty for Remove to succeed.
					temp = ALL_Wks.Remove(ALL_Wks.Length - 1, 1);
					// Ids are separated by the three characters quote, comma, quote: "a','b" gives
					// ["a", "b"], so any outer quotes stay on the first and last ids.
					string[] wksIds = wksList.ToString().Split(new string[] { "','" }, StringSplitOptions.None);
					string[] wksParams = new string[wksIds.Length];
					for (int i = 0; i < wksIds.Length; i++)
					{
						wksParams[i] = "@wks" + i;
						cmd.Parameters.AddWithValue(wksParams[i], wksIds[i]);
					}
					// For three ids this appends " AND (col IN (@wks0,@wks1,@wks2));", so the base
					// query must end with a condition that AND can extend.
					query = " AND (" + columnCoreMachineId.ToString() + " IN (" + string.Join(",", wksParams) + "));";
					cmd.Connection = conn;
					cmd.CommandText = temp + query;
					conn.Open();
					SqlContext.Pipe.ExecuteAndSend(cmd);
					conn.Close();
				}
			}
		}
	}

	/// <summary>
	/// Appends a substring match on the machine-name column to the caller's base query, which must
	/// end where an AND condition can follow.
	/// </summary>
	[SqlProcedure]
	public static void GetManagedWorkstationsAccordingName(SqlString columnCoreMachineName, SqlString allwks, SqlString wksName)
	{
		if (!columnCoreMachineName.IsNull && !allwks.IsNull && !wksName.IsNull)
		{
			// Every ';' in the base query becomes a space, so "…WHERE x=1;" continues as "…WHERE
			// x=1 AND col LIKE …". Any % or _ inside wksName still act as LIKE wildcards.
			string query = allwks.ToString().Replace(";", " ") +
			               string.Format("AND {0} LIKE '%' + @wksName + '%';", columnCoreMachineName);

			using (SqlConnection conn = new SqlConnection("context connection=true"))
			{
				using (SqlCommand cmd = CreateCommand(query.ToString(), conn))
				{
					cmd.Parameters.AddWithValue("@wksName", wksName);
					conn.Open();
					SqlContext.Pipe.ExecuteAndSend(cmd);
					conn.Close();
				}
			}
		}
	}


	[SqlProcedure]
	public static void GetManagedWorkstationsAccordingIPRange(SqlString columnCoreIPAddresses, SqlString allwks, SqlString ipFrom, SqlString ipTo)
	{
		if (!columnCoreIPAddresses.IsNull && !allwks.IsNull && !ipFrom.IsNull && !ipTo.IsNull)
		{
			// ipFrom needs at least two dot-separated parts, because faddr[1] is read while the
			// text is built.
			string[] faddr = ipFrom.ToString().Split(new string[] {"."}, StringSplitOptions.RemoveEmptyEntries);
			string[] taddr = ipTo.ToString().Split(new string[] {"."}, StringSplitOptions.RemoveEmptyEntries);

			// Only placeholder {2}, the IP column, appears in the format string; the addresses
			// themselves reach the query only as the bound @ipFrom and @ipTo.
			string query = allwks.ToString().Replace(";", " ") +
			               string.Format("AND dbo.IsInRange({2},@ipFrom,@ipTo)=1;",
			                             columnCoreIPAddresses,
			                             faddr[0] + "." + faddr[1],
			                             columnCoreIPAddresses);

			using (SqlConnection conn = new SqlConnection("context connection=true"))
			{
				using (SqlCommand cmd = CreateCommand(query.ToString(), conn))
				{
					cmd.Parameters.AddWithValue("@ipFrom", ipFrom);
					cmd.Parameters.AddWithValue("@ipTo", ipTo);
					conn.Open();
					SqlContext.Pipe.ExecuteAndSend(cmd);
					conn.Close();
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as the name search, matching macAddress anywhere within the MAC column.
	/// </summary>
	[SqlProcedure]
	public static void GetManagedWorkstationsAccordingMACAddress(SqlString columnCoreMACAddress, SqlString allwks, SqlString macAddress)
	{
		if (!columnCoreMACAddress.IsNull && !allwks.IsNull && !macAddress.IsNull)
		{
			string query = allwks.ToString().Replace(";", " ") +
			               string.Format("AND {0} LIKE '%' + @macAddress + '%';", columnCoreMACAddress);

			using (SqlConnection conn = new SqlConnection("context connection=true"))
			{
				using (SqlCommand cmd = CreateCommand(query.ToString(), conn))
				{
					cmd.Parameters.AddWithValue("@macAddress", macAddress);
					conn.Open();
					SqlContext.Pipe.ExecuteAndSend(cmd);
					conn.Close();
				}
			}
		}
	}

	/// <summary>
	/// Sets the note text and a note timestamp on one fixed status table for the machines in the
	/// caller's temp table, then records both columns as changed through UpsertLKSWatchStatusItems.
	/// </summary>
	[SqlProcedure]
	public static void MakeNotes(SqlString machinesTableName, SqlString note, SqlString serverId)
	{
		StringBuilder sb = new StringBuilder(310)
			.Append("set nocount on;")
			.Append("update [dbo].[tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status] ")
			.Append("set    [tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_DateNoteCreated] = CURRENT_TIMESTAMP, ")
			.Append("       [tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_Note] = @note ")
			.Append("where  [tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status].[MachineId] in")
			.AppendFormat(" (SELECT * from #{0})", machinesTableName);
		// The IN subquery uses SELECT * from the temp table, so that table must have exactly one
		// column, holding machine ids.
		string query = sb.ToString();
		try
		{
			using (SqlConnection conn = new SqlConnection("context connection=true"))
			{
				using (SqlCommand cmd = new SqlCommand(query, conn))
				{
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.AddWithValue("@note", note);
					conn.Open();
					cmd.ExecuteNonQuery();

				}

				// This runs as a separate command with no transaction, so the note update remains
				// in place even if the tracking call fails.
				using (SqlCommand lksCmd = CreateCommand("UpsertLKSWatchStatusItems", conn))
				{
					lksCmd.CommandType = CommandType.StoredProcedure;
					lksCmd.Parameters.AddWithValue("@items", "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_DateNoteCreated,tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_Note");
					lksCmd.Parameters.AddWithValue("@statusChangeTime", DateTime.Now);
					lksCmd.Parameters.AddWithValue("@serverId", serverId);
					lksCmd.ExecuteNonQuery();
				}
			}
		}
		catch (Exception ex)
		{
			throw;
		}
	}

	/// <summary>
	/// Runs the caller's update text, then records the listed columns as changed for the server.
	/// Returns 0, or the matching number when that specific SqlException error number is present;
	/// any other error is rethrown.
	/// </summary>
	[SqlProcedure]
	public static int UpdateStatusForWorkstationList(SqlString sqlUpdate, SqlString columns, SqlString serverId)
	{
		int result = 0;
		SqlCommand cmd = null;
		SqlConnection conn = null;

		try
		{
			conn = new SqlConnection("context connection=true");
			cmd = new SqlCommand(sqlUpdate.ToString(), conn);
			cmd.CommandType = CommandType.Text;
			conn.Open();
			cmd.ExecuteNonQuery();

			using (SqlCommand lksCmd = CreateCommand("UpsertLKSWatchStatusItems", conn))
			{
				lksCmd.CommandType = CommandType.StoredProcedure;
				lksCmd.Parameters.AddWithValue("@items", columns.ToString());
				lksCmd.Parameters.AddWithValue("@statusChangeTime", DateTime.Now);
				lksCmd.Parameters.AddWithValue("@serverId", serverId);
				lksCmd.ExecuteNonQuery();
			}

			// Returning from inside the try still runs the finally block, which closes and
			// disposes the connection and command.
			return result;
		}
		catch (SqlException e)
		{
			if (e != null && e.Errors != null)
			{
				for (int i = 0; i < e.Errors.Count; i++)
				{
					int sqlError = e.Errors[i].Number;
					// Only this single number is checked, unlike the longer lists in
					// LogProductEvent and WriteProductData.
					if (sqlError == 1205)
					{
						result = sqlError;
						return result;
					}
				}
			}
			throw;
		}
		finally
		{
			if (conn != null)
			{
				conn.Close();
				conn.Dispose();
				conn = null;
			}
			if (cmd != null)
			{
				cmd.Dispose();
				cmd = null;
			}
		}
	}

	/// <summary>
	/// Streams one row per product and map pair, joined on the product guid; products without
	/// tbl_Map rows are omitted.
	/// </summary>
	[SqlProcedure]
	public static void GetODBCache()
	{
		string query =
			"SELECT p.[ProductGuid], p.[ProductId], m.[LogEventsColumnName], m.[ProductAlias] FROM [tbl_Products] p JOIN [tbl_Map] m ON p.[ProductGuid]=m.[ProductId];";
		SqlConnection conn = null;
		SqlCommand cmd = null;
		try
		{
			conn = new SqlConnection("context connection=true");
			cmd = new SqlCommand(query, conn);
			cmd.CommandType = CommandType.Text;
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
		}
		catch (Exception ex)
		{
			throw;
		}
		finally
		{
			if (conn != null)
			{
				conn.Close();
				conn.Dispose();
				conn = null;
			}
			if (cmd != null)
			{
				cmd.Dispose();
				cmd = null;
			}
		}
	}

	/// <summary>
	/// Streams the ProductTableName of every registered product.
	/// </summary>
	[SqlProcedure]
	public static void GetProductTablesNames()
	{
		string query = "SELECT ProductTableName FROM tbl_Owners;";
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Streams the table name registered for one product; no row comes back if the product is not
	/// registered.
	/// </summary>
	[SqlProcedure]
	public static void GetProductTableName(SqlString productId)
	{
		string query = "SELECT ProductTableName FROM tbl_Owners WHERE ProductId=@productId;";

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			cmd.Parameters.AddWithValue("@productId", productId.ToString());
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Streams the version stored in tbl_Owners for one product.
	/// </summary>
	[SqlProcedure]
	public static void GetProductVersion(SqlString productId)
	{
		string query = "SELECT ProductVersion FROM tbl_Owners WHERE ProductId=@productId;";

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(query.ToString(), conn);
			cmd.Parameters.AddWithValue("@productId", productId.ToString());
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Streams the OldId and NewId of 'S' transitions at or after the caller's bookmark, and
	/// returns through bumper the current highest TmpStmp for the next call. The first call with
	/// eight zero bytes returns every 'S' row; later calls also return again the rows at the
	/// previous maximum, because the test is &gt;=.
	/// </summary>
	[SqlProcedure]
	public static void GetRecentSwitchesId(ref SqlBinary bumper)
	{
		// The incoming value is kept because bumper is overwritten before the select uses the old
		// bookmark.
		SqlBinary bookmark = bumper;

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd1 = CreateCommand("SELECT MAX(TmpStmp) FROM tbl_WksTransitionLog", conn);
			conn.Open();
			object result = cmd1.ExecuteScalar();
			// An empty log makes MAX return NULL, in which case bumper becomes eight zero bytes.
			if (result is System.DBNull)
			{
				bumper = new byte[8];
			}
			else
			{
				bumper = (byte[]) result;
			}
			// The maximum is read before this select, so rows added in between are returned now
			// and returned again on the next call.
			SqlCommand cmd2 = CreateCommand("SELECT OldId, NewId FROM tbl_WksTransitionLog WHERE TmpStmp>=@tmpStmp AND ActivityType='S';", conn);
			cmd2.Parameters.AddWithValue("@tmpStmp", bookmark);
			SqlContext.Pipe.ExecuteAndSend(cmd2);
			conn.Close();
		}
	}

	[SqlProcedure]
	public static int GetStatusData(SqlChars query, SqlString serverId, ref SqlBinary tmpStmp)
	{
		int result = 0;
		SqlBinary bookmark = tmpStmp;

		SqlConnection conn = null;
		try
		{
			using (conn = new SqlConnection("context connection=true"))
			{
				string strQuery = new string(query.Value, 0, query.Value.Length);
				// Calls the GetLKSTimestamp procedure by name on the same connection instead of
				// duplicating its query.
				SqlCommand command = CreateCommand("GetLKSTimestamp", conn);
				command.Parameters.AddWithValue("@serverId", serverId);
				// The 8-byte binary size matches the TmpStmp values that GetLKSTimestamp returns.
				command.Parameters.Add("@maxTmpStmp", SqlDbType.Binary, 8);
				command.Parameters["@maxTmpStmp"].Direction = ParameterDirection.Output;
				command.CommandType = CommandType.StoredProcedure;
				conn.Open();
				command.ExecuteNonQuery();
				// tmpStmp is updated before the caller's query runs, so if that query fails with
				// the handled error the caller still receives the new bookmark.
				tmpStmp = (SqlBinary)(byte[])command.Parameters["@maxTmpStmp"].Value;
				SqlCommand cmd = CreateCommand(strQuery, conn);
				cmd.Parameters.AddWithValue("@tmpStmp", bookmark);
				SqlContext.Pipe.ExecuteAndSend(cmd);
			}
		}
		catch (Exception e)
		{
			SqlException ex = e as SqlException;
			// ex.Number reflects only the first error in the collection, unlike the loops over
			// Errors elsewhere in this class.
			if (ex != null && ex.Number == 1205)
			{
				result = 1205;
			}
			else
			{
				throw e;
			}
		}
		finally
		{
			if (conn != null)
			{
				if (conn.State == ConnectionState.Open)
				{
					conn.Close();
					conn = null;
				}
			}
		}

		// Returns 0, or the handled number, in which case the caller's results may be missing or
		// partial.
		return result;
	}

	/// <summary>
	/// Streams, for every machine with a tracked change after the bookmark, the core columns plus
	/// every changed status column. It returns through tmpStmp the highest change stamp seen, and
	/// leaves it unchanged when nothing changed.
	/// </summary>
	[SqlProcedure]
	public static int GetStatusDataRecentAll(SqlString coreTableName, SqlString serverId, ref SqlBinary tmpStmp)
	{
		int result = 0;

		SqlBinary bookmark = tmpStmp;
		// SELECT INTO creates #tempStatusItemsTable on this session for the later MAX and DROP
		// commands; the final SELECT in the same batch is what fills the DataTable.
		string query =
			"select t.StatusItemId, t.TmpStmp into #tempStatusItemsTable from ( select StatusItemId, TmpStmp from tbl_LKSWatchEventItems where ServerId=@serverId and TmpStmp > @springboardStamp union all select StatusItemId, TmpStmp from tbl_LKSWatchStatusItems where ServerId=@serverId and TmpStmp > "
			+ "@springboardStamp )t;SELECT StatusItemId, TmpStmp FROM #tempStatusItemsTable;";

		DataTable dt = new DataTable("StatusItemIds");

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			try
			{
				conn.Open();

				using (SqlCommand cmd = CreateCommand(query, conn))
				{
					cmd.Parameters.AddWithValue("@serverId", serverId);
					cmd.Parameters.AddWithValue("@springboardStamp", bookmark);
					SqlDataAdapter adapter = new SqlDataAdapter(cmd);
					adapter.Fill(dt);
				}

				List<string> columnList = new List<string>(15);
				// These four core columns are always requested, whether or not they changed.
				columnList.Add(coreTableName.ToString() + "_ServerId");
				columnList.Add(coreTableName.ToString() + "_IsDiscovered");
				columnList.Add(coreTableName.ToString() + "_LastCoreEvent");
				columnList.Add(coreTableName.ToString() + "_Version");

				foreach (DataRow row in dt.Rows)
				{
					// row[0] is StatusItemId, a column name; each name is added once, and names
					// already in the core set are not repeated.
					string columnName = row[0] as string;
					if (!columnList.Contains(columnName))
					{
						columnList.Add(columnName);
					}
				}

				// The four core columns guarantee a count of at least four, so this block always
				// runs and the temp table is always dropped on success.
				if (columnList.Count > 0)
				{
					List<string> existingViews = new List<string>(15);
					existingViews.Add(coreTableName.ToString());

					foreach (DataRow row in dt.Rows)
					{
						string column = row[0] as string;
						// An item of 47 or more characters contributes its first 46 characters as
						// a table name that is joined below. Shorter items add no table, so their
						// columns must exist in one of the joined tables.
						if (column.Length >= 47)
						{
							string viewName = column.Remove(46);
							if (!existingViews.Contains(viewName))
							{
								existingViews.Add(viewName);
							}
						}
					}

					columnList.TrimExcess();
					existingViews.TrimExcess();

					string columns = string.Join(",", columnList.ToArray());
					
					// existingViews[0] is the core table; the CTE UNIONs the MachineIds changed
					// after the bookmark in every listed table, removing duplicates.
					StringBuilder others = new StringBuilder(string.Format("With Workstations as (SELECT MachineId from {0} WHERE TmpStmp>@springboardStamp ", existingViews[0]));
					for (int counter = 1; counter < existingViews.Count; counter++)
					{
						others.AppendFormat("UNION SELECT MachineId from {0} WHERE TmpStmp>@springboardStamp ", existingViews[counter]);
					}

					others.Append(") ");

					// With tables Core and T2 this produces "With Workstations as (... UNION ...)
					// SELECT Core.MachineId,cols FROM Workstations LEFT OUTER JOIN Core ON … LEFT
					// OUTER JOIN T2 ON …;". A machine changed only in T2 therefore gets NULL for
					// Core.MachineId.
					StringBuilder innerJoinQry = new StringBuilder(others + "SELECT" , 1024);
					innerJoinQry.AppendFormat(" {0}.MachineId,{1} FROM {2}", coreTableName, columns, "Workstations");

					for (int c = 0; c < existingViews.Count; c++)
					{
						innerJoinQry.Append(" LEFT OUTER JOIN ");
						innerJoinQry.Append(existingViews[c]);
						innerJoinQry.AppendFormat(" ON {0}.MachineId = Workstations.MachineId", existingViews[c]);
					}
					innerJoinQry.Append(";");
					using (SqlCommand cmd = CreateCommand(innerJoinQry.ToString(), conn))
					{
						cmd.Parameters.AddWithValue("@springboardStamp", bookmark);
						SqlContext.Pipe.ExecuteAndSend(cmd);
					}

					SqlCommand getMaxTmpStamp = CreateCommand("SELECT MAX(TmpStmp) FROM #tempStatusItemsTable", conn);
					byte[] maxTmpStmp = getMaxTmpStamp.ExecuteScalar() as byte[];

					// The bookmark advances only to a non-null 8-byte maximum with some non-zero
					// byte; when no items changed, MAX is NULL and the caller's value is kept.
					if (maxTmpStmp != null && maxTmpStmp.Length == 8)
					{
						if (maxTmpStmp[7] > 0 ||
						    maxTmpStmp[6] > 0 ||
						    maxTmpStmp[5] > 0 ||
						    maxTmpStmp[4] > 0 ||
						    maxTmpStmp[3] > 0 ||
						    maxTmpStmp[2] > 0 ||
						    maxTmpStmp[1] > 0 ||
						    maxTmpStmp[0] > 0)
						{
							tmpStmp = (SqlBinary)maxTmpStmp;
						}
					}

					SqlCommand dropTemp = CreateCommand("DROP TABLE #tempStatusItemsTable", conn);
					dropTemp.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				SqlException ex = e as SqlException;
				if (ex != null && ex.Number == 1205)
				{
					result = 1205;
				}
				else
				{
					throw e;
				}
			}
			finally
			{
				conn.Close();
			}
		}

		return result;
	}

    /// <summary>
    /// Streams full status rows of a product table for one or more workstation guids given as a
    /// comma list with spaces removed.
    /// </summary>
    [SqlProcedure]
    public static void GetProductStatusData(SqlString productTableName, SqlString wksGuids)
    {
        string query = string.Empty;
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            string ws = wksGuids.ToString();
            ws = ws.Replace(" ", "");
            string[] strWksGuids = ws.Split(new char[] { ',' });
            // "a" takes the single-id path; "a,b" takes the temp-table path, and so does "a,"
            // because it splits into "a" and an empty id.
            bool isSingleWorkstation = (strWksGuids.Length == 1);
            conn.Open();

            if (isSingleWorkstation)
            {
                // If we are looking for a single specific workstation, do a direct SQL query with no overhead to join to a tmp table in the database.
                query = string.Format("SELECT * FROM {0} WHERE MachineId=@machineId;", productTableName);
            }
            else
            {
                // If we have multiple specific workstation to find get, create a temp table and stream the necessary wks guids there for the join with the product table.
                string tmpTableName = Guid.NewGuid().ToString();
                tmpTableName = tmpTableName.Replace("-", "_");
                tmpTableName = "GetProductStatusData_" + tmpTableName;

                StringBuilder createTempTableQry = new StringBuilder(128);
                // char(36) holds a hyphenated guid string exactly; as the primary key it makes a
                // repeated guid fail on insert.
                createTempTableQry.AppendFormat("CREATE TABLE #{0} (MachineId char(36) PRIMARY KEY)", tmpTableName);
                SqlCommand cmd = CreateCommand(createTempTableQry.ToString(), conn);
                cmd.ExecuteNonQuery();

                foreach (string validWks in strWksGuids)
                {
                    SqlCommand insertQuery = CreateCommand();
                    insertQuery.Connection = conn;
                    insertQuery.CommandText = string.Format("INSERT INTO #{0} (MachineId) VALUES (@machineId)", tmpTableName);
                    insertQuery.Parameters.AddWithValue("@machineId", validWks);
                    insertQuery.ExecuteNonQuery();
                }

                // SELECT * returns the temp table's MachineId column as well, so the multi-id
                // result carries MachineId twice.
                query = string.Format("SELECT * FROM {0} a INNER JOIN #{1} b ON a.MachineId=b.MachineId;",
                                 productTableName, tmpTableName);
            }

            SqlCommand getStatus = CreateCommand(query, conn);
            if (isSingleWorkstation)
            {
                getStatus.Parameters.AddWithValue("@machineId", strWksGuids[0]);
            }
            SqlContext.Pipe.ExecuteAndSend(getStatus);
            conn.Close();
        }
    }

    /// <summary>
    /// Runs caller-supplied text and streams its results; on any exception it sends a fixed text
    /// message instead of rethrowing.
    /// </summary>
    [SqlProcedure]
    public static void GetProductsStatusData(SqlString qryStatusData)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            try
            {
                using (SqlCommand cmd = CreateCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = qryStatusData.ToString();
                    // The text is executed once here and again by ExecuteAndSend, so its
                    // statements run twice and only the second run's results reach the caller.
                    cmd.ExecuteNonQuery();
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }
            catch (SqlException e)
            {
                // The exception is not rethrown, so the caller receives only this message and no
                // error.
                SqlContext.Pipe.Send("Stored procedure GetProductsStatusData failed.");
            }
            catch (Exception e)
            {
                SqlContext.Pipe.Send("Stored procedure GetProductsStatusData failed.");
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Streams rows whose &lt;table&gt;_StatusFlags value has every bit of flag set: with flag 6, a
    /// value of 7 matches (7&amp;6=6) but a value of 4 does not (4&amp;6=4); a flag of 0 matches
    /// every non-null value.
    /// </summary>
    [SqlProcedure]
    public static void GetWksAccordingFlag(SqlString tableName, SqlInt32 flag)
    {
        string columnName = tableName.ToString() + "_StatusFlags";

        string query = string.Format("SELECT * FROM {0} WHERE (({1}&@flag)=@flag)", tableName.ToString(), columnName);
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand(query.ToString(), conn);
            cmd.Parameters.AddWithValue("@flag", flag);
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
            conn.Close();
        }
    }

    /// <summary>
    /// Deletes all data for the machines listed in the caller's temp table across every table that
    /// has a MachineId column, except the temp table itself and the workstation and task tables
    /// named below. Everything runs in one serializable batch, and nRows receives the row count
    /// that ExecuteNonQuery reports for the whole batch.
    /// </summary>
    [SqlProcedure]
    public static void RemoveWks(SqlString tmpTblName, SqlString coreTableName, out int nRows)
    {
        nRows = 0;
        string KwksMgmtQuery = null;
        StringBuilder query = new StringBuilder(1024);

        SqlConnection conn = null;
        SqlCommand cmd = null;
        SqlTransaction transaction = null;
        SqlDataReader dr = null;

        // Data in tbl_Alert should be deleted first.
        query.Append("DECLARE @deletedRec TABLE ");
        query.Append("( ");
        query.Append("AlertId bigint ");
        query.Append(") ");
        // OUTPUT collects the AlertIds of the removed machine links in @deletedRec, so the next
        // statement deletes only those alerts, and only once no machine references them any more.
        query.AppendFormat("DELETE FROM tbl_AlertMachines OUTPUT DELETED.AlertId INTO @deletedRec WHERE EXISTS (SELECT MachineId FROM #{0} WHERE #{0}.MachineId = tbl_AlertMachines.MachineId);", tmpTblName);
        query.Append("DELETE FROM tbl_Alerts ");
        query.Append("WHERE Exists (SELECT AlertId FROM @deletedRec as dr WHERE dr.AlertId=tbl_Alerts.AlertId ) AND NOT EXISTS (SELECT AlertId FROM tbl_AlertMachines WHERE tbl_AlertMachines.AlertId=tbl_Alerts.AlertId); ");



        // These three deletes find their rows through tbl_LogEvents, so they are placed before the
        // catalog-driven deletes that clear tbl_LogEvents itself.
        query.AppendFormat("DELETE FROM tbl_LogExtraData WHERE exists (SELECT LogEventId FROM tbl_LogEvents WHERE exists (SELECT MachineId FROM #{0} where #{0}.MachineId=tbl_LogEvents.MachineId) and tbl_LogEvents.LogEventId=tbl_LogExtraData.LogEventId);", tmpTblName.ToString());
        query.AppendFormat("DELETE FROM tbl_MatchedEvents WHERE exists (SELECT LogEventId FROM tbl_LogEvents WHERE exists (SELECT MachineId FROM #{0} where #{0}.MachineId=tbl_LogEvents.MachineId) and tbl_LogEvents.LogEventId=tbl_MatchedEvents.LogEventId);", tmpTblName.ToString());
        query.AppendFormat("DELETE FROM tbl_EventsToBeDeleted WHERE exists (SELECT LogEventId FROM tbl_LogEvents WHERE exists (SELECT MachineId FROM #{0} where #{0}.MachineId=tbl_LogEvents.MachineId) and tbl_LogEvents.LogEventId=tbl_EventsToBeDeleted.LogEventId);", tmpTblName.ToString());
        // Lists every user table, in any schema, that has a column named MachineId.
        string sql = string.Format("SELECT t.name AS Name FROM sys.tables AS t INNER JOIN " +
                                  "sys.columns c ON t.OBJECT_ID = c.OBJECT_ID WHERE c.name = 'MachineId'");

        try
        {
            conn = new SqlConnection("context connection=true");
            cmd = CreateCommand(sql, conn);
            conn.Open();
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                string tableName = dr.GetString(0);
                // Skipped tables keep their rows; the caller's temp-table name is compared as
                // given, without the '#'.
                if (tableName == tmpTblName.ToString() || tableName == "tbl_Workstations" ||
                    tableName == "tbl_TaskScheduledWorkstations" || tableName == "tbl_TaskActionInfo" ||
                    tableName == "tbl_TaskActionLog" || tableName == "tbl_TaskQueue" || tableName == "tbl_Tasks" ||
                    tableName == "tbl_TaskBackoff" || tableName == "tbl_TaskActionResult")
                {
                    continue;
                }
                else if (tableName == coreTableName.ToString())
                {
                    // Data from the _ManagedWorkstations mgmt table should be deleted with 
                    // overlapping deletion to maintain referential integrity between the tables
                    KwksMgmtQuery = string.Format("DELETE FROM {0} WHERE EXISTS (SELECT MachineId FROM #{1} WHERE #{1}.MachineId={0}.MachineId);",
                                                  tableName, tmpTblName.ToString());
                }
                else
                {
                    // Every other table found gets its own DELETE appended in catalog order.
                    query.AppendFormat("DELETE FROM {0} WHERE EXISTS (SELECT MachineId FROM #{1} where #{1}.MachineId={0}.Machineid);",
                                       tableName, tmpTblName.ToString());
                }
            }
            // The reader must be closed before the same connection can run the delete batch.
            dr.Close();

            // Data from the _ManagedWorkstations mgmt table should be deleted with 
            // overlapping deletion to maintain referential integrity between the tables
            if (KwksMgmtQuery != null)
            {
                // The core table's delete is appended last, after every other table's rows for
                // those machines are gone.
                query.Append(KwksMgmtQuery);
            }

            cmd = CreateCommand(query.ToString(), conn);
            // The transaction starts only after catalog discovery, so it covers the delete batch
            // alone.
            transaction = conn.BeginTransaction(IsolationLevel.Serializable);
            cmd.Transaction = transaction;
            nRows = cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
            if (cmd != null)
            {
                cmd.Dispose();
            }
            if (dr != null)
            {
                dr.Close();
                dr.Dispose();
            }
        }
    }

    /// <summary>
    /// Inserts one transition row stamped with the server's current local time; GetRecentSwitchesId
    /// later reads rows whose ActivityType is 'S'.
    /// </summary>
    [SqlProcedure]
    public static void InsertWorkstationTransitions(SqlChars activityType, SqlString newWksId,
                                                    SqlString oldWksIds)
    {
        using (SqlConnection con = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand();
            try
            {
                cmd.CommandText =
                    "SET NOCOUNT ON;INSERT INTO tbl_WksTransitionLog (ActivityType, OldId, NewId, LogTime) VALUES(@actType,@oldIds,@newId, @coreAgentLogTime)";
                cmd.Parameters.AddWithValue("@actType", activityType);
                cmd.Parameters.AddWithValue("@oldIds", oldWksIds);
                cmd.Parameters.AddWithValue("@newId", newWksId);
                cmd.Parameters.AddWithValue("@coreAgentLogTime", DateTime.Now);
                cmd.Connection = con;
                con.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
            finally
            {
                con.Close();
            }
        }
    }

    [SqlProcedure]
    public static void Sys_GetTableColumns(SqlString tblNames)
    {
        StringBuilder sb = new StringBuilder(512);
        sb.Append("SELECT DISTINCT [Column Name] = c.name, [Description] = ex.value ");
        sb.Append("FROM sys.columns c ");
        sb.Append("LEFT OUTER JOIN sys.extended_properties ex ");
        sb.Append("ON ex.major_id = c.object_id AND ex.minor_id = c.column_id AND ex.name = 'MS_Description'");
        sb.Append("WHERE OBJECTPROPERTY(c.object_id, 'IsMsShipped')=0 ");

        StringBuilder sb2 = new StringBuilder(512);
        // "A,,B" yields ["A","B"], which builds the list "@tbl0,@tbl1".
        string[] tables = tblNames.ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < tables.Length; i++)
        {
            sb2.Append("@tbl");
            sb2.Append(i);
            sb2.Append(",");
        }
        if (sb2.Length > 0)
            sb2.Remove(sb2.Length - 1, 1);

        string query = string.Format("AND OBJECT_NAME(c.object_id) IN ( {0} );", sb2.ToString());

        sb.Append(query);

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            try
            {
                SqlCommand cmd = CreateCommand(sb.ToString(), conn);
                for (int i = 0; i < tables.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@tbl" + i, tables[i]);
                }
                conn.Open();
                SqlMetaData[] columnStructure = new SqlMetaData[2];
                columnStructure[0] = new SqlMetaData("Column Name", SqlDbType.NVarChar, 128);
                columnStructure[1] = new SqlMetaData("Description", SqlDbType.NVarChar, 50);
                SqlDataRecord record = new SqlDataRecord(columnStructure);
                // SendResultsStart sends the column metadata first; each row then reuses the same
                // record, and SendResultsEnd closes the result set.
                SqlContext.Pipe.SendResultsStart(record);
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Only the column name is copied into each record sent.
                    record.SetString(0, (string)reader["Column Name"]);
                    SqlContext.Pipe.SendResultsRow(record);
                }
                SqlContext.Pipe.SendResultsEnd();
                conn.Close();
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Sets the version of one registered product; UpdateTableDefinition also calls it by name
    /// within its own transaction.
    /// </summary>
    [SqlProcedure]
    public static void UpdateProductVersionNumber(
        SqlString prodId,
        SqlString newVersion)
    {
        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            using (SqlCommand cmd = CreateCommand())
            {
                try
                {
                    cmd.Connection = conn;
                    cmd.Parameters.AddWithValue("@prodId", prodId);
                    cmd.Parameters.AddWithValue("@newVersion", newVersion);
                    cmd.CommandText = "UPDATE tbl_Owners SET ProductVersion=@newVersion WHERE ProductId=@prodId";
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Drops and/or adds one column of a product table and records the new product version, all in
    /// one serializable transaction. isSuccess is 1 after commit, 0 when there is nothing to change
    /// or a SqlException rolled back the work; other exceptions are rethrown after rollback.
    /// </summary>
    [SqlProcedure]
    public static void UpdateTableDefinition(
        SqlString tableName,
        SqlString colToDelete,
        SqlString colToAdd,
        SqlString prodId,
        SqlString newVersion,
        out SqlInt32 isSuccess)
    {
        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            string deleteColQry = null;
            string addColQry = null;
            // An empty colToDelete skips the drop; colToAdd must be a full column definition such
            // as "NewCol int NULL".
            if (colToDelete.ToString() != String.Empty)
            {
                deleteColQry = string.Format("ALTER TABLE {0} DROP COLUMN {1}", tableName.ToString(),
                                             colToDelete);
            }
            if (colToAdd.ToString() != string.Empty)
            {
                addColQry = string.Format("ALTER TABLE {0} ADD {1}", tableName.ToString(), colToAdd.ToString());
            }
            // When both strings are empty the version is not updated either, and the connection is
            // never opened.
            if (deleteColQry == null && addColQry == null)
            {
                // Do nothing
                isSuccess = new SqlInt32(0);
                conn.Close();
                return;
            }

            conn.Open();

            SqlTransaction transaction = null;
            try
            {
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                if (deleteColQry != null)
                {
                    SqlCommand delCmd = CreateCommand();

                    delCmd.Connection = conn;
                    delCmd.Transaction = transaction;
                    delCmd.CommandText = deleteColQry;
                    delCmd.ExecuteNonQuery();
                }

                if (addColQry != null)
                {
                    SqlCommand addCmd = CreateCommand();
                    addCmd.Connection = conn;
                    addCmd.Transaction = transaction;
                    addCmd.CommandText = addColQry;
                    addCmd.ExecuteNonQuery();
                }

                // The version update shares the connection and transaction, so it is undone
                // together with the column changes if anything fails.
                SqlCommand updCmd = CreateCommand("UpdateProductVersionNumber", conn);
                updCmd.Transaction = transaction;
                updCmd.Parameters.AddWithValue("@newVersion", newVersion);
                updCmd.Parameters.AddWithValue("@prodId", prodId);
                updCmd.CommandType = CommandType.StoredProcedure;
                updCmd.ExecuteNonQuery();

                transaction.Commit();
                isSuccess = new SqlInt32(1);
            }
            catch (SqlException ex)
            {
                // The SqlException is swallowed; the caller learns of the failure only through
                // isSuccess being 0.
                transaction.Rollback();
                isSuccess = new SqlInt32(0);
            }
            catch (Exception e)
            {
                transaction.Rollback();
                isSuccess = new SqlInt32(0);
                throw e;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Makes one column nullable as nvarchar(38) when its schema reports it as NOT NULL; a column
    /// that already allows NULL is left unchanged.
    /// </summary>
    [SqlProcedure]
    public static void UpgradeTableSchemaDefiniton(SqlString tblName, SqlString colName)
    {

        // TOP(1) keeps the read cheap, since the reader is opened only for its schema, which has
        // one row for the single selected column.
        string sql = string.Format("SELECT TOP(1) {0} FROM {1};", colName.ToString(), tblName.ToString());
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {

            SqlDataReader dr = null;

            try
            {
                SqlCommand cmd = CreateCommand(sql.ToString(), conn);
                conn.Open();
                dr = cmd.ExecuteReader();
                DataTable schemaTable = dr.GetSchemaTable();

                foreach (DataRow dataRow in schemaTable.Rows)
                {
                    foreach (DataColumn dataColumn in schemaTable.Columns)
                    {
                        string columnName = dataColumn.ColumnName;

                        if (columnName == "AllowDBNull")
                        {
                            string val = dataRow[dataColumn].ToString();
                            // The AllowDBNull value converts to "False" or "True"; only "False"
                            // triggers the change.
                            if (val == "False")
                            {
                                dr.Close();

                                // The reader was closed just above because the connection cannot
                                // run the ALTER while it is still open.
                                string upgradeColumnQry = string.Format("ALTER TABLE {0} ALTER COLUMN {1} nvarchar (38) NULL;", tblName, colName);
                                cmd = CreateCommand(upgradeColumnQry, conn);
                                cmd.ExecuteNonQuery();
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                conn.Close();
            }

        }
    }

    /// <summary>
    /// Writes a batch of product rows: for each index it runs the update statement and, when that
    /// touches no rows, the insert at the same index, all in one transaction. It sends the total
    /// row count as a one-row result, then records the inserted columns as changed. Returns 0, or a
    /// listed SqlException error number after sending a count of 0.
    /// </summary>
    [SqlProcedure]
    public static int WriteProductData(SqlInt16 coreProduct, SqlString productNames, SqlChars sqlInsert,
                                       SqlChars sqlUpdate, SqlString serverId)
    {
        int result = 0;
        int core = coreProduct.Value;
        var transaction = default(SqlTransaction);

        string[] queryInsert,
                 queryUpdate;
        int iWriteCounts = 0;

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            try
            {
                // Statements, and product names, are separated by "$;$"; the insert and update
                // lists must line up by index.
                const string splitter = "$;$";
                var insert = new string(sqlInsert.Value, 0, sqlInsert.Value.Length);
                var update = new string(sqlUpdate.Value, 0, sqlUpdate.Value.Length);

                queryInsert = insert.Split(new[] { splitter }, StringSplitOptions.RemoveEmptyEntries);
                queryUpdate = update.Split(new[] { splitter }, StringSplitOptions.RemoveEmptyEntries);
                var products = productNames.ToString().Split(new[] { splitter }, StringSplitOptions.RemoveEmptyEntries);
                var sb = new StringBuilder(1024);

                // Takes the text between the first '(' and the first ')' of each insert: "INSERT
                // INTO T (MachineId, A, B) VALUES (…)" appends "MachineId, A, B,".
                foreach (string s in queryInsert)
                {
                    int ibegin = s.IndexOf('(') + 1,
                        iend = s.IndexOf(')');
                    sb.Append(s.Substring(ibegin, iend - ibegin));
                    sb.Append(",");
                }

                string STR_Temp = sb.ToString();
                // Splitting on "MachineId", "," and " " with empty entries removed turns
                // "MachineId, A, B," into ["A","B"].
                string[] columnNames = STR_Temp.Split(new[] { "MachineId", ",", " " }, StringSplitOptions.RemoveEmptyEntries);

                conn.Open();
                transaction = conn.BeginTransaction();

                SqlCommand cmdActWriteProductData = CreateCommand();
                cmdActWriteProductData.Connection = conn;
                cmdActWriteProductData.Transaction = transaction;

                // The core product's statements run first; coreProduct must be a valid index into
                // both statement lists.
                cmdActWriteProductData.CommandText = queryUpdate[core];
                int iCount = cmdActWriteProductData.ExecuteNonQuery();

                // Zero rows updated means no row exists yet, so the matching insert runs instead.
                if (iCount == 0)
                {
                    cmdActWriteProductData = CreateCommand();
                    cmdActWriteProductData.Connection = conn;
                    cmdActWriteProductData.Transaction = transaction;
                    cmdActWriteProductData.CommandText = queryInsert[core];
                    iCount = cmdActWriteProductData.ExecuteNonQuery();
                }

                iWriteCounts += iCount;

                // Loops over the insert list's length, so the update list needs at least as many
                // entries; the core index is skipped because it has already been written.
                for (int i = 0; i < queryInsert.Length; i++)
                {
                    if (i != core)
                    {
                        cmdActWriteProductData = CreateCommand();
                        cmdActWriteProductData.Connection = conn;
                        cmdActWriteProductData.Transaction = transaction;
                        cmdActWriteProductData.CommandText = queryUpdate[i];
                        iCount = cmdActWriteProductData.ExecuteNonQuery();

                        if (iCount == 0)
                        {
                            cmdActWriteProductData = CreateCommand();
                            cmdActWriteProductData.Connection = conn;
                            cmdActWriteProductData.Transaction = transaction;
                            cmdActWriteProductData.CommandText = queryInsert[i];
                            iCount = cmdActWriteProductData.ExecuteNonQuery();
                        }

                        iWriteCounts += iCount;
                    }
                }

                transaction.Commit();
                // Cleared after commit so the catch blocks do not roll back work that is already
                // committed.
                transaction = null;
                SqlMetaData[] columnStructure = new SqlMetaData[1];
                columnStructure[0] = new SqlMetaData("count", SqlDbType.Int);
                SqlDataRecord record = new SqlDataRecord(columnStructure);
                record.SetInt32(0, iWriteCounts);
                // The count is sent before the tracking upsert, so the caller receives it even if
                // that later step fails.
                SqlContext.Pipe.Send(record);
                SqlCommand lksCmd = CreateCommand("UpsertLKSWatchStatusItems", conn);
                lksCmd.CommandType = CommandType.StoredProcedure;
                lksCmd.Parameters.AddWithValue("@items", string.Join(",", columnNames));
                lksCmd.Parameters.AddWithValue("@statusChangeTime", DateTime.Now);
                lksCmd.Parameters.AddWithValue("@serverId", serverId);
                lksCmd.ExecuteNonQuery();
            }
            catch (SqlException sqlEx)
            {
                if (transaction != null)
                    transaction.Rollback();
                // The count row of 0 is sent whenever the exception has an error collection,
                // whether or not a listed number is found.
                if (sqlEx != null && sqlEx.Errors != null)
                {
                    for (int i = 0; i < sqlEx.Errors.Count; i++)
                    {
                        int sqlError = sqlEx.Errors[i].Number;
                        if (sqlError == 1205 ||
                            sqlError == 207 ||
                            sqlError == 4615 ||
                            sqlError == 210 ||
                            sqlError == 241 ||
                            sqlError == 245 ||
                            sqlError == 295 ||
                            sqlError == 6318 ||
                            sqlError == 8169 ||
                            sqlError == 11007)
                        {
                            result = sqlError;
                            break;
                        }
                    }
                    SqlMetaData[] columnStructure = new SqlMetaData[1];
                    columnStructure[0] = new SqlMetaData("count", SqlDbType.Int);
                    SqlDataRecord record = new SqlDataRecord(columnStructure);
                    record.SetInt32(0, 0);
                    SqlContext.Pipe.Send(record);
                }

                if (result == 0)
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                if (transaction != null)
                    transaction.Rollback();
                throw;
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Deletes only the tbl_Owners row; the tbl_Products row that RegisterProduct added is left in
    /// place.
    /// </summary>
    [SqlProcedure]
    public static void UnRegisterProduct(SqlString productId)
    {
        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            string query = "DELETE FROM tbl_Owners WHERE ProductId=@productId";
            SqlCommand cmd = CreateCommand(query, conn);
            cmd.Parameters.AddWithValue("@productId", productId);
            conn.Open();
            cmd.ExecuteNonQuery();
            conn.Close();
        }
    }

    /// <summary>
    /// Marks each comma-separated item as changed for the server at coreAgentLogTime, updating its
    /// tracking row when one exists and inserting it otherwise, all in one batch.
    /// </summary>
    [SqlProcedure]
    public static void UpsertLKSWatchEventItems(SqlChars items, SqlDateTime coreAgentLogTime, SqlString serverId)
    {
        string strItems = new string(items.Value, 0, items.Value.Length);
        // Empty segments are kept, so "A,,B" upserts an empty-string item as well as A and B.
        string[] itemList = strItems.Split(new char[] { ',' });
        string upsertQuery = string.Empty;
        string insertQuery = string.Empty;
        string updateQuery = string.Empty;

        for (int n = 0; n < itemList.Length; n++)
        {
            insertQuery = string.Format("INSERT INTO tbl_LKSWatchEventItems (LogEventsChangeTime, StatusItemId, ServerId) VALUES (@coreAgentLogTime, @item{0}, @serverId);", n);
            updateQuery = string.Format("UPDATE tbl_LKSWatchEventItems SET LogEventsChangeTime=@coreAgentLogTime WHERE StatusItemId=@item{0} AND ServerId=@serverId;", n);
            // Each item gets its own IF EXISTS block and parameter @itemN: "A,B" builds two blocks
            // bound to @item0='A' and @item1='B'. A repeated item is updated by its second block
            // after the first one inserted it.
            upsertQuery = upsertQuery +
                          string.Format("IF EXISTS (SELECT 1 FROM tbl_LKSWatchEventItems WHERE StatusItemId=@item{0} AND ServerId=@serverId) BEGIN ", n) +
                          updateQuery + " END ELSE BEGIN " + insertQuery + "END;";
        }

        string query = "SET NOCOUNT ON;" + upsertQuery;

        SqlConnection conn = null;
        SqlCommand cmd = null;
        try
        {
            conn = new SqlConnection("context connection=true");
            cmd = CreateCommand();
            cmd.Connection = conn;
            cmd.CommandText = query;
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@coreAgentLogTime", coreAgentLogTime);
            cmd.Parameters.AddWithValue("@serverId", serverId);
            // Parameter names follow the same index n used when the blocks were built.
            for (int n = 0; n < itemList.Length; n++)
            {
                cmd.Parameters.AddWithValue("@item" + n, itemList[n]);
            }
            conn.Open();
            cmd.ExecuteNonQuery();
        }
        finally
        {
            if (cmd != null)
            {
                cmd.Dispose();
            }
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
        }
    }

    /// <summary>
    /// Same upsert as UpsertLKSWatchEventItems, for status items and using statusChangeTime, except
    /// for one specific item name handled below.
    /// </summary>
    [SqlProcedure]
    public static void UpsertLKSWatchStatusItems(SqlChars items, SqlDateTime statusChangeTime, SqlString serverId)
    {
        string strItems = new string(items.Value, 0, items.Value.Length);
        string[] itemList = strItems.Split(new char[] { ',' });
        string upsertQuery = string.Empty;
        string insertQuery = string.Empty;
        string updateQuery = string.Empty;

        for (int n = 0; n < itemList.Length; n++)
        {
            insertQuery = string.Format("INSERT INTO tbl_LKSWatchStatusItems (StatusChangeTime, StatusItemId, ServerId) VALUES (@statusChangeTime, @item{0}, @serverId);", n);
            // For this item the existence check still looks at this server's row, but the update
            // targets rows of other servers.
            if (itemList[n] == "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_ServerId")
            {
                // If this server has a row for the item, the other servers' rows get the new time
                // and its own row is left as it was; if it has none, a row is inserted for this
                // server.
                updateQuery = string.Format("UPDATE tbl_LKSWatchStatusItems SET StatusChangeTime=@statusChangeTime WHERE StatusItemId=@item{0} AND ServerId<>@serverId;", n);
            }
            else
            {
                updateQuery = string.Format("UPDATE tbl_LKSWatchStatusItems SET StatusChangeTime=@statusChangeTime WHERE StatusItemId=@item{0} AND ServerId=@serverId;", n);
            }
            upsertQuery = upsertQuery +
                          string.Format("IF EXISTS (SELECT 1 FROM tbl_LKSWatchStatusItems WHERE StatusItemId=@item{0} AND ServerId=@serverId) BEGIN ", n) +
                          updateQuery + " END ELSE BEGIN " + insertQuery + "END;";
        }

        string query = "SET NOCOUNT ON;" + upsertQuery;

        SqlConnection conn = null;
        SqlCommand cmd = null;
        try
        {
            conn = new SqlConnection("context connection=true");
            cmd = CreateCommand();
            cmd.Connection = conn;
            cmd.CommandText = query;
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@statusChangeTime", statusChangeTime);
            cmd.Parameters.AddWithValue("@serverId", serverId);
            for (int n = 0; n < itemList.Length; n++)
            {
                cmd.Parameters.AddWithValue("@item" + n, itemList[n]);
            }
            conn.Open();
            cmd.ExecuteNonQuery();
        }
        finally
        {
            if (cmd != null)
            {
                cmd.Dispose();
            }
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
        }
    }
}
