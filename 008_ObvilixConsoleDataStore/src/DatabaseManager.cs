using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Data.SqlClient;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using System.Management;
using System.Text.RegularExpressions;
using Obvilix.Server.Common;
using System.Net;
using Obvilix.Server.DBMaintenance;

namespace Obvilix.Console.DataStore
{
    using Server = Microsoft.SqlServer.Management.Smo.Server;

    /// <summary>
    /// Most instance members act on m_Server, which Initialize configures once. The deployment
    /// progress fields below belong to the instance, so RollBackInstallation sees the flags set by
    /// the latest deployment run on the same object.
    /// </summary>
    public class DatabaseManager
    {
        /// <summary>
        /// Connect timeout in seconds, applied to m_Server in Initialize and to every Server built
        /// by GetServerWithDatabase, so an unreachable host makes a connect attempt fail after
        /// about 20 seconds.
        /// </summary>
        private const int kConnectionConfig_TimeoutInSec = 20;
        /// <summary>
        /// SqlException.Number values recognised while walking exception chains. TestConnection
        /// maps the login and reachability numbers to a TestConnectionResult, AddDatabaseAccess
        /// maps the login-creation numbers to an AddDatabaseAccessResult, and CreateAssembly uses
        /// the CLR number to report Restart.
        /// </summary>
        private const int kSqlErrNo_LoginFailed = 18456;
        private const int kSqlErrNo_LoginFailed_PasswordChangeRequired = 18488;
        private const int kSqlErrNo_LoginFailed_AccountDisabled = 18470;
        private const int kSqlErrNo_LoginCreationFailed_ServerPrincipalExists = 15025;
        private const int kSqlErrNo_LoginCreationFailed_WindowsPrincipalNotFound = 15401;
        /// <summary>
        /// The four password-policy numbers are all reported the same way, as
        /// AddDatabaseAccessResult.PasswordPolicyError.
        /// </summary>
        private const int kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooShort = 15116;
        private const int kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooLong = 15117;
        private const int kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooSimple = 15118;
        private const int kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedFilterError = 15119;
        private const int kSqlErrNo_LoginWindowsOnly = 18452;
        private const int kSqlErrNo_ClrNotEnabled = 5847;
        /// <summary>
        /// The four reachability numbers, including the negative one, all map to
        /// TestConnectionResult.NotReachableError.
        /// </summary>
        private const int kSqlErrNo_ServerNotReachable_ServerNotFoundOrNotAccessible = 10061;
        private const int kSqlErrNo_ServerNotReachable_ServerNotFound = 53;
        private const int kSqlErrNo_ServerNotReachable_WrongInstanceName = 2;
        private const int kSqlErrNo_ServerNotReachable_PortError = -1;

        /// <summary>
        /// Static, so the static helpers (TestConnection, GetServerWithDatabase, discovery) and all
        /// instances write to the same trace category.
        /// </summary>
        protected static Obvilix.Console.Common.Tracing m_trace = new Obvilix.Console.Common.Tracing("CoreConsole", "DBDeployment");

        #region const used by database install and upgrade
        /// <summary>
        /// Event source name that Initialize registers in the Application log when it is not there
        /// yet.
        /// </summary>
        readonly string m_farProductName = "Obvilix Core Console";
        #endregion

        /// <summary>
        /// The connection used by every instance method that changes the server: deployment,
        /// logins, users, assemblies and rollback. Initialize assigns it, and HostName and
        /// InstanceName are parsed back out of its Name.
        /// </summary>
        private Microsoft.SqlServer.Management.Smo.Server m_Server = null;
        private Microsoft.SqlServer.Management.Smo.Server Server
        {
            get { return m_Server; }
            set { m_Server = value; }
        }

        /// <summary>
        /// Credentials cloned in Initialize. AuthInfo exposes them, and the instance methods pass
        /// them to GetServer or GetServerWithDatabase when they need a separate connection.
        /// </summary>
        private AuthenticationInfo m_AuthInfo;

        /// <summary>
        /// Progress markers for DeployEnterpriseDatabase, all starting at notInstalled. A step sets
        /// its marker to startedOrInstalled once it is reached, and RollBackInstallation undoes
        /// only the marked steps.
        /// </summary>
        private installStatus dbStatus;
        private installStatus advOptionsStatus;
        private installStatus enableClrStatus;
        /// <summary>
        /// Set when a restart is pending, so that RollBackInstallation keeps the advanced-options
        /// and CLR settings that must stay in place until the server restarts.
        /// </summary>
        private bool skipRollback_AdvOptEnableClr;
        /// <summary>
        /// The core database opened or created by DeployEnterpriseDatabase. RollBackInstallation
        /// drops it or clears its tables, and reports its name if the rollback fails.
        /// </summary>
        private Database installedDatabase;

        public string HostName
        {
            // The host is everything before the first backslash of Server.Name: "PC1\SQLEXPRESS"
            // gives "PC1", and "PC1" alone also gives "PC1".
            get
            {
                char[] separators = { '\\' };
                string[] serverNameParts = this.Server.Name.Split(separators);
                string hostName = serverNameParts[0];
                m_trace.Trace("hostName is '" + hostName + "'.");
                return hostName;
            }
        }

        public string InstanceName
        {
            // The instance is the segment after the first backslash, or empty for a default
            // instance: "PC1\SQLEXPRESS" gives "SQLEXPRESS" and "PC1" gives "". GetServer rebuilds
            // the same name from these two parts.
            get
            {
                string instanceName = string.Empty;
                char[] separators = { '\\' };
                string[] serverNameParts = this.Server.Name.Split(separators);
                if (1 < serverNameParts.Length)
                {
                    instanceName = serverNameParts[1];
                }
                return instanceName;
            }
        }

        public AuthenticationInfo AuthInfo
        {
            get { return m_AuthInfo; }
        }

        /// <summary>
        /// Reads host, instance and authentication mode from ServerConfig. With SQL authentication
        /// it copies the configured user id and password. With Windows authentication it sets
        /// UserName to the machine account returned by GetNtAuthorityUserName. In both cases
        /// Initialize then builds m_Server.
        /// </summary>
        public DatabaseManager()
        {
            string hostName    = ServerConfig.Instance.DataStore.HostName;
            string instanceName = ServerConfig.Instance.DataStore.InstanceName;
            AuthenticationInfo authInfo = new AuthenticationInfo();
            authInfo.UseSqlAuth = ServerConfig.Instance.DataStore.UseSqlAuthentication;
            if (authInfo.UseSqlAuth)
            {
                authInfo.UserId     = ServerConfig.Instance.DataStore.UserId;
                authInfo.Password = ServerConfig.Instance.DataStore.Password;
            }
            else
            {
                string serverName = GetSqlServerName(hostName, instanceName);
                // Initialize assigns this.Server again from the same host and instance, so this
                // object is replaced.
                this.Server = new Microsoft.SqlServer.Management.Smo.Server( serverName );
                authInfo.UserName = GetNtAuthorityUserName(hostName);
            }

            Initialize(hostName, instanceName, authInfo);

        }

        /// <summary>
        /// Uses the caller's credentials instead of the configuration. InitializeDatabase builds
        /// its manager this way, with the administrator credentials.
        /// </summary>
        public DatabaseManager(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            Initialize(hostName, instanceName, authInfo);
        }

        /// <summary>
        /// Prepares the instance in a fixed order: event source, SMO presence, defaults for missing
        /// names, the Server object and its connect timeout, the login mode, and finally the stored
        /// credentials. No connection is opened here; SMO connects on first use.
        /// </summary>
        private void Initialize(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            if (!EventLog.SourceExists(m_farProductName))
            {
                EventLog.CreateEventSource(m_farProductName, "Application");
            }

            Assembly smoAssembly = Assembly.GetAssembly(typeof(SmoApplication));
            if (smoAssembly == null)
            {
                throw new Obvilix.Console.Common.ConsoleException("The SMO assembly is not installed.");
            }

            // A null instance becomes empty, so GetSqlServerName returns the bare host name, which
            // addresses the default instance.
            if (instanceName == null)
            {
                m_trace.Trace("The instance name wasn't specified. The default unnamed instance is assumed.");
                instanceName = string.Empty;
            }

            // A null host falls back to the local machine name, so new DatabaseManager(null, null,
            // auth) targets the default instance on this computer.
            if (hostName == null)
            {
                m_trace.Trace("The host name wasn't specified. The local host is assumed.");
                hostName = System.Environment.MachineName;
            }

            // Example: host "PC1" with instance "" gives "PC1"; with instance "SQLEXPRESS" it
            // gives "PC1\SQLEXPRESS".
            string serverName = GetSqlServerName(hostName, instanceName);
            this.Server = new Microsoft.SqlServer.Management.Smo.Server(serverName);
            m_Server.ConnectionContext.ConnectTimeout = kConnectionConfig_TimeoutInSec;

            // One of three login modes is chosen, checked in order. SQL authentication sends the
            // user id and password. Windows authentication with a non-empty UserId impersonates
            // that account. Otherwise the connection runs as the current process identity.
            if (authInfo.UseSqlAuth)  // Sql Server authentication
            {
                
                m_trace.Trace("Dbm: Will connect to database server '" + this.Server.Name + "' using SQL Authentication and user '" + authInfo.UserId + "'.");
                m_Server.ConnectionContext.LoginSecure = false;
                m_Server.ConnectionContext.Login    = authInfo.UserId;
                m_Server.ConnectionContext.Password = authInfo.Password;
            }
            else if (string.Empty != authInfo.UserId )   // Windows authentication, b/w different login user
            { 
                string loginUserNameWinFormat = MakeNameAtDomain(authInfo.UserId);
                
                m_trace.Trace("Dbm: Will connect to database server '" + this.Server.Name + "' using Windows Authentication and user '" + authInfo.UserId + "' in the form '" + loginUserNameWinFormat + "'");
                m_Server.ConnectionContext.ConnectAsUserName     = loginUserNameWinFormat;
                m_Server.ConnectionContext.ConnectAsUserPassword = authInfo.Password;
                m_Server.ConnectionContext.ConnectAsUser         = true;
            }
           else  //Windows authentication, current user
            {
                m_trace.Trace("Dbm: Will connect to database server '" + this.Server.Name + "' using Windows Authentication and current user");
            }

            // The stored value is authInfo.Clone(). AuthInfo returns it, and the methods that open
            // separate connections read it.
            m_AuthInfo = authInfo.Clone();

        }

        /// <summary>
        /// Drops a database only when deleteFiles is true; with false it does nothing and returns
        /// false. A missing database also gives false, and any failure is traced and turned into
        /// false rather than thrown.
        /// </summary>
        public bool DeleteDatabase(string databaseName, bool deleteFiles)
        {
            bool isResult = false;
            if (deleteFiles)
            {
                try
                {
                    Database db = this.Server.Databases[databaseName];
                    if (db == null) return false;
                    // Switching to single-user access with immediate rollback ends other sessions
                    // and their open transactions, because SQL Server refuses to drop a database
                    // that is in use.
                    db.DatabaseOptions.UserAccess = DatabaseUserAccess.Single; 
                    db.Alter(TerminationClause.RollbackTransactionsImmediately);  
                    db.Drop();
                    isResult = true;
                }
                catch (Exception ex)
                {
                    // Every message in the inner-exception chain is appended to one warning, and
                    // the SQL error number, class and state are traced for each SqlException
                    // found.
                    string exMsg = string.Empty;
                    for (Exception iex = ex; iex != null; iex = iex.InnerException)
                    {
                        if (iex.Message != null)
                        {
                            exMsg = exMsg + "Exception: " + iex.Message;
                        }

                        if (iex is SqlException)
                        {
                            SqlException sqlIex = (SqlException)iex;
                            m_trace.Trace("SQL Server Error Number: '" + sqlIex.Number + "' Severity/Class: '" + sqlIex.Class + "' State: '" + sqlIex.State + "'.");
                        }
                    }

                    m_trace.Warning("DeleteDatabase() can't detach database '" + databaseName + "'.  " + exMsg, ex);
                }
            }            
            return isResult;
        }

        /// <summary>
        /// Removes every table but keeps the database itself; RollBackInstallation uses this when
        /// the database already existed, empty, before deployment. Returns false when the database
        /// is missing or any drop fails; tables dropped before the failure stay dropped.
        /// </summary>
        private bool DeleteAllTables(string dbName)
        {
            bool isResult = false;
            try
            {
                Database db = this.Server.Databases[dbName];
                if (db == null) return isResult;
                db.DatabaseOptions.UserAccess = DatabaseUserAccess.Single;
                db.Alter(TerminationClause.RollbackTransactionsImmediately);  
                // The tables are copied into an ArrayList first, because dropping a table changes
                // db.Tables while it is being enumerated.
                foreach (Microsoft.SqlServer.Management.Smo.Table t in new ArrayList(db.Tables))
                {
                    t.Drop();
                }
                isResult = true;
            }
            catch (Exception ex)
            {
                m_trace.Warning("DeleteAllTables(...) can't delete the DB table(s). ", ex);
            }
            return isResult;
        }

        /// <summary>
        /// Creates a database without create assembly or deploy of stored procedures. Created object represents existing database even if it already created.
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns>Instance of a new database</returns>
        internal Database CreateDatabase(string dbName)
        {
            // Existence is checked over a separate connection built from HostName, InstanceName
            // and AuthInfo. The database is then created or fetched on another new Server, so the
            // returned object is not attached to m_Server.
            bool isDbExists = IsDatabaseInstalled(dbName);
            // Deploy a database on the server
            Server deployingServer = GetServer(HostName, InstanceName, AuthInfo);
            if (deployingServer == null)
            {
                m_trace.Trace("CreateDatabase: Failed to get a server, the server is null.");
                return null;
            }
            // The new Database object only describes the database until Create runs. For an
            // existing database it is replaced by the server's own entry, so no second create is
            // attempted.
            Database dbServer = new Database(deployingServer, dbName);
            if (!isDbExists)
            {
                dbServer.Create();
               
            }
            else
            {
                dbServer = deployingServer.Databases[dbName];
            }

            return dbServer;
        }

