/*
 * Creates and configures the FCCMembership security database. DeploySecurityDB first reads the
 * database status from a DatabaseManager. When the status is not Ok, CreateDB runs
 * aspnet_regsql.exe from the runtime directory, SetUpDB creates the privileged roles and the core
 * admin user through the Roles and Membership APIs, and AutoClose is then turned off. The status
 * read before creation is kept in a field so the catch block can decide whether to delete the
 * database again. The helpers report failure by returning false, and DeploySecurityDB turns that
 * into an exception.
 */
namespace Obvilix.Console.DataStore
{
    using Obvilix.Common.Services;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Console.Common;
    using Obvilix.Server.Common;
    using Microsoft.SqlServer.Management.Smo;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Text;
    using System.Web.Security;

    public class SecurityDBDeployment
    {
        #region Data Member

        Tracing m_tracer = new Tracing("DBDeployment", "SecurityDBDeployment");
        /// <summary>
        /// Set during each DeploySecurityDB call and read in its catch block, where NotFound means
        /// the database did not exist beforehand and may be deleted.
        /// </summary>
        EDatabaseStatus m_DBStatusBeforeCreate;
        #endregion //Data Member

        #region Action Methods

        /// <summary>
        /// Deploy the Security database
        /// </summary>
        public void DeploySecurityDB(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string coreAdminPassword, string coreAdminEmail,
            AuthenticationInfo adminAuthInfo = null)
        {
            // dbCreated becomes true as soon as CreateDB succeeds and is set true again after the
            // whole sequence; the catch block reads it together with m_DBStatusBeforeCreate.
            bool dbCreated = false;
            bool userCreated = false;
            string hostName;
            string instanceName;
            DatabaseManager dbManager = null;

            try
            {
                // hostName and instanceName come from the saved data store config when explicit
                // admin credentials are given, otherwise from the default manager; they are used
                // for the AutoClose step below.
                if (null != adminAuthInfo)
                {
                    hostName = ServerConfig.Instance.DataStore.HostName;
                    instanceName = ServerConfig.Instance.DataStore.InstanceName;
                    dbManager = new DatabaseManager(hostName, instanceName, adminAuthInfo);
                }
                else
                {
                    dbManager = new DatabaseManager();
                    hostName = dbManager.HostName;
                    instanceName = dbManager.InstanceName;
                }

                // we need to know if the database was already installed so that we can delete it in case of failure
                m_tracer.Trace("About to DeploySecurityDB::GetDatabaseStatus");
                m_DBStatusBeforeCreate = dbManager.GetDatabaseStatus("FCCMembership");
                // Error stops deployment before anything is created, and because the status is not
                // NotFound, the catch block rethrows without deleting anything.
                if (m_DBStatusBeforeCreate == EDatabaseStatus.Error)
                {
                    m_tracer.Error("The SQL Server service is not responding.");
                    dbCreated = false;
                    throw new Exception("The SQL Server service is not responding.");
                }

                // A database with status Ok skips creation, setup and the AutoClose step and
                // counts as success; any other status, such as NotFound, triggers the full build.
                if (m_DBStatusBeforeCreate != EDatabaseStatus.Ok)
                {
                    dbCreated = CreateDB(dbManager);
                    if (dbCreated == false)
                    {
                        m_tracer.Error("The security database can not be installed. Status m_DBStatusBeforeCreate= " + m_DBStatusBeforeCreate.ToString());
                        throw new Exception("Can't create a membership database.");
                    }

                    // SetUpDB also returns false when it caught an exception internally, so this
                    // check covers both kinds of failure.
                    userCreated = SetUpDB(privGroupsNames, topLevelAdminGroupName, coreAdminName, coreAdminPassword, coreAdminEmail);

                    if (userCreated == false)
                    {
                        m_tracer.Error("Membership database configuration failed. SetUpDB = FALSE");
                        throw new Exception("Membership database configuration failed.");
                    }

                    // AutoClose is switched off through SMO, and Alter sends the change to the
                    // server; if the database is not found here, this is only traced and the
                    // deployment still succeeds.
                    Server server = dbManager.GetServerInstance(hostName, instanceName, dbManager.AuthInfo);

                    Database database = server.Databases["FCCMembership"];
                    if (database != null)
                    {
                        database.AutoClose = false;
                        database.Alter();
                        m_tracer.Trace("Set up AutoClose to false.");
                    }
                    else
                    {
                        m_tracer.Trace("Failed to set up AutoClose to false. ");
                    }
                }

                // dbCreated is set to true only on full success. The catch block reads false as
                // "nothing to roll back" unless the database was missing before.
                dbCreated = true;

            }
            catch (Exception e)
            {
                // A failure with nothing to roll back is rethrown without the inner exception.
                if (dbCreated == false && m_DBStatusBeforeCreate != EDatabaseStatus.NotFound)
                {
                    // Example: a status of Error, or CreateDB failing for a status that was
                    // neither Ok nor NotFound, reaches this point with dbCreated false; the
                    // original message goes only to the trace.
                    m_tracer.Trace("Security DB deployment failed: " + e.Message);
                    throw new Exception("Security database installation failed.");
                }
                
                // If we cannot deploy the database then delete the database
                if (m_DBStatusBeforeCreate == EDatabaseStatus.NotFound)
                {
                    // Example: the status was NotFound and SetUpDB returned false, so the
                    // half-built database is deleted before the exception below is thrown.
                    // dbManager can only be null here if constructing it threw.
                    m_tracer.Trace("About to Delete Security Database");
                    if (null != dbManager)
                    {
                        dbManager.DeleteDatabase("FCCMembership", true);
                        m_tracer.Trace("Database FCCMembership deleted during rollback.");
                    }
                }
                m_tracer.Error("The security database can not be installed.", e);
                // Reached after a rollback, or when dbCreated was true and the status was neither
                // Ok nor NotFound, such as setup failing after CreateDB succeeded; the original
                // exception is kept as the inner exception.
                throw new Exception("Security database installation failed.",e);
            }
        }

