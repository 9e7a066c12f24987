/*
 * Reads managed-workstation rows from the core status table, narrowed by IP range, MAC address,
 * name, group, an explicit list, or no filter at all. GetManagedWorkstations dispatches on the
 * filter kind. Most branches build one shared SELECT text in GetAllManagedWorkstationsQueryStr and
 * pass it, with a column name and the filter value, to a stored procedure. The group branch
 * instead joins two supplied tables in memory. Any exception in the chosen branch is traced and
 * rethrown as a DataStoreException, and only a successful result reaches FilterTableByServer,
 * which keeps the rows whose server id equals this server's id. GetInstalledManagedWorkstations
 * stands apart: it runs its own parameterised query against each machine's newest log event and
 * returns an empty table instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using Obvilix.Console.Common;
using Obvilix.Core;
using Obvilix.Server.Common;
using System.Text.RegularExpressions;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// WebWakeup data store access decorator class.
    /// It extends console data store access decorator class adding some necessary methods.
    /// This class gives access to the database.
    /// </summary>
    public class WebWakeupDataStoreAccess : DataStoreAccessDecorator
    {
        /// <summary>
        /// Column names are built once here by prefixing the core table name, so the machine name
        /// column becomes the table name followed by "_MachineName". MachineId and Relay stay bare;
        /// Relay is only the alias of the computed column in GetAllManagedWorkstationsQueryStr.
        /// </summary>
        public WebWakeupDataStoreAccess()
            : base(ConsoleDataStoreAccess.CreateServerDataStoreAccess(false))
        {
            m_coreTableName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status";
            m_MachineId = "MachineId";
            m_MachineName = m_coreTableName + "_MachineName";
            m_IPAddresses = m_coreTableName + "_IpAddresses";
            m_MACAddresses = m_coreTableName + "_MacAddresses";
            m_WksAgentLastEvent = m_coreTableName + "_LastCoreEvent";
            m_IsDiscovered = m_coreTableName + "_IsDiscovered";
            m_StatusFlags = m_coreTableName + "_StatusFlags";
            m_ServerIdColumnName = m_coreTableName + "_ServerId";
            m_Relay = "Relay";
            m_CoreVersion = m_coreTableName + "_Version";
            // This is a DataTable.Select expression for FilterTableByServer, of the form server id
            // column name followed by ='<this server id>'. The id is read from ServerConfig once,
            // at construction.
            m_ServerIdFilterQuery = string.Format("{0}='{1}'", m_ServerIdColumnName, Obvilix.Server.Common.ServerConfig.Instance.ServerId.ToString());
        }

        #region Public methods
        /// <summary>
        /// Gets all managed workstations that matches the filter criteria.
        /// </summary>
        /// <param name="filter">The managed workstation filer.</param>
        /// <param name="value1">Filter criteria.</param>
        /// <param name="value2">Feature filter criteria if any. For group filter this is the table with the workstation ids in the group.</param>
        /// <returns>Table with the workstations that matches the criteria</returns>
        public DataTable GetManagedWorkstations(ManagedWksFiler filter, object value1, params object[] value2)
        {
            DataTable wksTable = new DataTable();
            try
            {
                // Each case casts its arguments to the type its helper expects. A wrong type
                // raises InvalidCastException, and an IP range or group call without a second
                // argument fails on value2[0]; both end in the general catch below.
                switch (filter)
                {
                    case ManagedWksFiler.IPRange:
                        wksTable = GetManagedWorkstationsAccordingIPRange(value1, value2[0]);
                        break;
                    case ManagedWksFiler.MACAddress:
                        wksTable = GetManagedWorkstationsAccordingMACAddress((string)value1);
                        break;
                    case ManagedWksFiler.WksName:
                        wksTable = GetManagedWorkstationsAccordingName((string)value1);
                        break;
                    case ManagedWksFiler.WksGroupName:
                        wksTable = GetManagedWorkstationsAccordingGroup((DataTable)value1, (DataTable)value2[0]);
                        break;
                    case ManagedWksFiler.WksList:
                        wksTable = GetManagedWorkstationsAccordingList((System.Collections.Generic.List<string>)value1);
                        break;
                    case ManagedWksFiler.AllWorkstations:
                        wksTable = GetAllManagedWorkstations();
                        break;
                    default:
                        // Unknown filter values are traced and turned into an ArgumentException,
                        // which the first catch wraps like any other failure.
                        m_tracing.Error("Attemt to fileter workstations according an unknown filter type.");
                        throw new ArgumentException(string.Format("Not handled filter type {0}.", filter.ToString()));
                }
            }
            catch (ArgumentException ae)
            {
                // All three handlers trace the error and throw a DataStoreException through
                // PropagateDSAHException, so an error never falls through to the return.
                PropagateDSAHException("Exception in GetManagedWorkstations", ae);
            }
            catch (SqlException se)
            {
                PropagateDSAHException("Exception in GetManagedWorkstations", se);
            }
            catch (Exception e)
            {
                PropagateDSAHException("Exception in GetManagedWorkstations", e);
            }
            // Tables from the stored procedures or the group join are narrowed to this server's
            // rows. A table without the server id column, such as the column-less one returned for
            // a missing IP value, passes through unchanged.
            return FilterTableByServer(wksTable);
        }
        #endregion // Public methods

        private DataTable GetAllManagedWorkstations()
        {
            DataTable wksTable = new DataTable();
            // The whole query text is handed to the stored procedure as a string parameter rather
            // than run directly.
            string queryStr = GetAllManagedWorkstationsQueryStr();
            using (SqlConnection conn = SqlClientFactory.CreateConnection())
            {
                SqlCommand comm = new SqlCommand("GetAllManagedWorkstations", conn);
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.AddWithValue("@queryStr", queryStr);
                SqlDataAdapter dA = new SqlDataAdapter(comm);
                // Fill the data set with the workstation list
                conn.Open();
                dA.Fill(wksTable);
                conn.Close();
            }
            return wksTable;
        }

        /// <summary>
        /// Returns undiscovered workstations whose newest log event for the product named in the
        /// query is absent or is not the uninstall event. The result can be limited to the given
        /// ids; a null or empty wksIds means no id limit.
        /// </summary>
        public DataTable GetInstalledManagedWorkstations(List<WorkstationId> wksIds)
        {
            string fltrStr = "";
            if ((wksIds != null) && (wksIds.Count > 0))
            {
                // Builds one placeholder per id. For example, two ids give " AND ((table.MachineId
                // = @wksId0) OR (table.MachineId = @wksId1))", with the values bound after the
                // command is created.
                fltrStr += " AND (";
                for (int i = 0; i < wksIds.Count; ++i)
                {
                    if (i > 0)
                    {
                        fltrStr += " OR ";
                    }
                    fltrStr += string.Format("({0}.MachineId = @wksId{1})", m_coreTableName, i);
                }
                fltrStr += ")";
            }
            // Two aliases for tbl_LogEvents let the subquery compare the outer log row with rows
            // of the same machine.
            string logAlias = "LE1b6267655_c0de_4057_b801_f9ff8612a9c9";
            string innerLogAlias = "LE2b6267655_c0de_4057_b801_f9ff8612a9c9";
            // Prepare query string.
            string queryStr = "";
            queryStr += "SELECT " + m_coreTableName + ".MachineId,";
            queryStr += m_coreTableName + "_IpAddresses,";
            queryStr += m_coreTableName + "_MachineName,";
            queryStr += m_coreTableName + "_IsDiscovered,";
            queryStr += logAlias + ".ActionEventId as 'tblb6267655_c0de_4057_b801_f9ff8612a9c9_Status_LastCoreEvent' ";
            queryStr += "FROM " + m_coreTableName + " ";
            queryStr += "LEFT OUTER JOIN ";
            queryStr += "tbl_LogEvents " + logAlias + " ";
            queryStr += "ON " + logAlias + ".MachineId=" + m_coreTableName + ".MachineId ";
            // The join keeps only the log row whose TmpStmp equals the machine's maximum TmpStmp
            // for the product. Each workstation therefore pairs with its latest event, or with
            // nulls when it has none.
            queryStr += "AND (" + logAlias + ".TmpStmp = ";
            queryStr += "(SELECT MAX(TmpStmp) FROM tbl_LogEvents " + innerLogAlias + " ";
            queryStr += "WHERE " + logAlias + ".MachineId=" + innerLogAlias + ".MachineId ";
            queryStr += "AND ProductNumberId = [ObvilixCore].[dbo].GetProductIdFromProductGuid('{b6267655-c0de-4057-b801-f9ff8612a9c9}') ";
            queryStr += ")) ";
            // A machine passes when IsDiscovered is null or not 'true', and its latest event is
            // missing or differs from the uninstall event id.
            queryStr += "WHERE ((" + m_IsDiscovered + " is null) ";
            queryStr += "OR (" + m_IsDiscovered + " <> 'true')) ";
            queryStr += "AND (";
            queryStr += "(" + logAlias + ".ActionEventId is null)";
            queryStr += " OR ";
            queryStr += string.Format("(NOT ({0}.ActionEventId = '{1}'))", logAlias, (int)ECoreAgentEvent.EwiEvent_Uninstall);
            queryStr += ")";
            queryStr += fltrStr;
            DataTable wksTable = new DataTable("WorkstationsThatMatch");
            SqlConnection connection = null;
            try
            {
                using (connection = SqlClientFactory.CreateConnection())
                {
                    connection.Open();
                    SqlCommand command = SqlClientFactory.CreateCommand(queryStr, connection);
                    // Parameter names match the @wksId{i} placeholders built above, in the same
                    // order, so each id binds to its own placeholder.
                    if (wksIds != null)
                    {
                        for (int i = 0; i < wksIds.Count; ++i)
                        {
                            command.Parameters.AddWithValue("@wksId" + i, wksIds[i].ToString());
                        }
                    }
                    SqlDataAdapter sDA = new SqlDataAdapter(command);
                    sDA.Fill(wksTable);
                }
            }
            catch (Exception e)
            {
                // Any failure is traced and answered with a fresh empty table of the same name, so
                // callers never see the exception. With a debugger attached, execution breaks here
                // first.
                m_tracer.Error("Cannot fetch data from database. " + e.Message);
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                wksTable = new DataTable("WorkstationsThatMatch");
                return wksTable;
            }
            finally
            {
                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                    connection = null;
                }
            }
            // The IsDiscovered column is dropped so the returned table holds only the id, IP
            // addresses, name and last-event columns.
            wksTable.Columns.Remove(m_IsDiscovered);
            return wksTable;
        }

        #region Private methods.
        /// <summary>
        /// Gets the managed workstations according name.
        /// </summary>
        /// <param name="wksName">Name of the WKS.</param>
        /// <returns>Datatable with all workstation that has that name.</returns>
        private DataTable GetManagedWorkstationsAccordingName(string wksName)
        {
            DataTable wksTable;

            string allWorkstationQuery = GetAllManagedWorkstationsQueryStr();

            // Names longer than 300 characters throw ArgumentException here, before any database
            // call; GetManagedWorkstations wraps it.
            TestInputParameter(ManagedWksFiler.WksName, wksName);

            using (SqlConnection conn = SqlClientFactory.CreateConnection())
            {
                using (SqlCommand comm = new SqlCommand("GetManagedWorkstationsAccordingName", conn))
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    // The procedure receives the name column, the shared query text and the name
                    // to look for.
                    comm.Parameters.AddWithValue("@columnCoreMachineName", m_MachineName);
                    comm.Parameters.AddWithValue("@allWks", allWorkstationQuery);
                    comm.Parameters.AddWithValue("@wksName", wksName);
                    SqlDataAdapter dA = new SqlDataAdapter(comm);

                    // Fill the data set with the workstation list
                    wksTable = new DataTable();
                    conn.Open();
                    dA.Fill(wksTable);
                    conn.Close();
                }
            }

            return wksTable;
        }

        /// <summary>
        /// Gets the managed workstations according MAC address.
        /// </summary>
        /// <param name="macAddress">The mac address.</param>
        /// <returns>Datatable with all workstation that has that MAC.</returns>
        private DataTable GetManagedWorkstationsAccordingMACAddress(string macAddress)
        {
            DataTable wksTable;

            string allWorkstationQuery = GetAllManagedWorkstationsQueryStr();

            using (SqlConnection conn = SqlClientFactory.CreateConnection())
            {
                using (SqlCommand comm = new SqlCommand("GetManagedWorkstationsAccordingMACAddress", conn))
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    // The MAC address goes to the stored procedure as given, together with the MAC
                    // column name and the shared query text.
                    comm.Parameters.AddWithValue("@columnCoreMACAddress", m_MACAddresses);
                    comm.Parameters.AddWithValue("@allwks", allWorkstationQuery);
                    comm.Parameters.AddWithValue("@macAddress", macAddress);
                    SqlDataAdapter dA = new SqlDataAdapter(comm);

                    // Fill the data set with the workstation list
                    wksTable = new DataTable();
                    conn.Open();
                    dA.Fill(wksTable);
                    conn.Close();
                }
            }
            return wksTable;
        }

        /// <summary>
        /// Gets the managed workstations according group.
        /// </summary>
        /// <param name="allManagedWks">The table with all managed workstations.</param>
        /// <param name="wksIdFromGroup">The table with the workstation ids in the group.</param>
        /// <returns>Datatable with all workstation that have the group ID input in the function.</returns>
        private DataTable GetManagedWorkstationsAccordingGroup(DataTable allManagedWks, DataTable wksIdFromGroup)
        {
            // The result schema is built by hand: string id, name, IP, MAC and server id columns,
            // plus Int32 columns for last event and relay.
            var wksData = new DataTable();

            DataColumn wksIdColumn = new DataColumn(m_MachineId, Type.GetType("System.String"));
            wksData.Columns.Add(wksIdColumn);

            DataColumn wksNameColumn = new DataColumn(m_MachineName, Type.GetType("System.String"));
            wksData.Columns.Add(wksNameColumn);

            DataColumn wksIpAddressColumn = new DataColumn(m_IPAddresses, Type.GetType("System.String"));
            wksData.Columns.Add(wksIpAddressColumn);

            DataColumn wksMACAddressColumn = new DataColumn(m_MACAddresses, Type.GetType("System.String"));
            wksData.Columns.Add(wksMACAddressColumn);

            DataColumn wksAgentLastEventColumn = new DataColumn(m_WksAgentLastEvent, Type.GetType("System.Int32"));
            wksData.Columns.Add(wksAgentLastEventColumn);

            DataColumn wksIsRelayColumn = new DataColumn(m_Relay, Type.GetType("System.Int32"));
            wksData.Columns.Add(wksIsRelayColumn);

            DataColumn wksServerIdColumn = new DataColumn(m_ServerIdColumnName, Type.GetType("System.String"));
            wksData.Columns.Add(wksServerIdColumn);

            // Rows are joined in memory on MachineId compared in lower case, so "ABC" matches
            // "abc", and an id listed twice in the group table yields two rows. A null MachineId
            // in either table raises NullReferenceException, which the caller wraps. allManagedWks
            // must hold the raw StatusFlags column; the result carries the derived relay value
            // instead.
            var query = from r in allManagedWks.AsEnumerable()
                        join c in wksIdFromGroup.AsEnumerable()
                        on r.Field<string>(m_MachineId).ToLower()
                              equals
                              c.Field<string>(m_MachineId).ToLower()
                        select new
                        {
                            machineId = r.Field<string>(m_MachineId),
                            serverId = r.Field<string>(m_ServerIdColumnName),
                            machineName = r.Field<string>(m_MachineName),
                            ipAddresses = r.Field<string>(m_IPAddresses),
                            macAddresses = r.Field<string>(m_MACAddresses),
                            wksAgentLastEvent = r.Field<int?>(m_WksAgentLastEvent),
                            relay = r.Field<int?>(m_StatusFlags)
                        };

            foreach (var wks in query)
            {
                var row = wksData.NewRow();

                row[m_IPAddresses] = wks.ipAddresses;

                row[m_MACAddresses] = wks.macAddresses;
                row[m_MachineId] = wks.machineId;
                row[m_MachineName] = wks.machineName;
                row[m_ServerIdColumnName] = wks.serverId;
                // Missing values are written as DBNull.Value, the DataTable null marker.
                if (wks.wksAgentLastEvent == null)
                {
                    row[m_WksAgentLastEvent] = DBNull.Value;
                }
                else
                {
                    row[m_WksAgentLastEvent] = wks.wksAgentLastEvent;
                }

                if (wks.relay == null)
                {
                    row[m_Relay] = DBNull.Value;
                }
                else
                {
                    // Mirrors the SQL CASE in GetAllManagedWorkstationsQueryStr: flags with the
                    // relay bit set give 1. For example, 134217728 | 5 gives 1, while 5 gives 0.
                    row[m_Relay] = (wks.relay & RelayStatusFlag) == RelayStatusFlag ? 1 : 0;
                }

                wksData.Rows.Add(row);
            }
            return wksData;
        }

        /// <summary>
        /// Gets the managed workstations according the workstation list passed in the function.
        /// </summary>
        /// <param name="wksList">The list of workstation ids.</param>
        /// <returns>Datatable with the all the workstations that were in the list that are managed workstations.</returns>
        private DataTable GetManagedWorkstationsAccordingList(System.Collections.Generic.List<string> wksList)
        {
            DataTable wksTable = new DataTable();

            // An empty list returns an empty table without touching the database. A null list
            // throws NullReferenceException, which the caller wraps.
            if (wksList.Count == 0)
            {
                return wksTable;
            }

            string allWorkstationQuery = GetAllManagedWorkstationsQueryStr();
            // For example, ["A","B","C"] becomes A','B','C, the ids separated by
            // quote-comma-quote. The id column below is passed qualified with the table name.
            string workstationList = string.Join("','", wksList.ToArray());

            using (SqlConnection conn = SqlClientFactory.CreateConnection())
            {
                using (SqlCommand comm = new SqlCommand("GetManagedWorkstationsAccordingList", conn))
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@columnCoreMachineId", m_coreTableName + "." + m_MachineId);
                    comm.Parameters.AddWithValue("@allWks", allWorkstationQuery);
                    comm.Parameters.AddWithValue("@wksList", workstationList);
                    SqlDataAdapter dA = new SqlDataAdapter(comm);

                    wksTable = new DataTable();
                    conn.Open();
                    dA.Fill(wksTable);
                    conn.Close();
                }
            }
            return wksTable;
        }

        /// <summary>
        /// Gets the managed workstations according IP range.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <returns>Datatable with the workstation within the ip range.</returns>
        private DataTable GetManagedWorkstationsAccordingIPRange(object value1, object value2)
        {
            DataTable wksTable;

            // A bound that is not a string, or is empty, produces a warning and an empty table
            // with no columns, not an exception.
            string ipFrom = value1 as string;
            string ipTo = value2 as string;

            if (string.IsNullOrEmpty(ipFrom) || string.IsNullOrEmpty(ipTo))
            {
                m_tracing.Warning("Missing IP address value.");
                return new DataTable();
            }

            // Check IP address range.
            string[] ipFromField = ipFrom.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            string[] ipToField = ipTo.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if ((ipFromField.GetUpperBound(0) != 3) ||
                (ipFromField.GetUpperBound(0) != ipToField.GetUpperBound(0)) ||
                (ipFromField[0] != ipToField[0]) ||
                (ipFromField[1] != ipToField[1]))
            {
                m_tracing.Warning("IP address is not valid.");
                throw new ArgumentException("IP range: 1st two octets must be the same.");
            }
            byte testByte;
            bool testResult;
            for (int i = 0; i <= ipFromField.GetUpperBound(0); ++i)
            {
                testResult = byte.TryParse(ipFromField[i], out testByte);
                if (testResult)
                {
                    testResult = byte.TryParse(ipToField[i], out testByte);
                    if (testResult)
                    {
                        continue;
                    }
                }
                m_tracing.Warning("IP address contains non valid characters or IP octet exceeds max. value 255.");
                throw new ArgumentException("IP address contains non valid characters or IP octet exceeds max. value 255.");
            }

            if (byte.Parse(ipFromField[2]) > byte.Parse(ipToField[2]))
            {
                m_tracing.Warning("IP address range is in reverse order.");
                throw new ArgumentException("IP address range is in reverse order.");
            }

            string allWorkstationQuery = GetAllManagedWorkstationsQueryStr();

            using (SqlConnection conn = SqlClientFactory.CreateConnection())
            {
                using (SqlCommand comm = new SqlCommand("GetManagedWorkstationsAccordingIPRange", conn))
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    // The IP column is passed qualified with the core table name, together with
                    // both bounds exactly as the caller wrote them.
                    comm.Parameters.AddWithValue("@columnCoreIPAddresses", m_coreTableName + "." + m_IPAddresses);
                    comm.Parameters.AddWithValue("@allWks", allWorkstationQuery);
                    comm.Parameters.AddWithValue("@ipFrom", ipFrom);
                    comm.Parameters.AddWithValue("@ipTo", ipTo);
                    SqlDataAdapter dA = new SqlDataAdapter(comm);

                    // Fill the data set with the workstation list
                    wksTable = new DataTable();
                    conn.Open();
                    dA.Fill(wksTable);
                    conn.Close();
                }
            }
            return wksTable;
        }

        /// <summary>
        /// Filters the Workstation table by the id of the Server.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>The rows of the table that belong to this server.</returns>
        private DataTable FilterTableByServer(DataTable table)
        {
            // Clone copies only the schema, and ImportRow copies each matching row into it, so the
            // source table is left untouched.
            if (table.Columns.Contains(m_ServerIdColumnName))
            {
                DataTable filtered = table.Clone();
                DataRow[] rows = table.Select(this.m_ServerIdFilterQuery);
                foreach (DataRow row in rows)
                {
                    filtered.ImportRow(row);
                }
                return filtered;
            }
            return table;
        }

        /// <summary>
        /// Gets the all managed workstations query string.
        /// </summary>
        /// <returns>The query string.</returns>
        private string GetAllManagedWorkstationsQueryStr()
        {
            // Computes a Relay column that is 1 when the relay bit is set in the status flags, in
            // the form CASE WHEN (flags&134217728)=134217728 THEN 1 ELSE 0 END.
            string isRelayQueryStr = string.Format("'{0}' = CASE WHEN ({2}&{1})={1} THEN 1 ELSE 0 END ",
                m_Relay, RelayStatusFlag, m_StatusFlags);

            string queryStr = "SELECT ";
            queryStr += string.Format("{0},{1},{2},{3},{4},{5},{6} ",
                m_MachineId, m_MachineName, m_IPAddresses, m_MACAddresses, m_WksAgentLastEvent, isRelayQueryStr, m_ServerIdColumnName);
            queryStr += string.Format("FROM {0} ", m_coreTableName);
            // A row is kept only when it is not marked discovered, its last core event is null or
            // neither 1302 nor 1400, and a core version is present.
            queryStr += string.Format("WHERE (({0} is null) OR ({0} <> 'true')) AND ", m_IsDiscovered);
            queryStr += string.Format("(({0} is null) OR ((NOT ({0} = '1302')) AND (NOT ({0} = '1400')))) AND ", 
                m_WksAgentLastEvent);
            queryStr += string.Format("({0} is not null);", m_CoreVersion);
            return queryStr;
        }

        /// <summary>
        /// Propagates the DSAH exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception.</param>
        private void PropagateDSAHException(string message, Exception ex)
        {
            // Always throws. The error is traced with its cause, then the exception built by
            // CreateDataStoreException from the message and the original exception is thrown.
            m_tracing.Error(message, ex);
            DataStoreException dsae = DataStoreAccessBase.CreateDataStoreException(message, ex);
            throw dsae;
        }

        /// <summary>
        /// Tests the input parameter for characters that should not be included in the parameters.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="value">The value.</param>
        private void TestInputParameter(ManagedWksFiler filter, string value)
        {
            // Only the name and MAC filter kinds are checked; any other kind passes without a
            // test.
            if (filter == ManagedWksFiler.WksName)
            {
                if (value.Length > 300)
                {
                    throw new ArgumentException("The workstation name is longer than 300 characters.");
                }
            }
            else if (filter == ManagedWksFiler.MACAddress)
            {
                // Looks for six colon-separated pairs of hex digits in either case, such as
                // 00:1a:2B:3c:4D:5e. IsMatch accepts the value if the pattern occurs anywhere in
                // it.
                if (!Regex.IsMatch(value, "((\\d|([a-f]|[A-F])){2}:){5}(\\d|([a-f]|[A-F])){2}"))
                {
                    throw new ArgumentException("The workstation MAC address has wrong format.");
                }
            }
        }

        #endregion // Private methods.

        #region Private variables.
        // Status flag that marks a workstation as relay.
        private const int RelayStatusFlag = 134217728;
        // Name of the core table
        private string m_coreTableName;
        /// <summary>
        /// Unprefixed column name, used as the join key in the group filter and as the first column
        /// of the shared query.
        /// </summary>
        private string m_MachineId;
        private string m_MachineName;
        private string m_IPAddresses;
        private string m_MACAddresses;
        private string m_WksAgentLastEvent;
        private string m_IsDiscovered;
        /// <summary>
        /// Alias of the computed relay column, not a stored column.
        /// </summary>
        private string m_Relay;
        /// <summary>
        /// Raw status flags column from which the relay value is derived.
        /// </summary>
        private string m_StatusFlags;
        private string m_ServerIdColumnName;
        /// <summary>
        /// Select expression fixed at construction and applied by FilterTableByServer.
        /// </summary>
        private string m_ServerIdFilterQuery;
        private string m_CoreVersion;
        /// <summary>
        /// Tracer used by the filter methods and by PropagateDSAHException.
        /// </summary>
        private Obvilix.Console.Common.Tracing m_tracing = new Obvilix.Console.Common.Tracing(
            "CoreConsole", "WebWakeupDataStoreAccess");
        #endregion // Private variables.
    }
}
