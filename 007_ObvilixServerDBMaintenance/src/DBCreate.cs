/*
 * Builds the Obvilix SQL Server databases from script files under DBCommon.DBCreateScriptsPath,
 * using SMO server connections made from one connection string. HandleCreate runs the
 * OperationalDatabase scripts inside one transaction. It then checks that tbl_Alerts exists in
 * ObvilixCore, creates a master key and commits. HandleCreateReportingDatabase runs only the first
 * ReportingDatabase script and then sets the ObvilixCoreReporting file growth. Failures at each
 * stage are logged through the DBCreate tracer and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace Obvilix.Server.DBMaintenance
{
	public class DBCreate
	{
        /// <summary>
        /// Regular expression for one or more decimal digits, published read-only through
        /// ScriptNumberFilter.
        /// </summary>
        const string m_ScriptNumberFilter = @"\d+";
        /// <summary>
        /// Password that DoCreateDatabase passes to CreateMasterKey, which doubles any quotes in it
        /// before building the SQL text.
        /// </summary>
        const string m_MasterKeyPassword = "<master-key-password>";
		public string ScriptNumberFilter
		{
			get
			{
				return m_ScriptNumberFilter;
			}
		}
		
		// Connection string to the database containing everything
        public string ConnectionString { get; private set; }

		public string ODBVersion { get; private set; }  // Operational Database Version

        private Obvilix.Console.Common.Tracing m_TracerDBCreate = new Obvilix.Console.Common.Tracing("DBMaintenance", "DBCreate");

		public DBCreate(string connStr, string odbVersion)
		{
			// The checked condition holds only for a null odbVersion, which matches the message
			// that a version argument is not supported here.
			m_TracerDBCreate.Assert(odbVersion == null, "dbVersion parameter is not implemented in the DBCreate.");
            ConnectionString = connStr;
			ODBVersion = odbVersion;
		}
		
        public void HandleCreate()
		{
			m_TracerDBCreate.Trace("Started HandleCreate()");
			
            // The folder name is appended directly to DBCreateScriptsPath, and no separator is
            // added here.
            System.Collections.Generic.List<string> opdbScripts = DBCommon.GetScriptFiles(DBCommon.DBCreateScriptsPath + @"OperationalDatabase");
			DoCreateDatabase(opdbScripts);
		}

        public void HandleCreateReportingDatabase()
        {
            m_TracerDBCreate.Trace("Started HandleCreateReportingDatabase()");
            System.Collections.Generic.List<string> rdbScripts = DBCommon.GetScriptFiles(DBCommon.DBCreateScriptsPath + @"ReportingDatabase");
            // RemoveRange keeps only index 0. For example, with 3 scripts it removes 2 entries
            // starting at index 1, leaving one. With an empty list the count is -1 and RemoveRange
            // throws ArgumentOutOfRangeException.
            rdbScripts.RemoveRange(1, rdbScripts.Count - 1);//Consider only the 1st script for RDB
            ExecuteReportingDatabaseScripts(rdbScripts);
        }
        
        /// <summary>
        /// No transaction is begun here, unlike in DoCreateDatabase.
        /// </summary>
        private void ExecuteReportingDatabaseScripts(List<string> scripts)
        {
            Microsoft.SqlServer.Management.Common.ServerConnection sqlConn=new Microsoft.SqlServer.Management.Common.ServerConnection();
            sqlConn.ConnectionString = ConnectionString;

            Microsoft.SqlServer.Management.Smo.Server srv = new Microsoft.SqlServer.Management.Smo.Server(sqlConn);
            try
            {
                m_TracerDBCreate.Trace("About to create tables in ExecuteReportingDatabaseScripts().");
                DBCommon.ReadAndExecuteScripts(srv, scripts);
                //Set the file growth option to 100MB.
                m_TracerDBCreate.Trace("About to set the RDB file size growth.");
                Microsoft.SqlServer.Management.Smo.FileGrowthType fileGrowthType = Microsoft.SqlServer.Management.Smo.FileGrowthType.KB;
                // With the KB unit, 102400 means 102400 / 1024 = 100 MB of growth per step, as the
                // comment above says.
                DBCommon.TestOrChangeDBFileGrowth(srv, "ObvilixCoreReporting", 102400, fileGrowthType);

                m_TracerDBCreate.Trace("ExecuteReportingDatabaseScripts finished successfully.");
            }
            catch (Microsoft.SqlServer.Management.Common.ExecutionFailureException)
            {            
                m_TracerDBCreate.Error("Create RDB failed: failed execution");
                throw;
            }
            catch (Microsoft.SqlServer.Management.Common.ConnectionFailureException)
            {
                m_TracerDBCreate.Error("Create RDB failed:  connection failure");
                throw;
            }
            catch (SqlException)
            {
                m_TracerDBCreate.Error("Create RDB failed: SQl exception");
                throw;
            }
            catch (Exception)
            {
                m_TracerDBCreate.Error("Create RDB failed.srv");
                throw;
            }

        }

        /// <summary>
        /// Assumes that DB version didn't exist and so this is a new DB creation
        /// </summary>
        /// <param name="scripts">Table and initial data scripts</param>
        protected virtual void DoCreateDatabase(List<string> scripts)
        {
            // Create a server connection and start the transaction.
            Microsoft.SqlServer.Management.Common.ServerConnection sqlConn = new Microsoft.SqlServer.Management.Common.ServerConnection();
            sqlConn.ConnectionString = ConnectionString;

            Microsoft.SqlServer.Management.Smo.Server srv = new Microsoft.SqlServer.Management.Smo.Server(sqlConn);
            // Records how far creation got for the error log: 0 before the transaction starts, 1
            // after BeginTransaction, and 2 once tbl_Alerts is found. A logged step 1 means the
            // scripts or the table check failed, and step 2 means the master key or the commit
            // failed.
            int actionCounter = 0;
            try
            {
                srv.ConnectionContext.BeginTransaction();
                actionCounter++;

                m_TracerDBCreate.Trace("About to create tables in DoCreateDatabase().");
                DBCommon.ReadAndExecuteScripts(srv, scripts);

                //Verifying that the tables have been created
                Microsoft.SqlServer.Management.Smo.Table testTable = srv.Databases["ObvilixCore"].Tables["tbl_Alerts"];
                // The presence of tbl_Alerts in ObvilixCore is the only check that the scripts
                // built the schema. A missing table throws a plain Exception, which the last catch
                // rolls back.
                if (testTable == null)
                {
                    throw new Exception("Database script failed.");
                }
                actionCounter++;

                m_TracerDBCreate.Trace("About to create a master key.");
                // Runs only after the schema check, so the USE ObvilixCore in the key command
                // targets a database that has the expected table.
                CreateMasterKey(srv, m_MasterKeyPassword);

                m_TracerDBCreate.Trace("About to commit changes in DoCreateDatabase.");
                srv.ConnectionContext.CommitTransaction();

                m_TracerDBCreate.Trace("Create database finished successfully.");
            }
            catch (Microsoft.SqlServer.Management.Common.ExecutionFailureException ex)
            {
                // Rolls back before logging, so the scripts already executed in this transaction
                // are undone.
                srv.ConnectionContext.RollBackTransaction();
                m_TracerDBCreate.Error("Create DB failed in the step: " + actionCounter, ex);
                throw;
            }
            catch (Microsoft.SqlServer.Management.Common.ConnectionFailureException ex)
            {
                // This handler logs and rethrows without calling RollBackTransaction, unlike the
                // other three.
                m_TracerDBCreate.Error("Failed DB upgrade; cannot connect to the server." + actionCounter, ex);
                throw;
            }
            catch (SqlException ex)
            {
                m_TracerDBCreate.Error("Create DB failed in the step: " + actionCounter, ex);
                srv.ConnectionContext.RollBackTransaction();
                throw;
            }
            catch (Exception ex)
            {
                srv.ConnectionContext.RollBackTransaction();
                m_TracerDBCreate.Error("Create DB failed in the step: " + actionCounter, ex);
                throw;
            }
        }

        /// <summary>
        /// Creates the database master key in ObvilixCore. SQL errors are logged and then
        /// rethrown.
        /// </summary>
        private void CreateMasterKey(Microsoft.SqlServer.Management.Smo.Server srv, string masterKeyPsw)
        {
            // Single quotes are doubled so the password stays one T-SQL string literal, turning
            // ab'c into 'ab''c'. A null password becomes an empty string instead of throwing.
            string createMasterKeyCmd = string.Format("USE ObvilixCore;CREATE MASTER KEY ENCRYPTION BY PASSWORD = '{0}';", (masterKeyPsw ?? string.Empty).Replace("'", "''"));
            try
            {
                // Opens its own SqlConnection from ConnectionString and does not go through srv's
                // ConnectionContext.
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand command = new SqlCommand(createMasterKeyCmd, conn))
                    {
                        command.CommandType = CommandType.Text;
                        conn.Open();
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here. Other exceptions pass straight to
                // DoCreateDatabase, whose handlers roll back and log them.
                m_TracerDBCreate.Error("Cannot create master key.", ex);
                throw;
            }
        }

        private void WriteDBVersion(Microsoft.SqlServer.Management.Smo.Server srv)
        {
            // Always throws, so any call to this method fails with a plain Exception.
            throw new Exception("Write DB version is not implemented.");
        }
	}
}
