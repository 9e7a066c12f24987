/*
 * Builds in-memory event filters and writes, removes or clears them in SQL Server over one shared
 * connection. CreateFilter turns product-event keys into clauses with id 0 and wraps them in a
 * BasicEventFilter. CreateFilterInDB then inserts a filter row, one row per clause and one row per
 * clause workstation inside a single transaction, and commits only after all of those inserts
 * succeed. Every database use goes through the Connection property, which first tries to open the
 * connection. The clear and remove calls hide database errors, while the create path lets them
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Data;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// It is the class implements IEventFilterFactory. 
    /// EventFilterManager class takes responsibility of creating an event filter 
    /// from an input ProductId and EventIDs. Also, EventFilterManager creates a filter in DB.
    /// </summary>
    public class EventFilterManager : IDisposable, IEventFilterFactory
    {
        private SqlConnection m_connection;

        private SqlConnection Connection
        {
            get
            {
                // A failed open is swallowed inside this call, so the caller gets back a
                // connection that is still closed and fails later, when a command runs on it.
                TryOpenDatabaseIfRequired();
                return m_connection;
            }
            set
            {
                m_connection = value;
            }
        }

        /// <summary>
        /// The supplied connection is used as given and is closed by Dispose.
        /// </summary>
        public EventFilterManager(SqlConnection conn)
        {
            Connection = conn;
        }

        public EventFilterManager(string connString)
        {
            Connection = new SqlConnection(connString);

        }
        /// <summary>
        /// Dispose(false) performs no cleanup.
        /// </summary>
        ~EventFilterManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void TryOpenDatabaseIfRequired()
        {
            try
            {
                if(m_connection != null &&  m_connection.State != ConnectionState.Open)
                {
                    m_connection.Open();
                }
            }
            catch(SqlException)
            {
            }
        }


        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The connection is closed and released only if it is currently open; a closed
                // connection stays referenced.
                if(m_connection != null && m_connection.State == ConnectionState.Open)
                {
                    m_connection.Close();
                    m_connection = null;
                }
            }
        }

        /// <summary>
        /// Creates a filter based on the input ProductEventIds. The created filter is not stored in DB.
        /// </summary>
        /// <param name="ProductEventIdDict"></param>
        /// <returns></returns>
        public EventFilter CreateFilter(Dictionary<ProductEventId, List<WorkstationId>> ProductEventIdDict)
        {
            EventFilter res = null;


            List<EventFilterClause> lstEventFilterClause = new List<EventFilterClause>();
            foreach(var kvp in ProductEventIdDict)
            {
                // Each dictionary entry becomes one clause whose workstation list is the entry's
                // value, sorted in place by the clause constructor.
                var clause = new EventFilterClause(0 /* FilterClauseId = 0 : not created in DB yet. */,
                    kvp.Key.ProductId, kvp.Key.EventCode, kvp.Value);
                lstEventFilterClause.Add(clause);
            }
            res = new BasicEventFilter(0 /* FilterId = 0 : not created in DB yet. */, lstEventFilterClause);
            
            return res;
        }


        /// <summary>
        /// Overload of CreateFilter factory method. In this method, all workstations are set to 
        /// the Wks Ids of each ProductEventId object.
        /// </summary>
        /// <param name="ProductEventIdList"></param>
        /// <returns></returns>
        public EventFilter CreateFilter(List<ProductEventId> ProductEventIdList)
        {
            var productEventIdDict = new Dictionary<ProductEventId, List<WorkstationId>>();
            // One list holding AnyWorkstationId is shared by every clause built here, so a change
            // made to it through one clause shows in all of them.
            var lstWksId = new List<WorkstationId>();
            lstWksId.Add(ObvilixCoreConstants.AnyWorkstationId);

            // Fill up the dictionary
            foreach(ProductEventId pEvtId in ProductEventIdList)
            {
                // A ProductEventId that appears twice in the input makes Dictionary.Add throw
                // ArgumentException.
                productEventIdDict.Add(pEvtId, lstWksId);
            }

            return CreateFilter(productEventIdDict);
        }

        public void ClearAllFilters()
        {
            try
            {
                // Errors are swallowed, including those from a connection that failed to open, so
                // the caller cannot tell whether the tables were cleared.
                using(SqlCommand commandRunner = SqlClientFactory.CreateCommand("ClearFilterTables", Connection))
                {
                    commandRunner.CommandType = CommandType.StoredProcedure;
                    commandRunner.ExecuteNonQuery();
                }
            }
            catch(Exception)
            {
                // Ignore any DB excpetion.
            }
        }

        public bool RemoveFilter(int filterId)
        {
            int count = 0;
            try
            {
                using(SqlCommand commandRunner = SqlClientFactory.CreateCommand("RemoveFilter", Connection))
                {
                    commandRunner.CommandType = CommandType.StoredProcedure;
                    commandRunner.Parameters.AddWithValue("@FilterId", filterId);
                    count = commandRunner.ExecuteNonQuery();
                }
            }
            catch(Exception)
            {
                // Ignore any DB excpetion.
            }
            // A failed call leaves count at 0 and gives false. A result of -1, which
            // ExecuteNonQuery reports when row counting is off, gives true.
            return (count != 0);
        }

        // Wks can create a new filter
        public int CreateFilterInDB(EventFilter eventFilter)
        {
            // Only BasicEventFilter carries the clause list used here; any other filter type gives
            // 0 and writes nothing.
            var basicEventFilter = eventFilter as BasicEventFilter;

            int filterId = 0;

            if(basicEventFilter == null)
            {
                return filterId;
            }

            // BeginTransaction needs an open connection, so a failed open surfaces here as an
            // exception. Any exception leaves the using block without Commit, and disposing the
            // uncommitted transaction rolls back the rows already inserted.
            using(SqlTransaction transaction = Connection.BeginTransaction())
            {
                // 1. Create a filter record in tbl_Filters and return FilterId.
                filterId = CreateFilterRecordWithTransaction(transaction);

                if(filterId != 0)
                {
                    // 2. Create filter clause records from EventFilterClauses in a given eventFilter object.
                    CreateFilterClauseRecordWithTransaction(filterId, basicEventFilter.EventFilterClauseList, transaction);
                }
                else
                {
                    throw new Obvilix.Console.Common.DataStoreException("Failed to create a filter record in the tbl_Filters.");
                }

                // DB write is commited at this point.
                transaction.Commit();
            }

            return filterId;
        }
        
        private int CreateFilterRecordWithTransaction( SqlTransaction transaction )
        {
            int newId = 0;

            using( SqlCommand commandRunner = SqlClientFactory.CreateCommand( CreateFilterCommandFormat, Connection ) )
            {
                // On a connection with a pending local transaction, SqlClient requires each
                // command to be enlisted in that transaction, or it throws
                // InvalidOperationException.
                commandRunner.Transaction = transaction;
                commandRunner.CommandType = CommandType.Text;
                // SCOPE_IDENTITY returns numeric(38,0), which ADO.NET reads as decimal, so it must
                // be unboxed as decimal before narrowing to int.
                newId = ( int )( decimal )commandRunner.ExecuteScalar();
                if( newId == 0 )
                {
                    throw new DataStoreException
                        ( "Failed to INSERT record into tbl_Filters. " + commandRunner.CommandText );
                }
            }

            return newId;
        }

        private void CreateFilterClauseRecordWithTransaction(
            int filterId, List<EventFilterClause> filterClauseList, SqlTransaction transaction )
        {
            // Loop through the list of EventFilterClause in a given object and create a record for each.
            foreach(var eventFilterClause in filterClauseList)
            {
                int newId = 0;
                int index = 0;
                // The filter id, index and event id are integers formatted straight into the SQL
                // text. The product id string is passed as the @ProductGuid parameter, and a
                // database function maps it to the numeric product id. Example: filterId 7 and
                // event 12 give "VALUES (7, 0, 12, @ProductNumberId)".
                using(
                    SqlCommand commandRunner = SqlClientFactory.CreateCommand(
                        String.Format(
                            CreateFilterClauseCommandFormat,
                            filterId,
                            index,
                            eventFilterClause.ActionEventId ),
                        Connection ) )
                {
                    commandRunner.Transaction = transaction;
                    commandRunner.CommandType = CommandType.Text;
                    commandRunner.Parameters.AddWithValue( "@ProductGuid", Convert.ToString( eventFilterClause.ProductId ) );
                    newId = ( int )( decimal )commandRunner.ExecuteScalar();
                    if(newId == 0)
                    {
                        throw new Obvilix.Console.Common.DataStoreException("Failed to INSERT record into tbl_FilterClauses. " + commandRunner.CommandText);
                    }

                    //Add a row to tbl_FilterClauseWorkstations
                    this.CreateFilterClauseWorkstationsRecordWithTransaction( newId, eventFilterClause.FilteredWorkstations, transaction );
                }
            }
        }


        private static string GetFiltersFromProductId = "Declare @ProductNumberId int Set @ProductNumberId=ObvilixCore.dbo.GetProductIdFromProductGuid('{0}'); " +
            "SELECT FilterId FROM tbl_Filters WHERE FilterId IN (SELECT FilterId FROM tbl_FilterClauses WHERE ProductNumberId = @ProductNumberId)";


        /// <summary>
        /// Inserts a row using only the column defaults and returns its new identity value in the
        /// same batch.
        /// </summary>
        private static string CreateFilterCommandFormat = "INSERT tbl_Filters DEFAULT VALUES " +
                                                           "SELECT SCOPE_IDENTITY();";
        private static string CreateFilterClauseCommandFormat = "Declare @ProductNumberId int Set @ProductNumberId=ObvilixCore.dbo.GetProductIdFromProductGuid(@ProductGuid); " +
            "INSERT INTO tbl_FilterClauses(FilterId, ClauseId, ActionEventId, ProductNumberId) " +
        "VALUES ({0}, {1}, {2}, @ProductNumberId); SELECT SCOPE_IDENTITY();";

        /// <summary>
        /// {0} numbers the machine-id parameter and {1} is the clause id, so the statements for
        /// several workstations can share one batch.
        /// </summary>
        private static string CreateFilterClauseWorkstationsCommandFormat = "INSERT INTO tbl_FilterClauseWorkstations(MachineId, FilterClauseId) " +
                                                      "VALUES (@MachineId{0}, {1});";
        /// <summary>
        /// ProductId is produced by a database function applied to the stored ProductNumberId
        /// column.
        /// </summary>
        private static string GetFilterClausesByFilterIdCommandFormat = "SELECT FilterClauseId, ActionEventId, dbo.GetProductIdFromProductGuid(ProductNumberId) as ProductId FROM tbl_FilterClauses WHERE FilterId = {0}";
        private static string GetFilterClauseWorkstationsByFilterClauseIdCommandFormat = "SELECT MachineId FROM tbl_FilterClauseWorkstations WHERE FilterClauseId = {0}";

        // Line the list of workstation Ids and create a row for each work Id
        private void CreateFilterClauseWorkstationsRecordWithTransaction(
            int filterClauseId, List<WorkstationId> lstWksId, SqlTransaction transaction)
        {
            // Builds one batch with one INSERT per workstation; reading machineIds.Count before
            // each Add gives each statement its own parameter index. Example: two workstations for
            // clause 42 give "VALUES (@MachineId0, 42);" and "VALUES (@MachineId1, 42);", and
            // @MachineId0 and @MachineId1 are bound below to the workstation strings.
            var sb = new StringBuilder();
            var machineIds = new List<string>();
            // Loop through the list of workstations in the object.
            foreach(var wksId in lstWksId)
            {
                sb.AppendLine( string.Format( CreateFilterClauseWorkstationsCommandFormat, machineIds.Count, filterClauseId ) );
                machineIds.Add( Convert.ToString( wksId ) );
            }

            // An empty list issues no command, so the clause gets no workstation rows.
            if(machineIds.Count == 0)
                return;

            using(SqlCommand commandRunner = SqlClientFactory.CreateCommand( sb.ToString(), Connection ))
            {
                commandRunner.Transaction = transaction;
                commandRunner.CommandType = CommandType.Text;
                for(int i = 0; i < machineIds.Count; i++)
                    commandRunner.Parameters.AddWithValue( "@MachineId" + i, machineIds[i] );
                commandRunner.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Reads a filter back in two passes: the clause rows first, then the workstation rows of
        /// each clause.
        /// </summary>
        private EventFilter GetFilterByIdWithTransaction( int filterId, SqlTransaction transaction )
        {
            // 1. Get FilterClause information by the filterId
            var aryFilterClause = new List<EventFilterClause>();
            var rebuiltFilterClauses = new List<EventFilterClause>();

            using(SqlCommand commandRunner = SqlClientFactory.CreateCommand(
                String.Format( GetFilterClausesByFilterIdCommandFormat, filterId ), Connection ))
            {
                commandRunner.Transaction = transaction;
                commandRunner.CommandType = CommandType.Text;
                // This reader is closed before the per-clause queries run, because a connection
                // without multiple active result sets allows only one open reader.
                using(SqlDataReader reader = commandRunner.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        int filterClauseId = (int)reader["FilterClauseId"];
                        int actionEventId = (int)reader["ActionEventId"];
                        var productId = new ProductId( reader["ProductId"] as String );

                        // Clauses are first built with empty workstation lists and are rebuilt
                        // below once their workstations are known.
                        var filteredWorkstations = new List<WorkstationId>();
                        var filterClause = new EventFilterClause( filterClauseId, productId,
                                                                  actionEventId, filteredWorkstations );
                        aryFilterClause.Add( filterClause );
                    }
                }

                // 2. Get the workstation list which is being filtered for an each filter clause.
                if(aryFilterClause.Count > 0)
                {
                    foreach(EventFilterClause filterClause in aryFilterClause)
                    {
                        var filteredWorkstations = new List<WorkstationId>();

                        // A. In order to get list of workstations, query FilterClauseWorkstation tables
                        // and get the Workstation records.
                        using(SqlCommand commandRunnerForFCW = SqlClientFactory.CreateCommand(
                            string.Format( GetFilterClauseWorkstationsByFilterClauseIdCommandFormat, filterClause.FilterClauseId ), Connection ))
                        {
                            commandRunnerForFCW.Transaction = transaction;
                            commandRunnerForFCW.CommandType = CommandType.Text;
                            using(SqlDataReader readerForFCW = commandRunnerForFCW.ExecuteReader())
                            {
                                while(readerForFCW.Read())
                                {
                                    var workstationId = new WorkstationId( readerForFCW["MachineId"].ToString() );
                                    filteredWorkstations.Add( workstationId );
                                }
                            }
                        }

                        // The rebuilt clause sorts its workstation list, which gives the order
                        // that Equals compares.
                        var rebuiltClause = new EventFilterClause( filterClause.FilterClauseId, 
                            filterClause.ProductId, filterClause.ActionEventId, filteredWorkstations );

                        rebuiltFilterClauses.Add( rebuiltClause );
                    }
                }

                // Creates BasicEventFilter and returns
                EventFilter returnFilter = new BasicEventFilter( filterId, rebuiltFilterClauses );
                // When no clause rows exist, the filter carries an empty clause list.
                return returnFilter;
            }
        }
    }
}
