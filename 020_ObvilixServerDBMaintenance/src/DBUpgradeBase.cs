/*
 * Reads and writes the ObvilixCore version row and decides whether the schema is behind the
 * running assembly. The stored version and the assembly's Major.Minor version are each loaded
 * lazily into a field that starts at a sentinel and is filled on first read. Writing FCDBversion
 * updates the field and the database at once. The comparison parses both values as System.Version
 * when it can. The class also builds the T-SQL text that DBUpgrade runs for version writes,
 * shrinking and index rebuilds.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace Obvilix.Server.DBMaintenance
{
    public class DBUpgradeBase
    {
        /// <summary>
        /// This sentinel marks a value not yet loaded, and the getters compare against it to decide
        /// when to query.
        /// </summary>
        private const string m_NeedToFindOut = "Y";
        private string m_dbVersion;
        private string m_FarCoreVersion;
        private Obvilix.Console.Common.Tracing m_TracerUpgradeBase = null; 
        /// <summary>
        /// The constructor only stores the connection string, so no database access happens until a
        /// version is read.
        /// </summary>
        public DBUpgradeBase(string connStr)
        {
            ConnString = connStr;
            m_dbVersion = m_NeedToFindOut;
            m_FarCoreVersion = m_NeedToFindOut;
            m_TracerUpgradeBase = new Obvilix.Console.Common.Tracing("DBMaintenance", "DBUpgradeBase");
        }

        public string ConnString { get; private set; }

        private DBUpgradeBase()
        {
            throw new Exception("Not implemented.");
        }

        // Gets or sets ObvilixCore version that DB schema is for.
        public string FCDBversion
        {
            // The first read runs GetFCDBVer and caches its result, including null or empty, and
            // later reads return the cached value.
            get
            {
                if (m_dbVersion == m_NeedToFindOut)
                {
                    m_dbVersion = GetFCDBVer();
                }
                return m_dbVersion;
            }
            set
            {
                // The field is assigned before SetFCDBVer writes it, so if the write throws, the
                // field already holds the new value.
                m_dbVersion = value;
                SetFCDBVer();
            }
        }

        // Gets FarCore version
        public string FarCoreVersion
        {
            get
            {
                if (m_FarCoreVersion == m_NeedToFindOut)
                {
                    Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    m_FarCoreVersion = v.Major + "." + v.Minor;
                }
                return m_FarCoreVersion; 
            }
        }

                
        // DB upgrade is required if db version is not equal to app version.
        public bool IsDBUpgradeNeeded()
        {
            // Empty means the version table is missing; null means the table exists but has no
            // row. Both count as needing an upgrade. A failed lookup throws.
            if (string.IsNullOrEmpty(FCDBversion))
            {
                return true;
            }

            int result = CompareDBVersionToAppVersion();
            if (result < 0)
            {
                return true;
            }

            if (result > 0)
            {
                return false; // Downgrade scenario, unsupported case.
            }
            return false;
        }

        // Numeric version comparison, so "1.10" ranks above "1.9"; falls back to a string
        // comparison when either value does not parse as a version.
        public int CompareDBVersionToAppVersion()
        {
            Version dbVer, appVer;
            // Stored 3.9 against app 3.12 parses both and gives -1, so an upgrade is needed. A
            // single-part value such as "3" fails Version.TryParse, which needs at least two
            // parts, and the culture-sensitive string.Compare decides instead.
            return (Version.TryParse(FCDBversion, out dbVer) && Version.TryParse(FarCoreVersion, out appVer))
                ? dbVer.CompareTo(appVer)
                : string.Compare(FCDBversion, FarCoreVersion);
        }

        // Gets Obvilix database version.
        private string GetFCDBVer()
        {
            string result = m_NeedToFindOut;
            // If tbl_DBVersion exists, the batch selects its version column and returns; otherwise
            // it selects one row holding an empty string. So a missing table yields "" and an
            // existing empty table yields no row.
            string query = "USE ObvilixCore;";
            query += " IF EXISTS";
            query += " (";
            query += " select name from sys.tables where name = 'tbl_DBVersion'";
            query += " )";
            query += " BEGIN";
            query += " SELECT ObvilixCoreDBVersion FROM tbl_DBVersion";
            query += " return";
            query += " END";
            query += " ELSE";
            query += " BEGIN";
            query += " SELECT 'ObvilixCoreDBVersion' = ''";
            query += " END;";

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConnString))
                {
                    using (SqlCommand command = new SqlCommand(query, sqlConnection))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        sqlConnection.Open();
                        SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        // Only the first row is read, and any further rows in tbl_DBVersion are
                        // ignored. No row becomes null, which HandleUpgrades treats as a table
                        // needing its first record.
                        if (reader.Read())
                        {
                            result = string.Format("{0}", reader[0]);
                        }
                        else
                        {
                            result = null;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_TracerUpgradeBase.Error("Cannot obtain a DB version.", ex);
                // A failed lookup is not a missing version: it goes to the caller, so no upgrade
                // runs from an empty version.
                throw;
            }
            
            return result;
        }

        // Sets Obvilix database version.
        private void SetFCDBVer()
        {
            // This uses the parameterised form, binding @ver below rather than substituting text
            // as DoUpgrade does.
            string query = GetQueryToSetDBVersion();

            // Set version in the given database.
            using (SqlConnection sqlConnection = new SqlConnection(ConnString))
            {
                using (SqlCommand command = new SqlCommand(query, sqlConnection))
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.AddWithValue("@ver", m_dbVersion);
                    sqlConnection.Open();
                    command.ExecuteNonQuery();
                    sqlConnection.Close();
                }
            }
        }

        public string  GetQueryToSetDBVersion()
        {

            string query = "IF NOT EXISTS";
            query += "(";
            query += "SELECT ObvilixCoreDBVersion FROM tbl_DBVersion";
            query += ")";
            query += "BEGIN ";
            query += "INSERT INTO tbl_DBVersion (ObvilixCoreDBVersion) ";
            query += "VALUES (@ver); ";
            query += "END ";
            query += "ELSE ";
            query += "BEGIN ";
            query += "UPDATE tbl_DBVersion ";
            query += "SET ObvilixCoreDBVersion = @ver ";
            query += "END;";

            return query;
        }

        /// <summary>
        /// freeSpacePerc is the percentage of free space DBCC SHRINKDATABASE leaves in each file,
        /// and the database name is fixed to ObvilixCore.
        /// </summary>
        public string GetQueryShrinkDatabase(int freeSpacePerc)
        {
            string query = string.Format("DBCC SHRINKDATABASE(ObvilixCore,{0})", freeSpacePerc);
            return query;
        }

        public string GetQueryRebuildAllIndexes(string databaseName)
        {
            // databaseName is inserted into the USE statement as given, so the rest of the batch
            // runs in that database.
            string query = string.Format("USE {0};",databaseName);

            // A cursor walks every base table listed in INFORMATION_SCHEMA.TABLES and runs ALTER
            // INDEX ALL ... REBUILD for each one through dynamic SQL. Each table is addressed in
            // the dbo schema, and its name is held in an NVARCHAR(50) variable.
            query += "DECLARE @tableName AS NVARCHAR(50); DECLARE @sql AS NVARCHAR(300); DECLARE alltables_cursor CURSOR FOR SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'Base Table'; OPEN alltables_cursor; FETCH NEXT FROM alltables_cursor INTO @tableName WHILE @@FETCH_STATUS = 0 BEGIN SET @sql = 'ALTER INDEX ALL ON [dbo].[' + @tableName + '] REBUILD;' EXEC(@sql) FETCH NEXT FROM alltables_cursor INTO @tableName; END; CLOSE alltables_cursor; DEALLOCATE alltables_cursor; ";
            
            return query;
        }
    }
}
