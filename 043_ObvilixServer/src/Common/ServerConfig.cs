/*
 * Keeps the Core server's settings as a tree of XML-serialized objects rooted at ServerConfig,
 * with one class per area (SQL data store, task processor, SOAP and WCF transport, web console,
 * SMTP, alerts and more), most setting their defaults in their constructors. ServerConfig.Instance
 * builds a default tree, reads the config file into a second object and copies that into the first
 * with DeepCopyFrom. DeepCopyFrom replaces nested settings objects with fresh ones while carrying
 * the in-memory runtime state over from the objects they replace. A FileSystemWatcher and a
 * debounce timer call Reload after a save or an outside edit, and Reload compares the new read
 * with the previous read before calling the handlers registered through Subscribe. One lock guards
 * all the static state, and handlers are called only after it is released.
 */
using System;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Obvilix.Common;
using Obvilix.Console.Common;
using Obvilix.Common.Services;
using Obvilix.Server.Common;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Copies into the existing target rather than returning a new object, but only the top level
    /// is updated in place: nested settings objects are replaced, so a reference kept to, say,
    /// Instance.DataStore still shows the values from before the copy.
    /// </summary>
    public static class XmlSerializerExtensions
    {
        /// <summary>
        /// Copies all public property values from the source object to the target object.
        /// </summary>
        /// <remarks>
        /// <para>The source and target objects must be of the same type; otherwise, an exception is thrown.</para>
        /// <para>Nested properties inheriting from XmlSerializerBase are instantiated as need be, then copied.</para>
        /// </remarks>
        public static void DeepCopyFrom(this XmlSerializerBase target, XmlSerializerBase source)
        {
            // Passing the target as kept makes the kept != target test below fail at the top
            // level, so top-level XmlIgnore properties are left untouched, while each nested
            // object takes its runtime state from the target's current child at the same property.
            CopyFrom(target, source, target);
        }

        /// <summary>
        /// Copies the saved settings from source; the runtime state (XmlIgnore properties with a
        /// plain backing field, such as the database status or WebWolConsole.Created) is taken
        /// from kept, the object the target replaces, so a reload does not wipe it.
        /// </summary>
        private static void CopyFrom(XmlSerializerBase target, XmlSerializerBase source, XmlSerializerBase kept)
        {
            // The types must match exactly; a derived object copied into its base type, or the
            // reverse, also throws.
            if (target.GetType() != source.GetType())
            {
                throw new ArgumentException(string.Format("Cannot copy type {0} from type {1}", source.GetType().Name, target.GetType().Name));
            }

            // Only public instance properties are visited; read-only ones such as the computed
            // URLs and connection strings fail CanWrite and are skipped.
            foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead && property.CanWrite)
                {
                    // An XmlIgnore property is never read from source; its value comes from kept
                    // only for auto-properties (compiler-generated setter), such as the database
                    // statuses, while properties with hand-written setters are not set here at
                    // all.
                    if (property.IsDefined(typeof(XmlIgnoreAttribute), true))
                    {
                        // Views over saved values (the decrypted passwords) follow those values.
                        if (kept != null && kept != target && property.GetSetMethod().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                            property.SetValue(target, property.GetValue(kept, null), null);
                        continue;
                    }
                    object sourceValue = property.GetValue(source, null);
                    // A null nested value fails this test and is assigned as null by the else
                    // branch.
                    if (sourceValue is XmlSerializerBase)
                    {
                        // The nested type needs a public parameterless constructor, because
                        // GetConstructor returns null otherwise and the Invoke below cannot run;
                        // for SqlConfig that constructor first copies the current
                        // Instance.DataStore.
                        ConstructorInfo contructor = sourceValue.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public,
                                                                                          Type.DefaultBinder, Type.EmptyTypes,
                                                                                          new ParameterModifier[0]);
                        var newTargetValue = (XmlSerializerBase)contructor.Invoke(new object[0]);
                        var targetXmlSerializerBase = (XmlSerializerBase)sourceValue;
                        // The child of kept supplies runtime state only when it has exactly the
                        // new object's type; otherwise the recursion gets null and no XmlIgnore
                        // values are carried over for that branch.
                        var keptValue = kept == null ? null : property.GetValue(kept, null) as XmlSerializerBase;
                        CopyFrom(newTargetValue, targetXmlSerializerBase,
                                 keptValue != null && keptValue.GetType() == newTargetValue.GetType() ? keptValue : null);
                        property.SetValue(target, newTargetValue, null);
                    }
                    else
                    {
                        // Everything else, byte arrays and lists included, is assigned by
                        // reference, so target and source share those objects afterwards.
                        property.SetValue(target, sourceValue, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Settings for the SQL Server that holds the Core databases: where to connect, how to
    /// authenticate, the timeouts, and runtime status flags that are never saved. The connection
    /// strings are built again from these values on each read.
    /// </summary>
    public class SqlConfig : ServerConfigXmlBase
    {
        #region Public Properties

        /// <summary>
        /// These status and version fields are runtime-only auto-properties, so on a reload
        /// CopyFrom carries them over from the object being replaced.
        /// </summary>
        [XmlIgnore]
        public EDatabaseStatus EnterpriseDatabaseStatus { get; set; }

        [XmlIgnore]
        public EDatabaseStatus ReportingDatabaseStatus { get; set; }

        [XmlIgnore]
        public EDatabaseStatus MembershipDatabaseStatus { get; set; }

        [XmlIgnore]
        public EDatabaseVersion CoreDatabaseVersion { get; set; }

        [XmlIgnore]
        public ESqlServerStatus ServerStatus { get; set; }

        /// <summary>
        /// HostName alone decides Configured; ServerName appends InstanceName to it.
        /// </summary>
        public string HostName { get; set; }
        public string InstanceName { get; set; }
        public string UserId { get; set; }
        public bool UseSqlAuthentication { get; set; }
        public int CommandTimeoutSeconds { get; set; }
        public int RDBCommandTimeoutSeconds { get; set; }
        public int SqlCmdTimeoutWhenPopulatingLogEventsCache { get; set; }

        /// <summary>
        /// Backing field that both constructors write directly, bypassing the property.
        /// </summary>
        private bool m_UpgradeLogEvents;
        public bool UpgradeLogEventsTableToAllNullsForXmlGuid
        {
            get
            {
                return m_UpgradeLogEvents;
            }
            set
            {
                m_UpgradeLogEvents = value;
            }
        }

        public int StatusUpdateBatchSize { get; set; }
        public TimeSpan StatusUpdateBatchPause { get; set; }

        /// <summary>
        /// Built directly with SqlConnectionStringBuilder rather than CreateDBConnectionString, so
        /// it keeps the builder's own pooling and connect-timeout defaults instead of the 20
        /// seconds set there.
        /// </summary>
        [XmlIgnore]
        public string SecurityDbConnString
        {
            get
            {
                string ConnString = string.Empty;
                var builder = new SqlConnectionStringBuilder();

                // DataSource comes from ServerName, which drops the backslash when InstanceName is
                // empty.
                builder.DataSource = ServerName;
                builder.InitialCatalog = "FCCMembership";
                builder.IntegratedSecurity = true;

                if (UseSqlAuthentication)
                {
                    builder.IntegratedSecurity = false;
                    builder.UserID = UserId;
                    builder.Password = Password;
                }

                ConnString = builder.ToString();

                return ConnString;
            }
        }

        /// <summary>
        /// ConnectionStringFcc24, ConnectionString and RDBConnectionString differ only in
        /// InitialCatalog; each read builds a fresh string with the same server, credentials and
        /// 20-second connect timeout.
        /// </summary>
        [XmlIgnore]
        public string ConnectionStringFcc24
        {
            get
            {
                string ConnString = CreateDBConnectionString(ServerName,
                                                             "ObvilixEnterpriseDatabase",
                                                             UseSqlAuthentication,
                                                             UserId, Password);
                return ConnString;
            }
        }

        [XmlIgnore]
        public string ConnectionString
        {
            get
            {
                string ConnString = CreateDBConnectionString(ServerName,
                                              "ObvilixCore",
                                              UseSqlAuthentication,
                                              UserId, Password);
                return ConnString;
            }
        }

        [XmlIgnore]
        public string RDBConnectionString
        {
            get
            {
                string ConnString = CreateDBConnectionString(ServerName,
                                              "ObvilixCoreReporting",
                                              UseSqlAuthentication,
                                              UserId, Password);
                return ConnString;
            }
        }

        /// <summary>
        /// True as soon as HostName is non-empty; credentials and database status are not checked.
        /// </summary>
        [XmlIgnore]
        public bool Configured
        {
            get
            {
                return !string.IsNullOrEmpty(HostName);
            }
        }

        /// <summary>
        /// Cache of the decrypted Password. Empty means "not decrypted yet", so a stored value that
        /// decrypts to an empty string, or fails, is decrypted again on every read.
        /// </summary>
        private string m_DecryptedPassword = string.Empty;
        [XmlIgnore]
        public string Password
        {
            get
            {
                if (string.IsNullOrEmpty(m_DecryptedPassword))
                {
                    // With no stored bytes, as after the internal constructor's Password = "", the
                    // getter returns the empty cache without calling Decrypt.
                    if (EncryptedPassword != null)
                    {
                        m_DecryptedPassword = Decrypt(this.EncryptedPassword);
                    }
                }
                return m_DecryptedPassword;
            }
            set
            {
                // Compares with the cache, not the getter: setting "" on a new object is a no-op
                // and leaves EncryptedPassword null. A changed value is encrypted and then
                // decrypted back, so the cache holds what a later load of the bytes would give.
                if (!m_DecryptedPassword.Equals(value))
                {
                    EncryptedPassword = Encrypt(value);
                    m_DecryptedPassword = Decrypt(this.EncryptedPassword);
                }
            }
        }

        /// <summary>
        /// Same cached-decryption pattern as Password, over EncryptedMasterKeyPassword.
        /// </summary>
        private string m_DecryptedMasterKeyPassword = string.Empty;
        [XmlIgnore]
        public string MasterKeyPassword
        {
            get
            {
                if (string.IsNullOrEmpty(m_DecryptedMasterKeyPassword))
                {
                    if (EncryptedMasterKeyPassword != null)
                    {
                        m_DecryptedMasterKeyPassword = Decrypt(this.EncryptedMasterKeyPassword);
                    }
                }
                return m_DecryptedMasterKeyPassword;
            }
            set
            {
                if (!m_DecryptedMasterKeyPassword.Equals(value))
                {
                    EncryptedMasterKeyPassword = Encrypt(value);
                    m_DecryptedMasterKeyPassword = Decrypt(this.EncryptedMasterKeyPassword);
                }
            }
        }

        /// <summary>
        /// Example: HostName db with InstanceName inst gives db\inst, and with InstanceName ""
        /// gives just db.
        /// </summary>
        [XmlIgnore]
        public string ServerName
        {
            get
            {
                if (String.Empty == InstanceName)
                {
                    return HostName;
                }
                else
                {
                    return HostName + "\\" + InstanceName;
                }
            }
        }

        /// <summary>
        /// The byte arrays are what the file stores, under the element names Password and
        /// MasterKeyPassword; the plaintext properties are XmlIgnore, so they never reach the file.
        /// </summary>
        [NoEvaluate]
        [XmlElement(ElementName = "Password")]
        public byte[] EncryptedPassword { get; set; } // Encrypted SQL Server password

        [XmlElement(ElementName = "MasterKeyPassword")]
        [NoEvaluate]
        public byte[] EncryptedMasterKeyPassword { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reverses ProtectedData (DPAPI) protection, using the ASCII bytes of EncryptionKey as the
        /// extra entropy and the base class's ProtectionScope. On a CryptographicException it
        /// retries once with a braced key. Every failure ends in an empty string, never an
        /// exception, and the result is read as ASCII.
        /// </summary>
        protected override string Decrypt(byte[] value)
        {
            byte[] decryptionKey = null;
            string decryptedValue = string.Empty;

            try
            {
                decryptionKey = Encoding.ASCII.GetBytes(this.EncryptionKey);
                byte[] decryptedArray = ProtectedData.Unprotect(value, decryptionKey, this.ProtectionScope);
                decryptedValue = Encoding.ASCII.GetString(decryptedArray);
            }
            catch (CryptographicException ce)
            {
                Tracer.Trace("Error Decrypting data. Going to try again with old style encrytion key. Exception: " + ce.Message);
                try
                {
                    var encrytionKey = this.EncryptionKey;
                    // Braces are added only when the key has neither: abc becomes {abc}, while
                    // {abc} and {abc are used as they are.
                    if (!this.EncryptionKey.StartsWith("{") && !this.EncryptionKey.EndsWith("}"))
                    {
                        encrytionKey = "{" + this.EncryptionKey + "}";
                    }
                    decryptionKey = Encoding.ASCII.GetBytes(encrytionKey);
                    byte[] decryptedArray = ProtectedData.Unprotect(value, decryptionKey, this.ProtectionScope);
                    decryptedValue = Encoding.ASCII.GetString(decryptedArray);
                }
                catch (Exception e)
                {
                    decryptedValue = string.Empty;
                    Tracer.Error("Error Decrypting data", e);
                }
            }
            catch (Exception e)
            {
                // Any exception other than CryptographicException skips the braced retry and is
                // only traced.
                decryptedValue = string.Empty;
                Tracer.Trace("Error Decrypting data: Exception: " + e.Message);
            }
            return decryptedValue;
        }

        #endregion

        #region Constructors

        // Constructor for setting default config values

        internal SqlConfig(string masterKeyPassword, int commandTimeout)
        {
            // Defaults used when ServerConfig is built: Windows authentication, empty host (so
            // Configured is false) and both command timeouts set from commandTimeout. Password =
            // "" leaves EncryptedPassword null (see the setter), whereas a non-empty
            // masterKeyPassword is encrypted at once.
            HostName = "";
            InstanceName = "";
            UserId = "";
            Password = "";
            UseSqlAuthentication = false;
            CommandTimeoutSeconds = commandTimeout;
            RDBCommandTimeoutSeconds = commandTimeout;
            this.SqlCmdTimeoutWhenPopulatingLogEventsCache = 5400; // 1.5 hours
            MasterKeyPassword = masterKeyPassword;
            m_UpgradeLogEvents = false;
            EnterpriseDatabaseStatus = EDatabaseStatus.NotFound;
            ReportingDatabaseStatus = EDatabaseStatus.NotFound;
            MembershipDatabaseStatus = EDatabaseStatus.NotFound;
            ServerStatus = ESqlServerStatus.Unknown;
            StatusUpdateBatchSize = 200;
            StatusUpdateBatchPause = TimeSpan.FromMilliseconds(500);
        }

        // Constructor for Copying existing Core SQL Config
        public SqlConfig()
            : base()
        {
            // Starts as a copy of the current data store settings. Reading Instance loads the
            // config if none is loaded yet. During a load, which runs inside the Instance lock,
            // the same thread re-enters that lock and gets the instance under construction. The
            // encrypted bytes are not copied: the Password and MasterKeyPassword setters encrypt
            // the plaintext afresh.
            SqlConfig server = ServerConfig.Instance.DataStore;
            InstanceName = server.InstanceName;
            HostName = server.HostName;
            UserId = server.UserId;
            Password = server.Password;
            UseSqlAuthentication = server.UseSqlAuthentication;
            CommandTimeoutSeconds = server.CommandTimeoutSeconds;
            RDBCommandTimeoutSeconds = server.RDBCommandTimeoutSeconds;
            this.SqlCmdTimeoutWhenPopulatingLogEventsCache = server.SqlCmdTimeoutWhenPopulatingLogEventsCache;
            MasterKeyPassword = server.MasterKeyPassword;
            m_UpgradeLogEvents = server.UpgradeLogEventsTableToAllNullsForXmlGuid;
            EnterpriseDatabaseStatus = server.EnterpriseDatabaseStatus;
            MembershipDatabaseStatus = server.MembershipDatabaseStatus;
            ReportingDatabaseStatus = server.ReportingDatabaseStatus;
            CoreDatabaseVersion = server.CoreDatabaseVersion;
            ServerStatus = server.ServerStatus;
            StatusUpdateBatchSize = server.StatusUpdateBatchSize;
            StatusUpdateBatchPause = server.StatusUpdateBatchPause;
        }

        protected override string FileDescription
        {
            get
            {
                return "Database configuration including authentication information";
            }
        }

        /// <summary>
        /// IntegratedSecurity starts as the negation of useSqlAuthentication; the branch below sets
        /// it false again and adds the credentials, and with Windows authentication no user or
        /// password is written. connectTimeout is in seconds, and every caller here keeps the
        /// default of 20.
        /// </summary>
        private string CreateDBConnectionString(string dataSource, string databaseName,
                                                bool useSqlAuthentication, string userID, string password, int connectTimeout = 20)
        {
            string ConnString = string.Empty;
            
            var builder = new SqlConnectionStringBuilder();

            builder.DataSource = dataSource;
            builder.InitialCatalog = databaseName;
            builder.IntegratedSecurity = !useSqlAuthentication;
            builder.Pooling = true;
            builder.UserInstance = false;

            if (useSqlAuthentication)
            {
                builder.IntegratedSecurity = false;
                builder.UserID = userID;
                builder.Password = password;
            }
            builder.ConnectTimeout = connectTimeout;

            ConnString = builder.ToString();

            return ConnString;
        }

        #endregion
    }

    /// <summary>
    /// Limits and timings for the task processor. EnableTaskProcessing is not set by the
    /// constructor, so it starts false.
    /// </summary>
    public class TaskProcessorConfig : ServerConfigXmlBase
    {
        #region Constructors

        public TaskProcessorConfig()
        {
            // Defaults: status updates every 5 s, history kept 5 days, a non-response delay from 1
            // minute up to 6 hours, a thread timeout of 1 hour and a task active time of 1 day.
            TaskStatusUpdatePeriod = new TimeSpan(0, 0, 5);
            TaskHistoryExpiry = new TimeSpan(5, 0, 0, 0);
            MaxThreadsPerTask = 200;
            InitialNonResponseDelay = new TimeSpan(0, 1, 0);
            MaxNonResponseDelay = new TimeSpan(6, 0, 0);
            DefaultThreadTimeout = new TimeSpan(1, 0, 0);
            DefaultTaskActiveTime = new TimeSpan(1, 0, 0, 0);
            ScheduledTaskActivationWindow = ServerConstants.DefaultScheduledTaskActivationTimeWindow;
            PromptForActiveTime = true;
            MaxRetriesForAgentNotFoundError = 3;
            PersistenceInterval = new TimeSpan(0, 1, 0);
            // Both file names are appended directly to ServerConfigPath.
            ConfigActionBehaviourFile = ServerConstants.ServerConfigPath + "ActionBehaviour.bin";
            TaskDataFile = ServerConstants.ServerConfigPath + "TaskState.dat";
            WakeupActionWaitsForPing = true;
            MaxWaitTimeForWorkstationWakeupS = 300;
            MaxSimultWakeupTaskThreads = 250;
            MaxThreads = 400;
            // All three server-action flags are combined, so each of those categories is allowed
            // by default.
            AllowedServerActions = ServerActionsFlags.AllowBasicServerActions |
                                   ServerActionsFlags.AllowAdvanceServerActions |
                                   ServerActionsFlags.AllowSilentServerActions;
            UpdateWorkstationOnlineTimeout = TimeSpan.FromSeconds(10);
            TaskThreadWaitTimeout = TimeSpan.FromMinutes(10);

            EnableCpuMonitoring = false;
            MaxAllowedCpuUsagePercent = 60;
            CpuUpdateFrequency = new TimeSpan(0, 0, 5);

            EnableDatabaseTraces = false;
        }

        #endregion

        #region Public Properties

        protected override string FileDescription
        {
            get
            {
                return "Task Processor configuration";
            }
        }

        public int MaxThreads { get; set; }
        public int MaxThreadsPerTask { get; set; }

        public TimeSpan TaskStatusUpdatePeriod { get; set; }
        public TimeSpan TaskHistoryExpiry { get; set; }

        public TimeSpan InitialNonResponseDelay { get; set; }
        public TimeSpan MaxNonResponseDelay { get; set; }
        public TimeSpan DefaultThreadTimeout { get; set; }

        public TimeSpan DefaultTaskActiveTime { get; set; }
        public TimeSpan ScheduledTaskActivationWindow { get; set; }
        public bool PromptForActiveTime { get; set; }

        public int MaxRetriesForAgentNotFoundError { get; set; }
        public TimeSpan PersistenceInterval { get; set; }
        
        public string TaskDataFile { get; set; }
        public string ConfigActionBehaviourFile { get; set; }
        public bool WakeupActionWaitsForPing { get; set; }
        public int MaxWaitTimeForWorkstationWakeupS { get; set; }
        public int MaxSimultWakeupTaskThreads { get; set; }
        public ServerActionsFlags AllowedServerActions { get; set; }
        public TimeSpan UpdateWorkstationOnlineTimeout { get; set; }
        public TimeSpan TaskThreadWaitTimeout { get; set; }
        public bool EnableTaskProcessing { get; set; }
        public bool EnableCpuMonitoring { get; set; }
        public int MaxAllowedCpuUsagePercent { get; set; }
        public TimeSpan CpuUpdateFrequency { get; set; }
        public bool EnableDatabaseTraces { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called for a file element with no matching property. The two listed names are traced and
        /// skipped, so files that still carry them load; any other name goes to the base handling.
        /// </summary>
        protected override void HandleUnkownPropertyName(System.Xml.XmlReader reader)
        {
            // Note: This code is to ignore properties that are no longer valid
            if ((reader.Name == "MaxTaskThreads") || (reader.Name == "UseMaxTaskThreadsAlgorithm"))
            {
                Tracer.Trace(String.Format("ServerConfig detected {0} was removed", reader.Name));
            }
            else
            {
                base.HandleUnkownPropertyName(reader);
            }
        }    

        #endregion
    }

    /// <summary>
    /// Polling intervals and timeouts for the core actions their names list. Restart is polled
    /// every 20 s with a 15-minute timeout and wakeup every 15 s within 5 minutes; the rest come
    /// from ServerConstants.
    /// </summary>
    public class SynchronousCoreActionsConfig : ServerConfigXmlBase
    {
        #region Public Properties

        public TimeSpan RestartPolling { get; set; }
        public TimeSpan RestartTimeout { get; set; }
        public TimeSpan RestartConfirmAfterTime { get; set; }
        public TimeSpan ShutdownPolling { get; set; }
        public TimeSpan ShutdownConfirmAfterTime { get; set; }
        public TimeSpan WakeupPolling { get; set; }
        public TimeSpan WakeupTimeout { get; set; }
        public TimeSpan InstallTimeout { get; set; }
        public TimeSpan InstallPolling { get; set; }
        public TimeSpan UpgradeTimeout { get; set; }
        public TimeSpan UpgradePolling { get; set; }
        public TimeSpan UninstallTimeout { get; set; }
        public TimeSpan UninstallPolling { get; set; }
        public TimeSpan UninstallFailureTimeout { get; set; }
        public TimeSpan TakeOverTimeout { get; set; }
        public TimeSpan TakeOverPolling { get; set; }
        public TimeSpan ChangeServerTimeout { get; set; }
        public TimeSpan ChangeServerPolling { get; set; }

        public int RemoteLaunchMaxParallelThreads { get; set; }

        #endregion

        #region Constructors

        public SynchronousCoreActionsConfig()
        {
            RestartPolling = new TimeSpan(hours: 0, minutes: 0, seconds: 20);
            RestartTimeout = new TimeSpan(hours: 0, minutes: 15, seconds: 0);
            RestartConfirmAfterTime = new TimeSpan(hours: 0, minutes: 0, seconds: 10);
            ShutdownPolling = new TimeSpan(hours: 0, minutes: 0, seconds: 20);
            ShutdownConfirmAfterTime = new TimeSpan(hours: 0, minutes: 0, seconds: 30);
            WakeupPolling = new TimeSpan(hours: 0, minutes: 0, seconds: 15);
            WakeupTimeout = new TimeSpan(hours: 0, minutes: 5, seconds: 0);
            InstallTimeout = ServerConstants.DefaultInstallTimeout;
            InstallPolling = ServerConstants.DefaultInstallPolling;
            UpgradeTimeout = ServerConstants.DefaultUpgradeTimeout;
            UpgradePolling = ServerConstants.DefaultUpgradePolling;
            UninstallTimeout = ServerConstants.DefaultUninstallTimeout;
            UninstallPolling = ServerConstants.DefaultUninstallPolling;
            UninstallFailureTimeout = ServerConstants.DefaultUninstallFailureTimeout;
            TakeOverTimeout = ServerConstants.DefaultTakeOverTimeout;
            TakeOverPolling = ServerConstants.DefaultTakeOverPolling;
            ChangeServerTimeout = ServerConstants.DefaultChangeServerTimeout;
            ChangeServerPolling = ServerConstants.DefaultChangeServerPolling;
            RemoteLaunchMaxParallelThreads = ServerConstants.DefaultRemoteLaunchMaxParallelThreads;
        }

        #endregion
    }

    /// <summary>
    /// Transport settings for SOAP communication; the size limits are in bytes.
    /// </summary>
    public class SoapConfig : ServerConfigXmlBase
    {
        #region Public Properties

        public bool FileTransferEncryption { get; set; }
        public bool SoapEncryption { get; set; }
        public int WorkstationPort { get; set; }
        public int EventReceiverPort { get; set; }
        public TimeSpan SlowAgentWaitTime { get; set; }
        public int MaxBufferSize { get; set; }
        public int MaxReceivedMessageSize { get; set; }
        public TimeSpan SendTimeout { get; set; }
        public TimeSpan ReceiveTimeout { get; set; }
        public int MaxStringContentLength { get; set; }
        public bool TreatTimeoutAsEndpointNotFound { get; set; }
        public int FileChunkSize { get; set; }
        public int FileChunkCacheSize { get; set; }
        public int FileChunkCacheOverdraft { get; set; }

        public int MaxFileUploadAttempts { get; set; }
        public int DelayBetweenFileUploadAttemptsMS { get; set; }

        #endregion

        #region Constructors

        public SoapConfig()
        {
            SoapEncryption = true;
            FileTransferEncryption = false;
            // 104857600 bytes is 100 MiB (100 × 1024 × 1024), used for both the buffer and the
            // largest received message.
            MaxBufferSize = 104857600;
            MaxReceivedMessageSize = 104857600;
            SendTimeout = new TimeSpan(0, 30, 0);
            ReceiveTimeout = new TimeSpan(0, 10, 0);
            TreatTimeoutAsEndpointNotFound = true;

            WorkstationPort = 7751;
            EventReceiverPort = ServerConstants.DefaultEventReceiverSvcPort;
            SlowAgentWaitTime = TimeSpan.FromSeconds(2);
            MaxStringContentLength = 52428800; // 50MB
            // With 512 KiB chunks, the cache of 50 chunks comes to 25 MiB and the overdraft figure
            // of 60 chunks to 30 MiB.
            FileChunkSize = 524288; // 512KB
            FileChunkCacheSize = 50; // 50 FileChunks
            FileChunkCacheOverdraft = 60; //60 FileChunks
            MaxFileUploadAttempts = 40;
            DelayBetweenFileUploadAttemptsMS = 1500;
        }

        #endregion
    }

    public class AutoInstallConfig : ServerConfigXmlBase
    {
        #region Public Properties

        public string AutoInstallDirectoryPath { get; set; }
        public string AutoInstallErrorDirectoryPath { get; set; }

        protected override string FileDescription
        {
            get
            {
                return "Configures the Automatic Install feature of the Core Service";
            }
        }

        #endregion

        #region Constructors

        public AutoInstallConfig()
        {
            // ProductDataPath is joined without a separator, and the error folder lies inside the
            // install folder: with ProductDataPath X\ the paths are X\AutoInstall and
            // X\AutoInstall\AutoInstallError.
            this.AutoInstallDirectoryPath = ServerConstants.ProductDataPath + "AutoInstall";
            this.AutoInstallErrorDirectoryPath = this.AutoInstallDirectoryPath + @"\AutoInstallError";
        }

        #endregion
    }

    public class WcfServiceConfig : ServerConfigXmlBase
    {
        #region Public Properties

        public bool IncludeExceptionDetailsInFaults { get; set; }
        public int MaxConcurrentCalls { get; set; }
        public int MaxConcurrentInstances { get; set; }
        public int MaxConcurrentSessions { get; set; }
        public int MaxBufferSize { get; set; }
        public int MaxBufferPoolSize { get; set; }
        public int MaxReceivedMessageSize { get; set; }
        public TimeSpan SendTimeout { get; set; }
        public TimeSpan ReceiveTimeout { get; set; }
        public int MaxItemsInObjectGraph { get; set; }
        public XmlQuotas ReaderQuotas { get; set; }

        protected override string FileDescription
        {
            get
            {
                return "Configures the Obvilix Core WCF Service";
            }
        }

        #endregion

        #region Constructors

        public WcfServiceConfig()
        {
            IncludeExceptionDetailsInFaults = false;
            // Defaults: 16 concurrent calls, 50 sessions and, with int.MaxValue, no practical
            // limit on instances. Buffers and messages are 50 MiB (52428800 bytes), and the
            // object-graph limit is 65536 × 10 = 655360 items.
            MaxConcurrentCalls = 16;
            MaxConcurrentInstances = int.MaxValue;
            MaxConcurrentSessions = 50;
            MaxBufferSize = 50 * 1024 * 1024;
            MaxBufferPoolSize = 50 * 1024 * 1024;
            MaxReceivedMessageSize = 50 * 1024 * 1024;
            SendTimeout = new TimeSpan(0, 1, 0);
            ReceiveTimeout = new TimeSpan(0, 10, 0);
            MaxItemsInObjectGraph = 65536 * 10;
            ReaderQuotas = new XmlQuotas();
        }
        #endregion
    }

    public class GroupsManagerConfig : ServerConfigXmlBase
    {
        #region Public Properties

        protected override string FileDescription
        {
            get 
            {
                return "Settings for the Obvilix Core Groups Manager";
            }
        }

        public TimeSpan LockKeepAlivePeriod { get; set; }
        public TimeSpan PersistenceInterval { get; set; }
        public TimeSpan DefaultGroupChangeNotificationPeriod { get; set; }

        #endregion

        #region Constructors

        public GroupsManagerConfig()
        {
            // Defaults: lock keep-alive every 2 minutes, persistence every minute, group change
            // notifications every 5 seconds.
            LockKeepAlivePeriod = new TimeSpan(0, 2, 0);
            PersistenceInterval = new TimeSpan(0, 1, 0);
            DefaultGroupChangeNotificationPeriod = new TimeSpan(0, 0, 5);
        }

        #endregion
    }

    public class DiscoveryGroupsConfig : ServerConfigXmlBase
    {
        #region Public Properties

        public bool UseNetExeAsBackupToWNetOpenEnum { get; set; }
        public string NeighbourhoodGroupsFile { get; set; }
        public string LDAPGroupsFile { get; set; }
        public TimeSpan PersistenceFrequency { get; set; }

        #endregion

        #region Constructors

        public DiscoveryGroupsConfig()
        {
            UseNetExeAsBackupToWNetOpenEnum = false;
            // Both data files sit in ServerConfigPath, with the name appended directly.
            NeighbourhoodGroupsFile = ServerConstants.ServerConfigPath + @"NeighbourhoodGroups.bin";
            LDAPGroupsFile = ServerConstants.ServerConfigPath + @"ldap.xml";
            PersistenceFrequency = TimeSpan.FromMinutes(1);
        }

        #endregion
    }

    public class WorkstationNotificationsConfig : ServerConfigXmlBase
    {
        #region Public Properties

        public bool SaveCustomMessage { get; set; }
        public string CustomMessage { get; set; }
        
        #endregion
    
         #region Constructors

        public WorkstationNotificationsConfig()
        {
            // CustomMessage starts as an empty string rather than null, so it is written to the
            // file as an empty element.
            CustomMessage = string.Empty;
            SaveCustomMessage = true;
        }

        #endregion
    }

    public class UpdateWindowsConfig : ServerConfigXmlBase
    {
        #region Public Properties

        public bool PreRebootRequired { get; set; }
        public bool PostRebootRequired { get; set; }
        public bool UseWsusServer { get; set; }
        public string WsusServerAddress { get; set; }
        public string WsusTargetGroup { get; set; }
        public int MinParallelThreads { get; set; }
        public int MaxParallelThreads { get; set; }
        public TimeSpan TaskTimeOut { get; set; }

        #endregion

        #region Constructors

        public UpdateWindowsConfig()
        {
            // By default reboots are required before and after, WSUS is off, and the parallel
            // thread count ranges from 150 to 500.
            PreRebootRequired = true;
            PostRebootRequired = true;
            UseWsusServer = false;
            WsusServerAddress = string.Empty;
            WsusTargetGroup = string.Empty;
            MinParallelThreads = 150;
            MaxParallelThreads = 500;
            TaskTimeOut = new TimeSpan(3, 0, 0); //3 hours
        }

        #endregion
    }

    /// <summary>
    /// Groups the IIS, wakeup API and web WOL console settings. SiteName and URL read through to
    /// WebWolConsole, and as get-only properties they are neither saved nor touched by CopyFrom.
    /// </summary>
    public class WebConsoleConfig : ServerConfigXmlBase
    {
        #region Public Properties

        public IISConfig IIS { get; set; }
        public WakeupAPIConfig WakeupAPI { get; set; }
        public WebWolConsoleConfig WebWolConsole { get; set; }
        public string SiteName { get { return this.WebWolConsole.SiteName; } }
        public string URL { get { return this.WebWolConsole.URL; } }
        /// <summary>
        /// Built from this machine's HostName via ServerConfig.Instance and
        /// WebWolConsole.PortNumber, so the wakeup API shares the web console's port, followed by
        /// the fixed service path.
        /// </summary>
        public string WakeupApiURL { get { return "http://" + ServerConfig.Instance.HostName + ":" + this.WebWolConsole.PortNumber + @"/WakeupApi/WakeupApiService.svc"; } }
        #endregion

        #region Constructors

        public WebConsoleConfig()
        {
            // All three children exist from construction, so the pass-through properties have an
            // object to read before any file is loaded.
            this.IIS = new IISConfig();
            this.WakeupAPI = new WakeupAPIConfig();
            this.WebWolConsole = new WebWolConsoleConfig();
        }
        #endregion
    }

    public class WebWolConsoleConfig : ServerConfigXmlBase
    {
        #region Public Properties

		public int PageSize { get; set; }

        public bool Enabled { get; set; }

        public bool Mapped { get; set; }

        [XmlIgnore]
        public bool Created { get; set; }

        public int PortNumber { get; set; }

        public bool MustLogin { get; set; }

        public bool IncludeWorkstationsInURL { get; set; }

        public bool ShowAllManagedWorkstations { get; set; }

        /// <summary>
        /// Fixed and never saved, because XmlSerializer ignores get-only properties.
        /// </summary>
        public string SiteName { get { return "ObvilixWebSiteV30"; } }

        public string URL
        {
            get
            {
                // The backslashes become URL slashes, giving /ObvilixCoreWebConsole/Wol; the URL
                // then joins host, port (81 by default), that path and default.aspx.
                var sitePath = @"\ObvilixCoreWebConsole\Wol".Replace('\\', '/');
                return "http://" + ServerConfig.Instance.HostName + ":" + this.PortNumber + sitePath + "/default.aspx";
            }
        }
        #endregion

        #region Constructors

        public WebWolConsoleConfig()
		{
			this.PageSize = 15;
            this.Enabled = false;
            this.PortNumber = 81;
            this.MustLogin = false;
            this.IncludeWorkstationsInURL = false;
            this.ShowAllManagedWorkstations = false;
            this.Created = false;
            this.Mapped = false;
        }
        #endregion
    }

    public class CertificateConfig : ServerConfigXmlBase
    {
        #region Public Methods
        public string CertificateName { get; set; }
        public string CertificateThumbprint { get; set; }

        /// <summary>
        /// Needs both name and thumbprint; the constructor's empty strings leave a new config
        /// unconfigured, which also keeps ServerConfig.Configured false.
        /// </summary>
        public bool Configured { get { return !string.IsNullOrEmpty(CertificateName) && !string.IsNullOrEmpty(CertificateThumbprint); } }

        #endregion

        #region Constructors

        public CertificateConfig()
        {
            this.CertificateName = string.Empty;
            this.CertificateThumbprint = string.Empty;
        }
        #endregion
    }

    public class IISConfig : ServerConfigXmlBase
    {
        #region Constructors

        public IISConfig()
        {
            this.AspNetEnabled = false;
        }

        public bool AspNetEnabled { get; set; }
        #endregion
    }

    public class WakeupAPIConfig : ServerConfigXmlBase
    {
        #region Constructors

        public WakeupAPIConfig()
        {
            this.Enabled = false;
            this.Mapped = false;
        }

        public bool Enabled { get; set; }

        public bool Mapped { get; set; }
        #endregion
    }



    public class SmtpServerConfig : ServerConfigXmlBase
    {
        #region Public Methods

        [XmlElement(ElementName = "SmtpPassword")]
        [NoEvaluate]
        public byte[] EncryptedSmtpPassword { get; set; } // Encrypted Smtp Password

        public string SmtpServerName { get; set; }
        public int SmtpPort { get; set; }
        public bool UseSSL { get; set; }
        public string SmtpUser { get; set; }

        /// <summary>
        /// Same cached decryption as SqlConfig.Password, but through the inherited Decrypt, since
        /// SqlConfig's override with the braced-key retry does not apply to this class.
        /// </summary>
        private string m_DecryptedSmtpPassword = string.Empty;
        [XmlIgnore]
        public string SmtpPassword
        {
            get
            {
                if (string.IsNullOrEmpty(m_DecryptedSmtpPassword))
                {
                    if (EncryptedSmtpPassword != null)
                    {
                        m_DecryptedSmtpPassword = Decrypt(EncryptedSmtpPassword);
                    }
                }
                return m_DecryptedSmtpPassword;
            }
            set
            {
                if (!m_DecryptedSmtpPassword.Equals(value))
                {
                    EncryptedSmtpPassword = Encrypt(value);
                    m_DecryptedSmtpPassword = Decrypt(EncryptedSmtpPassword);
                }
            }
        }

        #endregion

        #region Constructors

        public SmtpServerConfig()
        {
            SmtpServerName = string.Empty;
            SmtpPort = 25;
            UseSSL = false;
            SmtpUser = string.Empty;
            // Setting "" matches the empty cache and does nothing, so EncryptedSmtpPassword stays
            // null until a non-empty password is set.
            SmtpPassword = string.Empty;
        }
        #endregion
    }

    public class AlertsConfig : ServerConfigXmlBase
    {
        #region Public Methods

        public int AlertsRDBExpiryDays { get; set; }
        public bool AlertsEnabled { get; set; }
        public int AlertsODBExpiryDays { get; set; }

        [Obsolete(@"This property is obsolete, and should not be used.  It will not be saved in the config file, and the value will always default to ""true"".")]
        [XmlIgnore]
        public bool EnableAlertsUserInterface { get; set; }

        public bool EnableAlertsEmailNotification { get; set; }
        public TimeSpan AlertsEmailThrottleMS { get; set; }

        protected override string FileDescription
        {
            get
            {
                return "Configures the Alerts feature of the Core Service";
            }
        }

        #endregion

        #region Constructors

        public AlertsConfig()
        {
            // AlertsRDBExpiryDays defaults to 90 and AlertsODBExpiryDays to 7;
            // EnableAlertsUserInterface, an XmlIgnore auto-property, is carried across reloads by
            // CopyFrom.
            AlertsRDBExpiryDays = 90;
            AlertsEnabled = true;
            AlertsODBExpiryDays = 7;
            EnableAlertsUserInterface = true;
            EnableAlertsEmailNotification = false;
            AlertsEmailThrottleMS = ServerConstants.DefaultAlertsEmailThrottleMS;
        }
        #endregion
    }

    public class CoreEtlConfig : ServerConfigXmlBase
    {
        #region Public Methods

        public int WorkstationEtlMinimumFrequencyMs { get; set; }
        public int MaxChunkSizeForBulkETL { get; set; }

        protected override string FileDescription
        {
            get
            {
                return "Configures the Obvilix Core's Extract, Transform, and Load operations";
            }
        }

        #endregion

        #region Constructors

        public CoreEtlConfig()
        {
            // 60000 ms is one minute.
            WorkstationEtlMinimumFrequencyMs = 60000;
            MaxChunkSizeForBulkETL = 250;
        }
        #endregion
    }

    /// <summary>
    /// The server's settings, kept in ServerConfig.xml in ServerConstants.ServerConfigPath. Instance
    /// loads the file on first use; where it is missing, the copy shipped beside the programs is
    /// put there first (or, without one, the defaults are written). The file is watched: after a
    /// Save or an outside edit the settings are read again into Instance, OnReload is raised, and
    /// each subscriber whose watched settings (EWatchableServerProperties) differ from the last
    /// read of the file is called with the first setting found changed.
    /// </summary>
    public class ServerConfig : ServerConfigXmlBase
    {
        #region Static Members

        /// <summary>
        /// Hides the base Tracer so this class's static code traces under its own category.
        /// </summary>
        public static new Tracing Tracer = new Tracing("CoreServer", "ServerConfig");

        /// <summary>
        /// Guards m_Instance, m_LastRead, m_LastReadText and m_Subscribers; the Instance getter,
        /// Save, Subscribe, Unsubscribe and Reload all take it.
        /// </summary>
        private static readonly object m_Sync = new object();
        private static ServerConfig m_Instance;
        // What the file held at the last read; reloads are compared with it, not with Instance,
        // so changes made in memory and then saved still reach the subscribers.
        private static ServerConfig m_LastRead;
        // The text of that read: the watcher's reload after a Save finds it unchanged and stops.
        private static string m_LastReadText;
        private static FileSystemWatcher m_Watcher;
        /// <summary>
        /// Debounce timer for the watcher's events: created stopped, then re-armed for a single
        /// shot by each event.
        /// </summary>
        private static Timer m_ReloadTimer;
        /// <summary>
        /// One combined delegate per watched setting; a key stays only while at least one handler
        /// is left.
        /// </summary>
        private static readonly Dictionary<EWatchableServerProperties, PropertyValueChangedHandler> m_Subscribers =
            new Dictionary<EWatchableServerProperties, PropertyValueChangedHandler>();
        /// <summary>
        /// Static, so every ServerConfig object, including the copies ReadFile makes, returns the
        /// same list.
        /// </summary>
        private static List<string> m_ConnectedUsers = new List<string>();

        public static event ServerConfigReloadHanlder OnReload;

        public static string ConfigFilePath
        {
            get { return ServerConstants.ServerConfigPath + ServerConstants.ServerConfigFilename; }
        }

        public static ServerConfig Instance
        {
            get
            {
                lock (m_Sync)
                {
                    // The first access builds and loads the config while holding m_Sync, so
                    // concurrent first callers wait and all get the same object. If construction
                    // or loading throws, the instance is cleared and the exception passes on, so
                    // the next access starts again from scratch.
                    if (m_Instance == null)
                    {
                        try
                        {
                            // The constructor makes itself the instance before it builds the data
                            // store settings, which encrypt with Instance.MachineId.
                            new ServerConfig();
                            LoadInstance();
                        }
                        catch
                        {
                            m_Instance = null;
                            throw;
                        }
                    }
                    return m_Instance;
                }
            }
        }

        /// <summary>
        /// Writes Instance to the config file and reads it back, so subscribers hear of what
        /// changed.
        /// </summary>
        public static void Save()
        {
            // Instance re-enters m_Sync on this thread. Reload runs after the lock is released
            // because it takes the lock itself and calls handlers outside it. If the written text
            // equals the last read, no one is notified, and the watcher's reload that follows
            // finds the same text and stops as well.
            lock (m_Sync)
            {
                WriteFile(Instance, ConfigFilePath);
            }
            Reload();
        }

        public static void Subscribe(EWatchableServerProperties property, PropertyValueChangedHandler handler)
        {
            lock (m_Sync)
            {
                // TryGetValue leaves handlers null for a new key, and null + handler is just
                // handler; subscribing the same handler twice makes it run twice per change.
                PropertyValueChangedHandler handlers;
                m_Subscribers.TryGetValue(property, out handlers);
                m_Subscribers[property] = handlers + handler;
            }
        }

        public static void Unsubscribe(EWatchableServerProperties property, PropertyValueChangedHandler handler)
        {
            lock (m_Sync)
            {
                PropertyValueChangedHandler handlers;
                if (m_Subscribers.TryGetValue(property, out handlers))
                {
                    // Delegate removal takes off the last matching occurrence and leaves the chain
                    // as it is when the handler is absent; an emptied chain becomes null and its
                    // key is removed.
                    handlers -= handler;
                    if (handlers == null)
                        m_Subscribers.Remove(property);
                    else
                        m_Subscribers[property] = handlers;
                }
            }
        }

        /// <summary>
        /// Makes sure the folders the web WOL site's virtual directories point at exist.
        /// </summary>
        public static void EnsureWebWolFilesExists()
        {
            // CreateDirectory also makes missing parents and does nothing for folders that already
            // exist, so these calls can be repeated.
            Directory.CreateDirectory(ServerConstants.WebSitePhysicalPath);
            Directory.CreateDirectory(ServerConstants.FarWebConsoleDirectoryPhysicalPath);
            Directory.CreateDirectory(ServerConstants.WolDirectoryPhysicalPath);
        }

        /// <summary>
        /// Makes sure the folder the wakeup API service's virtual directory points at exists.
        /// </summary>
        public static void EnsureWakeupServiceFilesExists()
        {
            Directory.CreateDirectory(ServerConstants.WebSitePhysicalPath);
            Directory.CreateDirectory(ServerConstants.FarWebWOLServiceDirectoryPhysicalPath);
        }

        private static void LoadInstance()
        {
            // Runs inside the Instance lock, after the constructor has made m_Instance the default
            // config.
            string path = ConfigFilePath;
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(ServerConstants.ServerConfigPath);
                string shipped = ServerConstants.GetExecutionDir() + ServerConstants.ServerConfigFilename;
                if (File.Exists(shipped))
                {
                    Tracer.Trace("ServerConfig: no config file, copying " + shipped + " to " + path);
                    File.Copy(shipped, path);
                }
                else
                {
                    Tracer.Trace("ServerConfig: no config file, writing the defaults to " + path);
                    // With neither a config file nor a shipped copy, the fresh defaults are
                    // written, so the read below always finds a file.
                    WriteFile(m_Instance, path);
                }
            }

            // The read gives a separate ServerConfig; its values are copied into m_Instance, and
            // the object itself is kept as m_LastRead, the base for later comparisons.
            ServerConfig read = ReadFile(path, out m_LastReadText);
            m_Instance.DeepCopyFrom(read);
            m_LastRead = read;

            // Upgrades newer than the file's version are applied once and saved.
            bool upgraded = false;
            // Upgrades are taken in list order and each raises ConfigVersion, so the list must run
            // from low to high. Example: a file at version 2 with upgrades 1, 2, 3, 4 gets 3 then
            // 4 and ends at 4; if 4 came before 3, 3 would be skipped.
            foreach (ServerConfigUpgrades.Upgrade upgrade in ServerConfigUpgrades.Upgrades)
            {
                if (upgrade.Version > m_Instance.ConfigVersion)
                {
                    upgrade.Apply(m_Instance);
                    m_Instance.ConfigVersion = upgrade.Version;
                    upgraded = true;
                }
            }
            if (upgraded)
            {
                // The upgraded config is written and read back so that m_LastRead and
                // m_LastReadText match the file; otherwise a later reload would compare against
                // the pre-upgrade values and report the upgrade as changes.
                WriteFile(m_Instance, path);
                m_LastRead = ReadFile(path, out m_LastReadText);
            }

            // Started only after the file is settled, so the writes above raise no reload.
            StartWatching();
        }

        private static ServerConfig ReadFile(string path, out string text)
        {
            var serializer = new XmlSerializer(typeof(ServerConfig));
            // FileShare.ReadWrite lets the file be read while a writer still has it open; the raw
            // text is returned so Reload can tell an unchanged file from a changed one.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
                return (ServerConfig)serializer.Deserialize(new StringReader(text));
            }
        }

        private static void WriteFile(ServerConfig config, string path)
        {
            var serializer = new XmlSerializer(typeof(ServerConfig));
            // FileMode.Create truncates an existing file. A reload that reads it before the write
            // is done fails to parse, so Reload keeps the current settings, and the write's later
            // events re-arm the timer.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                serializer.Serialize(stream, config);
            }
        }

        private static void StartWatching()
        {
            if (m_Watcher != null)
                return;
            try
            {
                // Infinite due time and period: the timer fires only when Change arms it. Its
                // callback runs on a thread-pool thread, which is why Reload takes the lock.
                m_ReloadTimer = new Timer(state => Reload(), null, Timeout.Infinite, Timeout.Infinite);
                // The watcher is given the folder with this system's separators: it does not go
                // through the path mapping that lets the other file calls take backslashes.
                string folder = ServerConstants.ServerConfigPath.Replace('\\', Path.DirectorySeparatorChar);
                m_Watcher = new FileSystemWatcher(folder, ServerConstants.ServerConfigFilename);
                m_Watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName;
                // A save raises several events; the reload waits until they have stopped.
                FileSystemEventHandler changed = (sender, args) => m_ReloadTimer.Change(500, Timeout.Infinite);
                m_Watcher.Changed += changed;
                m_Watcher.Created += changed;
                // Renames get the same debounce, so a rename involving this file name also leads
                // to a reload.
                m_Watcher.Renamed += (sender, args) => m_ReloadTimer.Change(500, Timeout.Infinite);
                m_Watcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                // Without a watcher the loaded settings stay in force, and only Save reloads them.
                Tracer.Error("ServerConfig: cannot watch " + ConfigFilePath + " for changes", e);
            }
        }

        /// <summary>
        /// Reads the file again into Instance, then raises OnReload and notifies the subscribers of
        /// the watched settings that differ from the previous read. A file that cannot be read, or
        /// that holds what was read last, leaves the settings as they are. A handler that throws is
        /// traced and the others still run.
        /// </summary>
        private static void Reload()
        {
            var notifications = new List<KeyValuePair<PropertyValueChangedHandler, PropertyChangedEventArgs>>();
            ServerConfigReloadHanlder reloadHandlers;
            ServerConfig instance;
            lock (m_Sync)
            {
                // Before the first load there is nothing to refresh.
                if (m_Instance == null)
                    return;
                ServerConfig read;
                string text;
                try
                {
                    read = ReadFile(ConfigFilePath, out text);
                }
                catch (Exception e)
                {
                    Tracer.Error("ServerConfig: cannot read " + ConfigFilePath, e);
                    return;
                }
                // Any textual difference, even whitespace, gets past this check; FindChange then
                // decides which subscribers hear of it.
                if (text == m_LastReadText)
                    return;

                // Changes are measured from m_LastRead to the new read and all collected before
                // m_Instance is overwritten, while the lock is still held.
                foreach (KeyValuePair<EWatchableServerProperties, PropertyValueChangedHandler> subscription in m_Subscribers)
                {
                    PropertyChangedEventArgs change = FindChange(subscription.Key, m_LastRead, read);
                    if (change != null)
                        notifications.Add(new KeyValuePair<PropertyValueChangedHandler, PropertyChangedEventArgs>(subscription.Value, change));
                }

                m_Instance.DeepCopyFrom(read);
                m_LastRead = read;
                m_LastReadText = text;
                // The OnReload delegate and the instance are captured under the lock so the calls
                // below run without it: handlers may use Instance or Subscribe, and a slow handler
                // does not hold up other threads.
                reloadHandlers = OnReload;
                instance = m_Instance;
            }

            if (reloadHandlers != null)
            {
                // OnReload handlers run first, each in its own try so one failure does not stop
                // the rest; the per-setting handlers follow.
                foreach (ServerConfigReloadHanlder handler in reloadHandlers.GetInvocationList())
                {
                    try
                    {
                        handler();
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("ServerConfig: a reload handler failed", e);
                    }
                }
            }
            foreach (KeyValuePair<PropertyValueChangedHandler, PropertyChangedEventArgs> notification in notifications)
            {
                // The chains were captured under the lock, so a handler unsubscribed in the
                // meantime is still called for this reload; each gets the live Instance and the
                // change FindChange found.
                foreach (PropertyValueChangedHandler handler in notification.Key.GetInvocationList())
                {
                    try
                    {
                        handler(instance, notification.Value);
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("ServerConfig: a handler of " + notification.Value.PropertyName + " failed", e);
                    }
                }
            }
        }

        /// <summary>
        /// The first of the settings named by the property's Watchable attribute that differs
        /// between the two configs, or null.
        /// </summary>
        private static PropertyChangedEventArgs FindChange(EWatchableServerProperties property, ServerConfig before, ServerConfig after)
        {
            // An enum's members are its public static fields, so this finds the field whose value
            // equals property and reads the Watchable attributes placed on it.
            foreach (FieldInfo field in typeof(EWatchableServerProperties).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!property.Equals(field.GetValue(null)))
                    continue;
                foreach (WatchableAttribute watchable in field.GetCustomAttributes(typeof(WatchableAttribute), false))
                {
                    // Names are checked in order and the first difference wins: a subscription
                    // watching ServicePortNumber then AddressMode, with both changed, is told only
                    // of ServicePortNumber.
                    foreach (string name in watchable.Names)
                    {
                        // Each name must be a public property of ServerConfig itself, since
                        // GetProperty returns null for any other; only top-level settings can be
                        // named, so a change inside DataStore shows only through DataStore's own
                        // equality.
                        PropertyInfo setting = typeof(ServerConfig).GetProperty(name);
                        object oldValue = setting.GetValue(before, null);
                        object newValue = setting.GetValue(after, null);
                        // Nested settings compare by their values (XmlSerializerBase.Equals).
                        if (!Object.Equals(oldValue, newValue))
                            return new PropertyChangedEventArgs(name, oldValue, newValue);
                    }
                }
            }
            return null;
        }

        #endregion

        #region Public Properties

        protected override string FileDescription
        {
            get
            {
                return "Obvilix Core Server configuration";
            }
        }

        /// <summary>
        /// The server's id; the default all-zero id is replaced by a generated one on first start.
        /// </summary>
        public string MachineId { get; set; }

        /// <summary>
        /// The last of ServerConfigUpgrades applied to the file.
        /// </summary>
        public int ConfigVersion { get; set; }

        public int ServicePortNumber { get; set; }
        public bool EnabledNamedPipeConnections { get; set; }
        public bool EnableCoreStatusService { get; set; }
        public bool EnableCoreStatusWebPage { get; set; }
        public string CoreStatusWebPageURL { get; set; }
        public EAddressMode AddressMode { get; set; }
        public TimeSpan LogEventsExpiry { get; set; }

        public SqlConfig DataStore { get; set; }
        public WcfServiceConfig ServiceConfig { get; set; }
        public TaskProcessorConfig TaskProcessor { get; set; }
        public SoapConfig SoapComm { get; set; }
        public CertificateConfig DefaultCertificate { get; set; }
        public WebConsoleConfig WebConsole { get; set; }
        public AlertsConfig Alerts { get; set; }
        public CoreAlertsConfig CoreAlerts { get; set; }
        public CoreEtlConfig CoreEtl { get; set; }
        public SmtpServerConfig SmtpServer { get; set; }
        public AutoInstallConfig AutoInstall { get; set; }
        public SynchronousCoreActionsConfig CoreActions { get; set; }
        public GroupsManagerConfig GroupsManager { get; set; }
        public DiscoveryGroupsConfig DiscoveryGroupsConfig { get; set; }
        public WorkstationNotificationsConfig WorkstationNotifications { get; set; }
        public UpdateWindowsConfig UpdateWindows { get; set; }
        public WorkstationCommunication WorkstationCommunication { get; set; }
        public CoreStatusColumnConfiguration WorkstationOnlineStatusConfig { get; set; }

        /// <summary>
        /// Users logged on to this server now; kept in memory only, the same list for every
        /// reload.
        /// </summary>
        [XmlIgnore]
        public List<string> ConnectedUsers
        {
            get { return m_ConnectedUsers; }
            // Assigning null stores a new empty list, so the getter never returns null.
            set { m_ConnectedUsers = value ?? new List<string>(); }
        }

        [XmlIgnore]
        public ServerId ServerId
        {
            // A new ServerId is built from MachineId on each read.
            get { return new ServerId(MachineId); }
        }

        /// <summary>
        /// This machine's name, with its domain where it has one.
        /// </summary>
        [XmlIgnore]
        public string HostName
        {
            get
            {
                // Example: host srv in domain dom gives srv.dom. An empty domain, the value
                // (none), or a host name already ending in .dom (any case) leaves the name as it
                // is.
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                string hostName = properties.HostName;
                if (!string.IsNullOrEmpty(properties.DomainName) && properties.DomainName != "(none)"
                    && !hostName.EndsWith("." + properties.DomainName, StringComparison.OrdinalIgnoreCase))
                {
                    hostName += "." + properties.DomainName;
                }
                return hostName;
            }
        }

        /// <summary>
        /// Both the data store and the certificate that secures the service are set.
        /// </summary>
        [XmlIgnore]
        public bool Configured
        {
            get { return DataStore.Configured && DefaultCertificate.Configured; }
        }

        [XmlIgnore]
        public string Version
        {
            get { return ServerConstants.AssemblyVersion; }
        }

        [XmlIgnore]
        public string ProductName
        {
            get { return ServerConstants.AssemblyProduct; }
        }

        #endregion

        #region Constructors

        public ServerConfig()
        {
            // ConfigVersion 0 means every upgrade with a version above 0 is newer than a fresh
            // config; log events expire after 30 days by default.
            MachineId = ServerConstants.DefaultServerGuid;
            ConfigVersion = 0;
            ServicePortNumber = ServerConstants.DefaultServicePortNumber;
            EnabledNamedPipeConnections = false;
            EnableCoreStatusService = true;
            EnableCoreStatusWebPage = false;
            CoreStatusWebPageURL = string.Empty;
            AddressMode = EAddressMode.ConnectByIp;
            LogEventsExpiry = new TimeSpan(30, 0, 0, 0);

            // SqlConfig encrypts its master key password with Instance.MachineId, so the first
            // config built becomes the instance before its data store settings are made.
            if (m_Instance == null)
            {
                // Configs built later, such as the ones ReadFile deserializes, find m_Instance
                // already set and do not replace it.
                m_Instance = this;
            }
            // The internal constructor is needed here because the parameterless one reads
            // Instance.DataStore, which for the first config is still null at this point.
            DataStore = new SqlConfig(ServerConstants.DefaultDataStoreSqlServerMasterKeyPw, ServerConstants.DefaultSqlCommandTimeoutSeconds);
            // Each nested settings object starts with its defaults, so an element missing from the
            // file keeps that default after XmlSerializer fills in the rest.
            ServiceConfig = new WcfServiceConfig();
            TaskProcessor = new TaskProcessorConfig();
            SoapComm = new SoapConfig();
            DefaultCertificate = new CertificateConfig();
            WebConsole = new WebConsoleConfig();
            Alerts = new AlertsConfig();
            CoreAlerts = new CoreAlertsConfig();
            CoreEtl = new CoreEtlConfig();
            SmtpServer = new SmtpServerConfig();
            AutoInstall = new AutoInstallConfig();
            CoreActions = new SynchronousCoreActionsConfig();
            GroupsManager = new GroupsManagerConfig();
            DiscoveryGroupsConfig = new DiscoveryGroupsConfig();
            WorkstationNotifications = new WorkstationNotificationsConfig();
            UpdateWindows = new UpdateWindowsConfig();
            WorkstationCommunication = new WorkstationCommunication();
            WorkstationOnlineStatusConfig = new CoreStatusColumnConfiguration();
        }

        #endregion
    }
}