        /// <summary>
        /// Sets growth on every data file of the PRIMARY filegroup only, matching the name
        /// case-insensitively, and alters each file at once. DeployEnterpriseDatabase passes KB and
        /// 1024 * 100, so each file grows in steps of 102400 KB, that is 100 MB.
        /// </summary>
        internal void SetDatabaseDataFileGrowthRate(Database db, FileGrowthType fileGrowthType, double fileGrowthAmount)
        {
            foreach (FileGroup fg in db.FileGroups)
            {
                DataFileCollection files;
                if (String.Compare(fg.Name, "primary", true) == 0)
                {
                    files = fg.Files;
                    foreach (DataFile df in files)
                    {
                        df.GrowthType = fileGrowthType;
                        df.Growth     = fileGrowthAmount;
                        df.Alter();
                    }
                    // Only one filegroup can be named primary, so the loop stops after it.
                    break; //no  need to continue the search
                }
            }
        }

        internal Database OpenExistingDatabase(string dbName)
        {
            // Returns null both when the database is missing and when IsDatabaseInstalled could
            // not reach the server, so callers cannot tell these cases apart.
            bool isDbExists = IsDatabaseInstalled(dbName);
            if (!isDbExists)
            {
         
                return null;
            }
            // The returned Database belongs to this new Server, not to m_Server.
            Server deployingServer = GetServer(HostName, InstanceName, AuthInfo);
            if (deployingServer == null)
            {
                m_trace.Trace("CreateDatabase: Failed to get a server, the server is null.");
                return null;
            }
            Database dbDeploying = deployingServer.Databases[dbName];
            return dbDeploying;
        }

        /// <summary>
        /// Checks if database is installed on the specified server.
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns>True if database is installed, false if not or server is not reachable</returns>
        public bool IsDatabaseInstalled(string databaseName)
        {
            // Opens a fresh connection on each call, and Databases.Contains triggers the connect.
            // A ConnectionFailureException gives false; any other exception reaches the caller.
            bool isInstalled = false;
            try
            {
                Server server = GetServer(HostName, InstanceName, AuthInfo);
                if (server != null) 
                {
                    isInstalled = server.Databases.Contains(databaseName);
                }
            }
            catch (ConnectionFailureException)
            {
                // return false for not reachable server
            }

            return isInstalled;
        }

        /// <summary>
        /// Reports true only when the database exists and has zero tables. A missing database, or
        /// any failure to read the tables, gives false. A null targetServer falls back to m_Server.
        /// </summary>
        private bool IsEmpty(string databaseName, Server targetServer)
        {
            try
            {
                if (targetServer == null)
                {
                    targetServer = this.Server;
                }
                if (targetServer != null && targetServer.Databases[databaseName] != null)
                {
                    bool isDatabaseEmpty = (targetServer.Databases[databaseName].Tables.Count > 0) ? false : true;

                    return isDatabaseEmpty;
                }
            }
            catch (Exception)
            {
                m_trace.Error("Cannot obtain tables from the database " + targetServer.Name + "::" + databaseName);
            }
            return false;
        }

        /// <summary>
        /// Reads the stored version through DBUpgrade with the configured connection string, not
        /// with m_Server's credentials. A null or empty version, or a SqlException while reading
        /// it, gives Unknown. The DBUpgrade constructor runs before the try, so anything it throws
        /// reaches the caller.
        /// </summary>
        public EDatabaseVersion GetCoreDatabaseVersion()
        {


            DBUpgrade dbu = new DBUpgrade(ServerConfig.Instance.DataStore.ConnectionString);
            try
            {
                if (dbu.FCDBversion == null || string.IsNullOrEmpty(dbu.FCDBversion))
                {
                    return EDatabaseVersion.Unknown;
                
                }
            }
            catch (SqlException)
            {
                // The version could not be read.
                return EDatabaseVersion.Unknown;
            }
            // The application's version against the database's, compared numerically, so "10.0"
            // sorts after "9.0".
            int compareres = -dbu.CompareDBVersionToAppVersion();
            // The negated comparison is mapped by sign only: positive gives Upgradable, negative
            // gives Newer and zero gives Current.
            if (compareres > 0)
            {
                return EDatabaseVersion.Upgradable;
            }
            else if (compareres < 0)
            {
                return EDatabaseVersion.Newer;
            }
            else
            {
                return EDatabaseVersion.Current;
            }
        }

        /// <summary>
        /// Checks if a database is installed on the server, if it has tables and if a connection to the server is successful
        /// </summary>
        /// <returns>Database Status (not founnd, not installed, empty, installed). If a connection couldn't be established, GetMachineNameFailed will be returned.</returns>
        public EDatabaseStatus GetDatabaseStatus(string databaseName)
        {
            // Delegates with this instance's host, instance and credentials, read back from
            // m_Server's name and the stored clone.
            EDatabaseStatus databaseStatus = GetDatabaseStatus(databaseName, this.HostName, this.InstanceName, this.AuthInfo);

            return databaseStatus;
        }

        /// <summary>
        /// Checks run in order and the first match wins: no Server gives GetMachineNameFailed, no
        /// such database gives NotInstalled, zero tables gives Empty, otherwise Installed. Any
        /// exception, such as a failed connect or login, is traced with the current Windows
        /// identity and also becomes GetMachineNameFailed, so that value covers unreachable servers
        /// too.
        /// </summary>
        public EDatabaseStatus GetDatabaseStatus(string databaseName, string host, string instance, AuthenticationInfo ai)
        {
            try
            {
                // Testing of the server reachibility is usually done by other means - TestConnection, querying if this function returns failure on a on a "default"database etc
                // But we must ensure that the server is awaylable here too because we cannot rely on OS file existence and run permissions testing.
                // The ONLY accurate way to truely detect if the store is currently up under the user's intended credentials is to create the server object and query the database.
                m_trace.Trace("About to GetServer( host, instance, ai ). AuthInfo= " + ai.UserId + "," + ai.UserName + "," + ai.UseSqlAuth.ToString());
                Server server = GetServer(host, instance, ai);
                if (server == null)
                {
                    return EDatabaseStatus.GetMachineNameFailed;
                }
                if (server.Databases[databaseName] == null)
                {
                    return EDatabaseStatus.NotInstalled;
                }
                // The reporting database is exempt from the Empty check, so a reporting database
                // with no tables is still reported as Installed.
                if (IsEmpty(databaseName, server) && (databaseName != "ObvilixCoreReporting"))
                {
                    return EDatabaseStatus.Empty;
                }
                if (server.Databases[databaseName] != null)
                {
                    return EDatabaseStatus.Installed;
                }
            }
            catch (Exception ex)
            {
                string login = WindowsIdentity.GetCurrent().Name;
                m_trace.Error("Cannot obtain database status for a user " + login, ex);
            }
            return EDatabaseStatus.GetMachineNameFailed; ;
        }

        /// <summary>
        /// Static and independent of any instance: builds a new Server from the arguments, connects
        /// and disconnects. The result starts as UnrecognizedError and becomes Ok after a
        /// successful round trip. On failure it is set from the exception chain.
        /// </summary>
        public static TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            TestConnectionResult testResult = TestConnectionResult.UnrecognizedError;

            Server testServer = GetServer(hostName, instanceName, authInfo);

            // At present, ConnectionContext.Connect() seems to be the only reasonable way to test if the server exists.  
            // Did not try the ExecuteNonQuery() option - require current Http stack to use .Net framework 3.0 (not yet tried), otherwise waocould get exception while calling ExecuteNonQuery:
            //      System.ArgumentException: The ADO.NET Collation attribute could not be verified. The attribute requires the (Net 3.0?) version of the System.Data.SqlClient.SqlConnection class or of a connection instance that derives from the SqlConnection class.
            // Similarly, don't know if sqlConn.Open() is a better option.  This works for the moment.
            try
            {
                if (testServer != null)
                {
                    testServer.ConnectionContext.Connect();
                    testServer.ConnectionContext.Disconnect();
                    testResult = TestConnectionResult.Ok;
                }
            }

            catch (Exception ex)
            {

               
                // There may be several levels of exception, so walk the inner exceptions and trace them.
                m_trace.Trace(string.Format("Exception while connecting to SQL Server instance '{0}'.", testServer.Name));

                // A ConnectionFailureException gives NotReachableError first; a SqlException found
                // in its inner chain replaces that value.
                if (ex is ConnectionFailureException)
                {
                    m_trace.Trace(string.Format("Connection Failure Exception while connecting to SQL Server instance '{0}'.  This is may be due to an error in a Windows user name or password, or the use of a local Windows user with a remote database server, unless it is found to contain a SQL Exception.", testServer.Name));
                    testResult = TestConnectionResult.NotReachableError;
                }

                // Only the first SqlException in the chain decides, because every branch breaks.
                // Example: a ConnectionFailureException wrapping the login-failed SqlException
                // ends as LoginFailedError, and one wrapping no SqlException stays
                // NotReachableError. Any other exception type with no SqlException stays
                // UnrecognizedError.
                for (Exception impl = ex; impl != null; impl = impl.InnerException)
                {
                    m_trace.Trace("Exception Message: " + impl.Message);

                    if (impl is SqlException)
                    {
                        SqlException sqlEx = (SqlException)impl;
                        m_trace.Trace("SQL Exception while connecting to SQL Server instance '" + testServer.Name + "'.  SQL Server Error Number: '" + sqlEx.Number + "' Severity/Class: '" + sqlEx.Class + "' State: '" + sqlEx.State + "'.");

                        if (kSqlErrNo_LoginFailed == sqlEx.Number)
                        {
                            m_trace.Trace("SQL Server was reachable but user could not login.");
                            testResult = TestConnectionResult.LoginFailedError;
                            break;
                        }
                        else if (kSqlErrNo_LoginFailed_PasswordChangeRequired == sqlEx.Number)
                        {
                            m_trace.Trace("SQL Server was reachable but user could not login.  Password policy required a password change.");
                            testResult = TestConnectionResult.PasswordChangeRequiredError;
                            break;
                        }
                        else if (kSqlErrNo_LoginFailed_AccountDisabled == sqlEx.Number)
                        {
                            m_trace.Trace("SQL Server was reachable but user could not login.  Account is disabled");
                            testResult = TestConnectionResult.AccountDisabledError;
                            break;
                        }
                        else if (kSqlErrNo_LoginWindowsOnly == sqlEx.Number)
                        {
                            m_trace.Trace("SQL Server was reachable but configured for Windows Authentication only (or hosts are not in same domain).");
                            testResult = TestConnectionResult.WindowsAuthOnlyError;
                            break;
                        }
                        else if (kSqlErrNo_ServerNotReachable_ServerNotFoundOrNotAccessible == sqlEx.Number || kSqlErrNo_ServerNotReachable_ServerNotFound == sqlEx.Number || kSqlErrNo_ServerNotReachable_WrongInstanceName == sqlEx.Number || kSqlErrNo_ServerNotReachable_PortError == sqlEx.Number)
                        {
                            m_trace.Trace("SQL Server was not reachable.");
                            testResult = TestConnectionResult.NotReachableError;
                            break;
                        }
                        else
                        {
                            // Unknown numbers are also written as a warning with the full server
                            // message, since the returned value alone does not carry it.
                            m_trace.Trace("Unrecognized SQL Exception.");
                            m_trace.Warning("SQL Exception while connecting to SQL Server instance '" + testServer.Name + "'.  The error message from SQL Server was: " + sqlEx.Message + "  SQL Server Error Number: '" + sqlEx.Number + "' Severity/Class: '" + sqlEx.Class + "' State: '" + sqlEx.State + "'.");
                            // default
                            testResult = TestConnectionResult.UnrecognizedError;
                            break;
                        }
                    }
                }

            }

            return testResult;
        }

