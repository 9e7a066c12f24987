/*
 * Groups constants used by the anti-executable console code. It holds SQL query templates over the
 * event, user and event-data tables, the tag and attribute names of the configuration XML, an enum
 * of event descriptions with resource-style keys, and two structs laid out for passing license
 * data to and from native code. The query templates use composite-format placeholders: {0} is the
 * workstation id, and {1} and {2} are the TimeStamp bounds. All three are inserted as text when
 * the string is formatted.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    [Serializable]
    public static class AESQLQueryConstant
    {
        // Fields
        public const string aeWksActivityReport = "SELECT E.EventType,U.UserName,U.ComputerName,ED.FilePath,ED.FileHash,E.TimeStamp,ED.FileId FROM tbl_AEE_Event E left join tbl_AEE_User U on E.UserId = U.UserId left join tbl_AEE_EventData ED on E.EventId = ED.EventId Where (E.EventType <> 12 AND E.EventType <> 13 AND E.EventType <> 14) AND E.WorkstationId = {0} AND E.TimeStamp BETWEEN {1} AND {2}";
        /// <summary>
        /// Covers only types 13 and 14 and adds the AEAction column. Unlike the activity report, it
        /// returns no computer name or file id.
        /// </summary>
        public const string aeWksLCLReportQuery = "SELECT E.EventType,U.UserName, E.TimeStamp, ED.AEAction, ED.FileHash, ED.FilePath FROM tbl_AEE_Event E left join tbl_AEE_User U on E.UserId = U.UserId left join tbl_AEE_EventData ED on E.EventId = ED.EventId Where (E.EventType = 13 OR E.EventType = 14)  AND E.WorkstationId = {0} AND E.TimeStamp BETWEEN {1} AND {2}";
        /// <summary>
        /// Produces a single row with one column named Count. It is 0 when nothing matches, and
        /// because the filter fixes EventType, every matching row is counted.
        /// </summary>
        public const string aeWksMVMCountQuery = "SELECT COUNT(EventType) AS Count FROM tbl_AEE_Event E WHERE E.EventType=11 AND E.WorkstationId = {0} AND E.TimeStamp BETWEEN {1} AND {2}";
        /// <summary>
        /// TOP 1 with a descending time sort returns only the most recent matching event. The
        /// result is empty, not NULL, when none falls in the range.
        /// </summary>
        public const string aeWksMVMReportQuery = "SELECT TOP 1 E.Timestamp, U.ComputerName FROM tbl_AEE_Event E left join tbl_AEE_User U on E.UserId = U.UserId WHERE E.EventType=11 AND E.WorkstationId = {0} AND E.TimeStamp BETWEEN {1} AND {2} ORDER BY TimeStamp Desc";
        /// <summary>
        /// No ORDER BY is given, so row order is whatever the database returns.
        /// </summary>
        public const string aeWksMVPQuery = "SELECT ED.FilePath, E.TimeStamp FROM tbl_AEE_Event E left join tbl_AEE_EventData ED on E.EventId = ED.EventId Where E.EventType = 11 AND E.WorkstationId = {0} AND E.TimeStamp BETWEEN {1} AND {2}";
        /// <summary>
        /// Uses the same column list as aeWksActivityReport, so one row reader can handle both, but
        /// it keeps only type 12.
        /// </summary>
        public const string aeWksTEMReport = "SELECT E.EventType,U.UserName,U.ComputerName,ED.FilePath,ED.FileHash,E.TimeStamp,ED.FileId FROM tbl_AEE_Event E left join tbl_AEE_User U on E.UserId = U.UserId left join tbl_AEE_EventData ED on E.EventId = ED.EventId Where E.EventType = 12 AND E.WorkstationId = {0} AND E.TimeStamp BETWEEN {1} AND {2}";
    }

    /// <summary>
    /// Several values differ from their field names, for example ALERTBITMAP is "ALERTIMAGE",
    /// FILEHASH is "SHA1", CFG_ROOT is "ANTIEXECUTABLECONFIG" and TEMODE is "TEMMODE". Lookups
    /// therefore depend on the value, not the name.
    /// </summary>
    [Serializable]
    public static class AEConfigXmlTagConstant
    {
        // Fields
        public const string ACCESS = "ACCESS";
        public const string ACTION = "ACTION";
        public const string ADDTOCCL = "ADDTOCCL";
        public const string ADDTOCECL = "ADDTOCECL";
        public const string AEADMIN = "AEADMIN";
        public const string AEADMINS = "AEADMINS";
        public const string AETRUSTEDUSERS = "AETRUSTEDUSERS";
        public const string AETUSER = "AETUSER";
        public const string ALERTBITMAP = "ALERTIMAGE";
        public const string ALERTMODE = "ALERTMODE";
        public const string ANTIEXECUTABLEBLACKLIST = "ANTIEXECUTABLEBLACKLIST";
        public const string ANTIEXECUTABLEWHITELIST = "ANTIEXECUTABLEWHITELIST";
        public const string APPLICATION = "APPLICATION";
        public const string APPLICATIONS = "APPLICATIONS";
        public const string BITMAPPATH = "BITMAPPATH";
        public const string BLTEXT = "BLTEXT";
        public const string CFG_ROOT = "ANTIEXECUTABLECONFIG";
        public const string CHIGHDATETIME = "HIGHDATETIME";
        public const string COMMENT = "COMMENT";
        public const string COMPUTERNAME = "COMPUTERNAME";
        public const string CONFIG_FOLDERPATH = "CONFIGFOLDERPATH";
        public const string CONFIG_VERSION = "CONFIGVERSION";
        public const string DATE = "DATE";
        public const string DESCRIPTION = "DESCRIPTION";
        public const string DFCOMPATIBILITYMODE = "DFCOMPATIBILITYMODE";
        public const string DLLITEMS = "DLLITEMS";
        public const string DURATION = "DURATION";
        /// <summary>
        /// XML names are case-sensitive, so "enable" here and "ENABLED" below are different names,
        /// as are PUBLISHER and Publisher.
        /// </summary>
        public const string ENABLE = "enable";
        public const string ENABLED = "ENABLED";
        public const string ENCRIPTED = "enc";
        public const string ETYPE = "eType";
        public const string EVENTID = "EVENTID";
        public const string EXPIRYDATE = "EXPIRYDATE";
        public const string FAVCOMPATIBILITYMODE = "FAVECOMPATIBILITYMODE";
        public const string FILE = "FILE";
        public const string FILEHASH = "SHA1";
        public const string FILEID = "FILEID";
        public const string FILENAME = "FILENAME";
        public const string FILES = "FILES";
        public const string FILESIZE = "FILESIZE";
        public const string FILEVERSION = "FILEVERSION";
        public const string HASH = "HASH";
        public const string HIGH_EXPIRY_DATE = "EDH";
        public const string INCLUDEDLL = "INCLUDEDLL";
        public const string INSTALLDATE = "INSTALLDATE";
        public const string INTERVAL = "INTERVAL";
        public const string ITEM = "ITEM";
        public const string ITEMS = "ITEMS";
        public const string KBDMOUSELOCK = "KBDMOUSELOCK";
        public const string KBMOUSEMODE = "KBMOUSEMODE";
        public const string KBMOUSEMODE_STATE = "KBDMOUSESTATE";
        public const string KEY = "KEY";
        public const string LICENSEINFO = "LICENSEINFO";
        /// <summary>
        /// These end in a slash so a child name can be appended. For example, LOCAL_ECL_BL + ITEMS
        /// gives "LOCALECL/ANTIEXECUTABLEBLACKLIST/ITEMS".
        /// </summary>
        public const string LOCAL_ECL_BL = "LOCALECL/ANTIEXECUTABLEBLACKLIST/";
        public const string LOCAL_ECL_WL = "LOCALECL/ANTIEXECUTABLEWHITELIST/";
        public const string LOCALECL = "LOCALECL";
        public const string LOG = "LOG";
        public const string LOGFILES = "LOGFILES";
        public const string LOGMODE = "LOGMODE";
        public const string LOW_EXPIRY_DATE = "EDL";
        public const string LOWDATETIME = "LOWDATETIME";
        public const string MACHINEINFO = "MACHINEINFO";
        public const string MACHINENAME = "MACHINENAME";
        public const string MAJORVERSION = "MAJORVERSION";
        public const string MINORVERSION = "MINORVERSION";
        public const string MMINFO = "MMINFO";
        public const string MONITORDLL = "MONITORDLL";
        public const string MONITORJAR = "MONITORJAR";
        public const string name = "name";
        /// <summary>
        /// Holds the same string as FILENAME, so the two are interchangeable wherever they are
        /// used.
        /// </summary>
        public const string ORGFILENAME = "FILENAME";
        public const string PASSWORDS = "PASSWORDS";
        public const string PATHNAME = "PATHNAME";
        public const string PERCENTAGE = "PERCENTAGE";
        public const string POLICYECL = "POLICYECL";
        public const string POLICY_ECL_BL = "POLICYECL/ANTIEXECUTABLEBLACKLIST/";
        public const string POLICY_ECL_WL = "POLICYECL/ANTIEXECUTABLEWHITELIST/";
        public const string POLICYID = "POLICYID";
        public const string POLICYLIST = "POLICYLIST";
        public const string POLICYNAME = "POLICYNAME";
        public const string POLICYSTATUS = "POLICYSTATUS";
        public const string POLICYTIMESTAMP = "POLICYTIMESTAMP";
        public const string PROTECTION = "PROTECTION";
        public const string PRODUCT = "PRODUCT";
        public const string PRODUCTNAME = "PRODUCTNAME";
        public const string PRODUCTS = "PRODUCTS";
        public const string PUBLISHER = "PUBLISHER";
        public const string Publisher = "Publisher";
        public const string PUBLISHERS = "PUBLISHERS";
        public const string REMINDER = "REMINDER";
        public const string SERIALNO = "SERIALNO";
        public const string serialNumber = "serialNumber";
        public const string SIGNATURE = "SIGNATURE";
        public const string STEALTH_SPLASHWINDOW = "SPLASHWINDOWSTATE";
        public const string STEALTH_SYSTRAYICON = "SYSTRAYICONSTATE";
        public const string STEALTHMODE = "STEALTHMODE";
        public const string SYSTEMPROCESSES = "SYSTEMPROCESSES";
        public const string TEMODE = "TEMMODE";
        public const string TEXT = "TEXT";
        public const string TIMESTAMP = "TIMESTAMP";
        public const string TRUSTED = "TRUSTED";
        public const string TYPE = "TYPE";
        public const string TYPECODE = "TYPECODE";
        public const string UNIT = "UNIT";
        public const string USER = "USER";	
        public const string URL = "URL";
        public const string SERVERNAME = "SERVERNAME";
        public const string SERVERNAMECOL = "SERVERNAMECOL";
        public const string USERINFO = "USERINFO";
        public const string USERNAME = "USERNAME";
        public const string USERS = "USERS";
        public const string VERSION = "VERSION";
        public const string VERSIONS = "VERSIONS";
    }

    /// <summary>
    /// Every member is a const reached through the type name, so no instance of the struct is
    /// needed. Each value matches a tag in AEConfigXmlTagConstant. Because the whitelist and
    /// blacklist members hold identical strings, the two lists can only be told apart by the
    /// element the names are looked up under.
    /// </summary>
    public struct AEConfigXmlConstantStrings
    {
        // Fields
        private const string m_strAltertMode = "ALERTMODE";
        public const string m_strAltertMode_Enabled = "ENABLED";
        public const string m_strStealthMode = "STEALTHMODE";
        public const string m_strStealthMode_Enabled = "ENABLED";
        public const string m_strProtection = "PROTECTION";
        public const string m_strProtection_Enabled = "ENABLED";
        public const string m_strAEADmins = "AEADMINS";
        public const string m_strAETUsers = "AETRUSTEDUSERS";
        public const string m_strAEADmins_User = "USER";
        public const string m_strAETUsers_User = "USER";
        public const string m_strPasswords = "PASSWORDS";
        public const string m_strPasswords_Enable = "enable";
        public const string m_strPwd_AEAdmin = "AEADMIN";
        public const string m_strPwd_AETUser = "AETUSER";
        public const string m_strActiveWhiteListPath = "PATHNAME";
        public const string m_strActiveWhiteListItems = "ITEMS";
        public const string m_strActiveWhiteListDLLItems = "DLLITEMS";
        public const string m_strActiveWhiteListItem = "ITEM";
        public const string m_strActiveWhiteListSignature = "SIGNATURE";
        public const string m_strActiveBlackListPath = "PATHNAME";
        public const string m_strActiveBlackListItems = "ITEMS";
        public const string m_strActiveBlackListDLLItems = "DLLITEMS";
        public const string m_strActiveBlackListItem = "ITEM";
        public const string m_strActiveBlackListSignature = "SIGNATURE";
    }

    /// <summary>
    /// Each member's Description attribute holds a key string, which is read through reflection on
    /// the enum field. The values are explicit and listed out of numeric order, so their order here
    /// has no effect. No member has value 0, so default(EAEEventDescription) has no name.
    /// </summary>
    public enum EAEEventDescription
    {
        [Description("tag_ahi_AddtoCLAsAllow")]
        AddtoCLAsAllow = 8,
        [Description("tag_ahi_AddtoCLAsBlock")]
        AddtoCLAsBlock = 9,
        [Description("tag_ahi_BackupConfigTaken")]
        BackupConfigTaken = 10,
        [Description("tag_ahi_ConfigChanged")]
        ConfigChanged = 1,
        [Description("tag_ahi_KbdAndMouseDisabled")]
        KbdAndMouseDisabled = 7,
        [Description("tag_ahi_KbdAndMouseEnabled")]
        KbdAndMouseEnabled = 6,
        [Description("tag_ahi_MModeEnabled")]
        MModeEnabled = 5,
        [Description("tag_ahi_ProtectionDisabled")]
        ProtectionDisabled = 3,
        [Description("tag_ahi_ProtectionEnabled")]
        ProtectionEnabled = 2,
        [Description("tag_ahi_TEMEnabled")]
        TEMEnabled = 4,
        [Description("tag_ahi_Violation")]
        Violation = 11
    }

    /// <summary>
    /// A plain struct with sequential layout by default, so the fields reach native code in
    /// declaration order.
    /// </summary>
    public struct AeLic_InParam
    {
        public byte MajorVersion;
        public byte MinorVersion;
        public long InstallDate;
        public byte ProductsSize;
        /// <summary>
        /// ByValTStr embeds a fixed buffer of 45 characters inline, and the last one holds the
        /// terminating null. A longer string is truncated when marshaled, so at most 44 characters
        /// cross.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=45)]
        public string ProductTypeCode;
    }

    public struct AeLic_OutParam
    {
        /// <summary>
        /// In marshaled structs a bool defaults to a four-byte Win32 BOOL, not a single byte.
        /// </summary>
        public bool IsLicenseValid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=45)]
        public string LicenseKey;
    }

    /// <summary>
    /// Holds a single alert id, given as a hexadecimal literal.
    /// </summary>
    public enum AntiExecutableAlertModel
    {
        LicenseHasExpired = 0x7d0
    }

}
