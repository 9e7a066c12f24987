/*
 * Collects the console's shared settings in one static class. It holds version values read from
 * this assembly, and install and data paths built by joining strings. It also holds file names,
 * product identifiers, limits for task, history, report and heartbeat settings, status item and
 * table names, privilege names, validation patterns and WMI namespaces. The path members are
 * worked out again on every read, so they follow the assembly's current location and
 * ConsoleConfig's data directory. The type initializer assigns the static fields on first use;
 * ActionBehaviour_MinMinutes copies its value from ObvilixCoreConstants at that moment.
 */
using Obvilix.Console.SDK;
using Obvilix.Core;
using System;
using Obvilix.Console.Common;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Mixes const members with public static fields. The compiler copies a const into every
    /// assembly that references it, so changing one needs those assemblies rebuilt. A static field
    /// is read at run time, and any code in the process can reassign it.
    /// </summary>
    public static class ConsoleConstants
    {
        #region Version
        /// <summary>
        /// Minimum server version required by this Console build, 
        /// taken from the version of this assembly.
        /// </summary>
        public static VersionNumber MinimumServerVersion
        {
            get
            {
                // Rebuilt from the assembly version on every access, so raising this assembly's
                // version also raises the server version it asks for.
                return new VersionNumber(Assembly.GetExecutingAssembly().GetName().Version);
            }
        }

        public static string AssemblyVersion
        {
            get
            {
                // The same assembly version as MinimumServerVersion, as text in the dotted form
                // that Version.ToString() produces.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        #endregion

        #region Paths

        /// <summary>
        /// Returns the folder of the loaded assembly, and the result always ends in a separator.
        /// Callers can therefore append a file or folder name directly, as LoadinXmlDir does.
        /// </summary>
        public static string SnapinDllExecutionDir()
        {
            // Execution dir of where the Snapin is, i.e. where the ConsoleCommon.dll is

            string ret = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Path.GetDirectoryName usually drops the trailing separator, but a drive root keeps
            // it. Checking the last character stops a second separator being added:
            // C:\Tools\Console becomes C:\Tools\Console\, while C:\ stays C:\.
            char lastChar = ret[ret.Length - 1];
            // Appends a backslash, not Path.DirectorySeparatorChar as LoadinCacheDirectory does,
            // so this result always uses the Windows separator.
            if (lastChar == '\\' || lastChar == '/')
                return ret;
            else
                return ret + "\\";
        }

        /// <summary>
        /// A second name for the same folder; both return the same string, trailing separator
        /// included.
        /// </summary>
        public static string CurrentExecutionDir()
        {
            // Alias for the Snapin DLL execution path
            return SnapinDllExecutionDir();
        }

        #endregion

        /// <summary>
        /// Declared readonly, unlike most TimeSpan fields here, so this one minute value can't be
        /// reassigned after the type initializer runs.
        /// </summary>
        public readonly static TimeSpan MaxLoadinShutdownDelay = new TimeSpan(0, 1, 0); // 1 minutes
        /// <summary>
        /// Kept in braced form. ConsoleResourceMgr passes it to the resource manager when preparing
        /// language files and when deleting MUI cache entries.
        /// </summary>
        public const string mmcSnapinGuidForConsole = "{9293BB98-19AE-4f5a-81CE-80D3D000B20D}";

        /// <summary>
        /// A relative registry path with no hive; the code that opens it chooses the hive.
        /// consoleConfigRegKeyName is the value name under this key.
        /// </summary>
        public const string consoleConfigRegKeyPath = @"Software\Obvilix\Obvilix Core 3 Console";
        public const string consoleConfigRegKeyName = "ConsoleConfig";
        /// <summary>
        /// Both directory fragments start and end with a backslash. Appended to a base folder that
        /// has no trailing separator, and then followed by a file name, each gives a well-formed
        /// path.
        /// </summary>
        public const string applicationDataDir = @"\Obvilix\Obvilix Core 3\Console\";
        public const string applicationServerDir = @"\Obvilix\Obvilix Core 3\Server\";
        public static string LoadinCacheFile
        {
            get
            {
                // LoadinCacheDirectory already ends in a separator, so none is added before
                // cache.xml.
                return LoadinCacheDirectory + "cache.xml";
            }
        }
        public static string LoadinCacheDirectory
        {
            get
            {
                // Joins ConsoleConfig.ConsoleDataDir straight to "loadins" with nothing between
                // them. The result is only well-formed when that directory already ends in a
                // separator; for example, D:\Data\ gives D:\Data\loadins\. The separator at the
                // end lets callers append file names.
                return ConsoleConfig.ConsoleDataDir + "loadins" + Path.DirectorySeparatorChar;
            }
        }
        public static string LoadinConfigurationDirectory
        {
            get
            {
                // Loadin configuration and the loadin cache share one folder, so files saved under
                // either name end up side by side.
                return LoadinCacheDirectory;
            }
        }
        public static string LoadinXmlDir
        {
            get
            {
                // Unlike LoadinCacheDirectory, this path has no trailing separator, so callers
                // must add one before a file name. With the assembly in C:\Tools\Console\ it gives
                // C:\Tools\Console\LoadinXml.
                return SnapinDllExecutionDir() + "LoadinXml";
            }
        }
        public const string consoleConfigFilename = "ConsoleConfig.xml";
        public const string wolReminderFileName = "WOLReminder.txt";
        public const string CoreServerConnectionsFileName = "CoreServers.bin";
        public const int userGroupMaxNameLength = 255;
        public const string scheduleTasksIdsFilename = "ScheduleTaskIds.txt";
        public static string defaultPowerSettingsFilename = "DefaultPowerSettings.xml";

        /// <summary>
        /// Name roots are kept apart from their extensions. EwiInstallerFilenameRoot plus
        /// MsiInstallerExt gives "Obvilix Core Agent.msi", and ExportCertificateFileName plus
        /// ExportCertificateExt gives "ObvilixCore.pfx".
        /// </summary>
        public const string EwiInstallerFilenameRoot = "Obvilix Core Agent";
        public const string MsiInstallerExt = ".msi";
        public const string ExportCertificateFileName = "ObvilixCore";
        public const string ExportCertificateExt = ".pfx";
        public const string HoldfileExt = ".hold";
        public const string MsiTransformExt = ".mst";

        public const string LoadinConfigBackupFilePrefix = "LK";

        public const string userGroups24Filename = "UserDefinedGroups.bin2";

        /// <summary>
        /// The Guid constructor accepts text with or without braces and in either letter case, so
        /// the mixed spellings below parse the same way. These fields are not readonly, so any of
        /// them can be replaced at run time.
        /// </summary>
        public static ProductId ConsoleProductId = new ProductId(new Guid("{E668E1C3-6FE6-4af0-BF53-FCB114D57734}"));
        public static ProductId DFE_ProductId = new ProductId(new Guid("24638AAE-78E1-4E8F-97A2-E3D81A8768AA"));
        public static ProductId AEE_ProductId = new ProductId(new Guid("064abc97-e328-46c6-aae1-55cd191408b0"));
        public static ProductId WSE_ProductId = new ProductId(new Guid("77F82EE4-C4AA-4015-A452-D7FA667F5E40"));
        public static ProductId SPE_ProductId = new ProductId(new Guid("80DE9966-850E-4F6E-962E-6675B6AF4ABC"));
        public static ProductId AVE_ProductId = new ProductId(new Guid("C9B803FF-F88C-4E6C-9F01-D0D42ECD6323"));
        public static ProductId PSE_ProductId = new ProductId(new Guid("93B64489-596E-4822-9C53-C072BECB3085"));

        /// <summary>
        /// Each product's short code and display name are separate static strings. They share a
        /// prefix with the matching ProductId field above, for example DFE with DFE_ProductId.
        /// </summary>
        public static string DFE_Code = "DFE";
        public static string DFE_DisplayName = "Deep Freeze";
        public static string AEE_Code = "AEE";
        public static string AEE_DisplayName = "Anti-Executable";
        public static string WSE_Code = "WSE";
        public static string WSE_DisplayName = "WinSelect";
        public static string SPE_Code = "SPE";
        public static string SPE_DisplayName = "System Profiler";
        public static string AVE_Code = "AVE";
        public static string AVE_DisplayName = "Anti-Virus";
        public static string PSE_Code = "PSE";
        public static string PSE_DisplayName = "Power Save";

        // Task data section
        public const int MaxTaskActiveDays = 60;
        /// <summary>
        /// The lower bound for active days is zero, while the delete limits further down start at
        /// one.
        /// </summary>
        public const int MinTaskActiveDays = 0;
        public static int DefaultMaxLocalSubnetsUpdateFreqMin = 5;
        public static int DefaultWolRelayCacheStaleTimeoutMin = 1;
        public static EWolTechnique DefaultWolTechniquesToUse = EWolTechnique.All;
        /// <summary>
        /// Each array is one shared instance. Writing an element changes the default for every
        /// later reader, so copy an array before changing it.
        /// </summary>
        public static int[] DefaultWolPorts = { 65535, 80, 25, 21, 7, 40000 };
        public static int[] DefaultWolIPs = { 0x1f, 0x3f, 0x7F, 0xFF };
        public static int DefaultWolResends = 1;
        public const int MaxHistoryLengthDays = 365;
        public const int MaxTaskHistoryAgeDays = 365; // Max number of days to save tasks in the history in the tasks history
        /// <summary>
        /// Retention is in whole days: events can be kept for 1 to 365 days, and tasks for only 1
        /// to 180.
        /// </summary>
        public const int DeleteEventsOlderThanDays_Mininum = 1;// scalar days
        public const int DeleteEventsOlderThanDays_Maximum = 365;// scalar days
        public const int DeleteTasksOlderThanDays_Mininum = 1;// scalar days
        public const int DeleteTasksOlderThanDays_Maximum = 180;// scalar days
        /// <summary>
        /// The two units agree. 1440 minutes and 1440 × 60 = 86,400 seconds are both one day, and
        /// each unit has a floor of 1.
        /// </summary>
        public const uint MaxMinutesFrqOfReports = 1440;// seconds in a day / 60
        public const uint MinMinutesFrqOfReports = 1;
        public const uint MaxSecondsFrqOfReports = 1440 * 60;// seconds in a day
        public const uint MinSecondsFrqOfReports = 1; // sec
        /// <summary>
        /// Days and hours agree: 30 days × 24 = 720 hours, and both limits allow zero.
        /// </summary>
        public const uint MaxHeartbeatInDays = 30;
        public const uint MinHeartbeatInDays = 0;
        public const uint MaxHeartbeatInHours = 720;
        public const uint MinHeartbeatInHours = 0;
        public static int maxWorkstationNameStringLen = 50;
        public static int maxVersionStringLen = 20;
        public static int maxIPsStringLen = 86;
        public static int maxMACsStringLen = 96;
        public const int IntervalTimeBetweenWorkstationWakeupS = 15;
        // Alert report
        public static string ReportMetaInfoFileSuffix = ".MetaInfo.xml";
        public static string ReportZipFileSuffix = ".zip";
        public static string ReportHtmlFileSuffix = ".html";
        public static string ReportXmlFileSuffix = ".xml";

        /// <summary>
        /// The two group ids differ only in their last hex digit, so compare them by full value.
        /// </summary>
        public static Guid ManagedWorkstationsGroupId = new Guid("{ccb9643a-4afb-457a-b463-9eb2a2e85f72}");
        public static Guid CustomWorkstationsGroupId = new Guid("{ccb9643a-4afb-457a-b463-9eb2a2e85f73}");
        public const int DefaultResynchronizeDelay = 200; // ms        

        public static bool ActionBehaviour_AlwaysPrompt = false;
        public static bool ActionBehaviour_Active = true;
        public static TimeSpan ActionBehaviour_ActiveTime = new TimeSpan(1, 0, 0);         // 1 hours

        /// <summary>
        /// Range per unit: 1 to 365 days and 1 to 168 hours (7 × 24).
        /// </summary>
        public static int ActionBehaviour_MinDays = 1;         // 1 day
        public static int ActionBehaviour_MaxDays = 365;         // 1 year

        public static int ActionBehaviour_MinHours = 1;         // 1 hour
        public static int ActionBehaviour_MaxHours = 168;         // 1 week

        /// <summary>
        /// The minute floor isn't set here; it is copied from ObvilixCoreConstants during type
        /// initialization. The ceiling of 1440 equals 24 × 60.
        /// </summary>
        public static int ActionBehaviour_MinMinutes = ObvilixCoreConstants.ActionBehaviour_MinMinutes;
        public static int ActionBehaviour_MaxMinutes = 1440;         // 24 hours

        public static bool ActionBehaviour_AutoWol = true;
        public static bool ActionBehaviour_NotifyCompletion = false;
        public static int maxRetriesToFireScheduledTask = 15;

        /// <summary>
        /// 259 is one less than the Windows MAX_PATH of 260, which counts the terminating null. 248
        /// matches the directory name limit used by the .NET Framework path checks.
        /// </summary>
        public const int MaxDirectoryLength = 248;
        public const int MaxFullFileNameLength = 259;
        /// <summary>
        /// Written as 256 - 187, so the limit works out to 69 characters.
        /// </summary>
        public const int MaxFileNameLength = 256 - 187;
        public const int MaxTaskNameLength = 200; // for UI only

        /// <summary>
        /// Together these describe a certificate search: the local machine's personal (My) store,
        /// searched by thumbprint. The value passed to X509Certificate2Collection.Find must
        /// therefore be the certificate's thumbprint as a hex string.
        /// </summary>
        public class Certificate
        {
            public static StoreLocation StoreLocation
            {
                get
                {
                    return StoreLocation.LocalMachine;
                }
            }

            public static StoreName StoreName
            {
                get
                {
                    return StoreName.My;
                }
            }

            public static X509FindType X509FindType
            {
                get
                {
                    return X509FindType.FindByThumbprint;
                }
            }
        }

        // Loadin.xml related tags       

        public const string LoadinXml_RootNodeTag = "ObvilixCoreConsoleLoadin";
        /// <summary>
        /// Element and attribute names for loadin XML files. XML names are case-sensitive, so
        /// lowercase attributes such as productid and filever must be written exactly as given.
        /// </summary>
        public const string LoadinXml_LoadinDllTag = "LoadinDll";
        public const string LoadinXml_ActionHandlerDllTag = "ActionHandlerDll";

        public const string LoadinXml_ProductIdAttr = "productid";
        public const string LoadinXml_FileVerAttr = "filever";
        public const string LoadinXml_ValueAttr = "value";

        /// <summary>
        /// Stored without braces. The same GUID appears in lowercase with braces in
        /// TopLevelAdminGroupName, and with underscores in consoleCoreTblName.
        /// </summary>
        public const string coreLoadinGuid = "B6267655-C0DE-4057-B801-F9FF8612A9C9";


        /// <summary>
        /// The hyphens of coreLoadinGuid become underscores, so the table name holds only letters,
        /// digits and underscores.
        /// </summary>
        public const string consoleCoreTblName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status";
        public const string consoleLogEventsTblName = "tbl_logEvents";

        // Well known status items that always exist in wks_status.dat
        public const string coreStatusItemName_WorkstationStatus = "WorkstationStatus";
        public const string coreStatusItemName_LastStatusChangedTime = "LastStatusChangeTime";
        public const string coreStatusItemName_LastOnlineUpdatedTime = "LastOnlineUpdatedTime";
        public const string coreStatusItemName_ActiveTaskStatus = "ActiveTaskStatus";
        public const string coreStatusItemName_BestAddress = "BestAddress";
        public const string coreStatusItemName_ServerId = "ServerId";
        public const string coreStatusItemName_CurrentUser = "CurrentUser";

        // Well known column names in core tables:
        public const string consoleColumnName_MachineId = "MachineId";

        // Core agent status items
        public const string coreStatusItemName_Version = "Version";
        public const string coreStatusItemName_MachineName = "MachineName";
        public const string coreStatusItemName_MacAddresses = "MacAddresses";
        public const string coreStatusItemName_IpAddresses = "IpAddresses";
        public const string coreStatusItemName_IpAdapters = "IpAdapters";
        public const string coreStatusItemName_OsInfo = "OsInfo";
        public const string coreStatusItemName_DotNetVersions = "DotNetVersions";
        public const string coreStatusItemName_StatusFlags = "StatusFlags";
        public const string coreStatusItemName_WksAgentLastEvent = "LastCoreEvent";
        public const string coreStatusItemName_MachineNetBiosName = "MachineNetBiosName";
        public const string coreStatusItemName_WorkgroupNetBios = "WorkgroupNetBios";
        public const string coreStatusItemName_DomainDns = "DomainDns";
        public const string coreStatusItemName_IsDiscovered = "IsDiscovered";
        /// <summary>
        /// Holds the same string as coreStatusItemName_CoreEventDateTime, so both constants name
        /// one status item.
        /// </summary>
        public const string coreStatusItemName_WksEventDateTime = "CoreEventDateTime";
        public const string coreStatusItemName_WksPortNo = "WorkstationPort";
        public const string coreStatusItemName_CoreEventDateTime = "CoreEventDateTime";
        public const string coreStatusItemName_ServerCertificateThumbprint = "ServerCertificateThumbprint";
        public const string coreStatusItemName_Note = "Note";
        public const string coreStatusItemName_DateNoteCreated = "DateNoteCreated";
        public const string coreStatusItemName_MachineType = "MachineType";
        public const string coreStatusItemName_LastLogoffTime = "LastLogoffTime";
        public const string coreStatusItemName_CloudVersion = "CloudAgentVersion";
        public const string coreStatusItemName_CloudProductsInfo = "CloudProductsInfo";

        // local cache table for storing log_events_t
        public const string tblLogEventsCache = "tbl_LogEventsCache";

        public const string UIModuleId = "ConsoleUI";

        public const float MaxLoadinFileVer = 1.0F;
        public const string ProductIconTag_16x16 = "16x16ProductIcon";

        /// <summary>
        /// Always true. Because it is a property rather than a const, code that tests it keeps a
        /// run-time check.
        /// </summary>
        public static bool EnableActiveTime { get { return true; } }

        /// <summary>
        /// 36 is the length of a GUID in hyphenated "D" format without braces; 38 is the braced "B"
        /// format.
        /// </summary>
        public const int ServerIdStringLength = 36;
        public const int WorkstationIdStringLength = 38;

        public const bool DefaultValueForSaveWksCredentialsFlag = false;

        public const ConnectionType DefaultConnTypeForPushAgentWksCredentials = ConnectionType.HTTPOverSSL;
        //
        // Available privileges:
        //
        public const string canShutdownPrivName = "shutdown";
        /// <summary>
        /// The values follow two styles. The first few are bare words such as "shutdown" and
        /// "wakeup", and the rest start with "can". Use the constants rather than retyping the
        /// strings.
        /// </summary>
        public const string canWakeupPrivName = "wakeup";
        public const string canInstallPrivName = "install";
        public const string canUpgradePrivName = "upgrade";
        public const string canManagerUsersPrivName = "canManageUsers";
        public const string canConfigAgentPrivName = "configAgent";
        public const string canModifyTaskPrivName = "canModifyTask";
        public const string canRemoveFromDBPrivName = "canRemoveFromDatabase";
        public const string canManageLdapPrivName = "canManageLdap";
        public const string canExportCertificatePrivName = "canExportCertificate";
        public const string canImportCertificatePrivName = "canImportCertificate";
        public const string canCheckWorkstationsOnlineStatus = "canCheckWorkstationsOnlineStatus";
        public const string canGetStatus = "canGetStatus";
        public const string canViewPropertiesServerPrivName = "canViewPropertiesServer";
        public const string canEditPropertiesServerPrivName = "canEditPropertiesServer";
        public const string canViewPropertiesDatabasePrivName = "canViewPropertiesDatabase";
        public const string canEditPropertiesDatabasePrivName = "canEditPropertiesDatabase";
        public const string canViewPropertiesWolPrivName = "canViewPropertiesWol";
        public const string canEditPropertiesWolPrivName = "canEditPropertiesWol";
        public const string canCreateTaskPrivName = "canCreateTask";
        public const string canModifyGroupPrivName = "canModifyGroup";
        public const string canModifyFilterPrivName = "canModifyFilter";
        public const string canModifyAlertStatePrivName = "canModifyAlertState";
        public const string canModifyAlertModelsPrivName = "canModifyAlertModels";
        public const string canGenerateAlertReportsPrivName = "canGenerateAlertReports";
        public const string canViewPropertiesAlertsPrivName = "canViewPropertiesAlerts";
        public const string canEditPropertiesAlertsPrivName = "canEditPropertiesAlerts";
        public const string canViewPropertiesCertificatesPrivName = "canViewPropertiesCertificates";
        public const string canEditPropertiesCertificatesPrivName = "canEditPropertiesCertificates";
        public const string canSendMessagePrivName = "canSendMessage";
        public const string canRemoteLaunchPrivName = "canRemoteLaunch";
        public const string canRemoteConnectPrivName = "canRemoteConnect";
        public const string canUpdateWindowsPrivName = "canUpdateWindows";
        public const string canMakeNote = "canMakeNote";
        public const string canViewNote = "canViewNote";

        // Network neighbour discovery defaults
        public const bool defaultAutoRediscoverNetworkNeighboursOnStartup = true;
        public const bool defaultAutoRecursivelyDiscoverNetworkNeighbours = false;

        public const string HelpActionTagPrefix = "HelpTopic"; // this is same value as defined in the help manual; the topic "name" follows this prefix

        /// <summary>
        /// Both folder names end in a backslash. LocalWebDirname + WebImagesDirName gives
        /// "Webs\images\", and a file name can follow directly.
        /// </summary>
        public const string LocalWebDirname = @"Webs\";
        public const string WebImagesDirName = @"images\";
        public const string LocalHtmlIntroFilename = "ConsoleWelcome.htm";
        public const string WebHtmlIntroFilename = "ObvilixLabsWelcome.htm";
        public const string ObvilixUpdatesCheckXmlUrl = "http://upd.updates.example/CheckFileXml.aspx";
        public const string HtmlIntroXslTransformFilename = "HtmlIntroPageTransform.xsl";

        // Console constants
        public const string CoreApplicationName = "FCC"; // Core Console
        public const string CoreAdminPswSalt = "CoreSalt";

        public const string CoreAdminSecurityQuestion = "Reserved";
        public const string CoreAdminSecurityAnswer = "Reserved";

        public const string TopLevelAdminGroupNamePostFix = "Administrator";
        /// <summary>
        /// Built at compile time from a braced lowercase GUID, a colon and the postfix, giving
        /// "{b6267655-…}:Administrator". CoreAdminRole is built the same way and holds the
        /// identical string.
        /// </summary>
        public const string TopLevelAdminGroupName = "{b6267655-c0de-4057-b801-f9ff8612a9c9}:" + TopLevelAdminGroupNamePostFix;
        public const string CoreAdminRole = "{b6267655-c0de-4057-b801-f9ff8612a9c9}:" + TopLevelAdminGroupNamePostFix;

        public const string MembershipProviderName = "MySqlMembershipProvider";
        public const string RoleProviderName = "MySqlRoleprovider";

        /// <summary>
        /// The first lookahead needs one digit, one non-word character, or one of the literal
        /// characters ( . * ), because these have no special meaning inside brackets. The second
        /// lookahead needs a letter, and the body allows 8 to 15 characters with no whitespace.
        /// "abcdefg1" passes; "abcdefgh" fails for lack of a digit or symbol, and "abc 1234" fails
        /// on the space.
        /// </summary>
        public const string StrongPasswordFormat = @"^(?=.*[0-9(.*\W)])(?=.*[a-zA-Z])\S{8,15}$";
        public const string EmailAddressFormat = @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
        /// <summary>
        /// One or more .NET word characters: letters (Unicode included), digits and underscore.
        /// Spaces, hyphens and dots are rejected.
        /// </summary>
        public const string MembershipDBUserNameFormat = @"^\w+$";
        /// <summary>
        /// Allows ASCII letters, digits and whitespace, with at least one character. An underscore,
        /// which MembershipDBUserNameFormat accepts, is rejected here, while a space is accepted
        /// here but not there.
        /// </summary>
        public const string FCCUserNameFormat = @"^([a-zA-Z0-9\s])+$";

        public const int MaxUserNameLength = 20;

        public const string WizardDlgTitle = "Obvilix Core Setup";

        /// <summary>
        /// SetLastError is false, so Marshal.GetLastWin32Error gives no reliable error after a
        /// failed call. Is64BitOS uses only the boolean result.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = false)]
        public static extern bool IsWow64Process([In] IntPtr handle, [MarshalAs(UnmanagedType.Bool)] ref bool wow64Process);

        public static bool Is64BitOS
        {
            get
            {
                // An 8-byte IntPtr means this process is 64-bit, which only happens on a 64-bit
                // OS, so the Win32 call is skipped.
                if (8 == IntPtr.Size) return true;
                bool isWOW64 = false;
                // A 32-bit process is reported as WOW64 only when it runs on 64-bit Windows.
                bool ret = IsWow64Process(System.Diagnostics.Process.GetCurrentProcess().Handle, ref isWOW64);
                if (ret == false)
                {
                    // A failed call is treated as a 32-bit OS and no error is raised.
                    return false;
                }
                else if (isWOW64 == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            private set { }
        }
        //
        // WMI Namespaces
        //
        public const string ObvilixNamespace = @"\root\Obvilix";
        /// <summary>
        /// These "root\Obvilix|...|" values have no leading backslash, unlike ObvilixNamespace
        /// and CimV2Namespace.
        /// </summary>
        public const string ObvilixNamespaceAndObvilixEwi = @"root\Obvilix|ObvilixEwi|";
        public const string ObvilixNamespaceAndProductUpdater = @"root\Obvilix|ProductUpdater_2|";
        public const string ObvilixNamespaceAndStorageSpace = @"root\Obvilix|StorageSpace|";
        public const string CimV2Namespace = @"\root\cimv2";
        /// <summary>
        /// Starts with internal\ rather than root\, unlike the other pipe-separated namespace
        /// strings.
        /// </summary>
        public const string InternalObvilixCoreAgentNamespace = @"internal\Obvilix|ObvilixEwi_Internal|";

        /// <summary>
        /// Values ending in MS are milliseconds, so 3000 is 3 s and 10000 is 10 s.
        /// </summary>
        public const int DefaultMinimumTimeBetweenDBNotificationsMS = 3000;
        public const int DefaultMaxAutoReconnectAttempts = 10;
        public const int DefaultDelayBetweenAutoReconnectMS = 10000;

        public const int DefaultMmcInternalCleanupTimeMS = 10000;
        public const string mailClientRegistryKeyPath = @"Software\Clients\Mail";
        /// <summary>
        /// Both mail registry paths are relative and carry no hive.
        /// </summary>
        public const string mailToClientRegistryKeyPath = @"mailto\shell\open\command";
        public const int MaxRetriesToReExecuteTransactionForSQLDeadlock = 4;

        /// <summary>
        /// These are offsets from midnight: log cleanup at 01:00 and task cleanup 30 minutes later,
        /// at 01:30. ResyncWinSchedulerPeriod is a one-day duration, not a time of day.
        /// </summary>
        public static TimeSpan LogCleanupTimeOfDay = new TimeSpan(1, 0, 0); // 1 AM (start rule) 
        public static TimeSpan TasksCleanupTimeOfDay = new TimeSpan(1, 30, 0); // 1:30 AM (start rule)
        public static TimeSpan ResyncWinSchedulerPeriod = new TimeSpan(24, 0, 0); // 24 hours  (start rule) 

        public static TimeSpan LowDiskSpaceAlertPollingInterval = new TimeSpan(0, 30, 0); // 30 minutes        

        // Show Application popup via the Console on workstations
        public const bool defaultShowDialogsViaConsole = false;

        // Upgrade System Service
        public static Guid CoreAgentInstallerUpgradeCode = new Guid("{D2D74778-9611-481B-A329-8C837A30F72F}");
        public const string UpgradeDirName = "Upgrade";

        public const string TaskSchedulesFileName = "TaskSchedules.bin";
        public const string TaskOwnerFileName = "TasksOwner.txt";
        public const string scheduledTaskSignature = "Obvilix Console Scheduled Task";

        public static int InitializationWizardInitialDelayMs = 2000; // 2 seconds

        /// <summary>
        /// The Global\ prefix puts the named mutex in the machine-wide namespace, so an instance in
        /// any Windows session is detected, not only one in the current session.
        /// </summary>
        public const string PreventMultiInstances_CoreConsole3_MutextName = @"Global\{25FE4B07-1F58-43E6-8CA0-65B7F46A3378}";

        // Obvilix Labs

        public const string DefaultFarLabsXmlEmailAddress = "";
        /// <summary>
        /// Builds a new 15-second TimeSpan on each read. As a getter-only property it can't be
        /// reassigned, unlike the static TimeSpan fields above.
        /// </summary>
        public static TimeSpan LockKeepAliveInterval { get { return TimeSpan.FromSeconds(15); } }

        public const EUpdatesResponseType DefaultFarLabsXmlResponseType = EUpdatesResponseType.HTML;
        public const EUpdatesTestingCode DefaultFarLabsXmlTestingCode = EUpdatesTestingCode.live;
        public const bool defaultSkipWksGuidCheck = false;

        // Minimum number of loadins of a product before its submenu is shown automatically
        public const int defaultMinNumLoadinsForAutoProductSubmenus = 2;
    }
}
