namespace Obvilix.Console.DataStore
{
    using Obvilix.Common.Services;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Server.Common;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Client proxy for the database manager service. Every call goes through RemoteCall or
    /// RemoteBegin/RemoteEnd, so a failed synchronous call returns the OnError value instead of
    /// throwing.
    /// </summary>
    public class DatabaseManagerProxyClient : WcfClientAsync<IDatabaseManagerContract>
    {
        private readonly TimeSpan MaxDatabaseCreateLoopInterval = TimeSpan.FromSeconds(10d);

        public DatabaseManagerProxyClient(WcfObjectFactory serviceFactory, string wcfObjectName)
            : base(serviceFactory, wcfObjectName)
        { }

        public string SecurityDatabaseName
        {
            get { return "FCCMembership"; }
        }

        public string CoreDatabaseName
        {
            get { return "ObvilixCore"; }
        }

        /// <summary>
        /// On a transport or service error this reports UnexpectedError rather than throwing, so
        /// callers must check the result value.
        /// </summary>
        public TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return RemoteCall(service => service.TestConnection(hostName, instanceName, authInfo))
                .OnError(() => TestConnectionResult.UnrecognizedError)
                .Execute();
        }

        public IAsyncResult BeginInitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo dbAdminAuthInfo)
        {
            return RemoteBegin(service => service.BeginInitializeDatabase(hostName, instanceName, authInfo, dbAdminAuthInfo, null, null))
                .Execute();
        }

        /// <summary>
        /// Must only be called after BeginInitializeDatabase has completed and
        /// only if its AsyncResult contains no exceptions!
        /// Otherwise this method will repeatedly throw the same exception.
        /// </summary>
        public InitializeDatabaseResult EndInitializeDatabase(IAsyncResult asyncResult)
        {
            // The End call on the service needs the service-side async result, which is held in
            // Inner. The client-side wrapper itself cannot be passed through.
            IAsyncResult ar = ((ClientAsyncResult<IDatabaseManagerContract>)asyncResult).Inner;
            return RemoteEnd(asyncResult, service => service.EndInitializeDatabase(ar))
                .Execute();
        }

        public IAsyncResult BeginInitializeSecurityDatabase(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string coreAdminPassword, string coreAdminEmail,
            AuthenticationInfo adminAuthInfo = null)
        {
            return RemoteBegin(service => service.BeginInitializeSecurityDatabase(privGroupsNames, topLevelAdminGroupName, coreAdminName, coreAdminPassword, coreAdminEmail, adminAuthInfo, null, null))
                .Execute();
        }

        /// <summary>
        /// Must only be called after BeginInitializeSecurityDatabase has completed and
        /// only if its AsyncResult contains no exceptions!
        /// Otherwise throws the same exception.
        /// </summary>
        public InitializeDatabaseResult EndInitializeSecurityDatabase(IAsyncResult asyncResult)
        {
            // Unwraps the service-side async result for the same reason as EndInitializeDatabase.
            IAsyncResult ar = ((ClientAsyncResult<IDatabaseManagerContract>)asyncResult).Inner;
            return RemoteEnd(asyncResult, service => service.EndInitializeSecurityDatabase(ar))
                .Execute();
        }

        /// <summary>
        /// Asynchronously deploy the reporting database
        /// </summary>
        public IAsyncResult BeginInitializeReportingDatabase(AuthenticationInfo authInfo)
        {
            Tracer.Trace("Entered BeginInitializeReportingDatabase()");
            return RemoteBegin(service =>
            {
                Tracer.Trace("Started DatabaseManagerProxyClient::BeginInitializeReportingDatabase()");
                var result = service.BeginInitializeReportingDatabase(authInfo, null, null);
                Tracer.Trace("Ended DatabaseManagerProxyClient::BeginInitializeReportingDatabase()");
                return result;
            })
            .Execute();
        }

        /// <summary>
        /// Must only be called after BeginInitializeReportingDatabase has completed and
        /// only if its AsyncResult contains no exceptions!
        /// Otherwise throws the same exception.
        /// </summary>
        public InitializeDatabaseResult EndInitializeReportingDatabase(IAsyncResult asyncResult)
        {
            // Unwraps the service-side async result for the same reason as EndInitializeDatabase.
            IAsyncResult ar = ((ClientAsyncResult<IDatabaseManagerContract>)asyncResult).Inner;
            return RemoteEnd(asyncResult, service => service.EndInitializeReportingDatabase(ar))
                .Execute();
        }

        /// <summary>
        /// An error reads as "not sysadmin", so a false result does not prove the user lacks the
        /// role.
        /// </summary>
        public bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return RemoteCall(service => service.IsUserSysAdmin(hostName, instanceName, authInfo))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Synchronously retrieves all the names of all the SQL Server instances that are currently installed.
        /// 
        /// Uses WcfClientAsync to execute the request using an asynchronous call. It is named like that so it does not
        /// block WCF calls. Since we are waiting for the service to return the last async piece in this method it appears
        /// as a synchronous call.
        /// </summary>
        public List<string> GetInstalledServerNames()
        {
            IAsyncResult temp = null;
            // The service-side result is captured in temp because EndDiscoverServerNames needs it,
            // not the client wrapper ar.
            var ar = RemoteBegin(service =>
            {
                temp = service.BeginDiscoverServerNames(null, null);
                return temp;
            }).Execute();

            // RemoteEnd waits on ar, so this line blocks until discovery finishes and temp has
            // been assigned.
            return RemoteEnd(ar, service => service.EndDiscoverServerNames(temp)).Execute();
        }

        /// <summary>
        /// Returns server name in required format
        /// </summary>
        public string GetSqlServerName(string hostName, string instanceName)
        {
            // Only an empty instance name selects the default instance. A null instance name still
            // builds "host\", because this compares against string.Empty.
            if (string.Empty == instanceName)
            {
                return hostName;
            }
            else
            {
                return (hostName + "\\" + instanceName);
            }
        }

        /// <summary>
        /// An error reads as "not installed", the same as a real absence.
        /// </summary>
        public bool IsDatabaseInstalled(string databaseName)
        {
            return RemoteCall(service => service.IsDatabaseInstalled(databaseName))
                .OnError(() => false)
                .Execute();
        }

        /// <summary>
        /// Errors map to EDatabaseStatus.Error, the same value the deployment code treats as an
        /// unresponsive server.
        /// </summary>
        public EDatabaseStatus GetDatabaseStatus(string databaseName, string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return RemoteCall(service => service.GetDatabaseStatus(databaseName, hostName, instanceName, authInfo))
                .OnError(() => EDatabaseStatus.Error)
                .Execute();
        }

        /// <summary>
        /// An error yields an empty string, so callers cannot tell failure from an empty name.
        /// </summary>
        public string GetNtAuthorityUserName(string hostName) 
        {
            return RemoteCall(service => service.GetNtAuthorityUserName(hostName))
                .OnError(() => string.Empty)
                .Execute(); 
        }
    }
}