        /// <summary>
        /// Creates the Security DB
        /// </summary>
        private bool CreateDB(DatabaseManager db)
        {
            Process exeProcess = null;
            var tracer = new Tracing("CoreServer", "SecurityDatabasePropertiesControl");
            string regsqlExePath;

            try
            {
                // GetExe returns an empty path when aspnet_regsql.exe is missing, so starting the
                // process fails, the catch blocks handle it and the method returns false.
                regsqlExePath = GetExe();

                tracer.Trace("About to prepare command a line string to create membership database.");
                string hostName = db.HostName;
                string instanceName = db.InstanceName;
                tracer.Trace("Membership database HostName/InstanceName = " + hostName + "/" + instanceName);

                // The server is passed as "host\instance", or just "host" for an empty instance.
                string serverArgument = QuoteArgument(string.IsNullOrEmpty(instanceName) ? hostName : hostName + "\\" + instanceName);
                string arguments; 
                string argumentsForLog;
                
                // With SQL authentication the user and password are passed with -U and -P;
                // otherwise -E is passed instead of credentials. Each value goes through
                // QuoteArgument so that spaces or quotes stay inside one argument.
                if(db.AuthInfo.UseSqlAuth)
                {
                    m_tracer.Trace("Creating membership DB, Sql authentication: hostname,instancename,user: " + hostName + "," + instanceName + "," + db.AuthInfo.UserId);
                    arguments = String.Format("-S {0} -U {1} -P {2} -A mr -Q -d {3}",
                        serverArgument, QuoteArgument(db.AuthInfo.UserId), QuoteArgument(db.AuthInfo.Password), "FCCMembership");
                    // This copy has the password masked and is the one traced, so the logged
                    // command line does not contain the password.
                    argumentsForLog = String.Format("-S {0} -U {1} -P {2} -A mr -Q -d {3}",
                        serverArgument, QuoteArgument(db.AuthInfo.UserId), "********", "FCCMembership");
                }
                else
                {
                    m_tracer.Trace("Creating membership DB, Windows authentication: hostname,instancename: " + hostName + "," + instanceName );
                    arguments = string.Format("-E -S {0} -A mr -Q -d {1}",
                        serverArgument, "FCCMembership");
                    argumentsForLog = arguments;
                }

                
                tracer.Trace("Command line for a membership database creation: " + argumentsForLog);

                var processInfo = new ProcessStartInfo(regsqlExePath, arguments)
                                      {
                                          CreateNoWindow = true,
                                          UseShellExecute = false,
                                          Verb = "runas"
                                      };

                
                exeProcess = Process.Start(processInfo);
                // Waits at most 60000 ms, one minute; a process still running after that is killed
                // and creation counts as failed. Otherwise exit code 0 means success and any other
                // code means failure.
                exeProcess.WaitForExit(60000);
                if (!exeProcess.HasExited)
                {
                    exeProcess.Kill();
                    exeProcess = null;
                    m_tracer.Error("Security database creation exceeded one minute. The process has been terminated.");
                    return false;
                }
                else
                {
                    bool returnValue = 0 == exeProcess.ExitCode;
                    tracer.Trace("Security database creation exit code = " + exeProcess.ExitCode.ToString());
                    return returnValue;
                }
            }

            catch (Win32Exception ex)
            {
                // A process that was already started is killed before the method returns false, so
                // a failed creation does not leave the tool running.
                if (exeProcess != null)
                {
                    exeProcess.Kill();
                }
                tracer.Error(ex.Message, ex);
                Exception baseException = ex.GetBaseException();
                if (baseException != null)
                {
                    tracer.Error(baseException.Message, baseException);
                }
                return false;
            }
            catch (Exception ex)
            {
                if (exeProcess != null)
                {
                    exeProcess.Kill();
                }
                tracer.Error(ex.Message,ex);
                return false;
            }
            finally
            {
                // Close releases the Process object on every path that still holds a reference to
                // it.
                if (exeProcess != null)
                {
                    exeProcess.Close();
                    exeProcess = null;
                }
            }
        }

