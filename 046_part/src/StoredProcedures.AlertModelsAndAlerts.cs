/*
 * Stored procedures that read and maintain alert definitions ("models"), their actions and
 * destinations, their history rows, and logged alerts with their machines. The procedures build a
 * T-SQL batch and bind caller values as parameters where there are any. They open the in-process
 * context connection and send result sets to the caller through SqlContext.Pipe.ExecuteAndSend.
 * The write procedures wrap that call in a serializable transaction. Adding or updating a
 * definition also appends a row to tbl_AlertDefinitionsHistory, and the alert queries join
 * tbl_Alerts to that history table by AlertDefinitionId, not to tbl_AlertDefinitions.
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
	/// Sends back the ProductId rows whose ProductGuid equals the argument. An unknown GUID yields
	/// an empty result set, not an error, unlike GetExistingOrNewProductId, which inserts a row in
	/// that case.
	/// </summary>
	[SqlProcedure]
	public static void GetProductId(SqlString ProductGuid)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT ProductId FROM tbl_Products WHERE ProductGuid = @ProductGuid");

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Returns the action rows of one definition together with their destination text. Because the
	/// join is inner, actions stored without an ActionDestinationId are left out of the result, and
	/// AddAlertModel writes such rows for entries without a colon.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertModelBehaviour(SqlInt32 ProductId, SqlInt32 ProductAlertId)
	{
		StringBuilder STR_query = new StringBuilder();
		STR_query.Append("SELECT tbl_AlertDefinitionsActions.*, tbl_AlertDefinitionsActionsDestination.ActionDestinationDescription ");
		STR_query.Append("FROM tbl_AlertDefinitionsActions INNER JOIN tbl_AlertDefinitionsActionsDestination ON ");
		STR_query.Append("tbl_AlertDefinitionsActionsDestination.ActionDestinationId = tbl_AlertDefinitionsActions.ActionDestinationId ");
		STR_query.Append("where ProductId = @ProductId and ProductAlertId=@ProductAlertId ");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(STR_query.ToString(), conn);
			cmd.Parameters.AddWithValue("@ProductId", ProductId);
			cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}


	/// <summary>
	/// Sends back all definitions joined with their product rows. A definition whose ProductId has
	/// no product row does not appear, and SELECT * returns the columns of both tables, so
	/// ProductId comes back twice.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertModels()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_AlertDefinitions as a inner join tbl_Products as b on a.ProductId = b.ProductId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Uses the same join as GetAlertModels, narrowed to the pair (ProductId, ProductAlertId),
	/// which the other model procedures also use to address one definition.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertModelById(SqlInt32 ProductId, SqlInt32 ProductAlertId)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_AlertDefinitions as a inner join tbl_Products as b on a.ProductId = b.ProductId where a.ProductId = @ProductId and a.ProductAlertId=@ProductAlertId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@ProductId", ProductId);
			cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}


	/// <summary>
	/// Reports existence by the size of the result: the caller gets the matching definition rows,
	/// and zero rows means the pair is not in use. The capacity of 128 is only a sizing hint for
	/// the builder.
	/// </summary>
	[SqlProcedure]
	public static void CheckAlertModelExist(SqlInt32 ProductId, SqlInt32 ProductAlertId)
	{
		StringBuilder sb = new StringBuilder(128);
		sb.AppendLine("SELECT * FROM tbl_AlertDefinitions WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId");

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@ProductId", ProductId);
			cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}




	/// <summary>
	/// Returns one row per machine attached to the alert, with the alert columns repeated on each
	/// row. An alert with no tbl_AlertMachines rows yields nothing because the join is inner.
	/// </summary>
	[SqlProcedure]
	public static void GetMachinesByAlertId(SqlInt32 AlertId)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertMachines as b on a.AlertId = b.AlertId Where a.AlertId = @AlertId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@AlertId", AlertId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Reads the id from the history table, which is what tbl_Alerts.AlertDefinitionId is joined
	/// against in the alert queries below. AddAlertModel and UpdateAlertModel both append a history
	/// row for the same pair, so one model can return several ids.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertDefinitionId(SqlInt32 ProductId, SqlInt32 ProductAlertId)
	{


		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand();
			try
			{
				cmd.CommandText = "SELECT AlertDefinitionId FROM tbl_AlertDefinitionsHistory where ProductId = @ProductId and ProductAlertId=@ProductAlertId";
				cmd.Parameters.AddWithValue("@ProductId", ProductId);
				cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
				cmd.Connection = conn;
				conn.Open();
				SqlContext.Pipe.ExecuteAndSend(cmd);
			}
			finally
			{
				// Runs whether or not ExecuteAndSend throws, so the connection is closed on both
				// paths.
				conn.Close();
			}
		}
	}



	/// <summary>
	/// Returns every alert with the history row it references and that row's product. The three-way
	/// inner join drops alerts whose history or product row is missing. The filtered procedures
	/// below reuse this join and change only the WHERE clause.
	/// </summary>
	[SqlProcedure]
	public static void GetAllAlerts()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Returns at most one alert when AlertId is unique. A null AlertId makes the equality unknown,
	/// so the result is empty.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsById(SqlInt32 AlertId)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.AlertId = @AlertId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@AlertId", AlertId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// BETWEEN includes both ends, so an alert logged exactly at dtEndDate is returned. A null
	/// bound makes the comparison unknown and the result empty, and a start later than the end also
	/// matches nothing.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsByDateRange(SqlDateTime dtStartDate, SqlDateTime dtEndDate)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@dtStartDate", dtStartDate);
			cmd.Parameters.AddWithValue("@dtEndDate", dtEndDate);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}


	/// <summary>
	/// The comparison is strict, so an alert stamped exactly at dtDate is excluded, unlike the
	/// inclusive range in GetAlertsByDateRange.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsByNewerThanDate(SqlDateTime dtDate)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime > @dtDate");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@dtDate", dtDate);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Filters on the status stored on the alert row itself (a.AlertStatusId). UpdateAlertStatus
	/// changes that column in bulk.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsByStatus(SqlInt32 AlertStatus)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.AlertStatusId = @AlertStatus");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@AlertStatus", AlertStatus);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Matches the product on the history row. The aliases differ from the queries above: here b is
	/// the history table and c is the products table.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsByProduct(SqlInt32 ProductId)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as b on a.AlertDefinitionId = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.ProductId = @ProductId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@ProductId", ProductId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}


	/// <summary>
	/// Reads severity from the history row the alert references (b.AlertSeverityId).
	/// UpdateAlertModel adds new history rows without touching old ones, so an alert keeps the
	/// severity of the version it was linked to.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsBySeverity(SqlInt32 AlertSeverityId)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as b on a.AlertDefinitionId  = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.AlertSeverityId = @AlertSeverityId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// The owner is the UserName on the linked history row. The equality follows the column's
	/// collation, so case sensitivity depends on the database settings.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsByOwner(SqlString OwnerName)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as b on a.AlertDefinitionId = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.UserName = @OwnerName");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@OwnerName", OwnerName);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Reads machine ids from a local temporary table that the caller created, then drops that
	/// table in the same batch, so the table serves one call. The context connection runs in the
	/// caller's session, which is what makes the caller's # table visible here. DISTINCT collapses
	/// an alert attached to several listed machines into one AlertId row.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsByWorkstations(SqlString tempTableName)
	{
		// Example: "wks" becomes "[#wks]". Any ] in the name is doubled, so the name stays inside
		// the brackets.
		tempTableName = (SqlString)("[#" + tempTableName.ToString().Replace("]", "]]") + "]");
		StringBuilder sb = new StringBuilder(255);
		sb.AppendFormat("SELECT DISTINCT a.AlertId FROM tbl_Alerts as a inner join tbl_AlertMachines as b on a.AlertId = b.AlertId " +
						"WHERE EXISTS (SELECT c.MachineId from {0} as c where b.MachineId = c.MachineId); DROP TABLE {0}", tempTableName.ToString());
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}

	/// <summary>
	/// Selects the alerts raised against any history version of one model, because the pair is
	/// matched on the history row (c), not on tbl_AlertDefinitions.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsByModel(SqlInt32 ProductId, SqlInt32 ProductAlertId)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId where c.ProductId = @ProductId and c.ProductAlertId= @ProductAlertId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			SqlCommand cmd = CreateCommand(sb.ToString(), conn);
			cmd.Parameters.AddWithValue("@ProductId", ProductId);
			cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
			conn.Open();
			SqlContext.Pipe.ExecuteAndSend(cmd);
			conn.Close();
		}
	}


	/// <summary>
	/// Starts from the inclusive date-range alert query and narrows it with optional filters.
	/// Comma-separated status and severity lists become IN lists, and the model filter is added
	/// only when both ProductID and AlertTypeID are positive.
	/// </summary>
	[SqlProcedure]
	public static void GetAlertsHistory(SqlDateTime dtStartDate,
										SqlDateTime dtEndDate, SqlString Status, SqlString Severities, SqlInt32 ProductID, SqlInt32 AlertTypeID)
	{
		string query = "SELECT * FROM tbl_Alerts as a inner join tbl_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d " +
					   "on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate " +
					   "AND @dtEndDate";

		// Splits on commas and removes empty pieces, then parses each entry with Convert.ToInt32
		// before concatenating it, so only integers reach the SQL text and a non-numeric entry
		// throws FormatException. Example: "1,,3" splits to {"1","3"}. At l=0 the code appends "1
		// ,", and at l=1, the last, it appends "3)", giving " and a.AlertStatusId in (1 ,3)".
		if (Status.ToString() != String.Empty)
		{
			string[] StatusIDs = Status.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

			// A value made only of commas splits to zero entries, and this check then skips the
			// clause, because "in (" with no values would not parse.
			if (StatusIDs.Length > 0)
			{
				query += " and a.AlertStatusId in (";
				for (int l = 0; l < StatusIDs.Length; l++)
				{
					if (l == StatusIDs.Length - 1)
					{
						query += Convert.ToInt32(StatusIDs[l]) + ")";
					}
					else
					{
						query += Convert.ToInt32(StatusIDs[l]);
						query += " ,";
					}
				}

			}

		}

		// Builds the severity IN list the same way as the status list, but tests c.AlertSeverityId
		// on the history row. Example: "2" yields " and c.AlertSeverityId in (2)".
		if (Severities.ToString() != string.Empty)
		{
			string[] SeverityIDs = Severities.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (SeverityIDs.Length > 0)
			{
				query += " and c.AlertSeverityId in (";
				for (int l = 0; l < SeverityIDs.Length; l++)
				{
					if (l == SeverityIDs.Length - 1)
					{
						query += Convert.ToInt32(SeverityIDs[l]) + ")";
					}
					else
					{
						query += Convert.ToInt32(SeverityIDs[l]);
						query += " ,";
					}
				}
			}


		}

		// A null SqlInt32 makes its comparison SqlBoolean.Null, which the if treats as false, so a
		// missing id leaves the model filter out. Both parameters are still bound below whether or
		// not the text refers to them.
		if (ProductID > 0 && AlertTypeID > 0)
		{
			query += " and c.ProductId = @ProductID and c.ProductAlertId = @AlertTypeID";
		}

		StringBuilder sb = new StringBuilder(512);
		sb.Append(query);

		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			try
			{
				SqlCommand cmd = CreateCommand(sb.ToString(), conn);
				cmd.Parameters.AddWithValue("@dtStartDate", dtStartDate);
				cmd.Parameters.AddWithValue("@dtEndDate", dtEndDate);
				cmd.Parameters.AddWithValue("@ProductID", ProductID);
				cmd.Parameters.AddWithValue("@AlertTypeID", AlertTypeID);
				conn.Open();
				SqlContext.Pipe.ExecuteAndSend(cmd);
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
	/// Creates one alert definition, its actions and destinations, and its first history row. All
	/// of it runs as a single batch in a serializable transaction, so an exception rolls back every
	/// insert before it is rethrown.
	/// </summary>
	[SqlProcedure]
	public static void AddAlertModel(
		SqlInt32 ProductId,
		SqlInt32 ProductAlertId,
		SqlInt32 OwnerTypeId,
		SqlGuid ServerId,
		SqlString UserName,
		SqlInt32 AlertSeverityId,
		SqlString AlertDefinitionShortName,
		SqlString AlertDefinitionDescription,
		SqlString AlertActionTypeId
		)
	{

		SqlConnection conn = null;
		SqlCommand cmd = CreateCommand();
		SqlTransaction transaction = null;

		using (SqlConnection conn2 = new SqlConnection("context connection=true"))
		{
			try
			{
				conn = conn2;
				string addQry = " INSERT INTO tbl_AlertDefinitions (ProductId,ProductAlertId,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";
				// AlertActionTypeId is a ';'-separated list whose entries are either an action
				// type id or "actionId:destination". Example: "2;5:ops" adds an action row of type
				// 2 with no destination. It then adds a destination row with the text "ops", bound
				// as @destination1, and an action row of type 5 that points at that destination.
				string[] arrActionsAndDestinations = AlertActionTypeId.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

				// Declares the variable once for the whole batch. After each destination insert,
				// SET @actionDestinationId = SCOPE_IDENTITY() captures the id just generated, so
				// the action insert that follows references that row.
				string allActionsAndDestinations = " DECLARE @actionDestinationId INT ";
				if (arrActionsAndDestinations.Length > 0)
				{
					for (int j = 0; j < arrActionsAndDestinations.Length; j++)
					{
						string actionId = arrActionsAndDestinations[j];
						if (arrActionsAndDestinations[j].Contains(":"))
						{
							// With a limit of 2, any later colons stay inside the destination
							// text: "5:a:b" gives "5" and "a:b". An entry with an empty side, such
							// as "5:", yields one part and contributes nothing to the batch.
							string[] arrActionAndDestination = actionId.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
							if (arrActionAndDestination != null && arrActionAndDestination.Length == 2)
							{
								actionId = arrActionAndDestination[0];
								string destination = arrActionAndDestination[1];
								allActionsAndDestinations += " INSERT INTO tbl_AlertDefinitionsActionsDestination (ActionDestinationDescription) VALUES(@destination" + j + ")";
								// Names the parameter after the loop index so each destination
								// gets a unique name within the one command. The action id is
								// parsed by Convert.ToInt32 and written into the SQL as a number.
								cmd.Parameters.AddWithValue("@destination" + j, destination);
								allActionsAndDestinations += " BEGIN SET @actionDestinationId = SCOPE_IDENTITY();END ";
								allActionsAndDestinations += " INSERT INTO tbl_AlertDefinitionsActions (ProductId, ProductAlertId, AlertActionTypeId, ActionDestinationId) VALUES(@ProductId,@ProductAlertId," + Convert.ToInt32(actionId) + ", @actionDestinationId)";
							}
						}
						else
						{
							allActionsAndDestinations += " INSERT INTO tbl_AlertDefinitionsActions (ProductId, ProductAlertId, AlertActionTypeId) VALUES(@ProductId,@ProductAlertId," + Convert.ToInt32(arrActionsAndDestinations[j]) + ")";
						}
					}
				}
				string addModelHistoryQry = " INSERT INTO tbl_AlertDefinitionsHistory (ProductId,ProductAlertId,DateModified,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@DateModified,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";
				// The batch inserts the definition row first, then the action and destination rows
				// in list order, then the history row stamped with @DateModified from DateTime.Now
				// on the server.
				cmd.CommandText = addQry + allActionsAndDestinations + addModelHistoryQry;

				cmd.Parameters.AddWithValue("@ProductId", ProductId);
				cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
				cmd.Parameters.AddWithValue("@DateModified", DateTime.Now);
				cmd.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
				cmd.Parameters.AddWithValue("@ServerId", ServerId);
				cmd.Parameters.AddWithValue("@UserName", UserName);
				cmd.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
				cmd.Parameters.AddWithValue("@AlertDefinitionShortName", AlertDefinitionShortName);
				cmd.Parameters.AddWithValue("@AlertDefinitionDescription", AlertDefinitionDescription);
				cmd.Parameters.AddWithValue("@AlertActionTypeId", AlertActionTypeId);

				cmd.Connection = conn;
				conn.Open();
				// The transaction must be begun after Open and set on the command before
				// execution, because SqlClient refuses to run a command on a connection with a
				// pending local transaction unless the command carries it.
				transaction = conn.BeginTransaction(IsolationLevel.Serializable);
				cmd.Transaction = transaction;
				SqlContext.Pipe.ExecuteAndSend(cmd);
				transaction.Commit();
				conn.Close();
				conn = null;
			}
			catch (Exception e)
			{
				// transaction is still null when the failure comes before BeginTransaction, such
				// as a FormatException while parsing action ids, so there is nothing to roll back.
				if (transaction != null)
				{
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
						conn = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes one model and the rows AddAlertModel and UpdateAlertModel wrote for it, all in one
	/// serializable transaction. tbl_Alerts rows are not touched.
	/// </summary>
	[SqlProcedure]
	public static void DeleteAlertModel(
		SqlInt32 ProductId,
		SqlInt32 ProductAlertId)
	{

		SqlConnection conn = null;
		SqlCommand cmd = CreateCommand();
		SqlTransaction transaction = null;

		using (SqlConnection conn2 = new SqlConnection("context connection=true"))
		{
			try
			{
				conn = conn2;
				string query1 = "DELETE FROM tbl_AlertDefinitions where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";
				string query = "DELETE FROM tbl_AlertDefinitionsHistory where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";
				string query2 = "DELETE FROM tbl_AlertDefinitionsActionsDestination WHERE ActionDestinationId In (SELECT ActionDestinationId FROM tbl_AlertDefinitionsActions WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId);";
				string query3 = "DELETE FROM tbl_AlertDefinitionsActions where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";

				// Runs in the order history, destinations, actions, definition. The destination
				// delete finds its ids through a subquery on tbl_AlertDefinitionsActions, so it
				// must run before query3 removes those action rows, or it would match nothing.
				cmd.CommandText = query + query2 + query3 + query1;
				cmd.Parameters.AddWithValue("@ProductId", ProductId);
				cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
				cmd.Connection = conn;
				conn.Open();
				transaction = conn.BeginTransaction(IsolationLevel.Serializable);
				cmd.Transaction = transaction;
				SqlContext.Pipe.ExecuteAndSend(cmd);
				transaction.Commit();
				conn.Close();
				conn = null;
			}
			catch (Exception e)
			{
				if (transaction != null)
				{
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
						conn = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// Overwrites the definition's descriptive columns and appends a history row with the same
	/// values. tbl_AlertDefinitions thus holds the latest version, and the history table gains one
	/// row per save. The key pair and the action list are left unchanged.
	/// </summary>
	[SqlProcedure]
	public static void UpdateAlertModel(
						SqlInt32 ProductId,
						SqlInt32 ProductAlertId,
						SqlInt32 OwnerTypeId,
						SqlGuid ServerId,
						SqlString UserName,
						SqlInt32 AlertSeverityId,
						SqlString AlertDefinitionShortName,
						SqlString AlertDefinitionDescription
						)
	{
		SqlConnection conn = null;
		SqlCommand cmd = CreateCommand();
		SqlTransaction transaction = null;

		using (SqlConnection conn2 = new SqlConnection("context connection=true"))
		{
			try
			{
				conn = conn2;
				string addModelHistoryQry = "INSERT INTO tbl_AlertDefinitionsHistory (ProductId,ProductAlertId,DateModified,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@DateModified,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";
				string updateModelDefinitionsQry = "UPDATE tbl_AlertDefinitions set OwnerTypeId = @OwnerTypeId, ServerId=@ServerId, UserName=@UserName, AlertSeverityId=@AlertSeverityId, AlertDefinitionShortName=@AlertDefinitionShortName, AlertDefinitionDescription=@AlertDefinitionDescription WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId;";
				// The UPDATE runs before the INSERT. If no definition matches the pair, the UPDATE
				// changes zero rows but the history row is still inserted.
				cmd.CommandText = updateModelDefinitionsQry + addModelHistoryQry;

				cmd.Parameters.AddWithValue("@ProductId", ProductId);
				cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
				cmd.Parameters.AddWithValue("@DateModified", DateTime.Now);
				cmd.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
				cmd.Parameters.AddWithValue("@ServerId", ServerId);
				cmd.Parameters.AddWithValue("@UserName", UserName);
				cmd.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
				cmd.Parameters.AddWithValue("@AlertDefinitionShortName", AlertDefinitionShortName);
				cmd.Parameters.AddWithValue("@AlertDefinitionDescription", AlertDefinitionDescription);

				cmd.Connection = conn;
				conn.Open();
				transaction = conn.BeginTransaction(IsolationLevel.Serializable);
				cmd.Transaction = transaction;
				SqlContext.Pipe.ExecuteAndSend(cmd);
				transaction.Commit();
				conn.Close();
				conn = null;
			}
			catch (Exception e)
			{
				if (transaction != null)
				{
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
						conn = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// Rewrites the destination text of the model's action of the given type. The = subquery must
	/// yield at most one id. Several action rows of that type make SQL Server raise an error, which
	/// rolls back the transaction. No matching action, or an action with no destination, changes no
	/// row.
	/// </summary>
	[SqlProcedure]
	public static void UpdateAlertModelDestinations(
SqlInt32 ProductId,
SqlInt32 ProductAlertId,
SqlInt32 AlertActionTypeId,
SqlString ActionDestinationDescription
)
	{
		SqlConnection conn = null;
		SqlCommand cmd = CreateCommand();
		SqlTransaction transaction = null;

		using (SqlConnection conn2 = new SqlConnection("context connection=true"))
		{
			try
			{
				conn = conn2;
				string query = "UPDATE tbl_AlertDefinitionsActionsDestination SET ActionDestinationDescription = @ActionDestinationDescription WHERE ActionDestinationId = (SELECT ActionDestinationId FROM tbl_AlertDefinitionsActions WHERE ProductId=@ProductId AND ProductAlertId=@ProductAlertId AND AlertActionTypeId=@AlertActionTypeId)";
				cmd.CommandText = query;

				cmd.Parameters.AddWithValue("@ProductId", ProductId);
				cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
				cmd.Parameters.AddWithValue("@AlertActionTypeId", AlertActionTypeId);
				cmd.Parameters.AddWithValue("@ActionDestinationDescription", ActionDestinationDescription);

				cmd.Connection = conn;
				conn.Open();
				transaction = conn.BeginTransaction(IsolationLevel.Serializable);
				cmd.Transaction = transaction;
				SqlContext.Pipe.ExecuteAndSend(cmd);
				transaction.Commit();
				conn.Close();
				conn = null;
			}
			catch (Exception e)
			{
				if (transaction != null)
				{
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
						conn = null;
					}
				}
			}
		}
	}
}
