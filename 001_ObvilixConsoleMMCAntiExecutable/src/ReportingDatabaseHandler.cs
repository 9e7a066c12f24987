using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// The Anti-Executable tables of the reporting database: central control list (files and
    /// publishers), policies and their rules, agent events, and the schema version. The tables are
    /// created by the Anti_ExecutableReportingDatabase script (CreateProductTables):
    ///   tbl_AE_SchemaVersion(SchemaVersion, DllVersion)
    ///   tbl_AE_Publisher(PublisherId, Name, SerialNumber, DateDiscovered, UserName, ComputerName)
    ///   tbl_AE_File(FileId, Signature, FileName, PublisherId, ProductName, Version, EntryAddedTime,
    ///               Trusted, PathName, Type, Comment, UserName, ComputerName)
    ///   tbl_AE_Policy(PolicyId, Name, TimeStamp, Settings) - Settings is the XML of PolicySettings
    ///   tbl_AE_PolicyRule(RuleId, PolicyId, ECLItemId, RulePattern, FolderPath, Allowed, Trusted,
    ///                     AddedDate, Comment)
    ///   tbl_AEE_User, tbl_AEE_Event, tbl_AEE_EventData (read by AESQLQueryConstant).
    /// Every value goes to SQL as a parameter.
    /// </summary>
    public class ReportingDatabaseHandler
    {
        private readonly string m_connectionString;
        private readonly Tracing m_tracer = new Tracing("AntiExecutableLoadin", "ReportingDatabaseHandler");

        public ReportingDatabaseHandler(string connectionString)
        {
            m_connectionString = connectionString;
        }

        #region helpers

        private SqlConnection Open()
        {
            SqlConnection connection = new SqlConnection(m_connectionString);
            connection.Open();
            return connection;
        }

        private static SqlCommand Command(SqlConnection connection, SqlTransaction transaction, string sql, params object[] nameValues)
        {
            SqlCommand command = new SqlCommand(sql, connection, transaction);
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
            return command;
        }

        private int Execute(string sql, params object[] nameValues)
        {
            using (SqlConnection connection = Open())
            using (SqlCommand command = Command(connection, null, sql, nameValues))
            {
                return command.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql, params object[] nameValues)
        {
            using (SqlConnection connection = Open())
            using (SqlCommand command = Command(connection, null, sql, nameValues))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        private List<T> Read<T>(string sql, Func<SqlDataReader, T> map, params object[] nameValues)
        {
            List<T> result = new List<T>();
            using (SqlConnection connection = Open())
            using (SqlCommand command = Command(connection, null, sql, nameValues))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(map(reader));
                }
            }
            return result;
        }

        /// <summary>
        /// "@p0,@p1,..." for an IN list, with the values added to nameValues.
        /// </summary>
        private static string InList<T>(IEnumerable<T> values, List<object> nameValues)
        {
            List<string> names = new List<string>();
            foreach (T value in values)
            {
                string name = "@p" + (nameValues.Count / 2);
                nameValues.Add(name);
                nameValues.Add(value);
                names.Add(name);
            }
            return names.Count == 0 ? "NULL" : string.Join(",", names.ToArray());
        }

        private static string SettingsToXml(PolicySettings settings)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PolicySettings));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, settings);
                return writer.ToString();
            }
        }

        private static PolicySettings SettingsFromRow(SqlDataReader reader)
        {
            PolicySettings settings;
            string xml = reader.ColumnValue<string>("Settings");
            if (string.IsNullOrEmpty(xml))
            {
                settings = new PolicySettings();
            }
            else
            {
                using (StringReader stringReader = new StringReader(xml))
                {
                    settings = (PolicySettings)new XmlSerializer(typeof(PolicySettings)).Deserialize(stringReader);
                }
            }
            settings.Id = reader.ColumnValue<int>("PolicyId");
            settings.Name = reader.ColumnValue<string>("Name");
            settings.TimeStamp = reader.ColumnValue<string>("TimeStamp");
            return settings;
        }

        private static PublisherInformation PublisherFromRow(SqlDataReader reader)
        {
            return new PublisherInformation()
            {
                PublisherId = reader.ColumnValue<int>("PublisherId"),
                Name = reader.ColumnValue<string>("Name"),
                SerialNumber = reader.ColumnValue<string>("SerialNumber"),
                DateDiscovered = reader.ColumnValue<DateTime>("DateDiscovered"),
                UserName = reader.ColumnValue<string>("UserName"),
                ComputerName = reader.ColumnValue<string>("ComputerName")
            };
        }

        private const string FileSelect = "SELECT F.FileId, F.Signature, F.FileName, F.ProductName, F.Version, F.EntryAddedTime, F.Trusted, F.PathName, F.Type, F.Comment, F.UserName, F.ComputerName, "
                                        + "P.PublisherId, P.Name, P.SerialNumber, P.DateDiscovered, P.UserName AS PublisherUserName, P.ComputerName AS PublisherComputerName "
                                        + "FROM tbl_AE_File F LEFT JOIN tbl_AE_Publisher P ON F.PublisherId = P.PublisherId";

        private static FileInformation FileFromRow(SqlDataReader reader)
        {
            FileInformation file = new FileInformation()
            {
                FileId = reader.ColumnValue<int>("FileId"),
                Signature = reader.ColumnValue<string>("Signature"),
                FileName = reader.ColumnValue<string>("FileName"),
                ProductName = reader.ColumnValue<string>("ProductName"),
                Version = reader.ColumnValue<string>("Version"),
                EntryAddedTime = reader.ColumnValue<DateTime>("EntryAddedTime"),
                Trusted = reader.ColumnValue<bool>("Trusted"),
                PathName = reader.ColumnValue<string>("PathName"),
                Type = reader.ColumnValue<string>("Type"),
                Comment = reader.ColumnValue<string>("Comment"),
                UserName = reader.ColumnValue<string>("UserName"),
                ComputerName = reader.ColumnValue<string>("ComputerName")
            };
            if (!(reader["PublisherId"] is DBNull))
            {
                file.PublisherInfo = new PublisherInformation()
                {
                    PublisherId = reader.ColumnValue<int>("PublisherId"),
                    Name = reader.ColumnValue<string>("Name"),
                    SerialNumber = reader.ColumnValue<string>("SerialNumber"),
                    DateDiscovered = reader.ColumnValue<DateTime>("DateDiscovered"),
                    UserName = reader.ColumnValue<string>("PublisherUserName"),
                    ComputerName = reader.ColumnValue<string>("PublisherComputerName")
                };
            }
            return file;
        }

        private static string NewTimeStamp()
        {
            return DateTime.UtcNow.Ticks.ToString();
        }

        #endregion

        #region schema

        /// <summary>
        /// False when the version table is missing or empty.
        /// </summary>
        public bool GetDataBaseSchemaVersion(out string o_strSchemaVersion, out string o_strDllVersion)
        {
            o_strSchemaVersion = string.Empty;
            o_strDllVersion = string.Empty;
            try
            {
                if (Scalar("SELECT OBJECT_ID('tbl_AE_SchemaVersion')") == null)
                {
                    return false;
                }
                List<string[]> rows = Read("SELECT TOP 1 SchemaVersion, DllVersion FROM tbl_AE_SchemaVersion",
                                           r => new string[] { r.ColumnValue<string>("SchemaVersion"), r.ColumnValue<string>("DllVersion") });
                if (rows.Count == 0)
                {
                    return false;
                }
                o_strSchemaVersion = rows[0][0] ?? string.Empty;
                o_strDllVersion = rows[0][1] ?? string.Empty;
                return true;
            }
            catch (SqlException ex)
            {
                m_tracer.Trace("GetDataBaseSchemaVersion failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Records the schema version and this assembly's version.
        /// </summary>
        public void InsertOrUpdateDatabaseSchemaVersion(string strSchemaVersion)
        {
            Execute("DELETE FROM tbl_AE_SchemaVersion; INSERT INTO tbl_AE_SchemaVersion (SchemaVersion, DllVersion) VALUES (@schema, @dll)",
                    "@schema", strSchemaVersion, "@dll", AELoadinConstants.AssemblyVersion);
        }

        /// <summary>
        /// Runs a script, batch by batch (batches end at a line holding only GO). False when the
        /// script is empty or a batch fails.
        /// </summary>
        public bool CreateProductTables(string strSqlScript)
        {
            if (string.IsNullOrEmpty(strSqlScript))
            {
                return false;
            }
            try
            {
                using (SqlConnection connection = Open())
                {
                    foreach (string batch in Regex.Split(strSqlScript, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (batch.Trim().Length == 0)
                        {
                            continue;
                        }
                        using (SqlCommand command = new SqlCommand(batch, connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
                return true;
            }
            catch (SqlException ex)
            {
                m_tracer.Trace("CreateProductTables failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the named upgrade scripts in the order given: the .sql file of that name beside
        /// the upgrade script when there is one, else the resource of that name (the lookup
        /// GetQueryStringFromSqlFile makes).
        /// </summary>
        public void ExecuteUpgradeScripts(List<string> scriptNames)
        {
            string folder = Path.GetDirectoryName(AELoadinConstants.SQLUpgradeFilePath);
            foreach (string scriptName in scriptNames)
            {
                string path = Path.Combine(folder, scriptName + ".sql");
                string script = File.Exists(path) ? File.ReadAllText(path) : AEResourceManager.GetObject(scriptName) as string;
                if (!CreateProductTables(script))
                {
                    m_tracer.Trace("ExecuteUpgradeScripts: script " + scriptName + " missing or failed");
                }
            }
        }

        #endregion

        #region publishers

        /// <summary>
        /// Adds the publishers (name to serial numbers) that are not stored yet.
        /// </summary>
        public void UpdatePublishers(Dictionary<string, List<string>> publishersInfo, string userName, string computerName)
        {
            if (publishersInfo == null)
            {
                return;
            }
            using (SqlConnection connection = Open())
            {
                foreach (KeyValuePair<string, List<string>> publisher in publishersInfo)
                {
                    foreach (string serialNumber in publisher.Value ?? new List<string>())
                    {
                        Command(connection, null,
                                "IF NOT EXISTS (SELECT 1 FROM tbl_AE_Publisher WHERE Name = @name AND SerialNumber = @sn) "
                                + "INSERT INTO tbl_AE_Publisher (Name, SerialNumber, DateDiscovered, UserName, ComputerName) VALUES (@name, @sn, @date, @user, @computer)",
                                "@name", publisher.Key, "@sn", serialNumber, "@date", DateTime.Now, "@user", userName, "@computer", computerName).ExecuteNonQuery();
                    }
                }
            }
        }

        public List<int> GetPublisherIdsWithoutAnyFile()
        {
            return Read("SELECT P.PublisherId FROM tbl_AE_Publisher P WHERE NOT EXISTS (SELECT 1 FROM tbl_AE_File F WHERE F.PublisherId = P.PublisherId)",
                        r => r.ColumnValue<int>("PublisherId"));
        }

        public Dictionary<int, PublisherInformation> GetPublisherInfo(List<int> publisherIds)
        {
            List<object> args = new List<object>();
            string inList = InList(publisherIds ?? new List<int>(), args);
            return Read("SELECT * FROM tbl_AE_Publisher WHERE PublisherId IN (" + inList + ")", PublisherFromRow, args.ToArray())
                   .ToDictionary(p => p.PublisherId);
        }

        public List<string> GetAllPublisherNames()
        {
            return Read("SELECT DISTINCT Name FROM tbl_AE_Publisher", r => r.ColumnValue<string>("Name"));
        }

        public Dictionary<string, List<PublisherInformation>> GetPublishersInformation(List<string> publisherNames)
        {
            List<object> args = new List<object>();
            string inList = InList(publisherNames ?? new List<string>(), args);
            Dictionary<string, List<PublisherInformation>> result = new Dictionary<string, List<PublisherInformation>>();
            foreach (PublisherInformation publisher in Read("SELECT * FROM tbl_AE_Publisher WHERE Name IN (" + inList + ")", PublisherFromRow, args.ToArray()))
            {
                if (!result.ContainsKey(publisher.Name))
                {
                    result.Add(publisher.Name, new List<PublisherInformation>());
                }
                result[publisher.Name].Add(publisher);
            }
            return result;
        }

        /// <summary>
        /// Publishers discovered in the period, for the central list publisher report.
        /// </summary>
        public List<PublisherInformation> GetCCLPublisherHistory(DateTime startDate, DateTime endDate)
        {
            return Read("SELECT * FROM tbl_AE_Publisher WHERE DateDiscovered BETWEEN @start AND @end", PublisherFromRow, "@start", startDate, "@end", endDate);
        }

        public List<int> GetAllFileIdsSignedByPublishers(List<string> publisherNames)
        {
            List<object> args = new List<object>();
            string inList = InList(publisherNames ?? new List<string>(), args);
            return Read("SELECT F.FileId FROM tbl_AE_File F JOIN tbl_AE_Publisher P ON F.PublisherId = P.PublisherId WHERE P.Name IN (" + inList + ")",
                        r => r.ColumnValue<int>("FileId"), args.ToArray());
        }

        /// <summary>
        /// Removes the publishers, the files they signed and every rule on either.
        /// </summary>
        public void RemovePublisher(List<string> publisherNames)
        {
            List<int> fileIds = GetAllFileIdsSignedByPublishers(publisherNames);
            RemoveFiles(fileIds);
            List<object> args = new List<object>();
            string inList = InList(publisherNames ?? new List<string>(), args);
            Execute("DELETE FROM tbl_AE_PolicyRule WHERE RulePattern = " + (int)RuleTypes.Publisher
                    + " AND ECLItemId IN (SELECT PublisherId FROM tbl_AE_Publisher WHERE Name IN (" + inList + ")); "
                    + "DELETE FROM tbl_AE_Publisher WHERE Name IN (" + inList + ")", args.ToArray());
        }

        public List<string> GetPoliciesNameUsesPublisher(string publisherName)
        {
            return Read("SELECT DISTINCT PO.Name FROM tbl_AE_Policy PO JOIN tbl_AE_PolicyRule R ON R.PolicyId = PO.PolicyId "
                        + "JOIN tbl_AE_Publisher P ON R.ECLItemId = P.PublisherId WHERE R.RulePattern = " + (int)RuleTypes.Publisher + " AND P.Name = @name",
                        r => r.ColumnValue<string>("Name"), "@name", publisherName);
        }

        /// <summary>
        /// One publisher rule for each entry whose publisher (name and serial number) is stored.
        /// </summary>
        public List<PolicyRule> GetValidPublisherRules(List<PublisherRuleInfo> publisherRules)
        {
            List<PolicyRule> rules = new List<PolicyRule>();
            foreach (PublisherRuleInfo info in publisherRules ?? new List<PublisherRuleInfo>())
            {
                List<PublisherInformation> publishers = Read("SELECT * FROM tbl_AE_Publisher WHERE Name = @name AND SerialNumber = @sn", PublisherFromRow,
                                                             "@name", info.PublisherName, "@sn", info.PublisherSerialNo);
                if (publishers.Count == 0)
                {
                    continue;
                }
                rules.Add(new PolicyRule()
                {
                    ECLItemId = publishers[0].PublisherId,
                    PublisherInformation = publishers[0],
                    RulePattern = info.RulePattern,
                    Allowed = true,
                    AddedDate = DateTime.Now
                });
            }
            return rules;
        }

        #endregion

        #region files

        public bool IsCentralListEmpty()
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tbl_AE_File")) == 0;
        }

        public List<int> GetAllFileIds()
        {
            return Read("SELECT FileId FROM tbl_AE_File", r => r.ColumnValue<int>("FileId"));
        }

        /// <summary>
        /// Files added to the central list in the period.
        /// </summary>
        public List<int> GetCCLFileHistory(DateTime startDate, DateTime endDate)
        {
            return Read("SELECT FileId FROM tbl_AE_File WHERE EntryAddedTime BETWEEN @start AND @end", r => r.ColumnValue<int>("FileId"), "@start", startDate, "@end", endDate);
        }

        public List<FileInformation> GetFileInformation(List<int> fileIds)
        {
            List<object> args = new List<object>();
            string inList = InList(fileIds ?? new List<int>(), args);
            return Read(FileSelect + " WHERE F.FileId IN (" + inList + ")", FileFromRow, args.ToArray());
        }

        /// <summary>
        /// Adds files that are not in the list yet (by signature), with their publisher. When
        /// updatePolicyInfo.UpdatePolicies is set, each file also becomes an allowed or blocked
        /// rule of each listed policy, and those policies get a new time stamp.
        /// </summary>
        public void InsertFiles(List<FileInformation> filesInfo, UpdatePolicyInfo updatePolicyInfo)
        {
            if (filesInfo == null)
            {
                return;
            }
            using (SqlConnection connection = Open())
            using (SqlTransaction transaction = connection.BeginTransaction())
            {
                foreach (FileInformation file in filesInfo)
                {
                    object publisherId = null;
                    if (file.PublisherInfo != null && !string.IsNullOrEmpty(file.PublisherInfo.Name))
                    {
                        publisherId = Command(connection, transaction,
                            "IF NOT EXISTS (SELECT 1 FROM tbl_AE_Publisher WHERE Name = @name AND SerialNumber = @sn) "
                            + "INSERT INTO tbl_AE_Publisher (Name, SerialNumber, DateDiscovered, UserName, ComputerName) VALUES (@name, @sn, @date, @user, @computer); "
                            + "SELECT PublisherId FROM tbl_AE_Publisher WHERE Name = @name AND SerialNumber = @sn",
                            "@name", file.PublisherInfo.Name, "@sn", file.PublisherInfo.SerialNumber ?? string.Empty, "@date", file.EntryAddedTime,
                            "@user", file.UserName, "@computer", file.ComputerName).ExecuteScalar();
                    }
                    object fileId = Command(connection, transaction,
                        "IF NOT EXISTS (SELECT 1 FROM tbl_AE_File WHERE Signature = @sig) "
                        + "INSERT INTO tbl_AE_File (Signature, FileName, PublisherId, ProductName, Version, EntryAddedTime, Trusted, PathName, Type, Comment, UserName, ComputerName) "
                        + "VALUES (@sig, @name, @pub, @product, @version, @added, @trusted, @path, @type, @comment, @user, @computer); "
                        + "SELECT FileId FROM tbl_AE_File WHERE Signature = @sig",
                        "@sig", file.Signature, "@name", file.FileName, "@pub", publisherId, "@product", file.ProductName, "@version", file.Version,
                        "@added", file.EntryAddedTime == DateTime.MinValue ? DateTime.Now : file.EntryAddedTime, "@trusted", file.Trusted,
                        "@path", file.PathName, "@type", file.Type, "@comment", file.Comment, "@user", file.UserName, "@computer", file.ComputerName).ExecuteScalar();
                    file.FileId = Convert.ToInt32(fileId);

                    if (updatePolicyInfo != null && updatePolicyInfo.UpdatePolicies)
                    {
                        foreach (int policyId in updatePolicyInfo.PolicyIds)
                        {
                            Command(connection, transaction,
                                "IF NOT EXISTS (SELECT 1 FROM tbl_AE_PolicyRule WHERE PolicyId = @policy AND ECLItemId = @item AND RulePattern = @pattern) "
                                + "INSERT INTO tbl_AE_PolicyRule (PolicyId, ECLItemId, RulePattern, Allowed, Trusted, AddedDate, Comment) VALUES (@policy, @item, @pattern, @allowed, @trusted, @date, @comment)",
                                "@policy", policyId, "@item", file.FileId, "@pattern", (int)RuleTypes.File, "@allowed", updatePolicyInfo.AddAsAllowed,
                                "@trusted", file.Trusted, "@date", DateTime.Now, "@comment", file.Comment).ExecuteNonQuery();
                        }
                    }
                }
                if (updatePolicyInfo != null && updatePolicyInfo.UpdatePolicies)
                {
                    foreach (int policyId in updatePolicyInfo.PolicyIds)
                    {
                        Command(connection, transaction, "UPDATE tbl_AE_Policy SET TimeStamp = @ts WHERE PolicyId = @policy", "@ts", NewTimeStamp(), "@policy", policyId).ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Removes the files and every file rule on them.
        /// </summary>
        public void RemoveFiles(List<int> fileIds)
        {
            if (fileIds == null || fileIds.Count == 0)
            {
                return;
            }
            List<object> args = new List<object>();
            string inList = InList(fileIds, args);
            Execute("DELETE FROM tbl_AE_PolicyRule WHERE RulePattern <> " + (int)RuleTypes.Publisher + " AND RulePattern <> " + (int)RuleTypes.Folder
                    + " AND ECLItemId IN (" + inList + "); DELETE FROM tbl_AE_File WHERE FileId IN (" + inList + ")", args.ToArray());
        }

        /// <summary>
        /// Changed comments, keyed by file signature.
        /// </summary>
        public void UpdateFileInfo(Dictionary<string, string> modifiedFileInfo)
        {
            if (modifiedFileInfo == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> file in modifiedFileInfo)
            {
                Execute("UPDATE tbl_AE_File SET Comment = @comment WHERE Signature = @sig", "@comment", file.Value, "@sig", file.Key);
            }
        }

        /// <summary>
        /// The policies that have a rule on any of the files, and those of the files they use.
        /// </summary>
        public InUseFileInfo GetInUseFileInfo(List<int> fileIds)
        {
            List<object> args = new List<object>();
            string inList = InList(fileIds ?? new List<int>(), args);
            string where = " FROM tbl_AE_PolicyRule R JOIN tbl_AE_Policy PO ON R.PolicyId = PO.PolicyId WHERE R.RulePattern <> " + (int)RuleTypes.Publisher
                           + " AND R.RulePattern <> " + (int)RuleTypes.Folder + " AND R.ECLItemId IN (" + inList + ")";
            InUseFileInfo info = new InUseFileInfo();
            info.PolicyNames = Read("SELECT DISTINCT PO.Name" + where, r => r.ColumnValue<string>("Name"), args.ToArray());
            info.FileIds = Read("SELECT DISTINCT R.ECLItemId" + where, r => r.ColumnValue<int>("ECLItemId"), args.ToArray());
            return info;
        }

        #endregion

        #region policies

        public Dictionary<string, PolicySettings> GetAllPolicySettings()
        {
            Dictionary<string, PolicySettings> result = new Dictionary<string, PolicySettings>();
            foreach (PolicySettings settings in Read("SELECT * FROM tbl_AE_Policy", SettingsFromRow))
            {
                settings.RuleIds = GetRuleIds(settings.Id);
                result[settings.Name] = settings;
            }
            return result;
        }

        private List<int> GetRuleIds(int policyId)
        {
            return Read("SELECT RuleId FROM tbl_AE_PolicyRule WHERE PolicyId = @policy", r => r.ColumnValue<int>("RuleId"), "@policy", policyId);
        }

        /// <summary>
        /// Null when no policy has this id.
        /// </summary>
        public PolicySettings GetPolicySettings(int policyId)
        {
            PolicySettings settings = Read("SELECT * FROM tbl_AE_Policy WHERE PolicyId = @id", SettingsFromRow, "@id", policyId).FirstOrDefault();
            if (settings != null)
            {
                settings.RuleIds = GetRuleIds(settings.Id);
            }
            return settings;
        }

        /// <summary>
        /// Null when no policy has this name.
        /// </summary>
        public PolicySettings GetPolicySettings(string policyName)
        {
            PolicySettings settings = Read("SELECT * FROM tbl_AE_Policy WHERE Name = @name", SettingsFromRow, "@name", policyName).FirstOrDefault();
            if (settings != null)
            {
                settings.RuleIds = GetRuleIds(settings.Id);
            }
            return settings;
        }

        public bool IsPolicyExist(int policyId)
        {
            return Scalar("SELECT PolicyId FROM tbl_AE_Policy WHERE PolicyId = @id", "@id", policyId) != null;
        }

        /// <summary>
        /// The policy with its settings and all its rules; null when no policy has this name.
        /// </summary>
        public Policy GetPolicyInfo(string policyName)
        {
            PolicySettings settings = GetPolicySettings(policyName);
            if (settings == null)
            {
                return null;
            }
            Policy policy = new Policy();
            policy.Settings = settings;
            policy.AddRangeRule(GetPolicyRules(settings.RuleIds));
            return policy;
        }

        public void CreateDefaultPolicy(PolicySettings settings)
        {
            if (GetPolicySettings(settings.Name) != null)
            {
                return;
            }
            InsertPolicy(settings);
        }

        private int InsertPolicy(PolicySettings settings)
        {
            if (string.IsNullOrEmpty(settings.TimeStamp))
            {
                settings.TimeStamp = NewTimeStamp();
            }
            settings.Id = Convert.ToInt32(Scalar("INSERT INTO tbl_AE_Policy (Name, TimeStamp, Settings) VALUES (@name, @ts, @settings); SELECT CAST(SCOPE_IDENTITY() AS int)",
                                                 "@name", settings.Name, "@ts", settings.TimeStamp, "@settings", SettingsToXml(settings)));
            return settings.Id;
        }

        /// <summary>
        /// Copies the source policy's settings and rules over the destination, which is created
        /// when no policy has that name. Returns the destination's new settings.
        /// </summary>
        public PolicySettings CopyPolicy(string sourcePolicyName, string destinationPolicyName)
        {
            PolicySettings source = GetPolicySettings(sourcePolicyName);
            if (source == null)
            {
                return null;
            }
            PolicySettings destination = GetPolicySettings(destinationPolicyName);
            source.Name = destinationPolicyName;
            source.TimeStamp = NewTimeStamp();
            int destinationId;
            if (destination == null)
            {
                destinationId = InsertPolicy(source);
            }
            else
            {
                destinationId = destination.Id;
                source.Id = destinationId;
                Execute("UPDATE tbl_AE_Policy SET TimeStamp = @ts, Settings = @settings WHERE PolicyId = @id; DELETE FROM tbl_AE_PolicyRule WHERE PolicyId = @id",
                        "@ts", source.TimeStamp, "@settings", SettingsToXml(source), "@id", destinationId);
            }
            Execute("INSERT INTO tbl_AE_PolicyRule (PolicyId, ECLItemId, RulePattern, FolderPath, Allowed, Trusted, AddedDate, Comment) "
                    + "SELECT @dest, R.ECLItemId, R.RulePattern, R.FolderPath, R.Allowed, R.Trusted, R.AddedDate, R.Comment FROM tbl_AE_PolicyRule R "
                    + "JOIN tbl_AE_Policy PO ON R.PolicyId = PO.PolicyId WHERE PO.Name = @source",
                    "@dest", destinationId, "@source", sourcePolicyName);
            return GetPolicySettings(destinationId);
        }

        public void RemovePolicy(int policyId)
        {
            Execute("DELETE FROM tbl_AE_PolicyRule WHERE PolicyId = @id; DELETE FROM tbl_AE_Policy WHERE PolicyId = @id", "@id", policyId);
        }

        public void RenamePolicy(string oldPolicyName, string newPolicyName)
        {
            Execute("UPDATE tbl_AE_Policy SET Name = @new, TimeStamp = @ts WHERE Name = @old", "@new", newPolicyName, "@ts", NewTimeStamp(), "@old", oldPolicyName);
        }

        /// <summary>
        /// Stores the settings under the policy's id, with a new time stamp so that the
        /// workstations still on the old one fall into the policy's hidden group.
        /// </summary>
        public void UpdatePolicySettings(PolicySettings policySettings)
        {
            policySettings.TimeStamp = NewTimeStamp();
            Execute("UPDATE tbl_AE_Policy SET Name = @name, TimeStamp = @ts, Settings = @settings WHERE PolicyId = @id",
                    "@name", policySettings.Name, "@ts", policySettings.TimeStamp, "@settings", SettingsToXml(policySettings), "@id", policySettings.Id);
        }

        /// <summary>
        /// Adds the rules with no id and stores the modified ones.
        /// </summary>
        public void UpdatePolicyRules(int policyId, List<PolicyRule> policyRules)
        {
            if (policyRules == null)
            {
                return;
            }
            using (SqlConnection connection = Open())
            using (SqlTransaction transaction = connection.BeginTransaction())
            {
                foreach (PolicyRule rule in policyRules)
                {
                    int eclItemId = rule.ECLItemId;
                    if (eclItemId == 0 && rule.FileInformation != null)
                    {
                        eclItemId = rule.FileInformation.FileId;
                    }
                    else if (eclItemId == 0 && rule.PublisherInformation != null)
                    {
                        eclItemId = rule.PublisherInformation.PublisherId;
                    }
                    if (rule.RuleId == 0)
                    {
                        rule.RuleId = Convert.ToInt32(Command(connection, transaction,
                            "INSERT INTO tbl_AE_PolicyRule (PolicyId, ECLItemId, RulePattern, FolderPath, Allowed, Trusted, AddedDate, Comment) "
                            + "VALUES (@policy, @item, @pattern, @folder, @allowed, @trusted, @date, @comment); SELECT CAST(SCOPE_IDENTITY() AS int)",
                            "@policy", policyId, "@item", eclItemId, "@pattern", rule.RulePattern, "@folder", rule.FolderPath, "@allowed", rule.Allowed,
                            "@trusted", rule.Trusted, "@date", rule.AddedDate == DateTime.MinValue ? DateTime.Now : rule.AddedDate, "@comment", rule.Comment).ExecuteScalar());
                    }
                    else if (rule.IsRuleModified)
                    {
                        Command(connection, transaction,
                            "UPDATE tbl_AE_PolicyRule SET ECLItemId = @item, RulePattern = @pattern, FolderPath = @folder, Allowed = @allowed, Trusted = @trusted, Comment = @comment "
                            + "WHERE RuleId = @rule AND PolicyId = @policy",
                            "@item", eclItemId, "@pattern", rule.RulePattern, "@folder", rule.FolderPath, "@allowed", rule.Allowed, "@trusted", rule.Trusted,
                            "@comment", rule.Comment, "@rule", rule.RuleId, "@policy", policyId).ExecuteNonQuery();
                    }
                }
                Command(connection, transaction, "UPDATE tbl_AE_Policy SET TimeStamp = @ts WHERE PolicyId = @policy", "@ts", NewTimeStamp(), "@policy", policyId).ExecuteNonQuery();
                transaction.Commit();
            }
        }

        public void RemovePolicyRules(int policyId, List<int> removedRuleIds)
        {
            if (removedRuleIds == null || removedRuleIds.Count == 0)
            {
                return;
            }
            List<object> args = new List<object>();
            string inList = InList(removedRuleIds, args);
            args.Add("@policy");
            args.Add(policyId);
            args.Add("@ts");
            args.Add(NewTimeStamp());
            Execute("DELETE FROM tbl_AE_PolicyRule WHERE PolicyId = @policy AND RuleId IN (" + inList + "); UPDATE tbl_AE_Policy SET TimeStamp = @ts WHERE PolicyId = @policy", args.ToArray());
        }

        /// <summary>
        /// The rules with their file or publisher.
        /// </summary>
        public List<PolicyRule> GetPolicyRules(List<int> ruleIds)
        {
            List<object> args = new List<object>();
            string inList = InList(ruleIds ?? new List<int>(), args);
            List<PolicyRule> rules = Read("SELECT * FROM tbl_AE_PolicyRule WHERE RuleId IN (" + inList + ")", r => new PolicyRule()
            {
                RuleId = r.ColumnValue<int>("RuleId"),
                ECLItemId = r.ColumnValue<int>("ECLItemId"),
                RulePattern = r.ColumnValue<int>("RulePattern"),
                FolderPath = r.ColumnValue<string>("FolderPath"),
                Allowed = r.ColumnValue<bool>("Allowed"),
                Trusted = r.ColumnValue<bool>("Trusted"),
                AddedDate = r.ColumnValue<DateTime>("AddedDate"),
                Comment = r.ColumnValue<string>("Comment")
            }, args.ToArray());

            List<int> fileIds = rules.Where(r => r.IsFileRule).Select(r => r.ECLItemId).Distinct().ToList();
            Dictionary<int, FileInformation> files = GetFileInformation(fileIds).ToDictionary(f => f.FileId);
            List<int> publisherIds = rules.Where(r => r.IsPublisherRule).Select(r => r.ECLItemId).Distinct().ToList();
            Dictionary<int, PublisherInformation> publishers = GetPublisherInfo(publisherIds);
            foreach (PolicyRule rule in rules)
            {
                if (rule.IsFileRule && files.ContainsKey(rule.ECLItemId))
                {
                    rule.FileInformation = files[rule.ECLItemId];
                    rule.PublisherInformation = rule.FileInformation.PublisherInfo;
                }
                else if (rule.IsPublisherRule && publishers.ContainsKey(rule.ECLItemId))
                {
                    rule.PublisherInformation = publishers[rule.ECLItemId];
                }
            }
            return rules;
        }

        #endregion

        #region events

        /// <summary>
        /// The id of the user on that computer; 0 when it is not stored.
        /// </summary>
        public void GetUserId(string userName, string computerName, out int o_iUserId)
        {
            object id = Scalar("SELECT UserId FROM tbl_AEE_User WHERE UserName = @user AND ComputerName = @computer", "@user", userName, "@computer", computerName);
            o_iUserId = id == null ? 0 : Convert.ToInt32(id);
        }

        /// <summary>
        /// Stores the events of each workstation in one transaction; false when it fails.
        /// </summary>
        public bool InsertEventData(Dictionary<WorkstationId, List<LogRecord>> eventBucket)
        {
            try
            {
                using (SqlConnection connection = Open())
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    foreach (KeyValuePair<WorkstationId, List<LogRecord>> workstation in eventBucket)
                    {
                        foreach (LogRecord record in workstation.Value)
                        {
                            object userId = null;
                            if (!string.IsNullOrEmpty(record.UserName) && !string.IsNullOrEmpty(record.ComputerName))
                            {
                                userId = Command(connection, transaction,
                                    "IF NOT EXISTS (SELECT 1 FROM tbl_AEE_User WHERE UserName = @user AND ComputerName = @computer) "
                                    + "INSERT INTO tbl_AEE_User (UserName, ComputerName) VALUES (@user, @computer); "
                                    + "SELECT UserId FROM tbl_AEE_User WHERE UserName = @user AND ComputerName = @computer",
                                    "@user", record.UserName, "@computer", record.ComputerName).ExecuteScalar();
                            }
                            object eventId = Command(connection, transaction,
                                "INSERT INTO tbl_AEE_Event (EventType, UserId, WorkstationId, TimeStamp) VALUES (@type, @user, @wks, @time); SELECT CAST(SCOPE_IDENTITY() AS int)",
                                "@type", record.EventType, "@user", userId, "@wks", workstation.Key.ToString(), "@time", record.TimeStamp).ExecuteScalar();
                            if (!string.IsNullOrEmpty(record.FilePath) || !string.IsNullOrEmpty(record.FileHash))
                            {
                                Command(connection, transaction,
                                    "INSERT INTO tbl_AEE_EventData (EventId, FilePath, FileHash, AEAction, FileId) "
                                    + "VALUES (@event, @path, @hash, @action, (SELECT TOP 1 FileId FROM tbl_AE_File WHERE Signature = @hash))",
                                    "@event", eventId, "@path", record.FilePath, "@hash", record.FileHash, "@action", record.AEAction).ExecuteNonQuery();
                            }
                        }
                    }
                    transaction.Commit();
                }
                return true;
            }
            catch (SqlException ex)
            {
                m_tracer.Trace("InsertEventData failed: " + ex.Message);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// The handler runs on the Core Server whose reporting database it serves, so the server's
        /// name is this machine's name.
        /// </summary>
        public string GetServerName(ServerId serverId)
        {
            return Environment.MachineName;
        }
    }
}
