/*
 * Manages event filters and the queue of events that matched them. FilterIncomingEvent inserts one
 * tbl_MatchedEvents row per filter whose clauses fit an incoming event.
 * PopRecentEventFilterMatches snapshots those rows, deletes exactly them and returns their event
 * details, so a match is handed out once. The remaining procedures clear filters or matches,
 * deleting workstation rows before clauses and clauses before filters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

public partial class StoredProcedures
{
	/// <summary>
	/// Empties the three filter tables in one transaction; a failure rolls all three back before
	/// the exception is rethrown.
	/// </summary>
	[SqlProcedure]
	public static void ClearFilterTables()
	{
		string clearQuery = "DELETE FROM tbl_FilterClauseWorkstations; DELETE FROM tbl_FilterClauses; DELETE FROM tbl_Filters;";

		SqlTransaction transaction = null;
		SqlConnection conn = null;

		using (conn = new SqlConnection("context connection=true"))
		{
			try
			{
				SqlCommand cmd = CreateCommand(clearQuery, conn);
				conn.Open();
				transaction = conn.BeginTransaction();
				cmd.Transaction = transaction;
				cmd.ExecuteNonQuery();
				transaction.Commit();
				conn.Close();
				conn = null;
			}
			catch (Exception)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
				throw;
			}
			finally
			{
				if (conn != null && conn.State == ConnectionState.Open)
				{
					conn.Close();
					conn = null;
				}
			}
		}
	}

	[SqlProcedure]
	public static void RemoveFilter(SqlInt32 FilterId)
	{
		// The batch first switches the database context with USE. It then deletes the filter's
		// workstation rows, which it finds through tbl_FilterClauses, before deleting the clauses
		// themselves. In the other order the EXISTS subquery would match nothing and leave those
		// rows behind.
		string removeQuery = @"USE ObvilixCore;
                    
                     DELETE FROM tbl_FilterClauseWorkstations
                     WHERE EXISTS
                     (SELECT FilterClauseId FROM tbl_FilterClauses 
                      WHERE tbl_FilterClauses.FilterId = @FilterId AND 
                            tbl_FilterClauses.FilterClauseId=tbl_FilterClauseWorkstations.FilterClauseId);

                     DELETE FROM tbl_FilterClauses WHERE FilterId = @FilterId;

                     DELETE FROM tbl_Filters WHERE FilterId = @FilterId";

		SqlConnection conn = null;
		SqlTransaction transaction = null;

		using (conn = new SqlConnection("context connection=true"))
		{
			try
			{
				SqlCommand cmd = CreateCommand(removeQuery, conn);
				cmd.Parameters.AddWithValue("@FilterId", FilterId);

				conn.Open();
				transaction = conn.BeginTransaction();
				cmd.Transaction = transaction;
				cmd.ExecuteNonQuery();
				transaction.Commit();
				conn.Close();
				conn = null;
			}
			catch (Exception)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
				throw;
			}
			finally
			{
				if (conn != null && conn.State == ConnectionState.Open)
				{
					conn.Close();
					conn = null;
				}
			}
		}
	}

	/// <summary>
	/// TRUNCATE empties the whole of tbl_MatchedEvents in one statement, while DeleteMatches
	/// removes only one filter's rows with a DELETE.
	/// </summary>
	[SqlProcedure]
	public static void DeleteAllMatches()
	{
		SqlConnection conn = null;
		using (conn = new SqlConnection("context connection=true"))
		{
			try
			{
				SqlCommand cmd = new SqlCommand("TRUNCATE TABLE tbl_MatchedEvents;", conn);
				cmd.CommandType = CommandType.Text;
				conn.Open();
				cmd.ExecuteNonQuery();
				conn.Close();
				conn = null;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (conn != null && conn.State == ConnectionState.Open)
				{
					conn.Close();
					conn = null;
				}
			}
		}
	}

	[SqlProcedure]
	public static void DeleteMatches(SqlInt32 filterId)
	{
		SqlConnection conn = null;
		using (conn = new SqlConnection("context connection=true"))
		{
			try
			{
				SqlCommand cmd = CreateCommand("DELETE FROM tbl_MatchedEvents WHERE FilterId=@filterId;", conn);
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.AddWithValue("@filterId", filterId);
				conn.Open();
				cmd.ExecuteNonQuery();
				conn.Close();
				conn = null;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (conn != null && conn.State == ConnectionState.Open)
				{
					conn.Close();
					conn = null;
				}
			}
		}
	}

	/// <summary>
	/// Records which filters an incoming event satisfies, stamping each match with
	/// CURRENT_TIMESTAMP. An event with no fitting clause inserts nothing.
	/// </summary>
	[SqlProcedure]
	public static void FilterIncomingEvent(SqlGuid machineGuid, SqlInt32 actionEventId, SqlInt64 logEventId, SqlInt32 productNumberId)
	{
		// A clause fits when its action id equals the event's or the fixed literal in the query.
		// Its workstation row must name the event's machine or the fixed GUID in the query, and
		// its product must equal the event's. DISTINCT keeps one row per filter even when several
		// of its clauses fit.
		string query = @"INSERT tbl_MatchedEvents (FilterId, LogEventId, MatchedDateTime) 
					     SELECT DISTINCT FilterId, @LogEventId, CURRENT_TIMESTAMP FROM tbl_FilterClauses clause JOIN tbl_FilterClauseWorkstations wks 
					     ON wks.FilterClauseId=clause.FilterClauseId 
					     WHERE (clause.ActionEventId = @ActionEventId OR clause.ActionEventId = -1 ) AND clause.ProductNumberId = @ProductNumberId AND 
					     (wks.MachineId = @MachineGuid OR wks.MachineId = '00000000-0000-0000-0000-000000000000' );";

		SqlConnection conn = null;

		using (conn = new SqlConnection("context connection=true"))
		{
			try
			{
				SqlCommand cmd = CreateCommand(query, conn);
				cmd.Parameters.AddWithValue("@LogEventId", logEventId);
				cmd.Parameters.AddWithValue("@MachineGuid", machineGuid);
				cmd.Parameters.AddWithValue("@ActionEventId", actionEventId);
				cmd.Parameters.AddWithValue("@ProductNumberId", productNumberId);
				conn.Open();
				cmd.ExecuteNonQuery();
				conn.Close();
				conn = null;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (conn != null && conn.State == ConnectionState.Open)
				{
					conn.Close();
					conn = null;
				}
			}
		}
	}

	/// <summary>
	/// Takes the pending matches whose filter still exists into a table variable and deletes
	/// exactly those rows, so matches inserted after the snapshot wait for the next call. It then
	/// returns each snapshot row with its event data. The inner join to tbl_LogEvents drops matches
	/// whose event is gone, though they are still deleted. The left joins keep events that have no
	/// extra data or product row, with nulls in those columns.
	/// </summary>
	[SqlProcedure]
	public static void PopRecentEventFilterMatches()
	{
		string query = "DECLARE @MatchedProductFilters TABLE (FilterId int NOT NULL, LogEventId bigint NOT NULL  ) " +
		               "INSERT INTO @MatchedProductFilters SELECT matches.FilterId, matches.LogEventId FROM tbl_MatchedEvents matches " +
		               "JOIN tbl_Filters filters ON filters.FilterId=matches.FilterId ORDER BY matches.LogEventId ASC; " +
		               "DELETE tbl_MatchedEvents WHERE EXISTS (SELECT 1 FROM @MatchedProductFilters snap WHERE snap.FilterId=tbl_MatchedEvents.FilterId AND snap.LogEventId=tbl_MatchedEvents.LogEventId); " +
		               "SELECT matches.FilterId, matches.LogEventId, tbl_LogEvents.MachineId, tbl_LogEvents.ActionEventId, tbl_Products.ProductGuid, tbl_LogEvents.LogTime WksLogTime, tbl_LogEvents.ServerLogTime, tbl_LogExtraData.XMLData " +
		               "FROM @MatchedProductFilters matches JOIN tbl_LogEvents ON " +
		               "tbl_LogEvents.LogEventId=matches.LogEventId LEFT OUTER JOIN tbl_LogExtraData ON tbl_LogExtraData.LogEventId=tbl_LogEvents.LogEventId " +
					   "LEFT OUTER JOIN tbl_Products ON tbl_LogEvents.ProductNumberId = tbl_Products.ProductId " +
		               "ORDER BY tbl_LogEvents.ServerLogTime;";
		SqlConnection conn = null;

		using (conn = new SqlConnection("context connection=true"))
		{
			try
			{
				SqlCommand cmd = CreateCommand(query, conn);
				conn.Open();
				SqlContext.Pipe.ExecuteAndSend(cmd);
			}
			catch (Exception)
			{

				throw;
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
					conn = null;
				}
			}
		}
	}
}
