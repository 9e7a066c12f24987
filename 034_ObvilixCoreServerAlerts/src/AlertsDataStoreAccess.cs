/*
 * Reads and writes alerts, alert models and their machine lists in a SQL Server database, almost
 * entirely through stored procedures. Each method opens its own connection from
 * CreateSqlConnection, runs one procedure, maps the rows into SDK objects with CreateAlert or
 * inline code, and closes the connection. Most methods catch every exception, log it through
 * Tracer, and return an empty list, null, zero or false instead of throwing. Product GUIDs are
 * first turned into integer ids by GetProductId, which most model queries need before they run.
 * Operations on sets of ids stage the ids in a session temp table filled by SqlBulkCopy, then pass
 * that table's name to a procedure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Reflection;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Core.Server.Alerts
{
    using Obvilix.Console.DataStore;

    /// <summary>
    /// Data access for the alerts subsystem. The virtual Tracer, MachineIdColumnName,
    /// CreateSqlConnection and GetAlertMachineNames members let a derived class change the logger,
    /// the machine id column, the database connection and the machine-name lookup while reusing
    /// every query method here. No per-call state is kept between calls; the only instance field is
    /// the separator array used when parsing destinations.
    /// </summary>
    public class AlertsDataStoreAccess
    {
        /// <summary>
        /// Static, so all instances share it. Every method logs through the Tracer property rather
        /// than this field, which lets a derived class log elsewhere.
        /// </summary>
        private static Obvilix.Console.Common.Tracing g_tracer = new Obvilix.Console.Common.Tracing("CoreServer", "AlertsManager");

        /// <summary>
        /// Stores a new alert and returns it as an Alert object, or null on any failure. The alert
        /// model is first resolved to a definition id on its own connection. Then, on a second
        /// connection, the alert row and its machine rows are written in one transaction, so they
        /// are committed together or not at all. The returned Alert carries the database id and the
        /// local alertTime taken when the method started, which is also the LogTime written to the
        /// row.
        /// </summary>
        internal Obvilix.Console.SDK.Alert AddAlert(Obvilix.Console.SDK.AlertInfo alertInfo)
        {
            int alertDefinitionId = 0;
            int alertId = 0;
            AlertId newAlertId = null;
            Alert newAlert = null;
            // Taken once so that the stored LogTime and the returned Alert's time are the same
            // value.
            DateTime alertTime = DateTime.Now;
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Returns 0 when the product or definition is unknown or a lookup fails; nothing is
            // written in that case.
            alertDefinitionId = GetAlertDefinitionId(alertInfo.ModelId);

            if (alertDefinitionId > 0)
            {
                // Declared outside the try so that the catch can roll back and the finally can
                // close the connection after an exception.
                SqlConnection conn = null;
                SqlTransaction transaction = null;

                try
                {
                    using (conn = CreateSqlConnection())
                    {
                        conn.Open();

                        using (transaction = conn.BeginTransaction())
                        {
                            // Runs inside the transaction. The new row's id comes back from the
                            // procedure, or 0 if it returned no row.
                            alertId = InsertAlert(conn, transaction, alertInfo, alertDefinitionId, alertTime);

                            if (alertId > 0)
                            {
                                if (alertInfo.WorkstationIds != null && alertInfo.WorkstationIds.Count > 0)
                                {
                                    // All machine links go into one text batch of EXEC statements,
                                    // one per workstation, so a single round trip inserts them
                                    // under the same transaction.
                                    string alertMachinesInsertQuery = GetAlertMachinesInsertQuery(alertId, alertInfo.WorkstationIds);

                                    SqlCommand command = SqlClientFactory.CreateCommand(alertMachinesInsertQuery, conn);
                                    command.CommandType = CommandType.Text;
                                    // SqlClient rejects a command on a connection with a pending
                                    // local transaction unless the command is enlisted in that
                                    // transaction.
                                    command.Transaction = transaction;
                                    command.ExecuteNonQuery();
                                }
                                else
                                {
                                    // An alert with no machines is still committed; only the alert
                                    // row is written.
                                    Tracer.Trace("AlertsDataStoreAccess.AddAlert: workstation ids were null.");
                                }

                                // The commit happens before the objects are built. Closing and
                                // nulling conn here keeps the finally block from closing it again,
                                // while the using statement still disposes the instance it
                                // captured.
                                transaction.Commit();
                                conn.Close();
                                conn = null;

                                newAlertId = new AlertId(alertId);
                                newAlert = new Alert(newAlertId, alertInfo, alertTime);
                                // A new alert always starts as New here, although InsertAlert
                                // writes status id 0, which is no Alert.EStatus member (New is 1).
                                newAlert.Status = Alert.EStatus.New;
                            }
                            else
                            {
                                // Leaves the transaction uncommitted, so disposing it at the end
                                // of its using block rolls the insert back, and the method returns
                                // null.
                                Tracer.Trace("AlertsDataStoreAccess.AddAlert: alert id <= 0.");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the insert, the machine batch or the commit ends here.
                    // newAlert is assigned only after the commit, so the method then returns null.
                    if (transaction != null)
                    {
                        try
                        {
                            // A failed rollback is logged and swallowed so that the original error
                            // is still logged below.
                            transaction.Rollback();
                        }
                        catch (Exception rollbackException)
                        {
                            Tracer.Warning("Rollback failed in AlertsDataStoreAccess.AddAlert() method.", rollbackException);
                        }
                    }

                    Tracer.Warning("Error occured in AlertsDataStoreAccess.AddAlert() method.", e);
                }
                finally
                {
                    // Reached on the error paths, where the commit branch did not already close
                    // and null the connection.
                    if (conn != null && conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                        conn = null;
                    }
                }
            }
            else
            {
                // The alert is dropped without a transaction when its model has no definition row.
                Tracer.Trace("AlertsDataStoreAccess.AddAlert: alert definition id <= 0.");
            }

            return newAlert;
        }

        /// <summary>
        /// Calls the AddAlert procedure on the caller's open connection and transaction and reads
        /// the first column of the first row as the new alert id. Returns 0 when the procedure
        /// yields no row. A DBNull value would make Convert.ToInt32 throw, and AddAlert's catch
        /// handles that.
        /// </summary>
        private int InsertAlert(SqlConnection conn, SqlTransaction transaction, AlertInfo alertInfo, int alertDefinitionId, DateTime logTime)
        {
            // Status 0 is written directly, not Alert.EStatus.New (1); AddAlert still sets
            // Alert.EStatus.New on the returned object.
            int alertStatusId = 0;
            int alertId       = 0;

            SqlCommand command = SqlClientFactory.CreateCommand("AddAlert", conn);
            command.CommandType = CommandType.StoredProcedure;
            // Required because the connection has an active transaction begun in AddAlert.
            command.Transaction = transaction;
            command.Parameters.AddWithValue("@AlertDefinitionId",  alertDefinitionId);
            command.Parameters.AddWithValue("@AlertStatusId",      alertStatusId);
            command.Parameters.AddWithValue("@LogTime",            logTime);
            command.Parameters.AddWithValue("@AlertDescription",   alertInfo.Description);

            object obj = command.ExecuteScalar();

            if (obj != null)
            {
                alertId = Convert.ToInt32(obj);
            }

            return alertId;
        }

        /// <summary>
        /// Maps an alert model id, which is a product GUID plus a per-product alert type id, to the
        /// definition row id. The GUID is first resolved to the integer product id on a separate
        /// connection; if that yields 0, no query runs. No rows or any exception leaves the result
        /// at 0.
        /// </summary>
        private int GetAlertDefinitionId(AlertModelId alertModelId)
        {
            int productId       = 0;
            int alertDefinitionId = 0;

            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            productId = GetProductId(alertModelId.ProductId);

            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAlertDefinitionId", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ProductId", productId);
                        command.Parameters.AddWithValue("@ProductAlertId", alertModelId.AlertTypeId);

                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();

                        // Each row overwrites the id, so with several rows only the last row's
                        // value is kept.
                        while (reader.Read())
                        {
                            alertDefinitionId = Convert.ToInt32(reader["AlertDefinitionId"]);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in Get AlertDefinitionId", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in Get Alert definition by id.");
            }

            return alertDefinitionId;
        }

        /// <summary>
        /// Deletes a set of alerts and returns the ids that the procedure's result set reports, not
        /// the input ids. The ids are bulk-copied into a temp table, and the procedure receives
        /// only the table's name. The table creation, the copy and the call must therefore all
        /// share this one open connection. On an exception the error is logged and the method
        /// returns ids from any rows filled before it.
        /// </summary>
        internal IEnumerable<AlertId> DeleteAlerts(IEnumerable<AlertId> ids)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<AlertId> deletedIds = new List<AlertId>();

            // Unique per call: the prefix AlertIds followed by an underscore and a GUID, so
            // concurrent calls do not clash.
            string tempTableName = MakeTmpTableName("AlertIds");
            // Built before the try, so a duplicate or null id throws to the caller from MakeTable
            // instead of being logged.
            DataTable input_idsTable = MakeTable(tempTableName, ids);

            DataTable queryResult = new DataTable();

            using (SqlConnection conn = CreateSqlConnection())
            {
                // Created on the still-closed connection; the connection only needs to be open
                // when WriteToServer runs.
                SqlBulkCopy bulkCpy = GetBulkCpyObj(conn, tempTableName);

                try
                {
                    conn.Open();

                    // A single-# table is local to this connection's session, which is why the
                    // bulk copy and the procedure run on the same connection before it closes. The
                    // column name and type match the DataTable from MakeTable, and the primary key
                    // also rejects duplicate ids.
                    String query = String.Format("CREATE TABLE #{0} (AlertId BigInt PRIMARY KEY)", tempTableName);
                    SqlCommand command = SqlClientFactory.CreateCommand(query, conn);
                    command.ExecuteNonQuery();

                    // Fills the temp table from the DataTable; its single column maps by position.
                    bulkCpy.WriteToServer(input_idsTable);

                    command = SqlClientFactory.CreateCommand("DeleteAlerts", conn);
                    command.CommandType = CommandType.StoredProcedure;
                    // The procedure gets the table's name as a string value, not the table itself.
                    command.Parameters.AddWithValue("@alertIdTableName", tempTableName);

                    SqlDataAdapter da = new SqlDataAdapter(command);
                    // The connection is already open, so Fill leaves it open. The finally block
                    // then closes it, which also ends the session and its temp table.
                    da.Fill(queryResult);
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in DeleteAlert", exc);
                }
                finally
                {
                    conn.Close();
                }
            }

            // Each result row must carry an AlertId column convertible to a 64-bit integer. A
            // missing column would throw here, outside the try, to the caller.
            foreach (DataRow row in queryResult.Rows)
            {
                AlertId aid = new AlertId(Convert.ToInt64(row["AlertId"]));
                deletedIds.Add(aid);
            }

            return deletedIds;
        }

        internal bool DeleteAlertsOlderThanDate(DateTime date)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool succeeded = false;

            // Dates outside the range of SQL Server's datetime are clamped to it
            if (date < SqlDateTime.MinValue.Value)
            {
                date = SqlDateTime.MinValue.Value;
            }
            else if (date > SqlDateTime.MaxValue.Value)
            {
                date = SqlDateTime.MaxValue.Value;
            }

            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("DeleteAlertsOlderThanDate", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@LogTime", date);

                    conn.Open();
                    command.ExecuteNonQuery();

                    // Set only after ExecuteNonQuery returns, so any connection or procedure error
                    // leaves the result false.
                    succeeded = true;
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in DeleteAlertsOlderThanDate", exc);
                }
                finally
                {
                    conn.Close();
                }
            }
            return succeeded;
        }

        internal IEnumerable<AlertId> UpdateAlertStatus(IEnumerable<AlertId> ids, Alert.EStatus newStatus)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<AlertId> updatedIds = new List<AlertId>();

            string tempTableName = MakeTmpTableName("AlertIds");
            // Built outside the try, as in DeleteAlerts, so duplicate or null ids throw to the
            // caller.
            DataTable input_idsTable = MakeTable(tempTableName, ids);

            DataTable queryResult = new DataTable();

            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlBulkCopy bulkCpy = GetBulkCpyObj(conn, tempTableName);

                try
                {
                    conn.Open();

                    // The same session-local temp table as in DeleteAlerts. It must exist before
                    // the bulk copy and must be visible to the procedure on this same connection.
                    String query = String.Format("CREATE TABLE #{0} (AlertId BigInt PRIMARY KEY)", tempTableName);
                    SqlCommand command = SqlClientFactory.CreateCommand(query, conn);
                    command.ExecuteNonQuery();

                    bulkCpy.WriteToServer(input_idsTable);

                    command = SqlClientFactory.CreateCommand("UpdateAlertStatus", conn);
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@alertIdTableName", tempTableName);
                    command.Parameters.AddWithValue("@alertStatusId", (int)newStatus);

                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(queryResult);
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Update AlertStatus", exc);
                }
                finally
                {
                    conn.Close();
                }
            }

            // The ids are read from the AlertId column of the procedure's result set, not taken
            // from the input.
            foreach (DataRow row in queryResult.Rows)
            {
                AlertId aid = new AlertId(Convert.ToInt64(row["AlertId"]));
                updatedIds.Add(aid);
            }

            return updatedIds;
        }

        /// <summary>
        /// Loads one alert with its machine list. Returns null when the id is unknown, the database
        /// cannot be reached or the query fails; a null id is the one case that throws.
        /// CheckDataBase opens and closes a probe connection before the real query, so each call
        /// uses at least two connections, plus one per row for the machine lookup in CreateAlert.
        /// </summary>
        internal Alert GetAlertById(AlertId id)
        {
            Alert alert = null;
            bool succeeded = false;

            if (null == id)
            {
                Tracer.Error("In GetAlertById: AlertId cannot be null");
                // Thrown explicitly, so callers get this exception type before any database work.
                throw new NullReferenceException("Id cannot be null");
            }

            succeeded = CheckDataBase();

            if (succeeded)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsById", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@AlertId", id.Value);

                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();

                        // If the procedure returns several rows, each one is turned into an Alert
                        // and the last is returned.
                        while (reader.Read())
                        {
                            alert = CreateAlert(reader);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in Get AlertById", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return alert;
        }

        /// <summary>
        /// Returns the ids of all alerts from GetAllAlerts, or an empty list when the database is
        /// unreachable or the query fails. Each row is still built into a full Alert through
        /// CreateAlert, which queries its machines on another connection, before only the id is
        /// kept.
        /// </summary>
        internal List<AlertId> GetAlerts()
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<AlertId> alertIds = new List<AlertId>();
            Alert alert = null;
            bool succeeded = false;

            succeeded = CheckDataBase();

            if (succeeded)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAllAlerts", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            alert = CreateAlert(reader);
                            // Rows read before an exception stay in the list, so a failure part
                            // way through returns a partial list.
                            alertIds.Add(alert.Id);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in GetAlerts", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return alertIds;
        }

        /// <summary>
        /// Returns alerts from GetAlertsHistory filtered by date range, statuses, severities and an
        /// optional alert model. The status and severity lists are sent as comma-separated integer
        /// strings, and a null or empty list sends an empty string. A null model sends 0 for both
        /// the product and alert type ids; an unknown product also sends 0 for the product id.
        /// </summary>
        internal List<Alert> GetAlertsHistory(DateTime startDate, DateTime endDate, List<Alert.EStatus> Status, List<AlertModel.ESeverity> Severity, AlertModelId alertModelID)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Dates outside the range of SQL Server's datetime are clamped to it
            if (startDate < SqlDateTime.MinValue.Value)
            {
                startDate = SqlDateTime.MinValue.Value;
            }
            // Only startDate is raised and only endDate is lowered. A startDate above the maximum
            // or an endDate below the minimum is sent as given.
            if (endDate > SqlDateTime.MaxValue.Value)
            {
                endDate = SqlDateTime.MaxValue.Value;
            }

            List<Alert> alerts = new List<Alert>();
            Alert alert = null;
            StringBuilder statusValue = new StringBuilder();
            StringBuilder severityValue = new StringBuilder();
            ProductId productGuid = null;
            int productID = 0;
            int alertDefID = 0;
            bool succeeded = false;

            succeeded = CheckDataBase();

            if (succeeded)
            {
                if (Status != null)
                {
                    foreach (Alert.EStatus alertStatus in Status)
                    {
                        // Written as the integer enum value followed by a comma.
                        statusValue.Append((int)alertStatus);
                        statusValue.Append(",");
                    }
                }
                // Drops the trailing comma, so statuses New and Acknowledged become "1,2". An
                // empty or null list sends an empty string.
                if (statusValue.Length > 0)
                {
                    statusValue.Remove(statusValue.Length - 1, 1);
                }

                if (Severity != null)
                {
                    foreach (AlertModel.ESeverity alertSeverity in Severity)
                    {
                        severityValue.Append((int)alertSeverity);
                        severityValue.Append(",");
                    }
                }
                // Trimmed the same way as the statuses; for example, severities with values 2 and
                // 3 become "2,3".
                if (severityValue.Length > 0)
                {
                    severityValue.Remove(severityValue.Length - 1, 1);
                }

                // With a model id, the product GUID is resolved to its integer id on a separate
                // connection. If the product is unknown, productID stays 0 while the alert type id
                // is still sent.
                if (alertModelID != null)
                {
                    productGuid = alertModelID.ProductId;
                    productID = GetProductId(productGuid);
                    // alertDefID holds the per-product alert type id, not a definition row id, and
                    // is sent as @AlertTypeID.
                    alertDefID = alertModelID.AlertTypeId;
                }

                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsHistory", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@dtStartDate", startDate);
                        command.Parameters.AddWithValue("@dtEndDate", endDate);
                        command.Parameters.AddWithValue("@Status", statusValue.ToString());
                        command.Parameters.AddWithValue("@Severities", severityValue.ToString());
                        command.Parameters.AddWithValue("@ProductID", productID);
                        command.Parameters.AddWithValue("@AlertTypeID", alertDefID);

                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            alert = CreateAlert(reader);
                            alerts.Add(alert);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in Get AlertsHistory", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return alerts;
        }

        /// <summary>
        /// Returns every alert that GetAlertsByDateRange yields for the two dates. It applies the
        /// same one-sided clamping as GetAlertsHistory and returns an empty list on an unreachable
        /// database or a failed query.
        /// </summary>
        internal List<Alert> GetAlertsByDateRange(DateTime startDate, DateTime endDate)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Dates outside the range of SQL Server's datetime are clamped to it
            if (startDate < SqlDateTime.MinValue.Value)
            {
                startDate = SqlDateTime.MinValue.Value;
            }
            if (endDate > SqlDateTime.MaxValue.Value)
            {
                endDate = SqlDateTime.MaxValue.Value;
            }

            List<Alert> alerts = new List<Alert>();
            Alert alert = null;
            bool succeeded = false;

            succeeded = CheckDataBase();

            if (succeeded)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsByDateRange", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@dtStartDate", startDate);
                        command.Parameters.AddWithValue("@dtEndDate", endDate);

                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            alert = CreateAlert(reader);
                            alerts.Add(alert);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in Get Alerts By DateRange", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return alerts;
        }

        /// <summary>
        /// Returns alerts from GetAlertsByNewerThanDate for the clamped date. Unlike the methods
        /// above, it skips CheckDataBase; a connection failure is caught by the try and yields an
        /// empty list.
        /// </summary>
        internal List<Alert> GetAlertsNewerThanDate(DateTime date)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Dates outside the range of SQL Server's datetime are clamped to it
            if (date < SqlDateTime.MinValue.Value)
            {
                date = SqlDateTime.MinValue.Value;
            }
            else if (date > SqlDateTime.MaxValue.Value)
            {
                date = SqlDateTime.MaxValue.Value;
            }

            List<Alert> alerts = new List<Alert>();
            Alert alert = null;
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsByNewerThanDate", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@dtDate", date);

                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        alert = CreateAlert(reader);
                        alerts.Add(alert);
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Get Alerts NewerThanDate", exc);
                }
                finally
                {
                    conn.Close();
                }
            }
            return alerts;
        }

        /// <summary>
        /// Returns the alerts that GetAlertsByStatus matches for the integer value of status.
        /// Failures give an empty or partial list.
        /// </summary>
        internal List<Alert> GetAlertsByStatus(Alert.EStatus status)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alerts = new List<Alert>();
            Alert alert = null;
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsByStatus", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@AlertStatus", (int)status);

                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        alert = CreateAlert(reader);
                        alerts.Add(alert);
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Get Alerts By Status", exc);
                }
                finally
                {
                    conn.Close();
                }
            }

            return alerts;
        }

        internal List<Alert> GetAlertsBySeverity(AlertModel.ESeverity severity)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alerts = new List<Alert>();
            Alert alert = null;
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsBySeverity", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@AlertSeverityId", (int)severity);

                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        alert = CreateAlert(reader);
                        alerts.Add(alert);
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Get Alerts By Severity", exc);
                }
                finally
                {
                    conn.Close();
                }
            }

            return alerts;
        }

        /// <summary>
        /// Returns alerts for the owner's name through GetAlertsByOwner. owner.Name is read inside
        /// the try, so a null owner is logged as an exception and yields an empty list rather than
        /// throwing.
        /// </summary>
        internal List<Alert> GetAlertsByOwner(User owner)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alerts = new List<Alert>();
            Alert alert = null;
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsByOwner", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@OwnerName", owner.Name);

                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        alert = CreateAlert(reader);
                        alerts.Add(alert);
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Get Alerts By Owner", exc);
                }
                finally
                {
                    conn.Close();
                }
            }

            return alerts;
        }

        /// <summary>
        /// Returns the alerts linked to any of the given workstations. The GUIDs are bulk-copied
        /// into a uniqueidentifier temp table and the procedure returns the matching alert ids.
        /// Each id is then loaded in full through GetAlertById on its own connections while this
        /// reader is still open. A null or empty list returns an empty list without touching the
        /// database.
        /// </summary>
        internal List<Alert> GetAlertsByWorkstations(List<WorkstationId> workstationIds)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alerts = new List<Alert>();
            Alert alert = null;

            if (workstationIds != null && workstationIds.Count > 0)
            {
                string tempTableName = MakeTmpTableName("AlertMachines");
                // Built before the try, so duplicate workstation GUIDs throw a constraint error to
                // the caller, because the column is unique.
                DataTable inputTable = MakeTableFromList(tempTableName, workstationIds);

                SqlConnection conn = null;

                try
                {
                    using (conn = CreateSqlConnection())
                    {
                        SqlBulkCopy bulkCpy = GetBulkCpyObj(conn, tempTableName);

                        StringBuilder sb = new StringBuilder(128);
                        // The column name and type match the DataTable from MakeTableFromList, so
                        // the bulk copy lines up; the primary key also rejects duplicates.
                        sb.AppendFormat("CREATE TABLE #{0} (MachineId uniqueidentifier PRIMARY KEY)", tempTableName);

                        SqlCommand command = SqlClientFactory.CreateCommand(sb.ToString(), conn);
                        conn.Open();
                        command.ExecuteNonQuery();

                        bulkCpy.WriteToServer(inputTable);

                        command = SqlClientFactory.CreateCommand("GetAlertsByWorkstations", conn);
                        command.CommandType = CommandType.StoredProcedure;
                        // Only the temp table's name is sent; the procedure must run on this same
                        // connection to see the session-local table.
                        command.Parameters.AddWithValue("@tempTableName", tempTableName);

                        SqlDataReader reader   = command.ExecuteReader();
                        while (reader.Read())
                        {
                            AlertId alertId = new AlertId(Convert.ToInt64(reader["AlertId"]));

                            if (alertId != null)
                            {
                                // Opens further connections for each id. A null result from
                                // GetAlertById, for example after a lookup error, is added to the
                                // list as it is.
                                alert = GetAlertById(alertId);
                                alerts.Add(alert);
                            }
                        }

                        // Closing and nulling here keeps the finally block from closing again; the
                        // using statement still disposes the captured connection.
                        conn.Close();
                        conn = null;
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Get Alerts By Workstations", exc);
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

            return alerts;
        }

        #region Protected Access
        /// <summary>
        /// Creates a bulk copy aimed at the session temp table named tmpTableName. The # prefix
        /// must match the one used in the CREATE TABLE statements. The connection must be open and
        /// the table created before WriteToServer is called.
        /// </summary>
        protected SqlBulkCopy GetBulkCpyObj(SqlConnection conn, string tmpTableName)
        {
            SqlBulkCopy bcp = new SqlBulkCopy(conn);
            bcp.DestinationTableName = "#" + tmpTableName;

            return bcp;
        }

        /// <summary>
        /// Builds a unique temp table name from a prefix, an underscore and a new GUID. Every
        /// hyphen, including any in the prefix, is turned into an underscore so the name is a valid
        /// unquoted identifier. For the prefix AlertIds the result is 8 + 1 + 36 = 45 characters,
        /// and AlertMachines gives 50. Names longer than 116 characters throw
        /// ArgumentOutOfRangeException, whose parameter name is set to the too-long name itself.
        /// </summary>
        protected string MakeTmpTableName(string tblName) 
        {
            // 80 is only the initial capacity; the builder grows past it if needed.
            StringBuilder sb = new StringBuilder(tblName, 80);
            
            sb.Append("_");
            sb.Append(Guid.NewGuid());

            sb = sb.Replace('-', '_');

            if (sb.Length > 116) // 116 (sql server limit) - 16 (max length of tempdb user defined postfix) - 1 (#) - 1 (underscore) - 80 (prefix) = 18.
            // This means, that prefix should be no longer than (MaxLength - 18) symbols.
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(sb.ToString(),
                                                "The name for temporary table is too long. Max. length is 116 characters.");

                throw ex;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the in-memory source for the AlertId temp table: one non-null, unique Int64
        /// column. A duplicate id throws ConstraintException when its row is added, and a null
        /// AlertId throws when its Value is read; both happen before any database work.
        /// </summary>
        private DataTable MakeTable(string tableName, IEnumerable<AlertId> items)
        {
            DataTable datatable = new DataTable(tableName);

            DataColumn column = new DataColumn("AlertId");
            column.DataType = typeof(System.Int64);
            column.Unique = true;
            column.AllowDBNull = false;
            datatable.Columns.Add(column);

            foreach (AlertId id in items)
            {
                DataRow row = datatable.NewRow();
                row["AlertId"] = id.Value;
                datatable.Rows.Add(row);
            }

            return datatable;
        }

        /// <summary>
        /// Works like MakeTable for workstations: one unique, non-null Guid column filled from each
        /// id's guid field. The column is always named MachineId, not MachineIdColumnName, to match
        /// the temp table created in GetAlertsByWorkstations.
        /// </summary>
        protected DataTable MakeTableFromList(string tableName, List<WorkstationId> items)
        {
            DataTable datatable = new DataTable(tableName);

            DataColumn column = new DataColumn("MachineId");
            column.DataType = System.Type.GetType("System.Guid");
            column.Unique = true;
            column.AllowDBNull = false;
            datatable.Columns.Add(column);

            foreach (WorkstationId id in items)
            {
                DataRow row = datatable.NewRow();
                row["MachineId"] = id.guid;
                datatable.Rows.Add(row);
            }

            return datatable;
        }

        #endregion


        /// <summary>
        /// Returns the alerts of one alert model. The product GUID must resolve to a non-zero
        /// product id; otherwise an error is logged and an empty list is returned without querying
        /// alerts.
        /// </summary>
        internal List<Alert> GetAlertsByModel(AlertModelId id)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alerts = new List<Alert>();
            Alert alert = null;
            int ProductId = 0;
            ProductId = GetProductId(id.ProductId);

            if (ProductId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsByModel", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ProductId", ProductId);
                        command.Parameters.AddWithValue("@ProductAlertId", id.AlertTypeId);

                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            alert = CreateAlert(reader);
                            alerts.Add(alert);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in Get Alerts By Model", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in Get Alerts By Model.");
            }

            return alerts;
        }

        /// <summary>
        /// Returns true when GetProductId finds the product and CheckAlertModelExist returns at
        /// least one row. An unknown product or any error returns false. There is no finally here;
        /// the using block disposes the connection.
        /// </summary>
        private bool CheckAlertModelExists(AlertModelId alertModelId)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool exists = false;
            int ProductId = 0;
            ProductId = GetProductId(alertModelId.ProductId);

            if (ProductId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("CheckAlertModelExist", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ProductId", ProductId);
                        command.Parameters.AddWithValue("@ProductAlertId", alertModelId.AlertTypeId);

                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            exists = true;
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in CheckAlertModelExists", exc);
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Inserts an alert model with its owner, severity, texts and actions. Returns false
        /// without writing when the database is unreachable, the model already exists, the product
        /// is unknown or the insert throws. Actions are packed into one string for the procedure:
        /// each action's integer value, optionally followed by a colon and its comma-joined
        /// destinations, with actions separated by semicolons.
        /// </summary>
        internal bool AddAlertModel(AlertModel alertModel)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool successful = false;

            successful = CheckDataBase();

            if (successful)
            {
                // Reset because true here only meant the database was reachable; the insert still
                // has to succeed.
                successful = false;

                if (!CheckAlertModelExists(alertModel.AlertModelId))
                {
                    int OwnerTypeId = 2; // 1 = Load-in type user, 2 = Non Load-in types users

                    if (alertModel.Owner is LoadinUser)
                    {
                        OwnerTypeId = 1;
                    }

                    StringBuilder strActionTypeID = new StringBuilder();
                    // Every defined action type is tested in the order Enum.GetValues returns
                    // them, which is sorted by value, so the packed string lists actions by
                    // ascending value.
                    foreach (AlertBehaviour.EActionType actionType in Enum.GetValues(typeof(AlertBehaviour.EActionType)))
                    {

                        if (alertModel.AlertBehaviour.ContainsAction(actionType))
                        {
                            strActionTypeID.Append((int)actionType);

                            IList<string> destinations = null;

                            if (alertModel.AlertBehaviour.TryGetDestinations(actionType, out destinations))
                            {
                                if (destinations != null && destinations.Count > 0)
                                {
                                    List<string> destinationList = new List<string>(destinations);
                                    if (destinationList != null && destinationList.Count > 0)
                                    {
                                        strActionTypeID.Append(":");
                                        // Example: an action of value 1 with destinations a and b,
                                        // followed by an action of value 3 with none, gives
                                        // "1:a,b;3;", which is trimmed below to "1:a,b;3".
                                        strActionTypeID.Append(string.Join(",", destinationList.ToArray()));
                                    }
                                }
                            }
                            strActionTypeID.Append(";");
                        }
                    }
                    // Drops the final semicolon; a model with no actions sends an empty string.
                    if (strActionTypeID.Length > 0)
                    {
                        strActionTypeID.Remove(strActionTypeID.Length - 1, 1);
                    }
                    // The server's machine id is stored as text with the model, both here and in
                    // UpdateAlertModel.
                    string ServerId = ServerConfig.Instance.MachineId.ToString();
                    int productId = 0;
                    productId = GetProductId(alertModel.AlertModelId.ProductId);

                    if (productId > 0)
                    {
                        using (SqlConnection conn = CreateSqlConnection())
                        {
                            SqlCommand command = SqlClientFactory.CreateCommand("AddAlertModel", conn);
                            try
                            {
                                command.CommandType = CommandType.StoredProcedure;
                                command.Parameters.AddWithValue("@ProductId", productId);
                                command.Parameters.AddWithValue("@ProductAlertId", alertModel.AlertModelId.AlertTypeId);
                                command.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
                                command.Parameters.AddWithValue("@ServerId", ServerId);
                                command.Parameters.AddWithValue("@UserName", alertModel.Owner.Name);
                                command.Parameters.AddWithValue("@AlertSeverityId", (int)alertModel.Severity);
                                command.Parameters.AddWithValue("@AlertDefinitionShortName", alertModel.ShortName);
                                command.Parameters.AddWithValue("@AlertDefinitionDescription", alertModel.LongDescription);
                                command.Parameters.AddWithValue("@AlertActionTypeId", strActionTypeID.ToString());

                                conn.Open();
                                command.ExecuteNonQuery();
                                successful = true;
                            }
                            catch (Exception exc)
                            {
                                Tracer.Error("Got Exception in Add AlertModel", exc);
                            }
                            finally
                            {
                                conn.Close();
                            }
                        }
                    }
                    else
                    {
                        // It's ok not to have reporting modules for all alert models.
                        if (this is AlertsReportingDataStoreaAccess)
                        {
                            Tracer.Trace("Product not found in AddAlertModel. Normalized alert model id: " + alertModel.AlertModelId.ToString(true));
                        }
                        else
                        {
                            Tracer.Error("Product not found in AddAlertModel. Normalized alert model id: " + alertModel.AlertModelId.ToString(true));
                        }
                    }
                }
            }

            return successful;
        }

        /// <summary>
        /// Deletes an alert model and returns true only if the procedure call ran. A missing model
        /// returns false at once. The existence check and the delete each resolve the product GUID,
        /// so the product id is looked up twice.
        /// </summary>
        internal bool DeleteAlertModel(AlertModelId id)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool successful = false;
            int ProductId = 0;

            if (!CheckAlertModelExists(id))
            {
                return false;
            }

            ProductId = GetProductId(id.ProductId);
            if (ProductId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("DeleteAlertModel", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ProductId", ProductId);
                        command.Parameters.AddWithValue("@ProductAlertId", id.AlertTypeId);

                        conn.Open();
                        command.ExecuteNonQuery();
                        successful = true;
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in Delete AlertModel", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in Delete Alert Model.");
            }

            return successful;
        }

        /// <summary>
        /// Rewrites an existing model's owner, owner type, server id, severity and texts, and
        /// returns true only if the call ran. Actions and destinations are not sent here;
        /// UpdateAlertModelDestinations changes them one action type at a time. A missing model
        /// returns false without writing.
        /// </summary>
        internal bool UpdateAlertModel(AlertModel alertModel)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool successful = false;

            if (!CheckAlertModelExists(alertModel.AlertModelId))
            {
                return false;
            }

            int OwnerTypeId = 2; // 1 = Load-in type user, 2 = Non Load-in types users

            if (alertModel.Owner is LoadinUser)
            {
                OwnerTypeId = 1;
            }

            string ServerId = ServerConfig.Instance.MachineId.ToString();
            int productId = 0;
            productId = GetProductId(alertModel.AlertModelId.ProductId);

            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("UpdateAlertModel", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ProductId", productId);
                        command.Parameters.AddWithValue("@ProductAlertId", alertModel.AlertModelId.AlertTypeId);
                        command.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
                        command.Parameters.AddWithValue("@ServerId", ServerId);
                        command.Parameters.AddWithValue("@UserName", alertModel.Owner.Name);
                        command.Parameters.AddWithValue("@AlertSeverityId", (int)alertModel.Severity);
                        command.Parameters.AddWithValue("@AlertDefinitionShortName", alertModel.ShortName);
                        command.Parameters.AddWithValue("@AlertDefinitionDescription", alertModel.LongDescription);

                        conn.Open();
                        command.ExecuteNonQuery();
                        successful = true;
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in Update AlertModel", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in Update alert model");
            }
            return successful;
        }

        /// <summary>
        /// Sends one action type and its destination text to UpdateAlertModelDestinations for an
        /// existing model, and returns true only if the call ran. The text is sent as given;
        /// GetAlertModelBehaviour later splits it on commas, semicolons and spaces. A missing model
        /// or unknown product returns false.
        /// </summary>
        internal bool UpdateAlertModelDestinations(AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool successful = false;

            if (!CheckAlertModelExists(alertModel.AlertModelId))
            {
                return false;
            }

            int productId = 0;
            productId = GetProductId(alertModel.AlertModelId.ProductId);

            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("UpdateAlertModelDestinations", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ProductId", productId);
                        command.Parameters.AddWithValue("@ProductAlertId", alertModel.AlertModelId.AlertTypeId);
                        command.Parameters.AddWithValue("@AlertActionTypeId", alertActionTypeId);
                        command.Parameters.AddWithValue("@ActionDestinationDescription", actionDestinationDescription);

                        conn.Open();
                        command.ExecuteNonQuery();
                        successful = true;
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in Update AlertModel", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in AlertDataStoreAccess.UpdateAlertModelDestinations");
            }
            return successful;
        }

        /// <summary>
        /// Separators used when splitting a stored destination list in GetAlertModelBehaviour. With
        /// RemoveEmptyEntries, "a, b;c" yields a, b and c.
        /// </summary>
        char[] m_emailSeparators = new char[] { ',', ';', ' ' };

        /// <summary>
        /// Loads all alert models with their behaviours, or returns an empty list when the database
        /// is unreachable. For each row the product GUID is resolved to its integer id and the
        /// actions are read by GetAlertModelBehaviour, each on its own connection while this reader
        /// stays open. An exception stops the loop and returns the models built so far.
        /// </summary>
        public List<AlertModel> GetAlertModels()
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            AlertBehaviour alertBehaviour = null;
            AlertModel.ESeverity severity;
            List<AlertModel> alertModels = new List<AlertModel>();
            AlertModel model = null;
            int productId;
            bool successful = false;

            successful = CheckDataBase();

            if (successful)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAlertModels", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            ProductId productGuid = new ProductId(reader["ProductGuid"].ToString());
                            int alertDefinitionId = Convert.ToInt32(reader["ProductAlertId"]);
                            User userName = new User(reader["UserName"].ToString());
                            severity = (AlertModel.ESeverity)Convert.ToInt32(reader["AlertSeverityId"]);
                            string shortName = reader["AlertDefinitionShortName"].ToString();
                            string longDescription = reader["AlertDefinitionDescription"].ToString();
                            // Each row costs one GetProductId lookup plus one behaviour query.
                            productId = GetProductId(productGuid);
                            if (productId > 0)
                            {
                                alertBehaviour = GetAlertModelBehaviour(productId, alertDefinitionId);
                            }
                            else
                            {
                                Tracer.Error("Product not found in database");
                            }
                            model = new AlertModel(productGuid, alertDefinitionId, userName, severity, shortName, longDescription, alertBehaviour);
                            alertModels.Add(model);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in GetAlertModels", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return alertModels;
        }

        /// <summary>
        /// Rebuilds an AlertBehaviour from the rows of GetAlertModelBehaviour. Each row names an
        /// action type and an optional destination list, and each destination becomes a separate
        /// AddAction call. A row with no destinations adds the action with an empty destination; a
        /// row with an empty action type is skipped. Errors are logged, and the method returns
        /// whatever actions were added before them.
        /// </summary>
        private AlertBehaviour GetAlertModelBehaviour(int ProductId, int AlertTypeId)
        {
            AlertBehaviour alertBehaviour = new AlertBehaviour();
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("GetAlertModelBehaviour", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@ProductId", ProductId);
                    command.Parameters.AddWithValue("@ProductAlertId", AlertTypeId);
                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            string strActionTypeid = reader["AlertActionTypeId"].ToString();
                            string strDestinations = reader["ActionDestinationDescription"].ToString();
                            string[] strDest = null;

                            if (!string.IsNullOrEmpty(strDestinations))
                            {
                                // For example, "a;b c" gives three destinations, each added as its
                                // own action entry.
                                strDest = strDestinations.Split(m_emailSeparators,StringSplitOptions.RemoveEmptyEntries);
                            }
                            if (!string.IsNullOrEmpty(strActionTypeid))
                            {
                                // Enum.Parse accepts either a member name or a number such as "2".
                                // Anything else throws, which ends the read and leaves the actions
                                // added so far.
                                AlertBehaviour.EActionType actionTypeId = (AlertBehaviour.EActionType)Enum.Parse(typeof(AlertBehaviour.EActionType), strActionTypeid);
                                if (strDest != null && strDest.Length > 0)
                                {
                                    foreach (string destination in strDest)
                                    {
                                        alertBehaviour.AddAction(actionTypeId, destination);
                                    }
                                }
                                else
                                {
                                    alertBehaviour.AddAction(actionTypeId, string.Empty);
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Get AlertModelBehaviour", exc);
                }
                finally
                {
                    conn.Close();
                }
            }
            return alertBehaviour;
        }

        /// <summary>
        /// Loads one model with its behaviour. Returns null when the product is unknown, no row
        /// matches or the query fails. With several rows the last one wins, and each row loads its
        /// behaviour over a further connection.
        /// </summary>
        internal AlertModel GetAlertModelById(AlertModelId modelId)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            AlertModel model = null;
            AlertModel.ESeverity severity;
            int productId = 0;

            productId = GetProductId(modelId.ProductId);
            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAlertModelById", conn);
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ProductId", productId);
                        command.Parameters.AddWithValue("@ProductAlertId", modelId.AlertTypeId);
                        conn.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            ProductId productGuid = new ProductId(reader["ProductGuid"].ToString());
                            int alertDefinitionId = Convert.ToInt32(reader["ProductAlertId"]);
                            User userName = new User(reader["UserName"].ToString());
                            severity = (AlertModel.ESeverity)Convert.ToInt32(reader["AlertSeverityId"]);
                            string shortName = reader["AlertDefinitionShortName"].ToString();
                            string longDescription = reader["AlertDefinitionDescription"].ToString();
                            AlertBehaviour alertBehaviour = GetAlertModelBehaviour(productId, modelId.AlertTypeId);
                            model = new AlertModel(productGuid, alertDefinitionId, userName, severity, shortName, longDescription, alertBehaviour);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Error("Got Exception in GetAlertModelById", exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in GetAlert Model By Id.");
            }

            return model;
        }

        #region MachinesAndAlerts
        /// <summary>
        /// Every method logs through this property, so a derived class can redirect logging by
        /// overriding it.
        /// </summary>
        protected virtual Tracing Tracer { get { return g_tracer; } }

        /// <summary>
        /// Read as the column name for machine ids in GetAlertMachines, and written as the
        /// parameter name in the AddAlertMachines batch.
        /// </summary>
        protected virtual string MachineIdColumnName { get { return "MachineId"; } }

        /// <summary>
        /// Every query here gets its connection from this method, so overriding it points the whole
        /// class at another database.
        /// </summary>
        protected virtual SqlConnection CreateSqlConnection()
        {
            return SqlClientFactory.CreateConnection();
        }

        /// <summary>
        /// Returns the machine names linked to an alert, passing a fixed table name for the
        /// procedure to use. An error is logged, and the names read so far are returned. It is
        /// virtual, so a derived class may supply its own lookup.
        /// </summary>
        internal virtual List<string> GetAlertMachineNames(AlertId alertId)
        {
            List<string> machineNames = new List<string>();
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("GetAlertMachineNames", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@alertId", alertId.Value);
                    command.Parameters.AddWithValue("@coreTableName", "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status");

                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            machineNames.Add(reader["MachineName"].ToString());
                        }
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Get AlertMachines", exc);
                }
                finally
                {
                    conn.Close();
                }
            }
            return machineNames;
        }

        /// <summary>
        /// Returns the workstation ids linked to an alert, parsed from the string form of the
        /// column named by MachineIdColumnName. CreateAlert calls this for every alert row, each
        /// time on a new connection.
        /// </summary>
        protected List<WorkstationId> GetAlertMachines(AlertId id)
        {
            List<WorkstationId> WorkstationIds = new List<WorkstationId>();
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("GetMachinesByAlertId", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@AlertId", id.Value);

                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        WorkstationId machineId = new WorkstationId(reader[MachineIdColumnName].ToString());
                        WorkstationIds.Add(machineId);
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in Get AlertMachines", exc);
                }
                finally
                {
                    conn.Close();
                }
            }
            return WorkstationIds;
        }

        protected string GetAlertMachinesInsertQuery(int alertId, IList<WorkstationId> wksList)
        {
            StringBuilder Query = new StringBuilder();

            if (wksList != null && wksList.Count > 0)
            {
                foreach (WorkstationId id in wksList)
                {
                    Query.AppendFormat(" EXEC [dbo].[AddAlertMachines] @AlertId = {0}, @{1} = '{2}'",
                        alertId, MachineIdColumnName, id.guid);
                }
            }

            return Query.ToString();
        }

        /// <summary>
        /// Maps a product GUID to its integer id through GetProductId, sending the GUID as a
        /// string. Returns 0 when no row matches or the call fails, and every caller here treats 0
        /// as an unknown product. With several rows, the last one wins. A null productGuid throws
        /// at ToString inside the try, which also gives 0.
        /// </summary>
        protected int GetProductId(ProductId productGuid)
        {
            int productId = 0;

            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand command = SqlClientFactory.CreateCommand("GetProductId", conn);
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@ProductGuid", productGuid.ToString());

                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        productId = Convert.ToInt32(reader["ProductId"]);
                    }
                }
                catch (Exception exc)
                {
                    Tracer.Error("Got Exception in GerProductId", exc);
                }
                finally
                {
                    conn.Close();
                }
            }

            return productId;
        }

        /// <summary>
        /// Probes the database by opening and closing a fresh connection, and returns true only if
        /// Open succeeded. Every open error is swallowed, so callers learn only that the database
        /// is unreachable, not why.
        /// </summary>
        protected bool CheckDataBase()
        {
            bool successful = false;

            SqlConnection conn = null;
            try
            {
                conn = CreateSqlConnection();
                conn.Open();
                successful = true;
            }
            catch
            {
                // Database connection failure
            }
            finally
            {
                conn.Close();
            }

            return successful;
        }

        /// <summary>
        /// Turns the reader's current row into an Alert with its machine list, status and LogTime;
        /// the caller must already have called Read. Returns null only when the result set has no
        /// rows, a case the callers' Read loops never reach. The status integer is cast to
        /// Alert.EStatus without a range check, and a null LogTime would make the DateTime cast
        /// throw.
        /// </summary>
        protected Alert CreateAlert(SqlDataReader reader)
        {
            Alert alert = null;
            if (reader.HasRows)
            {
                // Opens its own connection to read the machines while the caller's reader stays
                // open on its connection.
                List<WorkstationId> wksIds = GetAlertMachines(new AlertId(Convert.ToInt64(reader["AlertId"])));
                ProductId productGuid = new ProductId(reader["ProductGuid"].ToString());
                AlertModelId alertModelId = new AlertModelId(productGuid, Convert.ToInt32(reader["ProductAlertId"]));
                AlertInfo alertInfo = new AlertInfo(alertModelId, wksIds, reader["AlertDescription"].ToString());
                Alert.EStatus status = (Alert.EStatus)Convert.ToInt32(reader["AlertStatusId"]);
                AlertId id = new AlertId(Convert.ToInt64(reader["AlertId"]));
                alert = new Alert(id, alertInfo, (DateTime)reader["LogTime"]);
                alert.Status = status;
            }

            return alert;
        }
        #endregion // MachinesAndAlerts
    }
}
