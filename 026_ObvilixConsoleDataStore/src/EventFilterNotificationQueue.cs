/*
 * Reads and clears the matched-event records that the database keeps for each event filter.
 * PopRecentEventFilterMatches runs a stored procedure, turns each returned row into a
 * WorkstationProductEvent and groups the events by filter id. The two clear methods delete the
 * matches of every filter or of one filter. Each call reaches the shared connection through the
 * Connection property, which tries to open it first, and database errors are traced instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Obvilix.Console.SDK;
using System.Xml;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
    public class EventFilterNotificationQueue
    {
        private SqlConnection m_connection;

         /// <summary>
         /// Shared by all three public methods to record failures.
         /// </summary>
         Tracing m_Tracer = new Tracing("DataStore", "EventNotificationQueue");

        /// <summary>
        /// The connection referenced by a data access object.
        /// </summary>
        private SqlConnection Connection
        {
            get
            {
                TryOpenDatabaseIfRequired();
                return m_connection;
            }
            set
            {
                m_connection = value;
            }
        }

        /// <summary>
        /// The connection is stored without being opened; the first use through Connection opens
        /// it.
        /// </summary>
        public EventFilterNotificationQueue(SqlConnection conn)
        {
            Connection = conn;
        }

        //Purges entries in table matches
        public void ClearAllMatches()
        {
            // The command is created outside the try, so only failures in setting it up or running
            // it are traced. As Text, the batch holds just the procedure name, which SQL Server
            // runs as a procedure call.
            using (SqlCommand command = new SqlCommand("DeleteAllMatches", Connection))
            {
                try
                {
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    m_Tracer.Trace("EventNotificationQueue::ClearAllMatches: cannot delete matches from tbl_MatchedEvents.");
                }
            }
        }


        public void ClearMatches(BasicEventFilter filter)
        {
            using (SqlCommand command = new SqlCommand("DeleteMatches", Connection))
            {
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // A null filter throws here, inside the try, so it is traced like a database
                    // error.
                    command.Parameters.AddWithValue("@filterId", filter.FilterId);
                    command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    m_Tracer.Trace("EventNotificationQueue::ClearAllMatches: cannot delete matches from tbl_MatchedEvents.");
                }
            }
        }

        //Retrieves filterId/WORKSTATIONEvent KVPs by popping all entries in the table matches table
        public Dictionary<int, List<WorkstationProductEvent>> PopRecentEventFilterMatches()
        {
            Dictionary<int, List<WorkstationProductEvent>> returnDictionary = new Dictionary<int, List<WorkstationProductEvent>>();

            DataTable dt = new DataTable();

            List<WorkstationProductEvent> productEventList = null;

            try
            {
                using (SqlCommand command = SqlClientFactory.CreateCommand("PopRecentEventFilterMatches", Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    // Fill opens a closed connection itself and closes it again afterwards; a
                    // connection that is already open stays open.
                    adapter.Fill(dt);
                }

                foreach (DataRow row in dt.Rows)
                {
                    //Convert Data Row to KVP of Filter & Event
                    XmlDocument data = new XmlDocument();
                    // A null resolver stops the XML loader from fetching external entities or
                    // DTDs.
                    data.XmlResolver = null;

                    // A DBNull or empty XMLData value leaves an empty XmlDocument on the event.
                    if (!(row["XMLData"] is System.DBNull))
                    {
                        string xmlData = (string)row["XMLData"];
                        if( !string.IsNullOrEmpty( xmlData ) )
                        {
                            data.LoadXml(xmlData);
                        }
                    }
                    // The casts need LogEventId to be bigint, ActionEventId to be int and both log
                    // times to be datetime. A mismatch throws InvalidCastException and ends the
                    // loop through the catch below.
                    WorkstationProductEvent pEvent = new WorkstationProductEvent(
                        (long)row["LogEventId"],
                        new WorkstationId(row["MachineId"].ToString()),
                        new ProductEventId(
                            new ProductId(row["ProductGuid"].ToString()),
                            (int)row["ActionEventId"]),
                            (DateTime)row["wksLogTime"],
                        (DateTime)row["ServerLogTime"], data );

                    int filterId = (int)row["FilterId"];

                    productEventList = null;
                    // Groups events by filter id in row order. Example: rows for filters 3, 5 and
                    // 3 give {3: [first, third], 5: [second]}.
                    if (returnDictionary.TryGetValue(filterId, out productEventList))
                    {
                        productEventList.Add(pEvent);
                    }
                    else
                    {
                        productEventList = new List<WorkstationProductEvent>();
                        productEventList.Add(pEvent);
                        returnDictionary.Add(filterId, productEventList);
                    }
                }
            }
            catch (Exception e)
            {
                // After a failure the events gathered from earlier rows are still returned, so the
                // result may be partial or empty.
                m_Tracer.Trace("Failed to obtain matched filters from a database.", e);
            }
            
            return returnDictionary;
        }

        /// <summary>
        /// If the connection is not open, tries to open it.
        /// </summary>
        private void TryOpenDatabaseIfRequired()
        {
            try
            {
                if (m_connection != null && m_connection.State != ConnectionState.Open)
                {
                    m_connection.Open();
                }
            }
            catch (SqlException)
            {
            }
        }

    }
}
