/*
 * Maintains tasks, action metadata per product, and the log and latest result of each task action
 * on a workstation. The upserts are single T-SQL IF EXISTS ... UPDATE ... ELSE INSERT batches.
 * Their UPDATE branch sets each column with CASE WHEN @p IS NULL THEN column ELSE @p END, so
 * passing NULL keeps the stored value. Each procedure runs in a transaction that is rolled back
 * and rethrown on error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

public partial class StoredProcedures
{
	/// <summary>
	/// Keyed by TaskGuid. An existing task has the non-null arguments written over its columns, and
	/// its TaskId is selected back. Otherwise a row is inserted with all arguments, nulls included,
	/// and the new identity is returned. Example: an update with only name non-null changes Name
	/// and leaves the other columns as stored.
	/// </summary>
	[SqlProcedure]
	public static void AddOrUpdateTask(SqlGuid taskGuid, SqlInt32 taskActionInfoId, SqlDateTime createdTime, SqlString name,
		SqlBoolean isScheduled, SqlString owner, SqlInt32 displayOptions, SqlString groupName, SqlXml actionData,
		SqlInt32 behaviourRetryTime, SqlInt32 behaviourTimeLimit, SqlInt32 behaviourParallelWorkstations,
		SqlInt32 behaviourAttributes, SqlInt32 processingAttributes, SqlInt32 tense)
	{
		SqlTransaction transaction = null;
		SqlConnection conn = null;
		SqlCommand cmd = null;
		try
		{
			StringBuilder query = new StringBuilder();
			query.AppendLine("IF EXISTS (SELECT [TaskId] FROM [tbl_Tasks] WHERE TaskGuid = @taskGuid)");
			query.AppendLine("BEGIN");
			query.AppendLine("UPDATE [tbl_Tasks] SET");
			query.AppendLine("[TaskActionInfoId] = (CASE WHEN @taskActionInfoId IS NULL THEN TaskActionInfoId ELSE @taskActionInfoId END),");
			query.AppendLine("[CreatedTime] = (CASE WHEN @createdTime IS NULL THEN CreatedTime ELSE @createdTime END),");
			query.AppendLine("[Name] = (CASE WHEN @name IS NULL THEN Name ELSE @name END),");
			query.AppendLine("[IsScheduled] = (CASE WHEN @isScheduled IS NULL THEN IsScheduled ELSE @isScheduled END),");
			query.AppendLine("[Owner] = (CASE WHEN @owner IS NULL THEN [Owner] ELSE @owner END),");
			query.AppendLine("[DisplayOptions] = (CASE WHEN @displayOptions IS NULL THEN DisplayOptions ELSE @displayOptions END),");
			query.AppendLine("[GroupName] = (CASE WHEN @groupName IS NULL THEN GroupName ELSE @groupName END),");
			query.AppendLine("[ActionData] = (CASE WHEN @actionData IS NULL THEN ActionData ELSE @actionData END),");
			query.AppendLine("[BehaviourRetryTime] = (CASE WHEN @behaviourRetryTime IS NULL THEN BehaviourRetryTime ELSE @behaviourRetryTime END),");
			query.AppendLine("[BehaviourTimeLimit] = (CASE WHEN @behaviourTimeLimit IS NULL THEN BehaviourTimeLimit ELSE @behaviourTimeLimit END),");
			query.AppendLine("[BehaviourParallelWorkstations] = (CASE WHEN @behaviourParallelWorkstations IS NULL THEN BehaviourParallelWorkstations ELSE @behaviourParallelWorkstations END),");
			query.AppendLine("[BehaviourAttributes] = (CASE WHEN @behaviourAttributes IS NULL THEN BehaviourAttributes ELSE @behaviourAttributes END),");
			query.AppendLine("[ProcessingAttributes] = (CASE WHEN @processingAttributes IS NULL THEN ProcessingAttributes ELSE @processingAttributes END),");
			query.AppendLine("[Tense] = (CASE WHEN @tense IS NULL THEN Tense ELSE @tense END)");
			query.AppendLine("WHERE TaskGuid = @taskGuid");
			query.AppendLine("SELECT [TaskId] FROM [tbl_Tasks] WHERE [TaskGuid] = @taskGuid");
			query.AppendLine("END");
			query.AppendLine("ELSE");
			query.AppendLine("BEGIN");
			query.AppendLine("INSERT INTO [tbl_Tasks] ([TaskGuid], [TaskActionInfoId], [CreatedTime], [Name],");
			query.AppendLine("[IsScheduled], [Owner], [DisplayOptions], [GroupName], [ActionData],");
			query.AppendLine("[BehaviourRetryTime], [BehaviourTimeLimit], [BehaviourParallelWorkstations],");
			query.AppendLine("[BehaviourAttributes], [ProcessingAttributes], [Tense])");
			query.AppendLine("VALUES(@taskGuid, @taskActionInfoId, @createdTime, @name, @isScheduled, @owner,");
			query.AppendLine("@displayOptions, @groupName, @actionData, @behaviourRetryTime, @behaviourTimeLimit,");
			query.AppendLine("@behaviourParallelWorkstations, @behaviourAttributes, @processingAttributes, @tense)");
			// SCOPE_IDENTITY() returns a numeric value, while the update branch returns the int
			// TaskId column, so the caller receives a different column type depending on the
			// branch taken.
			query.AppendLine("SELECT SCOPE_IDENTITY()");
			query.AppendLine("END");

			using (conn = new SqlConnection("context connection = true"))
			{
				using (cmd = new SqlCommand(query.ToString(), conn))
				{
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.AddWithValue("@taskGuid", taskGuid);
					cmd.Parameters.AddWithValue("@taskActionInfoId", taskActionInfoId);
					cmd.Parameters.AddWithValue("@createdTime", createdTime);
					cmd.Parameters.AddWithValue("@name", name);
					cmd.Parameters.AddWithValue("@isScheduled", isScheduled);
					cmd.Parameters.AddWithValue("@owner", owner);
					cmd.Parameters.AddWithValue("@displayOptions", displayOptions);
					cmd.Parameters.AddWithValue("@groupName", groupName);
					cmd.Parameters.AddWithValue("@actionData", actionData);
					cmd.Parameters.AddWithValue("@behaviourRetryTime", behaviourRetryTime);
					cmd.Parameters.AddWithValue("@behaviourTimeLimit", behaviourTimeLimit);
					cmd.Parameters.AddWithValue("@behaviourParallelWorkstations", behaviourParallelWorkstations);
					cmd.Parameters.AddWithValue("@behaviourAttributes", behaviourAttributes);
					cmd.Parameters.AddWithValue("@processingAttributes", processingAttributes);
					cmd.Parameters.AddWithValue("@tense", tense);
					conn.Open();
					// The transaction is set on the command before ExecuteAndSend, because
					// SqlClient will not run a command on a connection with a pending local
					// transaction unless the command carries it.
					transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
					cmd.Transaction = transaction;
					SqlContext.Pipe.ExecuteAndSend(cmd);
					transaction.Commit();
				}
			}
		}
		catch (Exception ex)
		{
			if (transaction != null)
			{
				transaction.Rollback();
			}
			throw ex;
		}
		finally
		{
			if (conn != null && conn.State != ConnectionState.Closed)
			{
				conn.Close();
				conn.Dispose();
			}
			if (cmd != null)
			{
				cmd.Dispose();
			}
		}
	}

	/// <summary>
	/// Keyed by the triple ActionId, ProductId and ServerId. In the UPDATE branch those three
	/// columns are set to the values they were matched on, so only the other six can change.
	/// </summary>
	[SqlProcedure]
	public static void AddOrUpdateTaskActionInfo(SqlString actionId, SqlInt32 productId, SqlGuid serverId, SqlInt32 retryTime,
		SqlInt32 timeLimit, SqlInt32 recommendedParallelWorkstations, SqlInt32 attributes,
		SqlInt32 editableAttributes, SqlInt32 visibleAttributes)
	{
		SqlTransaction transaction = null;
		SqlConnection conn = null;
		SqlCommand cmd = null;
		try
		{
			StringBuilder query = new StringBuilder();
			query.AppendLine("IF EXISTS (SELECT [TaskActionInfoId] FROM [tbl_TaskActionInfo]");
			// Under the default ANSI_NULLS setting, = never matches NULL, so a NULL in any key
			// argument finds no row and the call takes the INSERT branch.
			query.AppendLine("WHERE ([ActionId] = @actionId AND [ProductId] = @productId AND [ServerId] = @serverId)) ");
			query.AppendLine("BEGIN");
			query.AppendLine("UPDATE [tbl_TaskActionInfo] SET");
			query.AppendLine("[ActionId] = (CASE WHEN @actionId IS NULL THEN ActionId ELSE @actionId END),");
			query.AppendLine("[ProductId] = (CASE WHEN @productId IS NULL THEN ProductId ELSE @productId END),");
			query.AppendLine("[ServerId] = (CASE WHEN @serverId IS NULL THEN ServerId ELSE @serverId END),");
			query.AppendLine("[RetryTime] = (CASE WHEN @retryTime IS NULL THEN RetryTime ELSE @retryTime END),");
			query.AppendLine("[TimeLimit] = (CASE WHEN @timeLimit IS NULL THEN TimeLimit ELSE @timeLimit END),");
			query.AppendLine("[RecommendedParallelWorkstations] = (CASE WHEN @recommendedParallelWorkstations IS NULL THEN RecommendedParallelWorkstations ELSE @recommendedParallelWorkstations END),");
			query.AppendLine("[Attributes] = (CASE WHEN @attributes IS NULL THEN Attributes ELSE @attributes END),");
			query.AppendLine("[EditableAttributes] = (CASE WHEN @editableAttributes IS NULL THEN EditableAttributes ELSE @editableAttributes END),");
			query.AppendLine("[VisibleAttributes] = (CASE WHEN @visibleAttributes IS NULL THEN VisibleAttributes ELSE @visibleAttributes END)");
			query.AppendLine("WHERE ([ActionId] = @actionId AND [ProductId] = @productId AND [ServerId] = @serverId)");
			query.AppendLine("SELECT [TaskActionInfoId] FROM [tbl_TaskActionInfo] WHERE ([ActionId] = @actionId AND [ProductId] = @productId AND [ServerId] = @serverId)");
			query.AppendLine("END");
			query.AppendLine("ELSE");
			query.AppendLine("BEGIN");
			query.AppendLine("INSERT INTO [tbl_TaskActionInfo]");
			query.AppendLine("([ActionId], [ProductId], [ServerId], [RetryTime], [TimeLimit],");
			query.AppendLine("[RecommendedParallelWorkstations], [Attributes], [EditableAttributes], [VisibleAttributes])");
			query.AppendLine("VALUES (@actionId, @productId, @serverId, @retryTime, @timeLimit, ");
			query.AppendLine("@recommendedParallelWorkstations, @attributes, @editableAttributes, @visibleAttributes)");
			query.AppendLine("SELECT SCOPE_IDENTITY()");
			query.AppendLine("END");

			using (conn = new SqlConnection("context connection = true"))
			{
				using (cmd = new SqlCommand(query.ToString(), conn))
				{
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.AddWithValue("@actionId", actionId);
					cmd.Parameters.AddWithValue("@productId", productId);
					cmd.Parameters.AddWithValue("@serverId", serverId);
					cmd.Parameters.AddWithValue("@retryTime", retryTime);
					cmd.Parameters.AddWithValue("@timeLimit", timeLimit);
					cmd.Parameters.AddWithValue("@recommendedParallelWorkstations", recommendedParallelWorkstations);
					cmd.Parameters.AddWithValue("@attributes", attributes);
					cmd.Parameters.AddWithValue("@editableAttributes", editableAttributes);
					cmd.Parameters.AddWithValue("@visibleAttributes", visibleAttributes);
					conn.Open();
					transaction = conn.BeginTransaction();
					cmd.Transaction = transaction;
					SqlContext.Pipe.ExecuteAndSend(cmd);
					transaction.Commit();
				}
			}
		}
		catch (Exception ex)
		{
			if (transaction != null)
			{
				transaction.Rollback();
			}
			throw ex;
		}
		finally
		{
			if (conn != null && conn.State != ConnectionState.Closed)
			{
				conn.Close();
				conn.Dispose();
			}
			if (cmd != null)
			{
				cmd.Dispose();
			}
		}
	}

	/// <summary>
	/// Deletes the task with the given GUID. An unknown GUID deletes nothing and is not an error,
	/// and ExecuteNonQuery sends nothing back to the caller.
	/// </summary>
	[SqlProcedure]
	public static void DeleteTask(SqlGuid taskGuid)
	{
		SqlTransaction transaction = null;
		SqlConnection conn = null;
		SqlCommand cmd = null;
		try
		{
			string query = "DELETE FROM [tbl_tasks] WHERE TaskGuid = @taskGuid";
			using (conn = new SqlConnection("context connection = true"))
			{
				using (cmd = new SqlCommand(query, conn))
				{
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.AddWithValue("@taskGuid", taskGuid);
					conn.Open();
					transaction = conn.BeginTransaction();
					cmd.Transaction = transaction;
					cmd.ExecuteNonQuery();
					transaction.Commit();
				}
			}
		}
		catch (Exception ex)
		{
			if (transaction != null)
			{
				transaction.Rollback();
			}
			throw ex;
		}
		finally
		{
			if (conn != null && conn.State != ConnectionState.Closed)
			{
				conn.Close();
				conn.Dispose();
			}
			if (cmd != null)
			{
				cmd.Dispose();
			}
		}
	}

	/// <summary>
	/// Returns the ProductId for a GUID, inserting a tbl_Products row with only ProductGuid set
	/// when none exists. Later calls with the same GUID then return that same id through the SELECT
	/// branch.
	/// </summary>
	[SqlProcedure]
	public static void GetExistingOrNewProductId(SqlString productGuid)
	{
		SqlTransaction transaction = null;
		SqlConnection conn = null;
		SqlCommand cmd = null;
		try
		{
			StringBuilder query = new StringBuilder();
			query.AppendLine("IF EXISTS (SELECT [ProductId] FROM [tbl_Products]");
			query.AppendLine("WHERE [ProductGuid] = @productGuid)");
			query.AppendLine("BEGIN");
			query.AppendLine("SELECT [ProductId] FROM [tbl_Products] WHERE [ProductGuid] = @productGuid");
			query.AppendLine("END");
			query.AppendLine("ELSE");
			query.AppendLine("BEGIN");
			query.AppendLine("INSERT INTO [tbl_Products] ([ProductGuid]) VALUES (@productGuid)");
			query.AppendLine("SELECT SCOPE_IDENTITY()");
			query.AppendLine("END");

			using (conn = new SqlConnection("context connection = true"))
			{
				using (cmd = new SqlCommand(query.ToString(), conn))
				{
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.AddWithValue("@productGuid", productGuid);
					conn.Open();
					transaction = conn.BeginTransaction();
					cmd.Transaction = transaction;
					SqlContext.Pipe.ExecuteAndSend(cmd);
					transaction.Commit();
				}
			}
		}
		catch (Exception ex)
		{
			if (transaction != null)
			{
				transaction.Rollback();
			}
			throw ex;
		}
		finally
		{
			if (conn != null && conn.State != ConnectionState.Closed)
			{
				conn.Close();
				conn.Dispose();
			}
			if (cmd != null)
			{
				cmd.Dispose();
			}
		}
	}

	/// <summary>
	/// Appends a row to tbl_TaskActionLog on every call and keeps one row per (WorkstationId,
	/// TaskId) in tbl_TaskActionResult with the latest values. Both statements run as one batch in
	/// a read-committed transaction. Example: two calls for the same task and workstation leave two
	/// log rows and one result row carrying the second call's non-null values.
	/// </summary>
	[SqlProcedure]
	public static void LogTaskActionEntry(SqlInt32 taskId, SqlInt64 workstationId, SqlDateTime actionTime, SqlInt32 actionType,
		SqlInt32 resultCode, SqlDateTime startTime, SqlDateTime finishTime, SqlXml actionData)
	{
		SqlTransaction transaction = null;
		SqlConnection conn = null;
		SqlCommand cmd = null;
		try
		{
			StringBuilder queryForLog = new StringBuilder();
			queryForLog.AppendLine("INSERT INTO [tbl_TaskActionLog]([TaskId], [WorkstationId],");
			queryForLog.AppendLine("[ActionTime], [ActionType], [ResultCode], [ActionData]) VALUES (@taskId,");
			queryForLog.AppendLine("@workstationId, @actionTime, @actionType, @resultCode, @actionData)");

			StringBuilder queryForResult = new StringBuilder();
			queryForResult.AppendLine("IF EXISTS (SELECT [WorkstationId] FROM [tbl_TaskActionResult] WHERE");
			queryForResult.AppendLine("[WorkstationId] = @workstationId AND [TaskId] = @taskId)");
			queryForResult.AppendLine("BEGIN");
			queryForResult.AppendLine("UPDATE [tbl_TaskActionResult] SET");
			queryForResult.AppendLine("[TaskId] = (CASE WHEN @taskId IS NULL THEN TaskId ELSE @taskId END),");
			queryForResult.AppendLine("[WorkstationId] = (CASE WHEN @workstationId IS NULL THEN WorkstationId ELSE @workstationId END),");
			queryForResult.AppendLine("[StartTime] = (CASE WHEN @startTime IS NULL THEN StartTime ELSE @startTime END),");
			queryForResult.AppendLine("[FinishTime] = (CASE WHEN @finishTime IS NULL THEN FinishTime ELSE @finishTime END),");
			queryForResult.AppendLine("[ResultCode] = (CASE WHEN @resultCode IS NULL THEN ResultCode ELSE @resultCode END),");
			queryForResult.AppendLine("[ActionType] = (CASE WHEN @actionType IS NULL THEN ActionType ELSE @actionType END),");
			queryForResult.AppendLine("[ActionData] = (CASE WHEN @actionData IS NULL THEN ActionData ELSE @actionData END)");
			queryForResult.AppendLine("WHERE [WorkstationId] = @workstationId AND [TaskId] = @taskId");
			queryForResult.AppendLine("END");
			queryForResult.AppendLine("ELSE");
			queryForResult.AppendLine("BEGIN");
			queryForResult.AppendLine("INSERT INTO [tbl_TaskActionResult]([TaskId], [WorkstationId],");
			queryForResult.AppendLine("[StartTime], [FinishTime], [ActionType], [ResultCode], [ActionData])");
			queryForResult.AppendLine("VALUES (@taskId, @workstationId, @startTime, @finishTime, @actionType,");
			queryForResult.AppendLine("@resultCode, @actionData)");
			queryForResult.AppendLine("END");

			// actionTime feeds only the log insert, and startTime and finishTime only the result
			// upsert; taskId, workstationId, actionType, resultCode and actionData go to both
			// tables.
			string query = queryForLog.ToString() + queryForResult.ToString();
			
			
			using (conn = new SqlConnection("context connection = true"))
			{
				using (cmd = new SqlCommand(query, conn))
				{
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.AddWithValue("@taskId", taskId);
					cmd.Parameters.AddWithValue("@workstationId", workstationId);
					cmd.Parameters.AddWithValue("@ActionTime", actionTime);
					cmd.Parameters.AddWithValue("@ActionType", actionType);
					cmd.Parameters.AddWithValue("@ResultCode", resultCode);
					cmd.Parameters.AddWithValue("@ActionData", actionData);
					cmd.Parameters.AddWithValue("@StartTime", startTime);
					cmd.Parameters.AddWithValue("@FinishTime", finishTime);
					conn.Open();
					transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
					cmd.Transaction = transaction;
					// ExecuteNonQuery sends nothing back to the caller, unlike the upserts above
					// that return an id.
					cmd.ExecuteNonQuery();
					transaction.Commit();
				}
			}
		}
		catch (Exception ex)
		{
			if (transaction != null)
			{
				transaction.Rollback();
			}
			throw ex;
		}
		finally
		{
			if (conn != null && conn.State != ConnectionState.Closed)
			{
				conn.Close();
				conn.Dispose();
			}
			if (cmd != null)
			{
				cmd.Dispose();
			}
		}
	}
}