        /// <summary>
        /// Runs the whole first-time setup and stops at the first failing step, returning a result
        /// that names that step; completed steps are not undone here. dbAdminAuthInfo is used to
        /// connect and deploy. authInfo describes the account the application runs as, and that
        /// account receives db_owner access.
        /// </summary>
        public static InitializeDatabaseResult InitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo dbAdminAuthInfo)
        {
            // Create a database manager that attempts to connect as the dbAdmin user.  
            // If the AuthInfo were passed in order to create a manager, the database manager's TestConnect function would use the 
            // low-privilege AuthInfo up to two times.
            DatabaseManager databaseManager = new DatabaseManager(hostName, instanceName, dbAdminAuthInfo);

            // Only Ok continues. LoginFailedError asks for administrator credentials. Every other
            // outcome, including a required password change, a disabled account or an unreachable
            // server, is reported as ConnectionFailed.
            TestConnectionResult testConnectionResult = DatabaseManager.TestConnection(hostName, instanceName, dbAdminAuthInfo);
            if (TestConnectionResult.Ok == testConnectionResult)
            {
                m_trace.Trace("Connection succeeded");
            }
            else if (TestConnectionResult.LoginFailedError == testConnectionResult)
            {
                return InitializeDatabaseResult.DbAdminRequired;
            }
            else
            {
                return InitializeDatabaseResult.ConnectionFailed;
            }

            // Deployment changes server configuration, creates logins and installs an assembly, so
            // the admin account must be in the sysadmin fixed server role. IsUserSysAdmin returns
            // false on any exception, so this check also fails on connect errors.
            if (DatabaseManager.IsUserSysAdmin(hostName, instanceName, dbAdminAuthInfo))
            {
                m_trace.Trace("IsUserSysAdmin succeeded");
            }
            else
            {
                return InitializeDatabaseResult.DbAdminRequired;
            }

            AuthenticationInfo connMachineAuthInfo = null;
            // A machine-account login is considered only when the administrator credentials use
            // Windows authentication.
            if (!dbAdminAuthInfo.UseSqlAuth)
            {
                // Attempt to create a login here to handle the case where the console host doesn't have Active Directory and the
                // computer for which we are executing a remote install is on the same subnet as the console.  This is
                // referred to as a "private domain".  In our case it is frequently a classroom with many PC's, no AD, 
                // and a PC that is both the teacher console host and the register host.
                connMachineAuthInfo = new AuthenticationInfo();
                connMachineAuthInfo.UserId   = string.Empty;
                connMachineAuthInfo.Password = string.Empty;
                connMachineAuthInfo.UseSqlAuth  = false;
                connMachineAuthInfo.UserName = databaseManager.GetNtAuthorityUserName( hostName );  
                // GetNtAuthorityUserName returns "DOMAIN\MACHINE$" for a server on another host
                // and the LocalSystem account name for this host. The trailing "$" therefore marks
                // the remote case, and a login is created only then.
                bool isRemoteMachine = connMachineAuthInfo.UserName.EndsWith("$");
                Login lg = null;
                // Logins for the local machine will already have been created when the teacher is signed in by the DataStore module.
                // Teacher signin as local security account gets AccessDenied exception if we create a login in such a scenario.
                try
                {
                    // CreateLogin also adds the login to sysadmin. A false return and any
                    // exception both give AccessCreation_UnrecognizedError, and the Login object
                    // lg is not used afterwards.
                    if (isRemoteMachine && !databaseManager.CreateLogin(connMachineAuthInfo, out lg))
                    {
                        return InitializeDatabaseResult.AccessCreation_UnrecognizedError;
                    }
                }
                catch (Exception ex)
                {
                    m_trace.Trace("Failed to create account for Local System on remote machine.", ex);
                    return InitializeDatabaseResult.AccessCreation_UnrecognizedError;
                }
                
                
            }
            // InstallDatabase deploys on m_Server, which connects with the administrator
            // credentials passed to the constructor above. Restart means the server configuration
            // needs a SQL Server restart before setup can finish.
            switch (databaseManager.InstallDatabase())
            {
                case DeploymentResult.Ok:
                    m_trace.Trace("InstallDatabase succeeded.");
                    break;
                case DeploymentResult.Restart:
                    return InitializeDatabaseResult.DbCreation_RestartRequired;
                case DeploymentResult.Failure:
                    return InitializeDatabaseResult.DbCreation_Failed;
                default:
                    return InitializeDatabaseResult.DbCreation_Failed;
            }

            AuthenticationInfo dbUserAuthInfo = null;
            // With SQL authentication the runtime credentials are used unchanged. With Windows
            // authentication the runtime account is this console's machine account, built the same
            // way as above.
            if (authInfo.UseSqlAuth)
            {
                dbUserAuthInfo = authInfo;
            }
            else
            {
                dbUserAuthInfo = new AuthenticationInfo();
                dbUserAuthInfo.UserId = string.Empty;
                dbUserAuthInfo.Password = string.Empty;
                dbUserAuthInfo.UseSqlAuth = false;
                dbUserAuthInfo.UserName = databaseManager.GetNtAuthorityUserName( hostName );

            }
            if (!authInfo.UseSqlAuth)
            {
                // With Windows authentication the same access is requested twice, here and after
                // the login check below. The second call finds the login and user already present,
                // takes CreateUser's existing-user path and leaves them unchanged.
                AddDatabaseAccessResult addResult_win = databaseManager.AddDatabaseAccess("ObvilixCore", dbUserAuthInfo);
                switch (addResult_win)
                {
                    case AddDatabaseAccessResult.Ok:
                        m_trace.Trace("AddDatabaseAccess succeeded for network services user.");
                        break;
                    case AddDatabaseAccessResult.UnrecognizedError:
                        return InitializeDatabaseResult.AccessCreation_UnrecognizedError;
                    case AddDatabaseAccessResult.ServerPrincipalExistsError:
                        return InitializeDatabaseResult.AccessCreation_ServerPrincipalExistsError;
                    case AddDatabaseAccessResult.WindowsPrincipalNotFoundError:
                        return InitializeDatabaseResult.AccessCreation_WindowsPrincipalNotFoundError;
                    case AddDatabaseAccessResult.PasswordPolicyError:
                        return InitializeDatabaseResult.AccessCreation_PasswordPolicyError;
                    case AddDatabaseAccessResult.WindowsAuthOnlyError:
                        return InitializeDatabaseResult.AccessCreation_WindowsAuthOnlyError;
                    case AddDatabaseAccessResult.UserExistsButCouldNotAddRoleError:
                        return InitializeDatabaseResult.AccessCreation_UserExistsButCouldNotAddRoleError;
                    default:
                        return InitializeDatabaseResult.AccessCreation_UnrecognizedError;
                }
                
            }

            // This connects with the manager's AuthInfo, which here is the admin credentials, with
            // the initial catalog set to ObvilixCore.
            if (!databaseManager.CanUserLoginToDatabase("ObvilixCore"))
            {
                // A failed connect into the new database with the manager's credentials stops
                // setup with DbAdminRequired.
                return InitializeDatabaseResult.DbAdminRequired;
            }

            // Each AddDatabaseAccessResult error maps to the AccessCreation result of the same
            // name; any value not listed counts as unrecognized.
            switch (databaseManager.AddDatabaseAccess("ObvilixCore", dbUserAuthInfo))
            {
                case AddDatabaseAccessResult.Ok:
                        m_trace.Trace("AddDatabaseAccess succeeded for configured user.");
                        break;
                    case AddDatabaseAccessResult.UnrecognizedError:
                        return InitializeDatabaseResult.AccessCreation_UnrecognizedError;
                    case AddDatabaseAccessResult.ServerPrincipalExistsError:
                        return InitializeDatabaseResult.AccessCreation_ServerPrincipalExistsError;
                    case AddDatabaseAccessResult.WindowsPrincipalNotFoundError:
                        return InitializeDatabaseResult.AccessCreation_WindowsPrincipalNotFoundError;
                    case AddDatabaseAccessResult.PasswordPolicyError:
                        return InitializeDatabaseResult.AccessCreation_PasswordPolicyError;
                    case AddDatabaseAccessResult.WindowsAuthOnlyError:
                        return InitializeDatabaseResult.AccessCreation_WindowsAuthOnlyError;
                    case AddDatabaseAccessResult.UserExistsButCouldNotAddRoleError:
                        return InitializeDatabaseResult.AccessCreation_UserExistsButCouldNotAddRoleError;
                    default:
                        return InitializeDatabaseResult.AccessCreation_UnrecognizedError;
                }
                    
                                  
            
            // When the database was already installed, DeployEnterpriseDatabase returned Ok
            // without touching it, so this step is where an existing database gets a newer
            // stored-procedure assembly. After a fresh deploy the versions match, so nothing is
            // reinstalled.
            switch (databaseManager.UpgradeStoredProcedures())
            {
                case UpgradeStoredProceduresResult.Ok:
                    m_trace.Trace("UpgradeStoredProcedures succeeded.");
                    break;
                case UpgradeStoredProceduresResult.DowngradeNotSupported:
                    return InitializeDatabaseResult.SpUpgrade_DowngradeNotSupported;
                case UpgradeStoredProceduresResult.UpgradeFailed:
                    return InitializeDatabaseResult.SpUpgrade_Failed;
                default:
                    return InitializeDatabaseResult.SpUpgrade_Failed;
            }

            
            return InitializeDatabaseResult.Ok;
        }

        /// <summary>
        /// Opens a new connection with the given credentials and asks whether that login is in
        /// sysadmin. Any exception, including a failed connect, is traced with its outer and first
        /// inner message and gives false.
        /// </summary>
        public static bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            bool isSuccess = false;
            Server server = GetServer(hostName, instanceName, authInfo);
            try
            {
                if (server != null)
                {

                    isSuccess = server.ConnectionContext.IsInFixedServerRole(FixedServerRoles.SysAdmin);
                }
            }
            catch (Exception ex)
            {
                m_trace.Trace("Exception while accessing server: " + ex.Message);
                if (ex.InnerException != null)
                {
                    m_trace.Trace(ex.InnerException.Message);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Passing null makes the WMI results use the local machine name as their host part.
        /// </summary>
        public static List<string> GetInstalledServerNames()
        {
            return GetInstalledServerNames( null );
        }

      

        /// <summary>
        /// Uses the host and instance from ServerConfig, and falls back to this manager's own
        /// credentials when no administrator credentials are given. dbAuthInfo is checked for
        /// sysadmin and then granted db_owner on the reporting database. DeployReportingDatabase
        /// connects through m_Server's connection string, so the deployment itself runs with this
        /// manager's credentials.
        /// </summary>
        public InitializeDatabaseResult CreateReportingDatabase(AuthenticationInfo dbAdminAuthInfo)
        {
            string hostName = ServerConfig.Instance.DataStore.HostName;
            string instanceName = ServerConfig.Instance.DataStore.InstanceName;
            AuthenticationInfo dbAuthInfo = dbAdminAuthInfo == null ? AuthInfo : dbAdminAuthInfo;
            if (IsUserSysAdmin(hostName, instanceName, dbAuthInfo))
            {
                m_trace.Trace("IsUserSysAdmin succeeded");
            }
            else
            {
                return InitializeDatabaseResult.DbAdminRequired;
            }

            switch (DeployReportingDatabase(dbAuthInfo))
            {
                case DeploymentResult.Ok:
                    m_trace.Trace("InstallDatabase succeeded.");
                    return InitializeDatabaseResult.Ok;
                 case DeploymentResult.Restart:
                    return InitializeDatabaseResult.DbCreation_RestartRequired;
                case DeploymentResult.Failure:
                    return InitializeDatabaseResult.DbCreation_Failed;
                default:
                    return InitializeDatabaseResult.DbCreation_Failed;

            }
        }

        #region Protected methods

        /// <summary>
        /// Generates and returns the SQL server name from a host name and instance name pair.
        /// </summary>
        /// <param name="hostName">Host name</param>
        /// <param name="instanceName">Instance name</param>
        /// <returns>Generated SQL server name string</returns>
        /// <remarks>
        /// Named instance requires [hostname]\[instance]" format while unnamed instanse requires just [hostname]. 
        /// </remarks>
        protected static string GetSqlServerName(string hostName, string instanceName)
        {
            // Only an empty instance gives the bare host. A null instance fails this test and
            // yields the host followed by a backslash; Initialize turns a null instance into empty
            // before calling.
            if (string.Empty == instanceName)
            {
                return hostName;
            }
            else
            {
                return hostName + @"\" + instanceName;
            }
        }
     

        /// <summary>
        /// Creates the reporting database, grants db_owner to the given account and turns AutoClose
        /// off. Failures return Failure, or Restart when the exception message contains "restart
        /// the server", the same text InstallStoredProcAssembly uses when CLR is not enabled.
        /// Nothing created here is rolled back.
        /// </summary>
        DeploymentResult DeployReportingDatabase(AuthenticationInfo dbAdminAuthInfo)
        {
            try
            {
                
                // Clearing InitialCatalog lets DBCreate connect without naming a database in the
                // connection string, since the database it is to create may not exist yet.
                SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder(this.Server.ConnectionContext.ConnectionString);
                connStrBuilder.InitialCatalog = string.Empty;
                DBCreate dbCreate = new DBCreate( connStrBuilder.ConnectionString, null );
                dbCreate.HandleCreateReportingDatabase();
               
              

                // On DB creation: add role & user 
              
                 AddDatabaseAccessResult  addResult = this.AddDatabaseAccess("ObvilixCoreReporting", dbAdminAuthInfo);
                 // A failed grant is turned into an exception, so the generic handler below traces
                 // it and returns Failure.
                 if (AddDatabaseAccessResult.Ok != addResult)
                 {
                     throw new Exception("Failed to create a user for Reporting Database; AddDatabaseAccessResult=: " + addResult.ToString());
                 }

                // Alter the database, just to leave it open 
                Database reportingDB = this.Server.Databases["ObvilixCoreReporting"];
                // With AutoClose off the database stays open after its last connection closes, so
                // later connects do not wait for it to start up.
                if (reportingDB != null)
                {
                    reportingDB.AutoClose = false;
                    reportingDB.Alter();
                    m_trace.Trace("Set up AutoClose to false.");
                }
                else
                {
                    m_trace.Trace("Failed to set up AutoClose to false. ");
                }
                return DeploymentResult.Ok;
            }
            catch (ConnectionFailureException ex)
            {
                m_trace.Error(ex);
                return DeploymentResult.Failure; 
            }
            catch (SqlException ex)
            {
                if (ex.Message.Contains("restart the server"))
                {
                    return DeploymentResult.Restart;
                }
                m_trace.Error(ex);

                return DeploymentResult.Failure; 
               
            } 
            catch (Exception ex)
            {
                if (ex.Message.Contains("restart the server"))
                {
                    return DeploymentResult.Restart;
                }
                m_trace.Error(ex);
                return DeploymentResult.Failure;
            }
        }


        /// <summary>
        /// Get installed server names
        /// </summary>
        /// <param name="hostName"></param>
        /// <returns>The installed server names</returns>
        private static List<string> GetInstalledServerNames(string hostName)
        {
            // Candidates come from two sources appended to one list: SMO's network enumeration
            // (false means not local-only) and WMI service queries on the local machine. Both may
            // contain stale or repeated names, which GetFilteredSqlServers removes at the end.
            List<string> dirtyServerInstances = new List<string>();

            // SMO returns native SQL server instances
            // but it might return instances that were uninstalled
            try
            {
                // Each row's Name is either "HOST" or "HOST\INSTANCE". A FailedOperationException
                // is traced, and discovery continues with WMI alone.
                DataTable dtables = SmoApplication.EnumAvailableSqlServers(false);
                foreach (DataRow dr in dtables.Rows)
                {
                    dirtyServerInstances.Add((string)dr["Name"]);
                }
            }
            catch (FailedOperationException fex)
            {
                m_trace.Trace("Warning: In DatabaseManager.GetInstalledServerNames(): SQL failed operation exception. Possibly a timeout occured on caller and terminated before SQL call completes." +
                                        " Exception message: " + fex.Message );
            }

            // The WMI queries only see services on this computer, so the names they produce are
            // prefixed with this host name unless the caller gives another.
            if (hostName == null)
            {
                hostName = System.Environment.MachineName;
            }

                // Catch the ManagementException and log it, don't generate install failure.
                string sqlEditionTmp = string.Empty;
                int nServers;
                try
                {
                    // At present, although Obvilix Enterprise system supports SQL 2005 w/ .Net Framework 2.0, to support full environment detection, 
                    // should search 2005, 2008, or 2008 R2 systems for the same root and path.
                    // We also choose to allow the path search to be independent of the search results in other versions, so we concatenate the results
                    // of over several different WMI queries here.

                    sqlEditionTmp = string.Empty;
					// Namespaces are tried newest first, and a later one is queried only when the
					// earlier one found no service, so at most one namespace contributes names.
					// The edition text collected in sqlEditionTmp is not used afterwards.
					nServers =
                    DetectSqlServer(@"root\Microsoft\SqlServer\ComputerManagement11", ref sqlEditionTmp, hostName, dirtyServerInstances);
                    if (0 == nServers)
                    {
                        nServers =
                        DetectSqlServer(@"root\Microsoft\SqlServer\ComputerManagement10", ref sqlEditionTmp, hostName, dirtyServerInstances);
                        if (0 == nServers)
                        {
                            nServers =
                            DetectSqlServer(@"root\Microsoft\SqlServer\ComputerManagement", ref sqlEditionTmp, hostName, dirtyServerInstances);
                        }
                    }
                }
                catch (ManagementException mex)
                {
                    // A missing WMI provider or namespace is only traced; the SMO results are
                    // still filtered and returned.
                    m_trace.Trace("ManagementException during WMI query: " + mex.Message);
                }
                catch (System.IO.FileNotFoundException fnf)
                {
                    m_trace.Trace("FileNotFoundException during WMI query: " + fnf.Message);
                }

            // Return a list of instances which match the FCS' default "Server name[\\instance]" scheme.
            var result = GetFilteredSqlServers(dirtyServerInstances);
            // Only names of the form host\instance survive, so a default instance reported as a
            // bare host name is dropped.
            return result;
        }

        /// <summary>
        /// Connect to the specified WMI path at the local host and find any installed instances.
        /// </summary>
        /// <param name="wmiPath">Root WMI path.  This example includes the root: @"root\Microsoft\SqlServer\ComputerManagement11"</param>
        /// <param name="sqlEdition">Retularn the first detected sql edition in a human-readble form.</param>
        /// <param name="hostName">If this is not null, add a version of the name with its instance appended (unless it is the unnamed/default instance) to srvList.</param>
        /// <param name="srvList">If this is not null, add a version of the name with its instance name appended (unless it is the unnamed/default instance) to this list.</param>
        /// <returns>The number of instances found. Returns 0 if none are found. Note that any discovery exceptions are caught and intercepted by the caller; they are benign.</returns>
        public static int DetectSqlServer(string wmiPath, ref string sqlEdition, string hostName = null, List<string> srvList = null)
        {
            // The WQL query selects SqlService entries of the service type given in the filter;
            // the results are fetched only when Get() enumerates them.
            ManagementObjectSearcher mosService = new ManagementObjectSearcher(wmiPath, @"SELECT * FROM SqlService WHERE SQLServiceType='1'");
            // Counts each service returned. A ManagementException raised while enumerating, for
            // example for a namespace absent on this computer, is traced and the count reached so
            // far is returned, so an absent namespace normally gives 0.
            int nServers = 0;

            // See: http://msdn.microsoft.com/en-us/library/ms143729.aspx
            // See: http://technet.microsoft.com/en-us/library/cc720493.aspx
            // Note that the WMI namespaces listed on these pages refer to the locally detected classes only. Our code/process doesn't necessarily run on the same machine as the locally detected classes.
            try
            {
                foreach (ManagementObject mo in mosService.Get())
                {
                    // Take the opportunity now to grab the edition and instance information from the service name.
                    QuerySqlService(wmiPath, mo, ref sqlEdition, hostName, srvList);
                    nServers++;
                }
            }
            catch (ManagementException mex)
            {
                // Suppress any errors that we might expect to get when a timeout or network problem occurs.
                // This seems to happen particularly if Windows' Service Control Manager is not available.
                // See: http://msdn.microsoft.com/en-us/library/ms182408.aspx
                m_trace.Trace("Handled ManagementException in DetectSqlServer.", mex);
            }

            return nServers;
        }

        private static void QuerySqlService(string storeRootWmiPath, ManagementBaseObject sqlService, ref string sqlEdition, string hostName, List<string> srvList)
        {
            // These properties are part of the Win32_SqlServiceAdvancedProperty class. 
            // See: http://technet.microsoft.com/en-us/library/cc720465(SQL.90).aspx#C0CS0CD
            // and: http://technet.microsoft.com/en-us/library/cc720465(SQL.90).aspx#Extended_Methods
            // But that page doesn't describe the PropertyValue fields provided by this class, which differ 
            // based on the type of the PropertyName; those are explained here:
            // See: http://msdn.microsoft.com/en-us/library/ms144250.aspx
            string version = null;
            // The three values come from the SqlServiceAdvancedProperty rows of one service.
            // VERSION and SKUNAME are strings and SPLEVEL is numeric; an edition is formatted only
            // when both strings were found.
            string skuName = null;
            uint spLevel = 0;

            // Using the service name of the discovered SQL server service, look for the "sku" and "version" service advanced properties
            // The properties "vck compliant", "vsversion", are candidates for further expansion if necessary.
            string query = string.Empty;
            query += "SELECT * FROM SqlServiceAdvancedProperty ";
            // The service name is copied from the service object into the WQL string literal,
            // between single quotes.
            query += "WHERE ServiceName = '" + sqlService["ServiceName"] + "' ";
            query += "AND (PropertyName = 'VERSION' OR PropertyName = 'SKUNAME' OR PropertyName = 'SPLEVEL')";

            ManagementObjectSearcher mosSvcProps = new ManagementObjectSearcher(storeRootWmiPath, query);
            foreach (ManagementObject moProp in mosSvcProps.Get())
            {
                if ((String)moProp["PropertyName"] == "VERSION")
                {
                    version = moProp["PropertyStrValue"].ToString();
                }
                else if ((String)moProp["PropertyName"] == "SKUNAME")
                {
                    skuName = moProp["PropertyStrValue"].ToString();
                    // The instance name is added when the SKUNAME row is seen, so a service with
                    // no SKUNAME property adds no entry. Example with host "PC1": service
                    // "MSSQL$SQLEXPRESS" gives "PC1\SQLEXPRESS", and service "MSSQLSERVER" gives
                    // "PC1".
                    if (srvList != null)
                    {
                        var serviceNameInstance = moProp["ServiceName"].ToString();
                        var serverInstance = DatabaseManager.GetServerInstance(serviceNameInstance, "MSSQLSERVER", "MSSQL$", hostName);
                        if (!string.IsNullOrEmpty(serverInstance))
                        {
                            srvList.Add(serverInstance);
                        }
                    }
                }
                else if ((String)moProp["PropertyName"] == "SPLEVEL")
                {
                    // The numeric property value arrives boxed as a uint, so it is unboxed
                    // directly.
                    spLevel = (uint)moProp["PropertyNumValue"];
                }
                
            }

            // sqlEdition is overwritten for each service that has both values, so after several
            // services it holds the value from the last one processed.
            if (version != null && skuName != null)
            {
                FoundSqlEdition(version, skuName, spLevel, ref sqlEdition);
            }
        }


        /// <summary>
        /// Generate an user-presentable instance name, based on the registry instance name entry of our web server.
        /// </summary>
        /// <param name="instanceName">This is the name found in the SqlService WMI property "DisplayName." It is of the format: SERVICETYPE$INSTANCENAME so we must calculate an instance by removing anything that is not the instance name.</param>
        /// <param name="instanceUnnamedDefault">The string to specify as the instance name when a default installation is in the unnamed hostname only format.</param>
        /// <param name="instancePrefix">The prefix to be removed from the instanceName.</param>
        /// <param name="hostName">This gets appended to the name to form hostname + '\' + instanceName.</param>
        /// <returns>A user-presentable display name.</returns>
        private static string GetServerInstance(string instanceName, string instanceUnnamedDefault, string instancePrefix, string hostName)
        {
            // Example with host "PC1": "MSSQL$SQLEXPRESS" loses its prefix and gives
            // "PC1\SQLEXPRESS". "MSSQLSERVER" equals the unnamed default, becomes empty and gives
            // "PC1". Both comparisons ignore case.
            var result = string.Empty;

            if (instanceName.StartsWith(instancePrefix, StringComparison.CurrentCultureIgnoreCase))
            {
                instanceName = instanceName.Remove(0, instancePrefix.Length);
            }
            if (instanceName.Equals(instanceUnnamedDefault, StringComparison.CurrentCultureIgnoreCase))
            {
                instanceName = string.Empty;
            }

            if (string.Empty == instanceName)
            {
                result = hostName;
            }
            else
            {
                result = hostName + @"\" + instanceName;
            }
            return result;
        }

        private static void FoundSqlEdition(string version, string skuName, uint spLevel, ref string sqlEdition)
        {
                // Prefixes are tested in order, and "10.5" must come before "10." or R2 versions
                // would be labelled as the earlier release. Example: a version starting "10.5"
                // with SKU "Express Edition" and SP level 2 gives "SQL 2008 R2 Express Edition
                // SP2". An unlisted version is shown as "SQL Server", then the raw version, then
                // the SKU.
                string tmpSQLEdition = null;
                if (version.StartsWith("9."))
                {
                    tmpSQLEdition = "SQL 2005 " + skuName;
                }
                else if (version.StartsWith("10.5"))
                {
                    tmpSQLEdition = "SQL 2008 R2 " + skuName;
                }
                else if (version.StartsWith("10."))
                {
                    tmpSQLEdition = "SQL 2008 " + skuName;
                }
                else if (version.StartsWith("11."))
                {
                    tmpSQLEdition = "SQL 2012 " + skuName;
                }
                else
                {
                    tmpSQLEdition = "SQL Server " + version + " " + skuName;
                }
                // An SP level of 0 adds no suffix.
                if (spLevel > 0)
                {
                    tmpSQLEdition += @" SP" + spLevel;
                }
                sqlEdition = tmpSQLEdition;
        }

        /// <summary>
        /// Attaches database access for a database user with same name as the login; consider createowner role for the login
        /// Same as AddDatabaseAccess(Database db, AuthenticationInfo authInfo, string role);
        /// </summary>
        private AddDatabaseAccessResult AddDatabaseAccess(Database db, AuthenticationInfo authInfo, string role, string dbUserName, out Login lg, out User user)
        {
            // The login name is authInfo.UserName for both authentication kinds, the same field
            // CreateLogin reads. A null UserName makes CreateLogin return false, which is reported
            // here as UnrecognizedError.
            string loginName = authInfo.UserName;
            lg = null; user = null;
            try
            {
                if (!CreateLogin(authInfo, out lg))
                {
                    return AddDatabaseAccessResult.UnrecognizedError;
                }
            }
            catch (Exception iex) // Save Login exceptions from earlier esp at creation, currently ServerPrincipalExists for logins left after Server Policies Fail and may occur ServerWindowsAuthOnly
            {

                // The first SqlException in the chain decides the result and returns. Its number
                // is mapped to a specific error, and any other number gives UnrecognizedError. A
                // chain with no SqlException also ends as UnrecognizedError.
                for (Exception ex = iex; ex != null; ex = ex.InnerException)
                {
                    m_trace.Warning("Exception while creating SQL Server Login: "+ex.Message);

                   
                    if (ex is SqlException)
                    {
                        SqlException sqlEx = (SqlException)ex;
                       
                        m_trace.Trace("SQL Server Error Number: '" + sqlEx.Number + "' Severity/Class: '" + sqlEx.Class + "' State: '" + sqlEx.State + "'.");
                        if (kSqlErrNo_LoginCreationFailed_ServerPrincipalExists == sqlEx.Number)
                        {
                            m_trace.Error("There was an error creating the SQL Server Login '" + loginName + "'.  This may be because your SQL Server installation contains Logins that reference Windows accounts that no longer exist.  Your database administrator may wish to check for outdated SQL Server Logins.  You may need to be added manually as a SQL Server Login and as a User of the database '" + db + "'.  The error message from SQL Server was: " + sqlEx.Message, ex);
                            return AddDatabaseAccessResult.ServerPrincipalExistsError;
                        }
                        else if (kSqlErrNo_LoginCreationFailed_WindowsPrincipalNotFound == sqlEx.Number)
                        {
                            m_trace.Error("There was an error creating the SQL Server Login '" + loginName + "'.  The Windows user was not recognized by the host '" + this.Server.Name + "'.  This may be because you are attempting to access a remote database server using Windows Authentication, and have logged in using a local Windows account.  Check that you are currently logged in using a Domain account, and that the database server is a member of the appropriate domain, before using the Console.  The error message from SQL Server was: " + sqlEx.Message, ex);
                            return AddDatabaseAccessResult.WindowsPrincipalNotFoundError;
                        }
                        else if ((kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooShort == sqlEx.Number) || (kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooLong == sqlEx.Number) || (kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooSimple == sqlEx.Number) || (kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedFilterError == sqlEx.Number))
                        {
                            m_trace.Error("There was an error creating the SQL Server Login '" + loginName + "'.  The password did not conform to the configured password policy.  Your database administrator may wish to check your password policy settings.  The error message from SQL Server was: " + sqlEx.Message , ex);
                            return AddDatabaseAccessResult.PasswordPolicyError;
                        }
                        else if (kSqlErrNo_LoginWindowsOnly == sqlEx.Number)
                        {                        
                            m_trace.Error("There was an error creating the SQL Server Login '" + loginName + "'.  Your database server is configured to allow Windows Authentication only, but you have configured this application to use SQL Server Authentication.  Your database administrator may wish to check your server authentication settings.  The error message from SQL Server was: " + sqlEx.Message, ex);
                            return AddDatabaseAccessResult.WindowsAuthOnlyError;
                        }

                        // default
                        m_trace.Trace("Unrecognized SQL Exception.");
                        m_trace.Error("There was an error creating the SQL Server Login '" + loginName + "'.  The error message from SQL Server was: " + sqlEx.Message + "  SQL Server Error Number: '" + sqlEx.Number + "' Severity/Class: '" + sqlEx.Class + "' State: '" + sqlEx.State + "'.", ex);
                        return AddDatabaseAccessResult.UnrecognizedError;
                    }
               
                }

                return AddDatabaseAccessResult.UnrecognizedError;
            }

            // loginName is the first name to try creating the user under.  It is useful to provide a name specified by the caller, like "network service", rather than derive it,  
            // to help avoid failure to login after deployment when the machine is restarted and the user name may change (especially for SQL 2000).
            // Keep in mind that if this method is called to create multiple users, then with your name and SqlAuth, you'll use the same name logged into multiple DBs  - which is
            // probably what you want.
            string userName = loginName;
            // AddDatabaseAccess(string, AuthenticationInfo) passes null, so the database user is
            // named after the login.
            if (dbUserName != null) userName = dbUserName;
            // CreateUser's result is returned unchanged. Its user out value is set to a User only
            // when a new user was created.
            return CreateUser(db, loginName, role, userName, out user);
        }
        /// <summary>
        /// Grants db_owner on a database of m_Server to the account in authInfo, creating the login
        /// and user as needed. On any non-Ok result it drops the user it created, and also the
        /// login when that login did not exist before, so a failed grant removes what this call
        /// added.
        /// </summary>
        private AddDatabaseAccessResult AddDatabaseAccess(string databaseName, AuthenticationInfo authInfo)
        {
            Login login = null;
            User user = null;
            AddDatabaseAccessResult retAddDatabaseAccessResult = AddDatabaseAccessResult.UnrecognizedError;

            Database database = this.Server.Databases[databaseName];
            if (database == null)
            {
                m_trace.Trace("The database '" + databaseName + "' does not exist on the server.");
                return AddDatabaseAccessResult.UnrecognizedError;
            }

            // Checked before anything is created, because afterwards IsLoginCreated would report
            // the new login as existing and the cleanup could not tell the two cases apart.
            bool loginExisted = null != authInfo.UserName && IsLoginCreated(authInfo.UserName);
            retAddDatabaseAccessResult = AddDatabaseAccess(database, authInfo, "db_owner", null, out login, out user);
            if (retAddDatabaseAccessResult != AddDatabaseAccessResult.Ok)
            {
                // The user and login are handed back only when they were created or found, so
                // cleanup drops exactly those objects. A login that already existed before this
                // call is kept.
                if( null != user )
                {
                    m_trace.Trace("Error adding database access, dropping user '" + user.Name + "'.");
                    database.Users[user.Name].Drop();
                }
                if( null != login && !loginExisted )
                {
                    m_trace.Trace("Error adding database access, dropping login '" + login.Name + "'.");
                    this.Server.Logins[login.Name].Drop();
                }
            }

            return retAddDatabaseAccessResult;
        }

        /// <summary>
        /// Deploys the core database on m_Server. An already Installed database is skipped;
        /// otherwise the database is created (or reused if empty), file growth is set, DBCreate
        /// creates the schema objects, Service Broker, advanced options and CLR are enabled, and
        /// AutoClose is turned off. The CLR assembly and the version row are then written in one
        /// transaction. Restart means a configuration change needs a server restart; on Failure and
        /// on most exceptions the installation is rolled back first.
        /// </summary>
        private DeploymentResult DeployEnterpriseDatabase(string storedProcDllFullFilePathName)
        {
            // Set when advanced options need a restart. Deployment continues, and only the final
            // result changes from Ok to Restart.
            bool requireRestart = false;
            // Starts as GetMachineNameFailed, so a failure before the status is read makes
            // RollBackInstallation do nothing.
            EDatabaseStatus dbOriginalStatus = EDatabaseStatus.GetMachineNameFailed;
            
            Database installingDB; 


            try
            {
                if (this.Server == null)
                {
                    dbOriginalStatus = EDatabaseStatus.GetMachineNameFailed;
                    throw new ApplicationException("The new database hasn't been created.");
                }


                // The status is read over a separate connection. An Installed database is left as
                // it is and Ok is returned; newer procedures for it come from
                // UpgradeStoredProcedures.
                dbOriginalStatus = this.GetDatabaseStatus("ObvilixCore");
                if (dbOriginalStatus == EDatabaseStatus.Installed)
                {
                    dbStatus = installStatus.startedOrInstalled;
                    installingDB =  installedDatabase = this.Server.Databases["ObvilixCore"];

                    return DeploymentResult.Ok;
                }

                // For an Empty database CreateDatabase returns the existing one, and dbStatus lets
                // rollback clear only its tables instead of dropping it.
                installingDB = installedDatabase = this.CreateDatabase("ObvilixCore");
                dbStatus = installStatus.startedOrInstalled;
                // 1024 * 100 KB = 102400 KB, so each data file grows 100 MB at a time.
                this.SetDatabaseDataFileGrowthRate(installingDB, FileGrowthType.KB, (double)(1024 * 100));
                

                // The database creation project creates all the objects
                DBCreate dbCreate = new DBCreate( this.Server.ConnectionContext.ConnectionString, null );
                // DBCreate is given m_Server's connection string, whereas CreateDatabase worked
                // over a different Server object.
                dbCreate.HandleCreate();
                    

                dbStatus = installStatus.startedOrInstalled;

                // The database is fetched again from m_Server, so the Alter calls that follow,
                // including the one in EnableBroker, run on m_Server's connection.
                installingDB = installedDatabase = this.Server.Databases["ObvilixCore"];

                // Code to handle SQL 2005 service broker state and subsequent initial schema change propagation
				// 
                // Because SQL 2005 schema propagation (deploy) typically occurs right after changes are made and it affects existing user sessions leaving them unauthorized from service,
                // ie,ServiceBroker remains disabled,  we enable the feature ahead of time. 
                // This code should not be needed for SQL 2008+, at that point, the server will handle guaranteed delivery of schema change (right before commit)
                // Reference: msdn  "Guaranteed Delivery in SQL Server 7 and SQL Server 2000" subsection @ http://msdn.microsoft.com/en-us/library/aa960009(SQL.80).aspx
                EnableBroker(installingDB);


              
               

                //Show advanced options
                if (this.Server.Configuration.ShowAdvancedOptions.ConfigValue == 0)
                {
                    // Advanced options are turned on only when they are off, and the step is
                    // marked for rollback. When the option is not dynamic, the change waits for a
                    // restart and the final result becomes Restart, but deployment still goes on.
                    m_trace.Trace("Show Advanced Options will be enabled on SQL Server '" + this.Server.Name + "'.");
                    ShowAdvancedOptions();
                    if (!this.Server.Configuration.ShowAdvancedOptions.IsDynamic)
                    {
                        m_trace.Warning("Show Advanced Options will be enabled when SQL Server '" + this.Server.Name + "' is restarted.");
                        requireRestart = true;
                    }

                    advOptionsStatus = installStatus.startedOrInstalled;
                }
                else
                {
                    m_trace.Trace("Show Advanced Options is already enabled on SQL Server '" + this.Server.Name + "'.");
                }

                // Enable SQLCLR
                // As of 10/1/08, not doing dbOptions.ClrIntegrationEnabled, although it may be necessary once we start deploying CLR Types or Table Valued Functions.
                // To handle it, we would also need a way to detect if the DB already has it enabled.
                // We might be concerned that Database.Alter would fail if the DB already had it enabled, but that can't be the case, otherwise our deployment project ran somewhere else...maybe.
                if (this.Server.Configuration.IsSqlClrEnabled.ConfigValue != 1)
                {
                    // Unlike advanced options, a non-dynamic CLR change stops deployment at once.
                    // The database is rolled back, the configuration is kept through
                    // skipRollback_AdvOptEnableClr, and Restart is returned.
                    m_trace.Trace("SQLCLR will be enabled on SQL Server '" + this.Server.Name + "'.");
                    EnableClr();
                    if (!this.Server.Configuration.IsSqlClrEnabled.IsDynamic)
                    {
                        m_trace.Warning("SQLCLR will be enabled when SQL Server '" + this.Server.Name + "' is restarted.");
                        skipRollback_AdvOptEnableClr = true;
                        RollBackInstallation(dbOriginalStatus);
                        return DeploymentResult.Restart;
                    }

                    enableClrStatus = installStatus.startedOrInstalled;
                }
                else
                {
                    m_trace.Trace("SQLCLR is already enabled on SQL Server '" + this.Server.Name + "'.");
                }


                // This was set up initially as separate callers to Database.AutoClose=false/Database.Alter, but this caused problems when trying to connec
                // because the core database did not exist .. this fixes the problem
                installingDB.AutoClose = false;
                // With AutoClose off the database stays open when its last connection closes.
                installingDB.Alter();
                m_trace.Trace("Set up AutoClose to false.");

             
                // Begin a transaction around CLR dll deploy and stored procedure deploy
                this.Server.ConnectionContext.BeginTransaction();
                // Passing the Database object skips the lookup by name inside
                // InstallStoredProcAssembly. An ApplicationException from it, including the CLR
                // restart case, is handled below, where this transaction is rolled back first.
                this.InstallStoredProcAssembly(installingDB, storedProcDllFullFilePathName, null);
                // Add a version number
                DBUpgrade dbu = new DBUpgrade(ServerConfig.Instance.DataStore.ConnectionString);
                string insertQuery = dbu.GetQueryToSetDBVersion();
                // The @ver placeholder is replaced as plain text with the quoted application
                // version, so version "5.2" becomes '5.2' in the statement. The statement runs
                // inside the same transaction.
                insertQuery = insertQuery.Replace("@ver", "'" + dbu.FarCoreVersion + "'");
                this.Server.ConnectionContext.ExecuteNonQuery(insertQuery);
                this.Server.ConnectionContext.CommitTransaction();

                // A pending advanced-options restart turns an otherwise committed deployment into
                // Restart.
                if (!requireRestart)
                {
                    return DeploymentResult.Ok;
                }

                return DeploymentResult.Restart;
            }
            catch (ConnectionFailureException ex)
            {
                // Each handler below rolls the installation back. The SqlException,
                // ExecutionFailureException and generic handlers first look for "restart the
                // server" in the message; when found, they keep the server settings and return
                // Restart.
                RollBackInstallation(dbOriginalStatus);
                m_trace.Error(ex);
                return DeploymentResult.Failure;
            }
            catch (ApplicationException aex)
            {
                // ApplicationException comes from InstallStoredProcAssembly, whose CLR-not-enabled
                // message contains "restart the server", or from the Server check at the top. The
                // assembly transaction is rolled back before the installation.
                this.Server.ConnectionContext.RollBackTransaction();
                if (aex.Message.Contains("restart the server"))
                {
                    m_trace.Warning("SQLCLR will be enabled when SQL Server '" + this.Server.Name + "' is restarted.");
                    skipRollback_AdvOptEnableClr = true;
                    RollBackInstallation(dbOriginalStatus);
                    return DeploymentResult.Restart;
                }
                
                RollBackInstallation(dbOriginalStatus);
                m_trace.Error(aex);
                return DeploymentResult.Failure;

              
            }
            catch (FailedOperationException ex)
            {
                RollBackInstallation(dbOriginalStatus);
                m_trace.Error(ex);
                return DeploymentResult.Failure;
            }
            catch (SqlServerManagementException ex)
            {
                RollBackInstallation(dbOriginalStatus);
                m_trace.Error(ex);
                return DeploymentResult.Failure;
            }
            catch (SqlException ex)
            {
                if (ex.Message.Contains("restart the server"))
                {
                    skipRollback_AdvOptEnableClr = true;
                    RollBackInstallation(dbOriginalStatus);
                    return DeploymentResult.Restart;
                }
                RollBackInstallation(dbOriginalStatus);
                m_trace.Error(ex);
                return DeploymentResult.Failure;
            }
            catch (ExecutionFailureException ex)
            {
                if (ex.Message.Contains("restart the server"))
                {
                    skipRollback_AdvOptEnableClr = true;
                    RollBackInstallation(dbOriginalStatus);
                    return DeploymentResult.Restart;
                }
                RollBackInstallation(dbOriginalStatus);
                m_trace.Error(ex);
                return DeploymentResult.Failure;
            }
            catch (Exception ex)
            {

                // The exceptions that we handle in this case specifically, above, don't actually get passed out here because the underlying
                // methods get and throw back a ManagementException or ManagementStatusCodeException.
                // Please catch more specific exception instances above whenever possible.

                if (ex.Message.Contains("restart the server"))
                {
                    skipRollback_AdvOptEnableClr = true;
                    RollBackInstallation(dbOriginalStatus);
                    return DeploymentResult.Restart;
                }
                RollBackInstallation(dbOriginalStatus);
                m_trace.Error(ex);
                // Exceptions of other types reach the caller after rollback, whereas the cases
                // above are turned into results.
                throw ex;
            }
         
        }


        /// <summary>
        /// From the original instance list argument, return the distinct instances whose names have the "host\instance" form.
        /// </summary>
        private static List<string> GetFilteredSqlServers(List<string> dirtyList)
        {
            // Keeps names that match the pattern: one or more non-space characters, a backslash,
            // then one or more non-space characters at the end. Example: "PC1\SQLEXPRESS" is kept
            // once even if listed twice, and "PC1" is dropped. Repeats are found with a
            // case-sensitive IndexOf, so names that differ only in case are both kept.
            List<string> finalList = new List<string>();

            // This regex expression returns TRUE on match
            // for a name of the form "XXX\YYY", where XXX is the host and YYY is the instance.
            string serverRoot = "\\S+\\\\\\S+$";
            // ExplicitCapture and IgnoreCase do not change what this pattern matches, since it has
            // no groups and no literal letters.
            Regex valid = new Regex(serverRoot, RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

            foreach (string thisName in dirtyList)
            {
                if (valid.IsMatch(thisName) && (finalList.IndexOf(thisName) <0) )
                {
                    finalList.Add(thisName);
                }
            }
            return finalList;
        }

        /// <summary>
        /// Checks whether the configured user can connect to the given database.  Upon exception in connecting, return false.
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        private bool CanUserLoginToDatabase(string dbName)
        {
            // Connects with this manager's credentials, with the database set as the connection's
            // initial database, so the connect fails when the login cannot open that database. Any
            // exception gives false.
            bool canLogin = false;
            Server dbServer = GetServerWithDatabase(HostName, InstanceName, dbName, this.AuthInfo);

            try
            {
                if (dbServer != null)
                {
                    dbServer.ConnectionContext.Connect();
                    // If the above didn't bomb, we're connected...now disconnnect.
                    dbServer.ConnectionContext.Disconnect();
                    canLogin = true;
                }
            }
            catch (Exception ex)
            {
                m_trace.Trace("Exception while connecting to SQL Server instance '" + dbServer.Name + "': " + ex.Message);

            }
            return canLogin;
        }

        /// <summary>
        /// Wraps the three-argument overload in its own transaction on m_Server: commit on success,
        /// roll back and rethrow on any exception. UpgradeStoredProcedures relies on the rethrow to
        /// report UpgradeFailed.
        /// </summary>
        private void InstallStoredProcAssembly(string dbName, string storedProcDllFullFilePathName)
        {
            try
            {
                this.Server.ConnectionContext.BeginTransaction();
                InstallStoredProcAssembly(null, storedProcDllFullFilePathName, dbName);
                this.Server.ConnectionContext.CommitTransaction();
            }
            catch (ApplicationException aex)
            {
                this.Server.ConnectionContext.RollBackTransaction();
                throw aex;
            }
            catch (Exception ex)
            {
                this.Server.ConnectionContext.RollBackTransaction();
                throw ex;
            }

        }

        /// <summary>
        /// Gets a network service login name (ie, LocalSystem login name) on a specified host.  
        /// </summary>
        /// <param name="hostName">As specified by the user to construct a connection</param>
        /// <returns>Networ service login name</returns>
        public string GetNtAuthorityUserName(string hostName)
        {
            // A host counts as local when it equals this machine's name ignoring case, is ".", has
            // a DNS alias equal to the machine name, or resolves to a loopback address or to an
            // address of this machine. A local host gives the LocalSystem account name; a remote
            // one gives this machine's account as the remote server sees it, "DOMAIN\MACHINE$".
            // Example: "localhost" is not the machine name but resolves to a loopback address, so
            // it is local.
            string networServiceLoginName = string.Empty;
            // Hostname and Environment.MachineName "." are not equal (they are equal). 
            //Some hosts are registered with different names (aliases) in the network.

            bool isLocalHost = (hostName.ToLower() == Environment.MachineName.ToLower() || hostName == ".");
            if (!isLocalHost)
            {
                // Check with host aliases
                foreach (string hostAlias in GetAllAliases(hostName))
                {
                    if (hostAlias.ToLower() == Environment.MachineName.ToLower())
                    {
                        isLocalHost = true;
                        break;
                    }
                }
            }

            if (!isLocalHost)
            {
                // If the name doesnt match check the IP address
                // Hostname in SQL server insatnce name can be anything e.g.
                // localhost\sqlexpress, sqlserverhostname\sqlexpress, localmachinename\sqlexpress
                // In any case the it can resolve to the same ip address as the server
             
                IPAddress[] localAddresses = GetAllIpAddresses(Environment.MachineName);
                // GetAllAliases and GetAllIpAddresses return empty arrays when the DNS lookup
                // fails, so an unresolvable host is treated as remote.
                foreach (IPAddress hostAddress in GetAllIpAddresses(hostName))
                {
                    if (IPAddress.IsLoopback(hostAddress) || Array.IndexOf(localAddresses, hostAddress) >= 0)
                    {
                        isLocalHost = true;
                        break;
                    }
                }
            }

            if (isLocalHost)
            {
                networServiceLoginName = GetNtAuthorityUserNameForLocalHost();
            }
            else
            {
                networServiceLoginName = GetNtAuthorityUserNameForRemoteHost();
            }

            m_trace.Trace("Network service login is '" + networServiceLoginName + "'.");

            // The name is upper-cased. IsLoginCreated compares ignoring case, so the case does not
            // affect the login lookup.
            return networServiceLoginName.ToUpper();
        }

        

        private Version GetAssemblyVersion(string databaseName, string assemblyName)
        {
            // Reads the version of an assembly registered in the database, over a new connection
            // opened on that database. Returns null when the database or the assembly cannot be
            // found, and UpgradeStoredProcedures treats null as a missing installation.
            Version assemblyVersion = null;

            Server dbServer = GetServerWithDatabase(HostName, InstanceName, databaseName, this.AuthInfo);
            if (dbServer == null)
            {
                return null;
            }

            Database db = dbServer.Databases[databaseName];
            if (db == null)
            {
                return null;
            }

            SqlAssembly assembly = db.Assemblies[assemblyName];
            if (assembly == null)
            {
                m_trace.Warning("Could not find assembly '" + assemblyName + "' in database '" + databaseName + "'");
                return null;
            }

            assemblyVersion = assembly.Version;

            return assemblyVersion;
        }

        private bool DeleteAssembly(string databaseName, string assemblyName)
        {
            // Acts on m_Server. The assembly indexer returns null for an unknown name.
            // InstallStoredProcAssembly calls this only after IsAssemblyInstalled found the name
            // and after the dependent procedures and functions were dropped, since SQL Server will
            // not drop an assembly that modules still reference.
            Database db =this.Server.Databases[databaseName];
            if (db == null)
            {
                m_trace.Assert(false, "The assembly can't be removed as the database '" + databaseName + "' does not exist on the server.");
                return false;
            }

            db.Assemblies[assemblyName].Drop();
            return true;
        }

        private DeploymentResult InstallDatabase()
        {
            // Deploys from the fixed stored-procedure DLL path in ServerConstants.
            m_trace.Trace("About to deploy database");
            
            string storedProcDllPath = ServerConstants.StoredProceduresFilepath;
            return DeployEnterpriseDatabase(storedProcDllPath);
        }

        internal UpgradeStoredProceduresResult UpgradeStoredProcedures()
        {
            // Compares only the major and minor versions of the DLL on disk and of the assembly in
            // the database; build and revision are ignored. Example: installed 2.3 against file
            // 2.4 reinstalls, 2.4.1 against 2.4.9 is Ok without a reinstall, and installed 3.0
            // against file 2.9 gives DowngradeNotSupported.
            UpgradeStoredProceduresResult isResult = UpgradeStoredProceduresResult.Ok;
            string storedProcDllPath = ServerConstants.StoredProceduresFilepath;

            string newAssemblyName = Path.GetFileNameWithoutExtension(storedProcDllPath);
            // Assembly.LoadFrom loads the DLL into this process to read its version. The call is
            // outside the try, so an error loading the file reaches the caller.
            Assembly asmStoredProc = Assembly.LoadFrom(storedProcDllPath);
            Version newAssemblyVersion = asmStoredProc.GetName().Version;

            Version installedAssemblyVersion = GetAssemblyVersion("ObvilixCore", newAssemblyName);

            if (null == installedAssemblyVersion ||
                installedAssemblyVersion.Major < newAssemblyVersion.Major ||
                (installedAssemblyVersion.Major == newAssemblyVersion.Major && installedAssemblyVersion.Minor < newAssemblyVersion.Minor))
            {
                if (null == installedAssemblyVersion)
                {
                    m_trace.Warning("Stored procedures were missing from database 'ObvilixCore'.  The stored procedures will be (re)installed, however the previous version cannot be confirmed.");
                }

                try
                {
                    // Any failure, including the CLR restart case, is reported as UpgradeFailed.
                    InstallStoredProcAssembly("ObvilixCore", storedProcDllPath);
                    isResult = UpgradeStoredProceduresResult.Ok;
                }
                catch (ApplicationException aex)
                {
                    m_trace.Assert(false, "The stored procedures or assembly can't be deployed to the database. ApplicationException message: " + aex.Message);
                    isResult = UpgradeStoredProceduresResult.UpgradeFailed;
                }
                catch (Exception)
                {
                    m_trace.Assert(false, "The stored procedures or assembly can't be deployed to the database.");
                    isResult = UpgradeStoredProceduresResult.UpgradeFailed;
                }
            }
            else if (installedAssemblyVersion.Major == newAssemblyVersion.Major &&
                installedAssemblyVersion.Minor == newAssemblyVersion.Minor)
            {
                isResult = UpgradeStoredProceduresResult.Ok;
            }
            else
            {
                m_trace.Assert(false, "The database downgrade is not supported.");
                isResult = UpgradeStoredProceduresResult.DowngradeNotSupported;
            }
            return isResult;
        }

        private bool DeployStoredProcedures(string databaseName, string newAssemblyFullPathName)
        {
            // Reflects over the DLL. In exported types named after the file, or named
            // UserDefinedFunctions, each public static method becomes a procedure or function
            // named after the method. Existing objects with those names are dropped, and all are
            // recreated in one script. File and parameter problems are traced and give false.
            ArrayList currentDatabaseProcedures = new ArrayList();
            try
            {
                string newAssemblyName = Path.GetFileNameWithoutExtension(newAssemblyFullPathName);
                Assembly asmStoredProc = Assembly.LoadFrom(newAssemblyFullPathName);
                // Initial capacity only; the builder grows as needed.
                StringBuilder sbProcedureDeployQuary = new StringBuilder(200000);

                Type[] typesInAssembly = asmStoredProc.GetExportedTypes();
                foreach (Type type in typesInAssembly)
                {
                    if (type.Name == newAssemblyName || type.Name.Equals("UserDefinedFunctions")) // UDF class
                    {
                        MethodInfo[] methodsInType = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
                        foreach (MethodInfo mi in methodsInType)
                        {
                            string procedureName = mi.Name;
                            currentDatabaseProcedures.Add(procedureName);
                            ArrayList arlParameters = new ArrayList();
                            foreach (ParameterInfo pi in mi.GetParameters())
                            {
                                parameter prm = new parameter();
                                prm.prmName = pi.Name;
                                // A type without a mapping comes back null and stops the whole
                                // deployment through the ArgumentException below, which the
                                // ArgumentException handler turns into false.
                                prm.prmType = this.GetSqlServerParameterTypeFromNETParameterType(pi.ParameterType);

                                if (string.IsNullOrEmpty(prm.prmType))
                                {
                                    m_trace.Trace("Cannot parse CLR data type to the Sql Server data type: parameter= " + prm.prmName + ", CLR type= " + pi.ParameterType.Name);
                                    throw new ArgumentException("Incorrect parameter type. Parameter name= ", prm.prmName);
                                }

                                // ref and out parameters have IsByRef types whose names end in
                                // "&", which the type mapping trims, and they are marked OUTPUT.
                                // Example: out SqlString gives "[nvarchar](4000) OUTPUT".
                                if (pi.Attributes == ParameterAttributes.Out || pi.ParameterType.IsByRef)
                                {
                                    prm.prmType = prm.prmType + " OUTPUT";
                                }


                                arlParameters.Add(prm);
                            }
                            sbProcedureDeployQuary.Append(this.GetStoredProceduresDeployString(newAssemblyName, procedureName, arlParameters, type.Name));
                        }
                    }
                }

                // When no method matches, nothing is executed and the method still returns true.
                if (sbProcedureDeployQuary.Length > 0)
                {
                    string sbProceduresToDelete = this.GetStringDeleteProceduresFromDatabase(databaseName, currentDatabaseProcedures);
                    string sbFunctionsToDelete = this.GetStringDeleteFunctionsFromDatabase(databaseName, currentDatabaseProcedures);

                    // Both drop scripts start with USE of the target database, so the drops run
                    // there. Each drop is guarded by IF EXISTS, so names that are not present are
                    // skipped.
                    string sbDrop = sbProceduresToDelete + sbFunctionsToDelete;
                   
                    if (sbDrop != null) { this.Server.ConnectionContext.ExecuteNonQuery(sbDrop.ToString()); }
                    this.Server.ConnectionContext.ExecuteNonQuery(sbProcedureDeployQuary.ToString());
                }


                return true;

            }
            catch (ArgumentNullException ex)
            {
                m_trace.Error("The assembly name is missing.", ex);
                return false;
            }
            catch (FileNotFoundException ex)
            {
                m_trace.Error("The assembly file is not found, or the module you are trying to load does not specify a filename extension.", ex);
                return false;
            }
            catch (FileLoadException ex)
            {
                m_trace.Error("A file that was found could not be loaded.", ex);
                return false;
            }
            catch (BadImageFormatException ex)
            {
                m_trace.Error("The assembly file is not a valid assembly or Version 2.0 or later of the common language runtime is currently loaded and the assembly file was compiled with a later version.", ex);
                return false;
            }
            catch (System.Security.SecurityException ex)
            {
                m_trace.Error("A codebase that does not start with 'file://' was specified without the required WebPermission.", ex);
                return false;
            }
            catch (ArgumentException ex)
            {
                m_trace.Error("The assembly file parameter is the empty string. ", ex);
                return false;
            }
            catch (System.IO.PathTooLongException ex)
            {
                m_trace.Error("The assembly name is longer than MAX_PATH characters.", ex);
                return false;
            }
        }

       
        /// <summary>
        /// Creates a new SQL Server login using the user name in the AuthenticationInfo instance, unless it already exists.  If the
        /// AuthenticationInfo uses SQL Server authentication, the login is created with its password, else as a Windows login.
        /// The login is then added to the sysadmin role.
        /// </summary>
        /// <param name="authInfo"></param>
        /// <param name="lg">Contains either the login or anull</param>
        /// <returns>True unless the login name is null.</returns>
        /// <exception cref="Exception">Exception encountered in creating the login.</exception>
        private bool CreateLogin(AuthenticationInfo authInfo, out Login lg)
        {
            // An existing login, matched ignoring case, is reused as it is: Create is skipped, so
            // its type and password are not changed. The sysadmin check below runs for new and
            // existing logins alike.
            Login retLogin = null;
            string loginName = authInfo.UserName;
            lg = null;

            if (null == loginName)
            {
                m_trace.Error("Attempt to create login with null name.");
                return false;
            }

            retLogin = new Login(this.Server, loginName);
            if (authInfo.UseSqlAuth)
            {
                retLogin.LoginType = LoginType.SqlLogin;
            }
            else
            {
                retLogin.LoginType = LoginType.WindowsUser;
            }

            if (!IsLoginCreated(loginName))
            {
                if (authInfo.UseSqlAuth)
                {
                    retLogin.Create(authInfo.Password, LoginCreateOptions.None);
                }
                else
                {
                    retLogin.Create();
                }
                
                retLogin.Alter();
            }

            lg = retLogin;

            // Now add the user to the sysadmin role
            if (!lg.IsMember("sysadmin"))
            {
                // Refresh reloads the login's properties from the server after the role change,
                // before the login and the server are altered.
                lg.AddToRole("sysadmin");
                lg.Refresh();

                lg.Alter();
                this.Server.Alter();
                m_trace.Trace("User " + loginName + " added to sysadmin role.");
            }

            return true;
        }

        private void EnableBroker(Database db)
        {
            // Changes the option only when Service Broker is off, so a repeated deployment does
            // not alter the database again.
            if (!db.DatabaseOptions.BrokerEnabled)
            {
                m_trace.Trace("The Service Broker will be enabled on SQL Server '" + this.Server.Name + "'.");
                db.DatabaseOptions.BrokerEnabled = true;
                db.Alter();
            }
            else
            {
                m_trace.Trace("The Service Broker is already enabled on SQL Server '" + this.Server.Name + "'.");
            }
            return;
        }

        private void ShowAdvancedOptions()
        {
            // Writes the configuration value. Whether it takes effect now or after a restart
            // depends on IsDynamic, which the caller checks.
            this.Server.Configuration.ShowAdvancedOptions.ConfigValue = 1;
            this.Server.Configuration.Alter();
        }

        private void EnableClr()
        {
            // The option is set through SMO, then again with sp_configure and RECONFIGURE on
            // m_Server's connection, followed by another Alter.
            Configuration serverConfig = this.Server.Configuration;
            ConfigProperty sqlClrEnabled = serverConfig.IsSqlClrEnabled;
            sqlClrEnabled.ConfigValue = 1;
            this.Server.Configuration.Alter();

            string configAlterCmd = @"EXEC sys.sp_configure  @configname='clr enabled', @configvalue=1; RECONFIGURE;";
            this.Server.ConnectionContext.ExecuteNonQuery(configAlterCmd);
            this.Server.Configuration.Alter();
        }
        private AddDatabaseAccessResult CreateUser(Database db, string lgName, string role, string name, out User user)
        {
            // A null name or role gives UnrecognizedError with nothing changed. Only SmoException
            // is caught below; other exceptions reach the caller.
            user = null;
            if (null == name)
            {
                m_trace.Error("Attempt to create user with null name.");
                return AddDatabaseAccessResult.UnrecognizedError;
            }
            if (null == role)
            {
                m_trace.Error("Attempt to create user with null role.");
                return AddDatabaseAccessResult.UnrecognizedError;
            }

            try
            {
                // Mapping to login restores database access, if login was removed.
                string userName = name;
                string mappedUserName = null;
                // When the login already maps to a user in this database, that user's name is used
                // instead of name, so the login keeps one user per database.
                if (this.IsLoginMappedToUserInDb(db, lgName, out mappedUserName))
                {
                    m_trace.Trace("Login '" + lgName + "' already mapped to user '" + mappedUserName + "' for database '" + db + "'.");
                    userName = mappedUserName;
                }


                if (!this.IsUserCreated(db, userName))
                {
                    m_trace.Trace("Creating a new user '" + userName + "' mapped to login '" + lgName + "' for database '" + db + "'.");

                    // A new user is created only when the login is unmapped, and then userName
                    // still equals name. Only here is the out value user set to a User, so
                    // AddDatabaseAccess drops nothing it did not create.
                    user = new User(db, name);
                    user.Login = lgName;

                    user.Create();
                    user.AddToRole(role);

                    user.Alter();
                }
                else
                {
                    m_trace.Trace("Not creating a new user '" + userName + "' mapped to login '" + lgName + "' for database '" + db + "': user already exists.");

                    // The existing user gets the role if it lacks it, and is then mapped to the
                    // login if it is not mapped yet.
                    User existingUser = FindUserByName(db, userName);
                    if (!existingUser.IsMember(role))
                    {
                        m_trace.Trace("Adding role '" + role + "' to user '" + userName + "' mapped to login '" + lgName + "' for database '" + db + "'.");
                        existingUser.AddToRole(role);
                        existingUser.Alter();
                    }

                    if (this.IsLoginMappedToUserInDb(db, lgName, out mappedUserName))
                    {
                        if (userName.Equals(mappedUserName, StringComparison.OrdinalIgnoreCase))
                        {
                            m_trace.Trace("Login '" + lgName + "' already mapped to user '" + mappedUserName + "' for database '" + db + "'.  Leaving well enough alone.");
                        }
                        else
                        {
                            m_trace.Error("Login '" + lgName + "' already mapped to user '" + mappedUserName + "' for database '" + db + "'.  Not adding mapping to user '" + userName + "'.");
                            return AddDatabaseAccessResult.UnrecognizedError;
                        }
                    }
                    else
                    {
                        m_trace.Trace("Mapping login '" + lgName + "' to user '" + userName + "' for database '" + db + "'.");
                        existingUser.Login = lgName;
                        existingUser.Alter();
                    }
                }
            }
            catch (SmoException ex)
            {
                Exception iex = ex;
                m_trace.Warning("Exception while creating user '" + name + "' for database '" + db + "': " + iex.ToString());
                for ( ; iex!= null; iex = iex.InnerException)
                {
                    m_trace.Warning("Exception: " + iex.Message);
                
                    if (iex is SqlException)
                    {
                        SqlException sqlEx = (SqlException)iex;
                        m_trace.Trace("SQL Server Error Number: '" + sqlEx.Number + "' Severity/Class: '" + sqlEx.Class + "' State: '" + sqlEx.State + "'.");
                    }
                }

                // user is cleared, so AddDatabaseAccess's cleanup drops no user after an SMO
                // error.
                user = null;
                return AddDatabaseAccessResult.UnrecognizedError;
            }

            return AddDatabaseAccessResult.Ok;
        }
       
        /// <summary>
        /// Returns a new Server for the given host, instance and credentials with no initial
        /// database; nothing connects until it is first used.
        /// </summary>
        public Server GetServerInstance(string hostName, 
             string instanceName, AuthenticationInfo authInfo)
        {

            Server server = GetServerWithDatabase(
            hostName, instanceName, null, authInfo);

            return server;


        }
        private static Microsoft.SqlServer.Management.Smo.Server GetServer(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            // Same as GetServerWithDatabase with no initial database, so the login's default
            // database is used.
            return GetServerWithDatabase(hostName, instanceName, null, authInfo);
        }

        private static Microsoft.SqlServer.Management.Smo.Server GetServerWithDatabase(string hostName, string instanceName, string dbName, AuthenticationInfo authInfo)
        {
            // Builds a new, unconnected SMO Server on every call, so connections are shared
            // neither with m_Server nor between calls. Name examples: host "PC1" with instance
            // "SQLEXPRESS" gives "PC1\SQLEXPRESS", a null or empty instance gives "PC1", and a
            // null host gives the instance name alone.
            Microsoft.SqlServer.Management.Smo.Server retServer;

            string serverName = null;
            if (hostName == null)
            {
                serverName = instanceName;
            }
            else
            {
                // An empty instance gives the bare host, and a null host gives the bare
                // instance name.
                serverName = string.IsNullOrEmpty(instanceName) ? hostName : hostName + "\\" + instanceName;
            }

            retServer = new Microsoft.SqlServer.Management.Smo.Server(serverName);
            retServer.ConnectionContext.ConnectTimeout = kConnectionConfig_TimeoutInSec;

            // Must set DatabaseName on ConnectionContext because sp_databases does not work on SQL2000 database ... so we cannot just
            // connect to master and do Server.Databases[dbName]
            if (dbName != null && dbName != string.Empty)
            {
                // Set only for a non-empty name; otherwise the login's default database is used.
                retServer.ConnectionContext.DatabaseName = dbName;
            }

            // The same three login modes as Initialize, except that the current-user case sets
            // LoginSecure explicitly.
            if (authInfo.UseSqlAuth)  // Sql Server authentication
            {
                m_trace.Trace("GetServer: Will connect to database server '" + retServer.Name + "' using SQL Authentication and user '" + authInfo.UserId + "'.");
                retServer.ConnectionContext.LoginSecure = false;
                retServer.ConnectionContext.Login = authInfo.UserId;
                retServer.ConnectionContext.Password = authInfo.Password;
            }
            else if (string.Empty != authInfo.UserId)   // Windows authentication, b/w different login user
            {
                string windowsAuthNameOfDomain = MakeNameAtDomain(authInfo.UserId);

                m_trace.Trace("GetServer: Will connect to database server '" + retServer.Name + "' using Windows Authentication and user '" + authInfo.UserId + "' in the form '" + windowsAuthNameOfDomain + "'");
                retServer.ConnectionContext.ConnectAsUserName = windowsAuthNameOfDomain;
                retServer.ConnectionContext.ConnectAsUserPassword = authInfo.Password;
                retServer.ConnectionContext.ConnectAsUser = true;
            }
            else  // Windows authentication, use the privilege of current user
            {
                retServer.ConnectionContext.LoginSecure = true;

                m_trace.Trace("GetServer: Will connect to database server '" + retServer.Name + "' using Windows Authentication and current user");
            }
            return retServer;
        }

       
        private DeploymentResult CreateAssembly(string dbname, string assemblyName, string storedProcDllFullPathName )
        {
            // The DLL is embedded as a hexadecimal literal, so the file only has to be readable
            // here and not on the SQL Server machine. Example: a two-byte file 01 AB gives CREATE
            // ASSEMBLY name FROM 0x01AB WITH permission_set = Safe, after a USE of the database;
            // GO separates the batches.
            string assemblyBits = GetAssemblyBits(storedProcDllFullPathName);
            string createAssemblyCommand = string.Format(" USE {2};\nGO\n CREATE ASSEMBLY {0} FROM {1} WITH permission_set = Safe;\nGO\n", assemblyName, assemblyBits, dbname);
            try
            {
                m_trace.Trace("Calling ExecuteNonQuery() with SQL = '" + createAssemblyCommand.ToString() + "'");
                this.Server.ConnectionContext.ExecuteNonQuery(createAssemblyCommand.ToString());
            }
            catch (Exception ex)
            {
                m_trace.Trace("Exception while creating Assembly in database '" + dbname + "' on SQL Server '" + this.Server.Name + "'.");
                for (Exception iex = ex; iex != null; iex = iex.InnerException)
                {
                    m_trace.Trace("Exception details: " + iex.Message);
                    if (iex is SqlException)
                    {
                        SqlException sqlEx = (SqlException)iex;
                        m_trace.Trace("SQL Server Error Number: '" + sqlEx.Number + "' Severity/Class: '" + sqlEx.Class + "' State: '" + sqlEx.State + "'.");
                        // The CLR-not-enabled number is reported as Restart. Any other failure is
                        // Failure, with every message in the chain traced.
                        if (kSqlErrNo_ClrNotEnabled == sqlEx.Number)
                        {
                            m_trace.Trace("Recognized CLR not enabled, returning Restart.");
                            return DeploymentResult.Restart;
                        }
                    }
                }
                return DeploymentResult.Failure;
            }
            return DeploymentResult.Ok;
        }

        /// <summary>
        /// Install, or reinstall, the assembly and its procedures
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="storedProcDllFullFilePathName"></param>
        private void InstallStoredProcAssembly(Database db, string storedProcDllFullFilePathName, string dbName)
        {
            // With no Database object, the database is looked up by name on m_Server. An existing
            // assembly is removed first, its procedures and functions before the assembly itself,
            // since the assembly cannot be dropped while modules use it. The new assembly and its
            // procedures are then created, and every failure becomes an ApplicationException.
            if (null==db)
            {
                db = this.Server.Databases[dbName];
                if (db == null)
                {
                    throw new ApplicationException("Create assembly on the server - FAILURE");
                }

            }
            int assemblyId;
            // The SQL assembly name is the DLL file name without its extension, the same name
            // UpgradeStoredProcedures uses for its version lookup.
            string newAssemblyName = Path.GetFileNameWithoutExtension(storedProcDllFullFilePathName);

            if (IsAssemblyInstalled(db.Name, newAssemblyName, out assemblyId))
            {


                // The names dropped are the method names listed in sys.assembly_modules, which
                // match the object names DeployStoredProcedures gives to procedures and functions.
                ArrayList currentDatabaseProcedures = GetStoredProceduresFromServerAssembly(db.Name, assemblyId);

                // Remove stored procedures
                string sbProceduresToDelete = GetStringDeleteProceduresFromDatabase(db.Name, currentDatabaseProcedures);
                string sbFunctionsToDelete = GetStringDeleteFunctionsFromDatabase(db.Name, currentDatabaseProcedures);
                this.Server.ConnectionContext.ExecuteNonQuery(sbProceduresToDelete.ToString() + sbFunctionsToDelete.ToString());

                // Remove assembly
                DeleteAssembly(db.Name, newAssemblyName);
            }

            // Deploy the assembly
            DeploymentResult deployAssemblyResult = CreateAssembly(db.Name, newAssemblyName, storedProcDllFullFilePathName);
            // Failure and Restart are both raised as ApplicationException. The Restart message
            // contains "restart the server", the text the handlers in DeployEnterpriseDatabase
            // look for, so that wording must be kept.
            if (DeploymentResult.Failure == deployAssemblyResult)
            {
                throw new ApplicationException("Create assembly on the server - FAILURE");
            }
            else if (DeploymentResult.Restart == deployAssemblyResult)
            {
                // This is how we return this condition... see  consumers
                throw new ApplicationException("CLR not enabled while creating assembly on the server - restart the server");
            }

            if (!DeployStoredProcedures(db.Name, storedProcDllFullFilePathName))
            {
                throw new ApplicationException("Stored procedures deployment - FAILURE");
            }
        }


        /// <summary>
        /// Make a form in the form user@machine
        /// </summary>
        /// <param name="domainSlashName">input string in the form domain\\name[unescaped]</param>
        /// <returns>a new string in the form user@machine, where if the input was a local machine name, machine name is the local machine.</returns>
        private static string MakeNameAtDomain(string domainSlashName)
        {
            string formatedNameAtDomain = string.Empty;
            char[] separators = { '\\' };
            string[] domainAndName = domainSlashName.Split(separators);
            if ((1 == domainAndName.Length) && (string.Empty != domainAndName[0]))
            {
                formatedNameAtDomain = domainSlashName + @"@" + Environment.MachineName;
            }
            else if (2 == domainAndName.Length)
            {
                formatedNameAtDomain = domainAndName[1] + "@" + domainAndName[0];
            }
            return formatedNameAtDomain;
        }
       

        protected void RollBackInstallation(EDatabaseStatus dbOriginalStatus)
        {
            try
            {
                // Undoes DeployEnterpriseDatabase based on the status recorded before it ran and
                // the markers set during it. Failures while undoing are traced and not rethrown,
                // so the caller's own result is still returned.
                m_trace.Assert((Server != null) && (Server.Configuration != null), "((Server != null) && (Server.Configuration != null))");

                // If the Database was not installed then nothing to rollback
                if ( (dbOriginalStatus == EDatabaseStatus.Installed) || (dbOriginalStatus == EDatabaseStatus.GetMachineNameFailed) )
                {
                    // An Installed database was not touched by deployment, and
                    // GetMachineNameFailed means the status was never read.
                    return;
                }
                
                //database empty or !installed, need to drop.
                if (installedDatabase != null)
                {
                    // A database that was Empty before and was reached by deployment is kept, and
                    // only its tables are dropped. A database that was NotInstalled is dropped
                    // entirely.
                    if ((dbOriginalStatus == EDatabaseStatus.Empty) && (dbStatus == installStatus.startedOrInstalled))
                    {
                        this.DeleteAllTables(installedDatabase.Name);
                    }
                    else
                    {
                        this.DeleteDatabase(installedDatabase.Name, true);
                    }
                }

                // The configuration values return to 0 only for steps this deployment turned on,
                // and not while a restart is pending.
                if ((null != Server) && (advOptionsStatus == installStatus.startedOrInstalled) && (!skipRollback_AdvOptEnableClr) )
                {
                    Server.Configuration.ShowAdvancedOptions.ConfigValue = 0;
                }
                if ((null != Server) && (enableClrStatus == installStatus.startedOrInstalled) && (!skipRollback_AdvOptEnableClr))
                {
                    Server.Configuration.IsSqlClrEnabled.ConfigValue = 0;
                }



            }
            catch (Exception ex)
            {
                string rollbackupExceptionMessage = string.Empty;
                if (null != installedDatabase)
                {
                    rollbackupExceptionMessage = string.Format("Rollback failed for a database {0}. Error= {1}", installedDatabase.Name, ex.Message);
                }
                else
                {
                    rollbackupExceptionMessage = string.Format("Database deployment rollback failed: field 'installedDatabase' is null. Error = {0}", ex.Message);
                }

                m_trace.Error(rollbackupExceptionMessage, ex);
            }

        }

        #region Private methods/functions
        protected StringBuilder GetStoredProceduresDeployString(string newAssemblyName, string procName, ArrayList prmList, string className)
        {
            StringBuilder retVal = new StringBuilder(512);
            string nameOnly = Path.GetFileNameWithoutExtension(newAssemblyName);

            try
            {
                // Each parameter is written as "@name type,", so the list ends with one extra
                // comma, which is removed below when there is at least one parameter.
                StringBuilder sbProcedureParameters = new StringBuilder();
                foreach (parameter p in prmList)
                {
                    sbProcedureParameters.Append("@");
                    sbProcedureParameters.Append(p.prmName);
                    sbProcedureParameters.Append(" ");
                    sbProcedureParameters.Append(p.prmType);
                    sbProcedureParameters.Append(",");
                }
                if (className.Equals("UserDefinedFunctions"))
                {
                    // The trailing comma added in the loop is removed here, when there is one.
                    if (sbProcedureParameters.Length > 0)
                    {
                        sbProcedureParameters.Remove(sbProcedureParameters.Length - 1, 1);
                    }
                    string parametersArrayToJoin = sbProcedureParameters.ToString();
                    retVal.AppendFormat("CREATE FUNCTION [dbo].[{0}] ({1}) RETURNS INT AS EXTERNAL NAME [{2}].[{3}].[{0}]\nGO\n",
                    procName, parametersArrayToJoin, nameOnly, className);
                }
                else
                {
                    if (prmList.Count > 0)
                    {
                        sbProcedureParameters.Remove(sbProcedureParameters.Length - 1, 1);
                        string parametersArrayToJoin = sbProcedureParameters.ToString();
                        retVal.AppendFormat("CREATE PROCEDURE [dbo].[{0}] {1} WITH EXECUTE AS CALLER AS EXTERNAL NAME [{2}].[{3}].[{0}]\nGO\n",
                        procName, parametersArrayToJoin, nameOnly, className);
                    }
                    else
                    {
                        retVal.AppendFormat("CREATE PROCEDURE [dbo].[{0}] WITH EXECUTE AS CALLER AS EXTERNAL NAME [{1}].[{2}].[{0}]\nGO\n",
                        procName, nameOnly, className);
                    }

                    retVal.AppendFormat("EXEC sys.sp_addextendedproperty @name=N'AutoDeployed', @value=N'yes', @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'PROCEDURE', @level1name=N'{0}'\nGO\n", procName);
                }

                return retVal;
            }
            catch (ArgumentNullException)
            {
                m_trace.Assert(false, "The argument for a store procedure is missing.");
                // Argument and format errors are asserted and return an empty builder, so this
                // method adds nothing to the deploy script.
                return new StringBuilder(1);
            }
            catch (ArgumentOutOfRangeException)
            {
                m_trace.Assert(false, "The argument for a store procedure is out of range.");
                return new StringBuilder(1);
            }
            catch (ArgumentException)
            {
                m_trace.Assert(false, "Wrong argument for a store procedure.");
                return new StringBuilder(1);
            }
            catch (FormatException)
            {
                m_trace.Assert(false, "Wrong string format for deploy string.");
                return new StringBuilder(1);
            }
        }

        /// <summary>
        /// Emits one USE of the database, then for each name a guarded DROP PROCEDURE covering
        /// object types P and PC (SQL and CLR procedures); names that are absent are skipped by IF
        /// EXISTS.
        /// </summary>
        protected string GetStringDeleteProceduresFromDatabase(string databaseName, ArrayList proceduresToDelete)
        {
            StringBuilder sbDrop = new StringBuilder(1024);
            sbDrop.AppendFormat("USE [{0}]\nGO\n", databaseName);
            foreach (string procedureToDelete in proceduresToDelete)
            {
                sbDrop.AppendFormat("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'P', N'PC')) DROP PROCEDURE [dbo].[{0}]\nGO\n", procedureToDelete);
            }
            return sbDrop.ToString();
        }

        /// <summary>
        /// The same as the procedure script, but with DROP FUNCTION and object type FS, a CLR
        /// scalar function. Both scripts are built from the same name list, since the names alone
        /// do not say which kind each object is.
        /// </summary>
        protected string GetStringDeleteFunctionsFromDatabase(string databaseName, ArrayList functionsToDelete)
        {
            StringBuilder sbDrop = new StringBuilder(1024);
            sbDrop.AppendFormat("USE [{0}]\nGO\n", databaseName);
            foreach (string functionToDelete in functionsToDelete)
            {
                sbDrop.AppendFormat("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'FS')) DROP FUNCTION [dbo].[{0}]\nGO\n", functionToDelete);
            }
            return sbDrop.ToString();
        }

        protected string GetSqlServerParameterTypeFromNETParameterType(Type netPrm)
        {
            // Maps by CLR type name with a trailing "&" removed, so SqlInt32 and SqlInt32& both
            // give [int], and plain Int16, Int32 and Int64 map like their Sql counterparts.
            // Unknown names are asserted and give null.
            string netPrmTypeName = netPrm.Name.ToString().TrimEnd(new char[] { '&' });
            switch (netPrmTypeName)
            {
                case "SqlBinary":
                    return "[varbinary](8000)";
                case "SqlByte":
                    return "[tinyint]";
                case "SqlChars":
                    return "[nvarchar](max)";
                case "SqlString":
                    return "[nvarchar](4000)";
                case "SqlBoolean":
                    return "[bit]";
                case "SqlInt16":
                case "Int16":
                    return "[smallint]";
                case "SqlInt32":
                case "Int32":
                    return "[int]";
                case "SqlInt64":
                case "Int64":
                    return "[bigint]";
                case "SqlDecimal":
                    return "[decimal]";
                case "SqlSingle":
                    return "[real]";
                case "SqlDouble":
                    return "[float]";
                case "SqlDateTime":
                    return "[datetime]";
                case "SqlXml":
                    return "[xml]";
                case "SqlGuid":
                    return "[uniqueidentifier]";
                case "byte":
                    return "[varbinary](1)";
                default:
                    m_trace.Assert(false, "The unknown data type in stored procedure: " + netPrmTypeName);
                    return null;
            }
        }

        /// <summary>
        /// Scans the database's assemblies by exact, case-sensitive name. assemblyId is meaningful
        /// only when the result is true, and the caller reads it only then.
        /// </summary>
        protected bool IsAssemblyInstalled(string databaseName, string assemblyName, out int assemblyId)
        {
            Database db = this.Server.Databases[databaseName];
            if (db == null)
            {
                assemblyId = -1;
                return false;
            }

            // Set before the scan, so an empty collection leaves -1.
            assemblyId = -1;
            bool isInstalled = false;
            SqlAssemblyCollection aCollection = db.Assemblies;
            foreach (SqlAssembly assembly in aCollection)
            {
                assemblyId = assembly.ID;
                string prosedureName = assembly.Name;
                if (prosedureName == assemblyName)
                {
                    isInstalled = true;
                    break;
                }
            }
            return isInstalled;
        }

        protected ArrayList GetStoredProceduresFromServerAssembly(string databaseName, int assemblyId)
        {
            Database db = this.Server.Databases[databaseName];
            ArrayList currentDatabaseProcedures = new ArrayList();


            if (db != null)
            {

                // sys.assembly_modules has one row per module bound to the assembly, and
                // assembly_method holds the method name.
                DataSet ds = db.ExecuteWithResults("SELECT assembly_method FROM sys.assembly_modules WHERE assembly_id=" + assemblyId.ToString() + ";");

                DataTable dt = ds.Tables[0];
                foreach (DataRow procedureRow in dt.Rows)
                {
                    currentDatabaseProcedures.Add(procedureRow["assembly_method"]);
                }
            }
            return currentDatabaseProcedures;
        }


        /// <summary>
        /// Enumerates every login on m_Server and compares names ignoring case, so an upper-cased
        /// name still finds a login stored in mixed case.
        /// </summary>
        protected bool IsLoginCreated(string loginName)
        {
            foreach (Login l in this.Server.Logins)
            {
                if (loginName.Equals(l.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        protected User FindUserByName(Database db, string userName)
        {
            // Case-insensitive search that returns the first match, or null for a null database or
            // when nothing matches.
            m_trace.Trace("Searching for user '" + userName + "' in database '" + db + "'.");

            if (null != db)
            {
                foreach (User u in db.Users)
                {
                    m_trace.Trace("--- user '" + u.Name + "'");
                    if (u.Name.Equals(userName, StringComparison.OrdinalIgnoreCase))
                    {
                        m_trace.Trace("--- FOUND - user '" + u.Name + "'");
                        return u;
                    }
                }
            }
            return null;
        }

        protected bool IsUserCreated(Database db, string userName)
        {
            return (  null != FindUserByName(db, userName) );
        }

        protected bool IsLoginMappedToUserInDb(Database db, string lgName, out string userName)
        {
            // Returns true for the first user whose Login equals lgName ignoring case, with that
            // user's name in userName. Returns false with a null name when none matches or the
            // database is null.
            m_trace.Trace("Searching for login '" + lgName + "' in database '" + db + "'.");

            userName = null;
            if (null != db)
            {
                foreach (User u in db.Users)
                {
                    m_trace.Trace("--- login '" + u.Login + "'");
                    if (u.Login.Equals(lgName, StringComparison.OrdinalIgnoreCase))
                    {
                        m_trace.Trace("--- FOUND - login '" + u.Login + "' - user '" + u.Name + "'");
                        userName = u.Name;
                        return true;
                    }
                }
            }
            return false;
        }

        protected string[] GetAllAliases(string hostName)
        {
            try
            {
                // Any DNS failure gives an empty array instead of an exception.
                IPHostEntry hostEntries = Dns.GetHostEntry(hostName);
                return hostEntries.Aliases;
            }
            catch
            {
                return new string[] { };
            }

        }

        protected IPAddress[] GetAllIpAddresses(string hostName)
        {
            try
            {
                IPHostEntry hostEntries = Dns.GetHostEntry(hostName);
                return hostEntries.AddressList;
            }
            catch 
            {
                return new IPAddress[] { };
            }

        }

        protected string GetNtAuthorityUserNameForLocalHost()
        {
            // The LocalSystem SID is translated to the account name Windows reports for it, which
            // can differ by system language, so no fixed name is needed.
            SecurityIdentifier lssi = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            NTAccount lsnta = (NTAccount)lssi.Translate(typeof(NTAccount));

            return lsnta.Value;
        }

        /// <summary>
        /// Builds this console machine's account name as a remote server sees it: the workgroup
        /// name as WMI reports it, or the first label of the full domain name, then a backslash,
        /// the machine name and "$". Example: machine PC7 in domain sales.corp.local gives
        /// "sales\PC7$", and in workgroup WORKGROUP it gives "WORKGROUP\PC7$".
        /// </summary>
        protected string GetNtAuthorityUserNameForRemoteHost()
        {
            // Environment on the local machine.

            string localHostName = Environment.MachineName;

            // Identify whether the machine is a member of domain    
            using (ManagementObject computerSystem = new ManagementObject(@"Win32_ComputerSystem.Name='" + localHostName + "'"))
            {
                string domainName = string.Empty;

                computerSystem.Get();
                if (!(bool)computerSystem["partofdomain"])
                {
                    m_trace.Trace("The console host is not a member of a domain.");
                    domainName = computerSystem["domain"].ToString();
                }
                else
                {
                    domainName = computerSystem["domain"].ToString();

                    // Separate the FQDN that was provided by WMI
                    char[] separators = { '.' };
                    string[] domainFqdn = domainName.Split(separators);
                    domainName = domainFqdn[0];
                }

                 domainName = domainName + @"\" + localHostName + "$";

                return domainName;
            }
        }

       
       

        /// <summary>
        /// A pointer size of 8 means a 64-bit process and hence a 64-bit OS. Otherwise
        /// IsWow64Process reports whether this 32-bit process runs under WOW64 on a 64-bit OS. A
        /// failed call gives false.
        /// </summary>
        protected bool Is64BitOS()
        {
            if (IntPtr.Size == 8)
                return true;

            bool Is64OS = false;
            bool IsRetVal = IsWow64Process(Process.GetCurrentProcess().Handle, ref Is64OS);
            if (!IsRetVal)
                return false;

            if (Is64OS)
                return true;

            return false;
        }

        /// <summary>
        /// Win32 declaration; both booleans are marshalled as the 4-byte BOOL type.
        /// </summary>
        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWow64Process([In] IntPtr handle, [MarshalAs(UnmanagedType.Bool)] ref bool wow64Process);

        private string GetAssemblyBits(string assemblyPath)
        {
            // Reads the file one byte at a time and writes two upper-case hex digits per byte with
            // the invariant culture, after a "0x" prefix. The text is therefore two characters per
            // byte plus two, and an empty file gives "0x".
            StringBuilder sbAssemblyBits = new StringBuilder();
            sbAssemblyBits.Append("0x");
            using (FileStream fs = new FileStream(assemblyPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int midByteValue = fs.ReadByte();
                while (midByteValue > -1)
                {
                    sbAssemblyBits.Append(midByteValue.ToString("X2", CultureInfo.InvariantCulture));
                    midByteValue = fs.ReadByte();
                }
            }
            return sbAssemblyBits.ToString();
        }


        #endregion

        /// <summary>
        /// One parameter of a CLR method: its name without "@", and its SQL type text including any
        /// OUTPUT suffix.
        /// </summary>
        private class parameter
        {
            public string prmName;
            public string prmType;
        }

        /// <summary>
        /// notInstalled is the first member and therefore the default value of the progress fields.
        /// </summary>
        private enum installStatus
        {
            notInstalled,
            startedOrInstalled,
        }

       

        

#endregion
    }
}
