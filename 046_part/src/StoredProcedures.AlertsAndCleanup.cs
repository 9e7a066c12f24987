/*
 * A bracket-quoting helper used across the class, plus procedures that record alerts and their
 * machines, bulk-update or delete alerts listed in a caller's temporary table, create and drop
 * product tables, and purge old log events, workstation history and transition-log rows. The
 * context connection shares the caller's session, so these procedures can read # tables the caller
 * created, and several drop that table in the same batch. The multi-statement purges run in
 * serializable transactions. Rows that are found by joining through tbl_LogEvents are deleted
 * before the events they join to.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using Microsoft.SqlServer.Server;

public partial class StoredProcedures
{
    /// <summary>
    /// Wraps a name in square brackets and doubles any ] inside, so SQL reads it as one delimited
    /// identifier. Example: "a]b" becomes "[a]]b]". Callers that need a temp table prefix "#"
    /// first, so "tmp" becomes "[#tmp]".
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        return "[" + name.Replace("]", "]]") + "]";
    }
    /// <summary>
    /// Inserts one alert and sends its new identity back to the caller as a one-row result.
    /// SCOPE_IDENTITY() returns the identity created in this batch's scope, not one created by a
    /// trigger.
    /// </summary>
    [SqlProcedure]
    public static void AddAlert(
        SqlInt32 AlertDefinitionId,
        SqlInt32 AlertStatusId,
        SqlDateTime LogTime,
        SqlString AlertDescription)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand();

            try
            {
                string query = " INSERT INTO tbl_Alerts (AlertDefinitionId,AlertStatusId,LogTime,AlertDescription) VALUES(@AlertDefinitionId,@AlertStatusId,@LogTime,@AlertDescription);";
                query += " SELECT SCOPE_IDENTITY()";
                cmd.CommandText = query;

                cmd.Parameters.AddWithValue("@AlertDefinitionId", AlertDefinitionId);
                cmd.Parameters.AddWithValue("@AlertStatusId", AlertStatusId);
                cmd.Parameters.AddWithValue("@LogTime", LogTime);
                cmd.Parameters.AddWithValue("@AlertDescription", AlertDescription);

                cmd.Connection = conn;
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Links one machine to an alert; calling it once per machine builds the rows that
    /// GetAlertMachineNames and GetMachinesByAlertId read back.
    /// </summary>
    [SqlProcedure]
    public static void AddAlertMachines(
    SqlInt32 AlertId,
    SqlGuid MachineId)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand();

            try
            {
                const string query = " INSERT INTO tbl_AlertMachines (AlertId,MachineId) VALUES(@AlertId,@MachineId)";
                cmd.CommandText = query;

                cmd.Parameters.AddWithValue("@AlertId", AlertId);
                cmd.Parameters.AddWithValue("@MachineId", MachineId);

                cmd.Connection = conn;
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Deletes the alerts whose ids are in the caller's temporary table and sends back the ids
    /// actually deleted through OUTPUT, so ids with no alert simply do not appear. The temp table
    /// is dropped in the same batch. Example: "ids" targets [#ids].
    /// </summary>
    [SqlProcedure]
    public static void DeleteAlerts(SqlString alertIdTableName)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand();
            cmd.CommandText = string.Format(
                    @"DELETE FROM tbl_Alerts
                  OUTPUT deleted.AlertId
                  WHERE AlertId IN
                     (SELECT AlertId FROM {0}); DROP TABLE {0}",
                    QuoteIdentifier("#" + alertIdTableName.ToString()));
            cmd.Connection = conn;
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
        }
    }

    /// <summary>
    /// The comparison is strict, so an alert logged exactly at LogTime is kept, unlike the &lt;=
    /// cutoffs in the history purges below.
    /// </summary>
    [SqlProcedure]
    public static void DeleteAlertsOlderThanDate(
    SqlDateTime LogTime)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand();

            try
            {
                cmd.CommandText = "DELETE FROM tbl_Alerts WHERE LogTime < @LogTime";

                cmd.Parameters.AddWithValue("@LogTime", LogTime);

                cmd.Connection = conn;
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Uses the same temp-table pattern as DeleteAlerts. OUTPUT inserted.AlertId returns one row
    /// per alert the UPDATE matched, even when its status already had that value.
    /// </summary>
    [SqlProcedure]
    public static void UpdateAlertStatus(SqlString alertIdTableName, SqlInt32 alertStatusId)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand();
            string query = string.Format(@"UPDATE tbl_Alerts 
               SET AlertStatusId = @alertStatusId 
               OUTPUT inserted.AlertId 
               WHERE AlertId IN 
                  (SELECT AlertId from {0}); DROP TABLE {0}", QuoteIdentifier("#" + alertIdTableName.ToString()));
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@alertStatusId", alertStatusId);
            cmd.Connection = conn;
            conn.Open();
            SqlContext.Pipe.ExecuteAndSend(cmd);
        }
    }

    /// <summary>
    /// Creates tbl_WksTransitionLog and its NewId index only when information_schema lists no
    /// columns for that table name, so a second call does nothing.
    /// </summary>
    [SqlProcedure]
    public static void CreateLogTransitionTable()
    {
        StringBuilder query = new StringBuilder(128);
        query.Append("CREATE TABLE tbl_WksTransitionLog (");
        // The timestamp (rowversion) column is filled by the server on each insert and update and
        // serves as the clustered primary key, so rows are ordered by the sequence of their last
        // write.
        query.Append("[TmpStmp] [timestamp] NOT NULL, ");
        query.Append("[ActivityType] [nvarchar](1) NOT NULL, ");
        query.Append("[OldId] [nvarchar](38) NULL, ");
        query.Append("[NewId] [nvarchar](128) NOT NULL, ");
        query.Append("[LogTime] [datetime] NOT NULL, ");
        query.Append("CONSTRAINT [PKTransLog_TmpStmp] PRIMARY KEY CLUSTERED ([TmpStmp] ASC) WITH (");
        query.Append("PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ");
        query.Append("ON [PRIMARY]) ON [PRIMARY]; ");
        query.Append("CREATE INDEX IX_tbl_WksTransitionLog_NewId ON tbl_WksTransitionLog (NewId);");
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            try
            {
                SqlCommand checkWksTable = CreateCommand(
                    "SELECT COLUMN_NAME FROM information_schema.columns WHERE TABLE_NAME='tbl_WksTransitionLog'", conn);
                conn.Open();
                // ExecuteScalar returns null when the query yields no rows, which is the not-found
                // case; any column name returned means the table exists.
                string res = (string)checkWksTable.ExecuteScalar();
                if (res == null)
                {
                    // Create the table and index
                    checkWksTable.CommandType = CommandType.Text;
                    checkWksTable.CommandText = query.ToString();
                    checkWksTable.Connection = conn;
                    checkWksTable.ExecuteNonQuery();
                }
            }
            finally
            {
                conn.Close();
            }
        }
    }

    [SqlProcedure]
    public static void CreateProductTable(
        SqlChars sqlCreate,
        SqlString productId,
        SqlString productVersion,
        SqlString tableName)
    {
        // We create a table dynamically based on the contents of the sqlCreate
        // variable. The product needs to provide a way of generating a table
        // from this information.

        using (SqlConnection conn = new SqlConnection("context connection = true"))
        {
            // Copies the whole character buffer of sqlCreate into a string, which becomes the
            // batch text.
            string createSql = new string(sqlCreate.Value, 0, sqlCreate.Value.Length);
            SqlTransaction transaction = null;
            SqlCommand cmd = CreateCommand(createSql, conn);
            cmd.Parameters.AddWithValue("@productTableName", tableName);

            conn.Open();
            try
            {
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();

                SqlCommand cmd2 = CreateCommand();
                cmd2.Connection = conn;
                cmd2.Transaction = transaction;
                cmd2.CommandText = "RegisterProduct";
                cmd2.Parameters.AddWithValue("@productId", productId);
                cmd2.Parameters.AddWithValue("@productVersion", productVersion);
                cmd2.Parameters.AddWithValue("@productTableName", tableName);
                cmd2.CommandType = CommandType.StoredProcedure;
                cmd2.ExecuteNonQuery();

                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Purges every event queued in tbl_EventsToBeDeleted, together with its extra data and its
    /// queue entry, in one serializable transaction.
    /// </summary>
    [SqlProcedure]
    public static void DeleteLogEventsFromEventsToDelete()
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction transaction = null;
            try
            {
                StringBuilder STR_query = new StringBuilder(255);
                // Copies the queued ids into #tempLogEventsIdTable so the three deletes work from
                // one fixed set of ids. The IF EXISTS drops before and after clear any table of
                // that name left in the session.
                STR_query.AppendLine("IF EXISTS (SELECT * FROM tempdb..sysobjects WHERE id=OBJECT_ID('tempdb..#tempLogEventsIdTable')) DROP TABLE #tempLogEventsIdTable;");
                STR_query.AppendLine("CREATE TABLE #tempLogEventsIdTable (LogEventId bigint);");
                STR_query.AppendLine("INSERT into #tempLogEventsIdTable(LogEventId) SELECT LogEventId FROM tbl_EventsToBeDeleted;");
                STR_query.AppendLine("DELETE FROM tbl_LogExtraData WHERE EXISTS (SELECT LogEventId FROM #tempLogEventsIdTable WHERE tbl_LogExtraData.LogEventId=#tempLogEventsIdTable.LogEventId);");
                STR_query.AppendLine("DELETE FROM tbl_EventsToBeDeleted WHERE EXISTS (SELECT LogEventId FROM #tempLogEventsIdTable WHERE tbl_EventsToBeDeleted.LogEventId=#tempLogEventsIdTable.LogEventId);");
                STR_query.AppendLine("DELETE FROM tbl_LogEvents WHERE EXISTS (SELECT LogEventId FROM #tempLogEventsIdTable WHERE tbl_LogEvents.LogEventId=#tempLogEventsIdTable.LogEventId);");
                STR_query.AppendLine("IF EXISTS (SELECT * FROM tempdb..sysobjects WHERE id=OBJECT_ID('tempdb..#tempLogEventsIdTable')) DROP TABLE #tempLogEventsIdTable;");

                SqlCommand cmd = CreateCommand();
                cmd.Connection = conn;
                cmd.CommandText = STR_query.ToString();
                conn.Open();
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;
                SqlContext.Pipe.ExecuteAndSend(cmd);
                transaction.Commit();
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
                    }
                }
            }
        }
    }

    /// <summary>
    /// The cutoff is inclusive: events logged at or before deleteToIncl are removed, along with
    /// their matches and extra data.
    /// </summary>
    [SqlProcedure]
    public static void DeleteOldHistory(SqlDateTime deleteToIncl)
    {
        // Matched events and extra data are located through tbl_LogEvents by LogTime, so these two
        // deletes must run before query2 removes the events. In reverse order the EXISTS tests
        // would find nothing and leave those rows behind.
        string query =
            "DELETE FROM tbl_MatchedEvents WHERE EXISTS  (SELECT * FROM tbl_LogEvents AS O WHERE O.LogEventId = tbl_MatchedEvents.LogEventId AND O.LogTime <= @dtToIncl); " +
            "DELETE FROM tbl_LogExtraData WHERE EXISTS  (SELECT * FROM tbl_LogEvents AS O WHERE O.LogEventId = tbl_LogExtraData.LogEventId AND O.LogTime <= @dtToIncl); ";
        string query2 = "DELETE FROM tbl_LogEvents WHERE LogTime <= @dtToIncl;";
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction transaction = null;
            try
            {
                SqlCommand cmd = CreateCommand();
                cmd.Connection = conn;
                conn.Open();
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;
                cmd.Parameters.AddWithValue("@dtToIncl", deleteToIncl);
                cmd.CommandText = query + query2;
                SqlContext.Pipe.ExecuteAndSend(cmd);
                transaction.Commit();
            }
            catch (Exception e)
            {
                transaction.Rollback();
                throw e;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Applies an inclusive cutoff to tbl_WksTransitionLog. It is a single statement, so it runs
    /// without an explicit transaction.
    /// </summary>
    [SqlProcedure]
    public static void DeleteOldWorkstationTransitions(SqlDateTime cutoff)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = CreateCommand();
            try
            {
                cmd.CommandText = "DELETE FROM tbl_WksTransitionLog WHERE LogTime <= @dtToIncl;";
                cmd.Parameters.AddWithValue("@dtToIncl", cutoff);
                cmd.Connection = conn;
                conn.Open();
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    [SqlProcedure]
    public static void DeleteProductTable(SqlString tableName)
    {
        string deleteTableSql =
            "DROP TABLE " + QuoteIdentifier(tableName.ToString());
        string queryOws =
            "DELETE FROM tbl_Owners WHERE ProductTableName=@tableName";

        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction transaction = null;
            SqlCommand cmd = CreateCommand();
            SqlCommand cmdTable = CreateCommand();
            cmdTable.Connection = conn;
            cmdTable.CommandText = deleteTableSql;
            conn.Open();
            try
            {
                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmdTable.Transaction = transaction;
                cmdTable.ExecuteNonQuery();

                cmd.Transaction = transaction;
                cmd.Connection = conn;
                cmd.CommandText = queryOws;
                cmd.Parameters.AddWithValue("@tableName", tableName.ToString());
                cmd.ExecuteNonQuery();

                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Removes log events and their extra data for the machines listed in the caller's temporary
    /// table within an inclusive time window, then drops that table, all in one serializable
    /// transaction.
    /// </summary>
    [SqlProcedure]
    public static void DeleteWorkstationHistory(SqlString tmpTableName, SqlDateTime dtFromIncl, SqlDateTime dtToIncl)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            SqlTransaction transaction = null;
            try
            {
                SqlCommand cmd = CreateCommand();
                cmd.Connection = conn;

                // Example: "m" becomes "[#m]", and that quoted name is inserted at every {0}
                // below.
                tmpTableName = (SqlString)QuoteIdentifier("#" + tmpTableName.ToString());

                cmd.Parameters.AddWithValue("@dtFromIncl", dtFromIncl);
                cmd.Parameters.AddWithValue("@dtToIncl", dtToIncl);

                StringBuilder STR_query = new StringBuilder(255);

                // SET NOCOUNT ON suppresses row-count messages for the batch. The extra-data
                // delete reaches its rows by joining tbl_LogEvents on the time window and machine,
                // so it must precede the tbl_LogEvents delete that follows.
                STR_query.AppendFormat("SET NOCOUNT ON;DELETE FROM tbl_LogExtraData FROM " +
                                   "tbl_LogEvents a INNER JOIN {0} b ON (a.LogTime BETWEEN @dtFromIncl AND @dtToIncl) " +
                                   "AND (a.MachineId=b.MachineId) WHERE " +
                                   "tbl_LogExtraData.LogEventId=a.LogEventId;",
                                   tmpTableName.ToString());

                STR_query.AppendFormat("DELETE FROM tbl_LogEvents WHERE EXISTS (SELECT MachineId FROM {0} WHERE " +
                                   "tbl_LogEvents.MachineId={0}.MachineId) AND (LogTime BETWEEN @dtFromIncl AND @dtToIncl); DROP TABLE {0};",
                                   tmpTableName.ToString());


                cmd.CommandText = STR_query.ToString();
                conn.Open();

                transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                cmd.Transaction = transaction;

                SqlContext.Pipe.ExecuteAndSend(cmd);


                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
    }
}
