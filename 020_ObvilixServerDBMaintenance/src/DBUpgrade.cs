/*
 * Brings the ObvilixCore database schema up to the assembly's Major.Minor version by running SQL
 * scripts kept in version-named folders. HandleUpgrades asks the base class whether the stored
 * version is behind. If the version table has no row, the current version is simply written.
 * Otherwise DoUpgrade picks the folders above the stored version and up to the target, then runs
 * their scripts, upgrades stored procedures and records the new version inside one transaction.
 * After the commit it shrinks the database and rebuilds indexes on a second connection.
 * DoUpgradeRDB applies the same folder selection to another script root, on a server the caller
 * supplies, without a transaction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Obvilix.Console.Common;

namespace Obvilix.Server.DBMaintenance
{
    public class DBUpgrade : DBUpgradeBase
    {
        private Tracing m_TracerUpgrade = null; 

        public DBUpgrade(string connStr) : base(connStr)
        {
            // The tracer built here is the log sink that every catch block in this class writes to
            // before rethrowing.
            m_TracerUpgrade = new Obvilix.Console.Common.Tracing("DBMaintenance", "DBUpgrade");
        }

        /// <summary>
        /// Reading FCDBversion may query the database on first use and rethrows a failed lookup, so
        /// this method can throw before any upgrade starts. An empty version means the table is
        /// missing. That case takes the DoUpgrade branch with an empty start version, which selects
        /// every folder up to the target, as worked in GetUpgradeScriptFiles.
        /// </summary>
        public void HandleUpgrades()
        {
            if (this.IsDBUpgradeNeeded())
            {
                if (this.FCDBversion == null)
                {
                    m_TracerUpgrade.Trace("DBVersion table exists, but has no record.");
                    // The setter writes straight to the database, so the row is inserted now and
                    // no scripts run in this case.
                    this.FCDBversion = this.FarCoreVersion; // Set a base version in the table.
                }
                else
                    DoUpgrade(FCDBversion, FarCoreVersion);
            }
        }
       
        /// <summary>
        /// Scripts run one by one on the caller's connection with no transaction, so a failure
        /// leaves the earlier scripts applied. Every exception is logged and rethrown unchanged.
        /// </summary>
        public void DoUpgradeRDB(Microsoft.SqlServer.Management.Smo.Server srv, string fromVersion, string toVersion) 
        {
            string UpgradeRDBScriptsPath = DBCommon.UpgradeRDBScriptsPath;
            List<string> sqlFiles = GetUpgradeScriptFiles(UpgradeRDBScriptsPath, fromVersion, toVersion);
            try
            {
                foreach (string filePath in sqlFiles)
                {
                    FileInfo file = new FileInfo(filePath);
                    using (StreamReader reader = file.OpenText())
                    {
                        string query = reader.ReadToEnd();
                        srv.ConnectionContext.ExecuteNonQuery(query);
                        file.OpenText().Close();
                    }
                }
            }
            catch (ExecutionFailureException eche)
            {
                m_TracerUpgrade.Error("Failed RDB upgrade.", eche);
                throw;

            }
            catch (ConnectionFailureException cb)
            {
                m_TracerUpgrade.Error("Failed RDB upgrade; cannot connect to the server.", cb);
                throw;
            }
            catch (Exception e)
            {
                m_TracerUpgrade.Error("Failed RDB upgrade.", e);
                throw;
            }
        }
        
        /// <summary>
        /// fromVersion and toVersion are compared against folder names, so they must use the same
        /// dotted form as the script folders.
        /// </summary>
        protected virtual void DoUpgrade(string fromVersion, string toVersion)
        {
            // Start upgrade.
            // Get upgrade script file list.
            string UpgradeScriptsPath = DBCommon.UpgradeScriptsPath;
            List<string> sqlFiles = GetUpgradeScriptFiles(UpgradeScriptsPath, fromVersion, toVersion);

            // Connect to server and get smo server object.
            var serverConnection = new ServerConnection
            {
                ConnectionString = ConnString,
                StatementTimeout = 21600
            };
            // The statement timeout set above is in seconds, so 21600 allows each statement up to
            // six hours.
            var sqlServer = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);

            try
            {
                // Set autogrowth to value of at least 100MB.
                FileGrowthType initialfileGrowthType = FileGrowthType.KB;
                // This runs before BeginTransaction, so a later rollback does not undo the growth
                // change. 102400 with the KB unit is 100 MB.
                DBCommon.TestOrChangeDBFileGrowth(sqlServer, "ObvilixCore", 102400, initialfileGrowthType); //100MB

                // Begin local transaction.
                sqlServer.ConnectionContext.BeginTransaction();
               

                // Execute all DB upgrade script.
                foreach (string filePath in sqlFiles)
                {
                    FileInfo file = new FileInfo(filePath);
                    using (StreamReader reader = file.OpenText())
                    {
                        string query = reader.ReadToEnd();
                        // Each script joins the transaction started above, so when a script fails,
                        // the rollback in the execution-failure and general catch blocks also
                        // undoes the earlier scripts.
                        sqlServer.ConnectionContext.ExecuteNonQuery(query);
                        file.OpenText().Close();
                    }
                }

                // Upgrade stored procedures.
                var spu = new SPUpgrade();
                // Stored procedures are upgraded after the schema scripts, on the same connection
                // and inside the same transaction.
                spu.UpgradeSP(sqlServer);

                // Set DB version in the given database.
                string queryToSetDBVersion = GetQueryToSetDBVersion();

                // Replace parameter with hard values.
                queryToSetDBVersion = queryToSetDBVersion.Replace("@ver", "'" + (toVersion ?? string.Empty).Replace("'", "''") + "'");
                // The version is spliced in as a literal with single quotes doubled, because this
                // path binds no command parameters. For toVersion 3.12 the statement carries
                // '3.12', and a null version becomes ''.
                sqlServer.ConnectionContext.ExecuteNonQuery(queryToSetDBVersion);
                // The commit makes the scripts, procedures and version row permanent together, and
                // everything below runs after it.
                sqlServer.ConnectionContext.CommitTransaction();
                // Shrink DB and rebuild all indexes for better performance.
                var connOutOfTrans = new ServerConnection
                {
                    ConnectionString = ConnString,
                    StatementTimeout = 21600
                };
                // A second connection with the same six-hour timeout runs the maintenance
                // statements outside the committed transaction.
                var serverOutOfTrans = new Microsoft.SqlServer.Management.Smo.Server(connOutOfTrans);                
                // The argument 5 asks SQL Server to leave 5 percent free space in each file.
                string queryShrinkDatabase = GetQueryShrinkDatabase(5);
                serverOutOfTrans.ConnectionContext.ExecuteNonQuery(queryShrinkDatabase);
                string queryRebuildAllIndexes = GetQueryRebuildAllIndexes("ObvilixCore");
                serverOutOfTrans.ConnectionContext.ExecuteNonQuery(queryRebuildAllIndexes);		

            }
            catch (ExecutionFailureException eche)
            {
                // This undoes every script, procedure change and version write made since
                // BeginTransaction.
                sqlServer.ConnectionContext.RollBackTransaction();
                m_TracerUpgrade.Error("Failed DB upgrade.", eche);
                throw;

            }
            catch (ConnectionFailureException cb)
            {
                m_TracerUpgrade.Error("Failed DB upgrade; cannot connect to the server.", cb);
                throw;
            }
            catch (Exception e)
            {
                sqlServer.ConnectionContext.RollBackTransaction();
                m_TracerUpgrade.Error("Failed DB upgrade.", e);
                throw;
            }
        }

        /// <summary>
        /// Returns script paths from each subfolder whose name ranks above fromVersion and not
        /// above toVersion, ordered folder by folder in version order. For example, going from 1.2
        /// to 1.4 with folders 1.2, 1.3, 1.4 and 1.5 keeps 1.3 and then 1.4. With an empty
        /// fromVersion, 1.2 is kept as well.
        /// </summary>
        protected List<String> GetUpgradeScriptFiles(string scriptDirPath, string fromVersion, string toVersion)
        {
            if (!Directory.Exists(scriptDirPath))
            {
                // The path is passed as the paramName argument of ArgumentException.
                throw new ArgumentException("Path doesn't exists.", scriptDirPath);
            }

            string[] allDirPaths = Directory.GetDirectories(scriptDirPath);
            // The folder name is the text after the last backslash. A path with no backslash is
            // compared whole, because LastIndexOf returns -1 and Substring then starts at 0.
            var toUpgradeDirPaths = from p in allDirPaths
                                    where CompareVersionNames(p.Substring(p.LastIndexOf("\\") + 1), fromVersion) > 0
                                    && !(CompareVersionNames(p.Substring(p.LastIndexOf("\\") + 1), toVersion) > 0)
                                    select p;
            List<string> upgradeDirPaths = toUpgradeDirPaths.ToList();
            // Paths are sorted by version order of the folder names, which sets the order in which
            // version folders run.
            upgradeDirPaths.Sort((x, y) => CompareVersionNames(x.Substring(x.LastIndexOf("\\") + 1), y.Substring(y.LastIndexOf("\\") + 1)));

            List<string> upgradeDirs = new List<string>(20);

            foreach (string dirPath in upgradeDirPaths)
            {
                upgradeDirs.AddRange(DBCommon.GetScriptFiles(dirPath));
            }

            return upgradeDirs;
        }

        /// <summary>
        /// Compares dot-separated names part by part, numeric parts by value and other parts
        /// case-insensitively as text. "1.10" vs "1.9" gives 1 because 10 &gt; 9. "1.2" vs "1.2.1"
        /// gives -1 because the shorter name runs out first. "1" vs "" gives 1, because "" does not
        /// parse and ordinal comparison ranks any text above empty.
        /// </summary>
        private static int CompareVersionNames(string a, string b)
        {
            // With null on either side it falls back to ordinal comparison, where null ranks below
            // any string.
            if (a == null || b == null)
                return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            string[] pa = a.Split('.');
            string[] pb = b.Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                if (i >= pa.Length) return -1;
                if (i >= pb.Length) return 1;
                long na, nb;
                int c = (long.TryParse(pa[i], out na) && long.TryParse(pb[i], out nb))
                    ? na.CompareTo(nb)
                    : string.Compare(pa[i], pb[i], StringComparison.OrdinalIgnoreCase);
                if (c != 0) return c;
            }
            return 0;
        }

        private DBUpgrade()
            : base(string.Empty)
        {
            throw new Exception("Not implemented.");
        }
    }
}