        /// <summary>
        /// Wraps a value in quotes so that it is passed as a single command line argument
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Backslashes are counted and doubled only when they come before a quote or the
            // closing quote. Example: C:\dir\ becomes "C:\dir\\", a\"b becomes "a\\\"b", and a
            // null or empty value gives "".
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // n backslashes before a quote become 2n+1: 2n so each stays a literal
                    // backslash, plus one to escape the quote.
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes that are not followed by a quote are literal and are copied
                    // unchanged.
                    builder.Append('\\', backslashes);
                }
                builder.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the last one cannot escape the closing quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Checks for the presence of the exe
        /// </summary>
        private string GetExe()
        {
            // The runtime directory ends with a separator, so the file name is appended directly.
            string frameworkPath = RuntimeEnvironment.GetRuntimeDirectory();
            string regsqlExePath = frameworkPath + "aspnet_regsql.exe";
            m_tracer.Trace("Path for aspnet_regsql.exe = " + regsqlExePath);
            if (!File.Exists(regsqlExePath))
            {
                return string.Empty;
            }
            return regsqlExePath;
        }

        /// <summary>
        /// Sets up roles and users for the application
        /// Restricted access application does not log in anyone except the initial Core Admin
        /// </summary>
        private bool SetUpDB(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string psw, string email)
        {
            ServiceHost serviceHost;
            // We need to apply memeber security to open database and create the Core admin user
            using (serviceHost = new ServiceHost("TmpNonSecure"))
            {
                SecurityBehavior manager;
                try
                {
                    // An empty group list fails before the behavior is added or any role is
                    // created; a null list throws too, and the catch below turns both into false.
                    if (privGroupsNames.Count == 0)
                    {
                        m_tracer.Trace("Missing privilege group name. Cannot set any privileges.");
                        throw new Exception("Missing privilege group name.");
                    }
                    manager = new SecurityBehavior(serviceHost, false);
                    serviceHost.Description.Behaviors.Add(manager);

                    foreach (string groupName in privGroupsNames)
                    {
                        m_tracer.Trace("About to create a role = " + groupName);
                        // Roles are created one at a time; if a later CreateRole throws, the roles
                        // already created remain and the method returns false.
                        Roles.CreateRole(groupName);
                        m_tracer.Trace("Role created - OK");
                    }

                    if (String.IsNullOrEmpty(email))
                        email = null;

                    MembershipCreateStatus memCreateStatus;

                    // The admin is created approved, with the fixed text Reserved as both security
                    // question and answer; this overload reports failures such as a duplicate name
                    // or a rejected password through memCreateStatus rather than by throwing.
                    Membership.CreateUser(coreAdminName, psw, email, "Reserved", "Reserved", true, out memCreateStatus);
                    if (memCreateStatus == MembershipCreateStatus.Success)
                    {
                        m_tracer.Trace("About to add admin to a role: " + coreAdminName + "/" + topLevelAdminGroupName);
                        // If this call throws, for example because the role does not exist, the
                        // catch below returns false even though the user already exists.
                        Roles.AddUserToRole(coreAdminName, topLevelAdminGroupName);
                        m_tracer.Trace("Admin added to the role.");
                    }
                    else
                    {
                        m_tracer.Error("Failed to create a user. Reason = " + memCreateStatus.ToString());
                        return false;
                    }

                    return true;
                }
                catch (Exception exp)
                {
                    var responseError = new CoreErrorWrapper();
                    m_tracer.Error("In SetUpDB()", exp);
                    // Every exception ends as false here, and DeploySecurityDB then throws its own
                    // exception for the failed setup.
                    return false;
                }
            }
        }

        #endregion //Action Methods
    }
}
