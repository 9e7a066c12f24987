/*
 * Implements the database manager contract on the server by passing each call to a
 * DatabaseManager, either the instance in Manager or static DatabaseManager methods. The
 * long-running deployments (core, security and reporting databases) and server discovery are split
 * into Begin/End pairs. Each Begin wraps its work in an async result object and returns it, and
 * the matching End casts that object back to its concrete type and reads the result, so each End
 * must be given the object its own Begin returned. The security and reporting paths also save the
 * server configuration through ServerConfig.Save.
 */
namespace Obvilix.Console.DataStore
{
    using Obvilix.Common.Services;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Console.Common;
    using Obvilix.Server.Common;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.ServiceModel;

    /// <summary>
    /// PerCall gives each incoming call a new instance, so the tracer and Manager built in the
    /// constructor belong to that one call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DatabaseManagerServer : IDatabaseManagerContract
    {
        #region Data Members
        private Tracing m_trace;
        #endregion // Data Members

        #region Properties

        private DatabaseManager Manager { get; set; }
        #endregion // Properties

        public DatabaseManagerServer()
        {
            m_trace = new Tracing("CoreServer", "DBDeployment");
            // Manager serves the status, NT authority name, installed-database and reporting
            // calls; core initialization, connection tests and the sysadmin check go to static
            // DatabaseManager methods instead.
            Manager = new DatabaseManager();
        }

        public string GetNtAuthorityUserName(string hostName)
        {
            string rtnString = Manager.GetNtAuthorityUserName(hostName);
            return rtnString;
        }

        public EDatabaseStatus GetDatabaseStatus(string databaseName, string hostname, string instanceName, AuthenticationInfo authentication)
        {
            EDatabaseStatus rtnStatus = Manager.GetDatabaseStatus(databaseName, hostname, instanceName, authentication);
            return rtnStatus;
        }

        /// <summary>
        /// Asynchronously deploy the database for the application core
        /// </summary>
        public IAsyncResult BeginInitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo dbAdminAuthInfo, AsyncCallback callback, object state)
        {
            // The deployment is handed to ServerAsyncResult as a lambda and started by Execute;
            // the same object is returned so EndInitializeDatabase can read the
            // InitializeDatabaseResult from it.
            var asyncResult =
                new ServerAsyncResult<InitializeDatabaseResult>(() => DatabaseManager.InitializeDatabase(hostName, instanceName, authInfo, dbAdminAuthInfo), callback, state);
            asyncResult.Execute();
            return asyncResult;
        }

        public InitializeDatabaseResult EndInitializeDatabase(IAsyncResult asyncResult)
        {
            // The cast accepts only ServerAsyncResult<InitializeDatabaseResult>, which all three
            // database Begin methods return; a DiscoverServersAsyncResult passed here throws
            // InvalidCastException.
            var ar = (ServerAsyncResult<InitializeDatabaseResult>)asyncResult;

            return ar.GetResult();
        }

        public TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return DatabaseManager.TestConnection(hostName, instanceName, authInfo);
        }

        /// <summary>
        /// Reports whether current user is in a SQL Server role sysadmin.
        /// </summary>
        public bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return DatabaseManager.IsUserSysAdmin(hostName, instanceName, authInfo);
        }

        public IAsyncResult BeginDiscoverServerNames(AsyncCallback callback, object state)
        {
            // No Execute call is needed because the DiscoverServersAsyncResult constructor queues
            // the discovery itself, so the search is already running when this returns.
            var result = new DiscoverServersAsyncResult(callback, state);
            return result;
        }

        /// <summary>
        /// Asynchronous EndMethod. This is the end part of the async call
        /// </summary>
        public List<string> EndDiscoverServerNames(IAsyncResult asyncResult)
        {
            // Results stays null until discovery completes, so the caller must wait on the async
            // result first; a failed discovery gives an empty list rather than null.
            var ar = (DiscoverServersAsyncResult)asyncResult;
            return ar.Results;
        }


        /// <summary>
        /// Returns the data store configuration of the server.
        /// </summary>
        public SqlConfiguration GetConfiguration()
        {
            // Builds a new SqlConfiguration on each call, copying the configured data store
            // settings, password included.
            SqlConfig sqlConfig = ServerConfig.Instance.DataStore;
            return new SqlConfiguration()
            {
                HostName = sqlConfig.HostName,
                InstanceName = sqlConfig.InstanceName,
                UserId = sqlConfig.UserId,
                Password = sqlConfig.Password,
                ServerName = sqlConfig.ServerName,
                UseSqlAuthentication = sqlConfig.UseSqlAuthentication
                    
            };
        }

        public bool IsDatabaseInstalled(string databaseName)
        {
            return Manager.IsDatabaseInstalled(databaseName);
        }

        /// <summary>
        /// Asynchronously initializes the security database and creates privileged groups.
        /// </summary>
        public IAsyncResult BeginInitializeSecurityDatabase(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string coreAdminPassword, string coreAdminEmail,
            AuthenticationInfo adminAuthInfo, AsyncCallback callback, object state)
        {
            // If DeploySecurityDB throws, the exception leaves the lambda before ServerConfig.Save
            // runs, so the configuration is saved only after a successful deployment.
            var asyncResult =
                new ServerAsyncResult<InitializeDatabaseResult>(
                () =>
                {
                    var sec = new SecurityDBDeployment();
                    sec.DeploySecurityDB(privGroupsNames, topLevelAdminGroupName, coreAdminName, coreAdminPassword, coreAdminEmail, adminAuthInfo);

                    ServerConfig.Save();
                    return InitializeDatabaseResult.Ok;
                },
                    callback,
                    state);
            asyncResult.Execute();
            return asyncResult;
        }

        public InitializeDatabaseResult EndInitializeSecurityDatabase(IAsyncResult asyncResult)
        {
            var ar = (ServerAsyncResult<InitializeDatabaseResult>)asyncResult;

            return ar.GetResult();
        }

        public IAsyncResult BeginInitializeReportingDatabase(AuthenticationInfo authInfo, AsyncCallback callback, object state)
        {
            var asyncResult =
                new ServerAsyncResult<InitializeDatabaseResult>(() =>
                    {
                        try
                        {
                            DatabaseManager manager;

                            // With caller credentials, a manager is built for the host and
                            // instance stored in the data store config; without them, the default
                            // manager is built and its AuthInfo replaces the null authInfo, so
                            // CreateReportingDatabase gets the default credentials instead of
                            // null.
                            if (null != authInfo)
                            {
                                string serverName = ServerConfig.Instance.DataStore.HostName;
                                string instanceName = ServerConfig.Instance.DataStore.InstanceName;
                                manager = new DatabaseManager(serverName, instanceName, authInfo);
                            }
                            else
                            {
                                manager = new DatabaseManager();
                                authInfo = manager.AuthInfo;
                            }

                            InitializeDatabaseResult rtnVal = Manager.CreateReportingDatabase(authInfo);
                            return rtnVal;
                        }
                        finally
                        {
                            // Because this is in finally, the configuration is saved whether the
                            // reporting database is created or creation throws, unlike the
                            // security path.
                            ServerConfig.Save();
                        }
                        
                    },
                    callback,
                    state);
            asyncResult.Execute();
            return asyncResult;
        }

        public InitializeDatabaseResult EndInitializeReportingDatabase(IAsyncResult asyncResult)
        {
            var ar = (ServerAsyncResult<InitializeDatabaseResult>)asyncResult;

            return ar.GetResult();
        }

    }
}
