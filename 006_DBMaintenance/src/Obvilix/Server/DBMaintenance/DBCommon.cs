/*
 * Runs database setup and upgrade work against SQL Server through SMO and plain SqlClient queries.
 * DBCommon locates .sql script folders beside the running dll and executes scripts in sorted
 * file-name order. It also widens primary file growth and reads database sizes and Express edition
 * limits, so callers can compare the two. SPUpgrade installs a CLR assembly into a database: it
 * drops the modules and the assembly already registered under the same name, uploads the dll as a
 * hex literal, then reflects over the dll's public static methods to generate and run CREATE
 * PROCEDURE or CREATE FUNCTION statements. Only methods of an exported type named like the dll
 * file, or named UserDefinedFunctions, are registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using SqlDataReader = System.Data.SqlClient.SqlDataReader;
using SqlCommand = System.Data.SqlClient.SqlCommand;
using SqlConnection = System.Data.SqlClient.SqlConnection;

namespace Obvilix.Server.DBMaintenance
{
    using Server = Microsoft.SqlServer.Management.Smo.Server;

    /// <summary>
    /// Stateless static helpers; each query method opens its own connection from the given string
    /// and closes it before returning or rethrowing.
    /// </summary>
    public class DBCommon
    {
        /// <summary>
        /// Returns the full paths of files directly in the folder whose extension is exactly
        /// ".sql", sorted so callers run them in name order, e.g. 001_Tables.sql before
        /// 002_Views.sql. The comparison is case-sensitive, so "A.SQL" is skipped, and subfolders
        /// are not searched. A missing folder is logged and raises ArgumentException; an empty
        /// folder yields an empty list.
        /// </summary>
        public static List<string> GetScriptFiles(string scriptDirPath)
        {
            if (!Directory.Exists(scriptDirPath))
            {
                string msg = string.Format("The path '{0}' doesn't exists.", scriptDirPath);
                Tracer.Error(msg);
                throw new ArgumentException("Path doesn't exists.", scriptDirPath);
            }

            IEnumerable<string> files = from string p in Directory.GetFiles(scriptDirPath)
                                        where Path.GetExtension(p) == ".sql"
                                        select p;
            var results = new List<string>(20);
            results.AddRange(files);
            results.TrimExcess();
            // The default string comparer orders the names, so numeric prefixes need equal width:
            // "10_x.sql" sorts before "9_x.sql".
            results.Sort();

            return results;
        }

        /// <summary>
        /// Folder of creation scripts next to the running dll; unlike the upgrade paths it ends
        /// with a backslash, so a file name can be appended directly.
        /// </summary>
        public static string DBCreateScriptsPath
        {
            get
            {
                string executingPath = Assembly.GetExecutingAssembly().Location;
                string dbMaintenanceDllPath = Path.GetDirectoryName(executingPath);
                return dbMaintenanceDllPath + @"\Scripts\Database\Create\";
            }
        }

        /// <summary>
        /// Operational database upgrade script folder, built from the running dll's directory, with
        /// no trailing separator.
        /// </summary>
        public static string UpgradeScriptsPath
        {
            get
            {
                string executingPath = Assembly.GetExecutingAssembly().Location;
                string dbMaintenanceDllPath = Path.GetDirectoryName(executingPath);
                return dbMaintenanceDllPath + @"\Scripts\Database\Upgrade\OperationalDatabase";
            }
        }

        /// <summary>
        /// Reporting database counterpart of UpgradeScriptsPath, resolved the same way and likewise
        /// without a trailing separator.
        /// </summary>
        public static string UpgradeRDBScriptsPath
        {
            get
            {
                string executingPath = Assembly.GetExecutingAssembly().Location;
                string dbMaintenanceDllPath = Path.GetDirectoryName(executingPath);
                return dbMaintenanceDllPath + @"\Scripts\Database\Upgrade\ReportingDatabase";
            }
        }

        /// <summary>
        /// Full path of the reporting stored procedure dll expected beside the running dll;
        /// Path.Combine inserts the separator.
        /// </summary>
        public static string RDBStoredProcedureAssemblyPath
        {
            get
            {
                string executingPath = Assembly.GetExecutingAssembly().Location;
                string dbMaintenanceDllPath = Path.GetDirectoryName(executingPath);
                return Path.Combine(dbMaintenanceDllPath, @"FCC_ReportingSP.dll");
            }
        }

        /// <summary>
        /// Sends the whole file to the server as one ExecuteNonQuery call. Any failure, whether
        /// reading or executing, is logged with the file path and rethrown with a bare throw,
        /// keeping the original exception and stack.
        /// </summary>
        public static void ReadAndExecuteScript(string fullFilePath, Server srv)
        {
            try
            {
                var finfo = new FileInfo(fullFilePath);
                // Read file
                using (StreamReader file = finfo.OpenText())
                {
                    string script = file.ReadToEnd();

                    srv.ConnectionContext.ExecuteNonQuery(script);
                    file.Close();
                }

                finfo.OpenText().Close();
            }
            catch (Exception)
            {
                Tracer.Trace("Failed executing T-SQL script: " + fullFilePath);
                throw;
            }
        }

        /// <summary>
        /// Runs the scripts in list order; the first failure propagates and stops the loop, and
        /// scripts already run stay applied because no transaction spans them.
        /// </summary>
        public static void ReadAndExecuteScripts(Server srv, List<string> scripts)
        {
            foreach (string file in scripts)
                ReadAndExecuteScript(file, srv);
        }

        /// <summary>
        /// Passes isUpgrade false, so the assembly is installed even when the database holds none
        /// yet; an existing assembly of the same name is still dropped and replaced first.
        /// </summary>
        public static void InstallRDBStoredProcAssembly(Server server, string databaseName, string assemblyFullPath)
        {
            var objSpUpgrade = new SPUpgrade();
            //If upgrade, upgrade assembly, else just install assembly
            objSpUpgrade.InstallStoredProcAssembly(server, databaseName, assemblyFullPath, false);
        }

        /// <summary>
        /// Walks the file groups, matching "Primary" while ignoring case. On every file there it
        /// sets growthType and raises Growth to fileGrowthSize when smaller; larger values are
        /// kept. Example: Growth 1024 with fileGrowthSize 10240 becomes 10240 and marks an update,
        /// while Growth 20480 stays. Growth is read in the unit that growthType implies, KB or
        /// percent.
        /// </summary>
        public static void TestOrChangeDBFileGrowth(Server server, string dbName, double fileGrowthSize, FileGrowthType growthType)
        {
            Database database = server.Databases[dbName];
            bool bUpdateNeeded = false;

            foreach (FileGroup fileGroup in database.FileGroups)
            {
                if (String.Compare(fileGroup.Name, "Primary", true) == 0)
                {
                    DataFileCollection dataFileCollection = fileGroup.Files;

                    foreach (DataFile file in dataFileCollection)
                    {
                        file.GrowthType = growthType;
                        double fileGrowth = file.Growth;
                        if (file.Growth < fileGrowthSize)
                        {
                            file.Growth = fileGrowthSize;
                            bUpdateNeeded = true;
                        }
                    }
                }
            }

            // Changes are written to the server only when at least one file's growth was raised.
            if (bUpdateNeeded)
            {
                database.Alter();
                server.Alter();
            }
        }

        /// <summary>
        /// Reads the primary data file (file_id 1) of the three named databases from
        /// sys.master_files joined to sys.databases and returns name to size in MB. size counts 8
        /// KB pages, so 1280 pages give (1280*8)/1024 = 10 MB; integer division truncates, so 1300
        /// pages also give 10. Databases that don't exist are simply absent, so the result can be
        /// empty. Errors are logged and rethrown.
        /// </summary>
        public static Dictionary<string, int> GetDBSizeOfObvilixDatabases(string connectionString)
        {

            string strQuery = "SELECT d.name AS [DBName], (size * 8)/1024 [DBSize] " +
                              "FROM sys.master_files m INNER JOIN sys.databases d ON (m.database_id = d.database_id) " +
                              "WHERE file_id = 1 AND d.name IN ('ObvilixCore', 'ObvilixCoreReporting', 'FCCMembership')";

            Dictionary<string, int> dictOfDBNameAndDBSize = new Dictionary<string, int>();
            string dbName = string.Empty;
            int dbSize = 0;
            SqlConnection conn = null;

            try
            {
                using (conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand(strQuery, conn))
                    {
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        conn.Open();
                        // CloseConnection ties the connection's closing to the reader's; the
                        // surrounding using block disposes the connection either way.
                        SqlDataReader sqlCmdReader = sqlCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                        while (sqlCmdReader.Read())
                        {
                            // Fill the 'Dictionary' of Obvilix DB Name and Size ...
                            dbName = (string)sqlCmdReader["DBName"];
                            // The size expression is integer arithmetic on an int column, so the
                            // value arrives as int and the cast holds.
                            dbSize = (int)sqlCmdReader["DBSize"];

                            // Indexer assignment keeps the last row if a name repeats, instead of
                            // throwing as Add would.
                            dictOfDBNameAndDBSize[dbName] = dbSize;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Tracer.Trace("Failed in 'DBCommon.GetDBSizeOfObvilixDatabases()' : ", exception);
                throw exception;

            }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open))
                {
                    conn.Close();
                    conn = null;
                }
            }

            return dictOfDBNameAndDBSize;
        }

        /// <summary>
        /// Returns true when the primary data file of any database on the server is strictly larger
        /// than the limit, using the same page-to-MB conversion as GetDBSizeOfObvilixDatabases;
        /// each offending name and size is traced. Example: with a limit of 10240, 1310800 pages
        /// (10240 MB after truncation) do not count, but 10241 MB does. A limit of 0, as returned
        /// for non-Express servers, flags every primary file of 1 MB or more.
        /// </summary>
        public static bool CheckSizeOfAnyDBReachesMaxSqlExpressCapacity(string connectionString,
                                                                        int maxSqlExpressCapacityInMB)
        {
            string strQuery = "SELECT d.name AS [DBName], ((size * 8)/1024) AS [DBSizeUsed] " +
                "FROM sys.master_files m INNER JOIN sys.databases d ON (m.database_id = d.database_id) " +
                "WHERE (file_id = 1 AND (((size * 8)/1024) > ({0})))";

            // The limit is an int, so formatting it into the query text inserts only digits and an
            // optional sign.
            string strSqlToBeExecuted = string.Format(strQuery, maxSqlExpressCapacityInMB);

            bool result = false;
            SqlConnection conn = null;
            try
            {
                using (conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand(strSqlToBeExecuted, conn))
                    {
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        conn.Open();
                        SqlDataReader sqlCmdReader = sqlCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);


                        // HasRows is tested before any Read, so the result depends only on whether
                        // at least one file passed the filter.
                        if (sqlCmdReader.HasRows)
                        {
                            result = true;

                            Tracer.Trace("***### In DBCommon.CheckSizeOfAnyDBReachesMaxSqlExpressCapacity(), Database Size are:");

                            while(sqlCmdReader.Read())
                            {
                                Tracer.Trace("DBName: " + sqlCmdReader["DBName"].ToString());
                                Tracer.Trace("DBSizeUsed: " + sqlCmdReader["DBSizeUsed"].ToString());
                            }
                        }                    

                        sqlCmdReader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                result = false;

                Tracer.Trace("Failed in 'DBCommon.GetDBSizeOfSqlExpressDatabase()' : ", exception);
                throw exception;
            }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open))
                {
                    conn.Close();
                    conn = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads SERVERPROPERTY productversion and edition from the first row and maps them through
        /// GetDBCapacityOfSqlExpress. It returns the Express data size limit in MB, or 0 for other
        /// editions or when no row comes back.
        /// </summary>
        public static int GetMaxCapacityOfSqlExpressDatabase(string connectionString)
        {
            //
            // To Get SQL Version and Edition ...
            //

            string strQuery = "SELECT SERVERPROPERTY('productversion') AS ProductVersion, SERVERPROPERTY ('edition') As Edition";

            int maxSqlExpressCapacity = 0;
            string productVersion = string.Empty;
            string edition = string.Empty;

            SqlConnection conn = null;
            try
            {
                using (conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand(strQuery, conn))
                    {
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        conn.Open();
                        SqlDataReader sqlCmdReader = sqlCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                        if (sqlCmdReader.Read())
                        {
                            productVersion = (string)sqlCmdReader["ProductVersion"];
                            edition = (string)sqlCmdReader["Edition"];
                        }
                    }

                    // Runs after the command's block has ended but while the connection is still
                    // inside its using block; the strings were already copied out of the reader.
                    maxSqlExpressCapacity = GetDBCapacityOfSqlExpress(productVersion, edition);
                }
            }
            catch (Exception exception)
            {
                Tracer.Trace("Failed in 'DBCommon.GetMaxCapacityOfSqlExpressDatabase()' : ", exception);
                throw exception;
            }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open))
                {
                    conn.Close();
                    conn = null;
                }
            }

            return maxSqlExpressCapacity;
        }

        /// <summary>
        /// Maps a version prefix and edition text to a size limit in MB. The edition must contain
        /// "Express Edition"; otherwise the result is 0, as it also is for an empty version or
        /// edition. Example: "10.50.1600.1" with "Express Edition (64-bit)" gives 10240;
        /// "10.0.5500.0" gives 4096; "12.0.2000.8" falls to the last branch, also 4096.
        /// </summary>
        private static int GetDBCapacityOfSqlExpress(string sqlVersion,
                                                     string sqlEdition)
        {
            int dbCapacityOfSqlExpress = 0;

            if (string.IsNullOrEmpty(sqlVersion) || string.IsNullOrEmpty(sqlEdition))
            {
                return dbCapacityOfSqlExpress;
            }


            string expressEdition = @"Express Edition";

            // The "11." or "10.5" test comes first because every 10.5x version also starts with
            // "10." and would otherwise get 4096.
            if (sqlEdition.Contains(expressEdition))
            {
                // It is Express Edition ...

                if (sqlVersion.StartsWith(@"11.") ||
                    (sqlVersion.StartsWith(@"10.5"))) // SQL2008R2
                {
                    dbCapacityOfSqlExpress = 10 * 1024;     // 10 GB
                }
                else if (sqlVersion.StartsWith(@"9.") ||   // SQL2005
                    (sqlVersion.StartsWith(@"10.")))       // SQL2008
                {
                    dbCapacityOfSqlExpress = 4 * 1024;      // 4 GB
                }
                else
                {
                    // Versions matching none of the prefixes, older or newer, get the same 4096 MB
                    // value.
                    dbCapacityOfSqlExpress = 4 * 1024;      // 4 GB
                }
            }

            return dbCapacityOfSqlExpress;
        }


        #region "Private Methods"

        /// <summary>
        /// Builds a new Tracing instance on each access, tagged with this module and class; nothing
        /// is cached between calls.
        /// </summary>
        private static Obvilix.Console.Common.Tracing Tracer
        {
            get
            {
                return new Obvilix.Console.Common.Tracing("DBMaintenance", "DBCommon");
            }
        }

        #endregion
    }//End of class DBCommon


    /// <summary>
    /// Installs a CLR stored procedure assembly into a database and registers its methods; the only
    /// per-instance state is the tracer.
    /// </summary>
    public class SPUpgrade
    {
        /// <summary>
        /// Upgrade Stored Procedures DLL to Server
        /// </summary>
        public void UpgradeSP(Server srv)
        {
            // Defaults to upgrade mode, so the assembly must already exist in ObvilixCore or
            // DllNotFoundException is thrown.
            InstallStoredProcAssembly(srv, "ObvilixCore", Obvilix.Server.Common.ServerConstants.StoredProceduresFilepath);
        }

        #region Internal Interfaces

        /// <summary>
        /// This is to deploy new version of stored procedure.
        /// </summary>
        /// <param name="instanceName">SQL Server Server object</param>
        /// <param name="databaseName">SQL database name</param>
        /// <param name="newAssemblyFullPathName">Full path of dll file</param>
        protected void DeployStoredProcedures(Server instanceName, string databaseName, string newAssemblyFullPathName)
        {
            /* get procedures' names */
            var procNames = new ArrayList();
            // Loads the dll by reflection. For each exported type named like the dll file or named
            // UserDefinedFunctions, it turns every public static method into one CREATE statement,
            // with no attribute filter. All statements follow a USE line in one script sent in a
            // single call. Example: for Reports.dll, only the exported types Reports and
            // UserDefinedFunctions are read.
            try
            {
                string assemblyName = Path.GetFileNameWithoutExtension(newAssemblyFullPathName);

                // CreateAssembly runs before this and reads the same file as raw bytes, so the SQL
                // assembly already exists when the CREATE statements below reference it.
                Assembly objAssembly = Assembly.LoadFrom(newAssemblyFullPathName);
                var strDeploy = new StringBuilder(200000);
                // USE places the CREATE statements in the target database. The GO lines separate
                // batches, which CREATE PROCEDURE and CREATE FUNCTION need because each must start
                // its own batch.
                strDeploy.AppendFormat("USE {0}\nGO\n", databaseName);

                Type[] types = objAssembly.GetExportedTypes();
                foreach (Type type in types)
                {
                    if (type.Name == assemblyName || type.Name.Equals("UserDefinedFunctions"))
                    {
                        MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static);

                        foreach (MethodInfo method in methods)
                        {
                            string procName = method.Name;
                            procNames.Add(procName);

                            var parameters = new ArrayList();
                            foreach (ParameterInfo parameter in method.GetParameters())
                            {
                                var prm = new Parameter();
                                prm.prmName = parameter.Name;
                                prm.prmType = GetSqlServerParameterTypeFromNETParameterType(parameter.ParameterType);
                                // By-ref parameters, whether C# ref or out, are declared OUTPUT.
                                if (parameter.Attributes == ParameterAttributes.Out || parameter.ParameterType.IsByRef) /* an output or see as one */
                                    prm.prmType += " OUTPUT"; /* do not use READONLY */

                                parameters.Add(prm);
                            }
                            strDeploy.Append(GetStoredProceduresDeployString(assemblyName, procName, parameters, type.Name));
                        }
                    }
                }
                if (strDeploy.Length > 0)
                    instanceName.ConnectionContext.ExecuteNonQuery(strDeploy.ToString());
            }
            catch (ArgumentNullException ex)
            {
                // ArgumentNullException must be caught before ArgumentException, from which it
                // derives, and FileNotFoundException and PathTooLongException are IOException
                // subclasses handled before the catch-all. Each handler logs and rethrows with a
                // bare throw, so callers see the original exception.
                m_TracerSPUpgrade.Error("The assembly name is missing.", ex);
                throw;
            }
            catch (FileNotFoundException ex)
            {
                m_TracerSPUpgrade.Error("The assembly file is not found, or the module you are trying to load does not specify a filename extension.", ex);
                throw;
            }
            catch (FileLoadException ex)
            {
                m_TracerSPUpgrade.Error("A file that was found could not be loaded.", ex);
                throw;
            }
            catch (BadImageFormatException ex)
            {
                m_TracerSPUpgrade.Error("The assembly image is not compatible with the version of CLR.", ex);
                throw;
            }
            catch (ArgumentException ex)
            {
                m_TracerSPUpgrade.Error("The assembly file parameter is the empty string. ", ex);
                throw;
            }
            catch (PathTooLongException ex)
            {
                m_TracerSPUpgrade.Error("The assembly name is longer than MAX_PATH characters.", ex);
                throw;
            }
            catch (Exception ex)
            {
                m_TracerSPUpgrade.Error("Stored procedures deploymnet failed.", ex);
                throw;
            }
        }

        /// <summary>
        /// Delete procedures from the datbase.
        /// </summary>
        /// <param name="databaseName">DB name</param>
        /// <param name="proceduresToDelete">Stored procedure's name list</param>
        /// <returns></returns>
        protected string GetStringDeleteProceduresFromDatabase(string databaseName, ArrayList proceduresToDelete)
        {
            // Builds a script that drops each named object if it exists as a T-SQL (P) or CLR (PC)
            // procedure; the guard skips functions and missing names without error. Example:
            // ["GetX"] yields a USE batch, then IF EXISTS ... DROP PROCEDURE [dbo].[GetX], each
            // followed by GO. An empty list yields only the USE batch.
            var deleteProcString = new StringBuilder(1024);

            deleteProcString.AppendFormat("USE [{0}]\nGO\n", databaseName);
            foreach (string proc in proceduresToDelete)
            {
                deleteProcString.AppendFormat("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'P', N'PC')) DROP PROCEDURE [dbo].[{0}]\nGO\n", proc);
            }

            return deleteProcString.ToString();
        }

        /// <summary>
        /// Delete functions from the database
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="functionsToDelete"></param>
        /// <returns></returns>
        protected string GetStringDeleteFunctionsFromDatabase(string databaseName, ArrayList functionsToDelete)
        {
            // Same pattern for CLR scalar functions (type FS). InstallStoredProcAssembly passes
            // the same name list to both builders, so each name is dropped by whichever guard
            // matches its object type.
            var deleteFuncString = new StringBuilder(1024);

            deleteFuncString.AppendFormat("USE [{0}]\nGO\n", databaseName);
            foreach (string func in functionsToDelete)
            {
                deleteFuncString.AppendFormat("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'FS')) DROP FUNCTION [dbo].[{0}]\nGO\n", func);
            }

            return deleteFuncString.ToString();
        }

        /// <summary>
        /// Translate the NET parameter into SQL server parameter.
        /// </summary>
        /// <param name="netPrm">.Net parameter type</param>
        /// <returns>SQL server parameter type</returns>
        protected string GetSqlServerParameterTypeFromNETParameterType(Type netPrm)
        {
            // Type.Name of a ref or out parameter ends with '&' (SqlInt32& for ref SqlInt32), so
            // trimming it lets by-ref and plain types share a case. Matching uses the short type
            // name only. Example: Int32 and SqlInt32 both give [int]. An unlisted name such as
            // String is logged and throws InvalidArgumentException, which aborts the whole
            // deployment.
            string netStrType = netPrm.Name.ToString().TrimEnd('&');
            switch (netStrType)
            {
                case "SqlBinary":
                    return "[varbinary](8000)";
                case "SqlByte":
                    return "[tinyint]";
                case "byte":
                    return "[varbinary](1)";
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
                default:
                    m_TracerSPUpgrade.Error("The unknown data type in stored procedure: " + netStrType);
                    throw new Microsoft.SqlServer.Management.Common.InvalidArgumentException("The unknown data type in stored procedure.");
            }
        }

        /// <summary>
        /// Get the deploy string for stored procedures.
        /// </summary>
        /// <param name="newAssemblyName">new assembly dll file name</param>
        /// <param name="procName">stored procedure name</param>
        /// <param name="prmList">parameters list</param>
        /// <param name="className">Class name in assembly dll</param>
        /// <returns>Deployment string</returns>
        protected StringBuilder GetStoredProceduresDeployString(string newAssemblyName, string procName, ArrayList prmList, string className)
        {
            // Joins the parameters as "@name type", each followed by a comma, then removes the
            // last comma. Example: method GetX of class Reports in Reports.dll with (a [int], b
            // [nvarchar](4000) OUTPUT) gives CREATE PROCEDURE [dbo].[GetX] @a [int],@b
            // [nvarchar](4000) OUTPUT WITH EXECUTE AS CALLER AS EXTERNAL NAME
            // [Reports].[Reports].[GetX]. The EXTERNAL NAME parts must match the assembly
            // CreateAssembly registered.
            var strCreateProc = new StringBuilder(512);
            // Strips any extension, so a full path or a bare file name gives the same SQL assembly
            // name that CreateAssembly used.
            string assemblyName = Path.GetFileNameWithoutExtension(newAssemblyName);

            try
            {
                var strParams = new StringBuilder();
                foreach (Parameter prm in prmList)
                {
                    strParams.Append("@");
                    strParams.Append(prm.prmName);
                    strParams.Append(" ");
                    strParams.Append(prm.prmType);
                    strParams.Append(",");
                }

                // Functions are always declared RETURNS INT regardless of the method's return
                // type, and they get no AutoDeployed extended property.
                if (className.Equals("UserDefinedFunctions"))
                {
                    // Removes the trailing comma; with no parameters the list stays empty.
                    if (prmList.Count > 0)
                        strParams.Remove(strParams.Length - 1, 1);
                    string strP = strParams.ToString();
                    strCreateProc.AppendFormat("CREATE FUNCTION [dbo].[{0}] ({1}) RETURNS INT AS EXTERNAL NAME [{2}].[{3}].[{0}]\nGO\n", procName, strP, assemblyName, className);
                }
                else
                {
                    // A procedure without parameters uses the template with no parameter slot,
                    // since there is no trailing comma to remove.
                    if (prmList.Count > 0)
                    {
                        strParams.Remove(strParams.Length - 1, 1);
                        string strP = strParams.ToString();
                        strCreateProc.AppendFormat("CREATE PROCEDURE [dbo].[{0}] {1} WITH EXECUTE AS CALLER AS EXTERNAL NAME [{2}].[{3}].[{0}]\nGO\n", procName, strP, assemblyName, className);
                    }
                    else
                    {
                        strCreateProc.AppendFormat("CREATE PROCEDURE [dbo].[{0}] WITH EXECUTE AS CALLER AS EXTERNAL NAME [{1}].[{2}].[{0}]\nGO\n", procName, assemblyName, className);
                    }

                    //add extended properties for stored procedures
                    strCreateProc.AppendFormat("EXEC sys.sp_addextendedproperty @name=N'AutoDeployed', @value=N'yes', @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'PROCEDURE', @level1name=N'{0}'\nGO\n", procName);
                }
            }
            catch (ArgumentNullException ex)
            {
                // As in DeployStoredProcedures, the derived argument exceptions are caught before
                // ArgumentException; each handler logs and rethrows.
                m_TracerSPUpgrade.Error("The argument for a store procedure is missing.", ex);
                throw;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                m_TracerSPUpgrade.Error("The argument for a store procedure is out of range.", ex);
                throw;
            }
            catch (ArgumentException ex)
            {
                m_TracerSPUpgrade.Error("Wrong argument for a store procedure.", ex);
                throw;
            }
            catch (FormatException ex)
            {
                m_TracerSPUpgrade.Error("Wrong string format for deploy string.", ex);
                throw;
            }

            return strCreateProc;
        }

        #endregion

        #region "Installation Helper Method"

        /// <summary>
        /// Finds an existing assembly named after the dll file. It drops every module that assembly
        /// provides and then the assembly itself, because SQL Server refuses to drop an assembly
        /// that still has dependent procedures or functions. It then uploads the dll and recreates
        /// the modules from its public static methods. With isUpgrade true, the default, it throws
        /// DllNotFoundException when the lookup left the id at -1.
        /// </summary>
        internal void InstallStoredProcAssembly(Server instanceName, string dbName, string storedProcDllFullFilePathName, bool isUpgrade = true)
        {
            string newAssemblyName = Path.GetFileNameWithoutExtension(storedProcDllFullFilePathName);

            int newAssemblyId = -1;
            // The id can be non-negative even when isInstalled is false; isInstalled alone decides
            // whether anything is dropped below.
            bool isInstalled = IsAssemblyInstalled(instanceName, dbName, newAssemblyName, out newAssemblyId);
            Database database = instanceName.Databases[dbName];

            // If it is upgrade, new assembly should be installed already.
            if (isUpgrade && newAssemblyId == -1)
            {
                var strMessage = string.Format("Cannot find assembly {0} in the database.", newAssemblyName);
                throw new DllNotFoundException(strMessage);
            }

            if (isInstalled)
            {
                // Module names come from sys.assembly_modules for the old assembly's id and feed
                // both drop scripts.
                ArrayList procsToDelete = GetStoredProceduresFromServerAssembly(instanceName, dbName, newAssemblyId);
                string deletingProcString = GetStringDeleteProceduresFromDatabase(database.Name, procsToDelete);
                string deletingFuncString = GetStringDeleteFunctionsFromDatabase(database.Name, procsToDelete);

                // Both drop scripts run in one call before DeleteAssembly, keeping the order
                // modules first, assembly second.
                instanceName.ConnectionContext.ExecuteNonQuery(deletingProcString.ToString() + deletingFuncString.ToString());
                DeleteAssembly(instanceName, database.Name, newAssemblyName);
            }

            // CreateAssembly must precede DeployStoredProcedures because the CREATE statements
            // reference the assembly by name.
            CreateAssembly(instanceName, database.Name, newAssemblyName, storedProcDllFullFilePathName);
            DeployStoredProcedures(instanceName, database.Name, storedProcDllFullFilePathName);
        }

        /// <summary>
        /// One tracer per SPUpgrade instance, used by its instance methods; the static
        /// IsAssemblyInstalled does not log.
        /// </summary>
        private Obvilix.Console.Common.Tracing m_TracerSPUpgrade = new Obvilix.Console.Common.Tracing("DBMaintenance", "SPUpgrade");

        #endregion

        #region "Misc methods"

        /// <summary>
        /// Check if the assembly exists in the database.
        /// </summary>
        /// <param name="server">Server instance connection name</param>
        /// <param name="databaseName">Database name</param>
        /// <param name="assemblyName">Assembly name to check</param>
        /// <param name="assemblyId">Output assembly id found in the database</param>
        /// <returns>true if found else false</returns>
        protected static bool IsAssemblyInstalled(Server server, string databaseName, string assemblyName, out int assemblyId)
        {
            // Compares names case-sensitively with string.Equals. assemblyId ends as the ID of the
            // matching assembly, or of the last assembly visited when none matches. It stays -1
            // only when the database is missing or holds no assemblies.
            Database db = server.Databases[databaseName];

            // check if database exists
            if (db == null)
            {
                assemblyId = -1;
                return false;
            }

            assemblyId = -1;
            bool isInstalled = false;

            // get list of assemblies
            SqlAssemblyCollection assemblies = db.Assemblies;
            foreach (SqlAssembly assembly in assemblies)
            {
                assemblyId = assembly.ID;
                string assemblyNameInDB = assembly.Name;

                if (assemblyNameInDB.Equals(assemblyName))
                {
                    isInstalled = true;
                    break;
                }
            }
            return isInstalled;
        }

        /// <summary>
        /// Get stored procedure name list from an assembly with assembly id.
        /// </summary>
        /// <param name="instanceName">Server instance connection</param>
        /// <param name="databaseName">Database name</param>
        /// <param name="assemblyId">Assembly id</param>
        /// <returns>An array of procedures</returns>
        protected ArrayList GetStoredProceduresFromServerAssembly(Server instanceName, string databaseName, int assemblyId)
        {
            // Returns the assembly_method value of each module row bound to the assembly id, boxed
            // in an ArrayList; the drop builders iterate them as strings. A missing database gives
            // an empty list. The id is an int, so concatenating it into the query adds only digits
            // and an optional sign.
            Database database = instanceName.Databases[databaseName];
            var procNames = new ArrayList();

            if (database != null)
            {
                /* get procedures' names */
                DataSet procs = database.ExecuteWithResults("SELECT assembly_method FROM sys.assembly_modules WHERE assembly_id=" + assemblyId.ToString() + ";");

                DataTable procNamesTable = procs.Tables[0];
                foreach (DataRow row in procNamesTable.Rows)
                {
                    procNames.Add(row["assembly_method"]);
                }
            }

            return procNames;
        }

        /// <summary>
        /// Delete an assembly in the database.
        /// </summary>
        /// <param name="instanceName">Server instance connection name</param>
        /// <param name="databaseName">Database name</param>
        /// <param name="assemblyName">Assembly name to delete</param>
        protected void DeleteAssembly(Server instanceName, string databaseName, string assemblyName)
        {
            // Drops the assembly through SMO; callers must first remove the modules bound to it. A
            // missing database is logged and raised as a plain Exception.
            Database database = instanceName.Databases[databaseName];
            if (database == null)
            {
                m_TracerSPUpgrade.Error("The assembly can't be removed as the database '" + databaseName + "' does not exist on the server.");
                throw new Exception("Cannot find the database on the server.");
            }
            database.Assemblies[assemblyName].Drop();
        }

        /// <summary>
        /// Create an assembly in the database.
        /// </summary>
        /// <param name="instanceName">Server instance connection name</param>
        /// <param name="assemblyName">Assembly name to create</param>
        /// <param name="storedProcDllFullPathName">Assembly dll file path</param>
        protected void CreateAssembly(Server instanceName, string dbname, string assemblyName, string storedProcDllFullPathName)
        {
            // Reads the dll one byte at a time and writes each byte as two uppercase hex digits
            // after 0x, so bytes 4D 5A become 0x4D5A, a binary literal that CREATE ASSEMBLY
            // accepts. InvariantCulture keeps the digits independent of culture. The statement
            // runs after USE of the target database with permission_set SAFE.
            // FileNotFoundException is caught before IOException, its base, and SqlException
            // before the catch-all; each is logged and rethrown.
            m_TracerSPUpgrade.Trace("Creating assembly in SQL Server during upgrade.");
            try
            {
                var strHexDll = new StringBuilder();
                strHexDll.Append("0x");
                using (var inFile = new FileStream(storedProcDllFullPathName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int data = inFile.ReadByte();
                    while (data > -1)
                    {
                        strHexDll.Append(data.ToString("X2", CultureInfo.InvariantCulture));
                        data = inFile.ReadByte();
                    }
                }

                string createAssemblyStr = string.Format(" USE {2};\nGO\n CREATE ASSEMBLY {0} FROM {1} WITH permission_set = Safe;\nGO\n", assemblyName, strHexDll, dbname);

                instanceName.ConnectionContext.ExecuteNonQuery(createAssemblyStr);
            }
            catch (FileNotFoundException ex)
            {
                m_TracerSPUpgrade.Error("Cannot find stored procedures dll on disk.", ex);
                throw;
            }
            catch (IOException ex)
            {
                m_TracerSPUpgrade.Error("Cannot load stored procedures dll from disk.", ex);
                throw;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                m_TracerSPUpgrade.Error("Cannot create assembly.", ex);
                throw;
            }
            catch (Exception ex)
            {
                m_TracerSPUpgrade.Error("Cannot create assembly.", ex);
                throw;
            }
        }

        #endregion

        #region "Internal Helper Classes"
        /// <summary>
        /// Name and SQL type of a stored procedure parameter
        /// </summary>
        private class Parameter
        {
            /// <summary>
            /// Parameter name without the @ prefix, taken from the reflected method; the deploy
            /// string adds the @.
            /// </summary>
            public string prmName;
            /// <summary>
            /// SQL type text from the type mapping, ending in " OUTPUT" for by-ref parameters.
            /// </summary>
            public string prmType;
        }
        #endregion
    }
}
