/*
 * Reads alert history from the reporting database through the GetAlertsHistory stored procedure,
 * filtered by date range, status, severity, alert model and workstation. Dates are clamped to the
 * SQL datetime range, and the status and severity lists become comma-separated integer strings. An
 * optional workstation list is bulk-copied into a session temporary table whose name is passed to
 * the procedure. With workstations, each returned AlertId is reloaded through GetAlertById;
 * without them, rows are mapped directly by CreateAlert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using System.Text;

using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

using ProductId = Obvilix.Console.Common.ProductId;
using SqlClientFactory = Obvilix.Console.DataStore.SqlClientFactory;

namespace Obvilix.Core.Server.Alerts
{
    /// <summary>
    /// Reporting module uses the Data store
    /// </summary>
    public class AlertsReportingDataStoreaAccess : AlertsDataStoreAccess
    {
        #region Private Fields

        /// <summary>
        /// Tracer object
        /// </summary>
        private static Tracing g_tracer = new Tracing("CoreServer", "AlertsReportingDataStoreAccess");

        #endregion

        #region Internal Methods

        /// <summary>
        /// Gets the Alert History details based on search filter criteria.
        /// </summary>
        /// <param name="startDate">Start Date</param>
        /// <param name="endDate">End Date</param>
        /// <param name="Status">Alert Status List</param>
        /// <param name="Severity">Alert Severity List</param>
        /// <param name="alertModelID">Alert Model </param>
        /// <param name="wksList">Workstation id list</param>
        /// <returns>Alert History list according search filter</returns>
        internal List<Alert> GetAlertsHistory(DateTime startDate, DateTime endDate,
            List<Alert.EStatus> Status, List<AlertModel.ESeverity> Severity, AlertModelId alertModelID, List<WorkstationId> wksList)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name +  " entered.");

            // SqlDateTime only covers years 1753 to 9999, so a value such as DateTime.MinValue is
            // pulled to the nearest bound rather than being sent out of range as a datetime
            // parameter.
            if (startDate < SqlDateTime.MinValue.Value)
            {
                startDate = SqlDateTime.MinValue.Value;
            }

            if (endDate > SqlDateTime.MaxValue.Value)
            {
                endDate = SqlDateTime.MaxValue.Value;
            }

            List<Alert> alertHistory = new List<Alert>();

            Alert alert = null;
            StringBuilder strStatus = new StringBuilder();
            StringBuilder strSeverities = new StringBuilder();
            ProductId alertProductId = null;
            int productId = 0;
            int alertTypeId = 0;

            bool isDatabaseConnected = false;

            string tmpTable = string.Empty;
            // If CheckDataBase reports no database, nothing is queried and the empty list is
            // returned.
            isDatabaseConnected = this.CheckDataBase();

            if (isDatabaseConnected)
            {
                if (Status != null)
                {
                    foreach (Alert.EStatus statusFilter in Status)
                    {
                        // Statuses whose values are 1 and 3 build "1,3,", and the trailing comma
                        // is removed below, giving "1,3"; a null or empty list leaves an empty
                        // string.
                        strStatus.Append((int)statusFilter);
                        strStatus.Append(",");
                    }
                }

                if (strStatus.Length > 0)
                {
                    strStatus.Remove(strStatus.Length - 1, 1);
                }

                if (Severity != null)
                {
                    foreach (AlertModel.ESeverity serverityFilter in Severity)
                    {
                        strSeverities.Append((int)serverityFilter);
                        strSeverities.Append(",");
                    }
                }

                if (strSeverities.Length > 0)
                {
                    strSeverities.Remove(strSeverities.Length - 1, 1);
                }

                // Without an alert model, productId and alertTypeId stay 0 and are passed to the
                // procedure as 0.
                if (alertModelID != null)
                {
                    alertProductId = alertModelID.ProductId;
                    productId = this.GetProductId(alertProductId);
                    alertTypeId = alertModelID.AlertTypeId;
                }

                using (SqlConnection sqlConnection = this.CreateSqlConnection())
                {
                    sqlConnection.Open();

                    // The "#" prefix makes a local temporary table visible only to this
                    // connection's session, so creation, bulk copy and the procedure call must use
                    // the same open sqlConnection, in this order. Failures here sit outside the
                    // try below and reach the caller.
                    if (wksList != null && wksList.Count > 0)
                    {
                        tmpTable = MakeTmpTableName("AlertWks");
                        DataTable dt = MakeTableFromList(tmpTable, wksList);
                        SqlBulkCopy bulkCpy = GetBulkCpyObj(sqlConnection, tmpTable);
                        StringBuilder strTableCreator = new StringBuilder(128);
                        strTableCreator.AppendFormat("CREATE TABLE #{0} (MachineId uniqueidentifier PRIMARY KEY)", tmpTable);
                        SqlCommand tableCreateCommand = SqlClientFactory.CreateCommand(strTableCreator.ToString(), sqlConnection);
                        tableCreateCommand.ExecuteNonQuery();
                        bulkCpy.WriteToServer(dt);
                    }

                    // The procedure receives the temporary table name without the "#" prefix.
                    SqlCommand command = SqlClientFactory.CreateCommand("GetAlertsHistory", sqlConnection);

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@dtStartDate", startDate);
                        command.Parameters.AddWithValue("@dtEndDate", endDate);
                        command.Parameters.AddWithValue("@Status", strStatus.ToString());
                        command.Parameters.AddWithValue("@Severities", strSeverities.ToString());
                        command.Parameters.AddWithValue("@ProductID", productId);
                        command.Parameters.AddWithValue("@AlertTypeID", alertTypeId);
                        // tmpTable is still the empty string when no workstation list was given.
                        command.Parameters.AddWithValue("@tempTableName", tmpTable);

                        SqlDataReader reader = command.ExecuteReader();

                        while (reader.Read())
                        {
                            // With a workstation filter, only the AlertId column of each row is
                            // read, and the alert is built by a separate GetAlertById lookup.
                            // Otherwise CreateAlert builds the alert from the current row.
                            if (wksList != null && wksList.Count > 0)
                            {
                                AlertId alertId = new AlertId(Convert.ToInt64(reader["AlertId"]));
                                if (alertId != null)
                                {
                                    alert = GetAlertById(alertId);
                                    alertHistory.Add(alert);
                                }
                            }
                            else
                            {
                                alert = this.CreateAlert(reader);
                                alertHistory.Add(alert);
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // Errors while running or reading are logged and not rethrown, so the
                        // caller gets whatever alerts were collected before the failure.
                        Tracer.Error("Got Exception in Get AlertsHistory", exp);
                    }
                    finally
                    {
                        // The using block would dispose the connection as well, so this close only
                        // ends it earlier.
                        sqlConnection.Close();
                    }
                }
            }

            return alertHistory;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Makes tracing in the base class go to this class's shared static tracer.
        /// </summary>
        protected override Tracing Tracer
        {
            get { return AlertsReportingDataStoreaAccess.g_tracer; }
        }

        /// <summary>
        /// Overrides the base class's machine id column name with WorkstationGuid for this
        /// reporting store.
        /// </summary>
        protected override string MachineIdColumnName
        {
            get { return "WorkstationGuid"; }
        }

        /// <summary>
        /// Creates SQL Connection
        /// </summary>
        /// <returns>SQL Connection</returns>
        protected override SqlConnection CreateSqlConnection()
        {
            // Each call returns a new, unopened connection built from the configured RDB
            // connection string. The caller opens it and owns its disposal, as GetAlertsHistory
            // does with its using block.
            return new SqlConnection(ServerConfig.Instance.DataStore.RDBConnectionString);
        } 

        #endregion
    }
}
