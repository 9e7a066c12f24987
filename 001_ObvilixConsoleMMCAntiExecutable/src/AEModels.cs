/*
 * Holds the serializable data models that the anti-executable console code passes around: policies
 * and their nested settings, rules that match by file, publisher or folder, file and publisher
 * records, violation and log rows, publisher-to-version trees, and the older whitelist and
 * blacklist task payloads. PolicySettings and GeneralSettings build their nested settings objects
 * in their constructors, so a new policy can be filled in without creating them first. PolicyRule
 * works out its own kind from the integer RulePattern, so that logic depends on the member order
 * of RuleTypes. The Apply*ActionParams classes carry an AEWhiteList or AEBlackList as task action
 * parameters, and their copy constructors back Clone.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using Obvilix.Console.SDK;
    using System;
    using System.Collections.Generic;
    using System.IO;

    #region Policy models

    [Serializable]
    public class PolicySettings
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public string TimeStamp { get; set; }
        public Alerts AlertsSettings { get; set; }
        public GeneralSettings GeneralSettings { get; set; }
        public TemporaryExecutionMode TEMSettings { get; set; }
        public List<int> RuleIds { get; set; }

        /// <summary>
        /// Creates each nested settings object and an empty rule id list, so callers can set
        /// AlertsSettings.X or add to RuleIds at once on a new policy; Name and TimeStamp stay null
        /// and Id stays 0 until assigned.
        /// </summary>
        public PolicySettings()
        {
            this.AlertsSettings = new Alerts();
            this.GeneralSettings = new GeneralSettings();
            this.TEMSettings = new TemporaryExecutionMode();
            this.RuleIds = new List<int>();
        }
    }

    [Serializable]
    public class Alerts
    {
        public String ECLAllowedMessage { get; set; }
        public String ECLBlockedMessage { get; set; }
        public String ImagePath { get; set; }
        /// <summary>
        /// Image is a string array kept apart from ImagePath, and IsAlertImageModified is a plain
        /// flag; nothing in this class keeps the three in step.
        /// </summary>
        public String[] Image { get; set; }
        public bool IsAlertImageModified { get; set; }
    }

    [Serializable]
    public class GeneralSettings
    {
        public bool MonitorDllExecution { get; set; }
        public bool MonitorJARExecution { get; set; }
        public Logging LoggingSettings { get; set; }
        public StealthMode StealthModeSettings { get; set; }
        public CompatibilityOption CompatibilitySettings { get; set; }

        /// <summary>
        /// Nested logging, stealth and compatibility objects are created here, while both Monitor
        /// flags start false, so a new GeneralSettings monitors neither DLL nor JAR execution until
        /// set.
        /// </summary>
        public GeneralSettings()
        {
            this.LoggingSettings = new Logging();
            this.StealthModeSettings = new StealthMode();
            this.CompatibilitySettings = new CompatibilityOption();
        }
    }

    [Serializable]
    public class Logging
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// RollingFileNumber and RollingFileSize are plain ints with no range check in this class,
        /// so zero or negative values are accepted as given.
        /// </summary>
        public int RollingFileNumber { get; set; }
        public int RollingFileSize { get; set; }
    }

    [Serializable]
    public class StealthMode
    {
        public bool HideNotification { get; set; }
        public bool HideSysTrayIcon { get; set; }
    }

    [Serializable]
    public class CompatibilityOption
    {
        public bool DFCompatibility { get; set; }
        public bool FAVECompatibility { get; set; }
    }

    [Serializable]
    public class TemporaryExecutionMode
    {
        public bool LoggingEnabled { get; set; }
        public bool UserAccessEnabled { get; set; }
        /// <summary>
        /// UserType is a raw int with no enum in this file, so its values are only checked by
        /// whatever code reads it.
        /// </summary>
        public int UserType { get; set; }
        public int RollingFileNumber { get; set; }
        public int RollingFileSize { get; set; }
    }
    #endregion Policy models

    #region Rule models

    [Serializable]
    public class PolicyRule
    {
        public int RuleId { get; set; }
        public int ECLItemId { get; set; }
        public FileInformation FileInformation { get; set; }
        public PublisherInformation PublisherInformation { get; set; }
        public string FolderPath { get; set; }
        /// <summary>
        /// Stored as an int rather than RuleTypes; the Is*Rule properties below compare it against
        /// cast enum values, so any int can be held, including ones outside the enum.
        /// </summary>
        public int RulePattern { get; set; }
        public bool Allowed { get; set; }
        public bool Trusted { get; set; }
        public DateTime AddedDate { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Plain flag with no logic attached; setting a property here does not change it.
        /// </summary>
        public bool IsRuleModified { get; set; }

        /// <summary>
        /// True for File (0) and for any value strictly between Publisher (1) and Folder (5), that
        /// is 2, 3 and 4, the publisher product, file and version patterns. Example: RulePattern 3
        /// gives 3 &gt; 1 and 3 &lt; 5, so this is true while IsPublisherRule is false. Values
        /// below 0 or above 5 make all three Is*Rule properties false.
        /// </summary>
        public bool IsFileRule
        {
            get 
            {
                return this.RulePattern == (int)RuleTypes.File || (this.RulePattern > (int)RuleTypes.Publisher && this.RulePattern < (int)RuleTypes.Folder);
            }
        }

        public bool IsPublisherRule
        {
            get
            {
                return this.RulePattern == (int)RuleTypes.Publisher;
            }
        }

        public bool IsFolderRule
        {
            get
            {
                return this.RulePattern == (int)RuleTypes.Folder;
            }
        }
    }

    /// <summary>
    /// Member order carries meaning: IsFileRule tests the range between Publisher and Folder, and
    /// RulePattern holds these as ints. Inserting or reordering members changes which stored ints
    /// count as file, publisher or folder rules.
    /// </summary>
    public enum RuleTypes
    {
        File,
        Publisher,
        PublisherProduct,
        PublisherProductFile,
        PublisherProductFileVersion,
        Folder
    }

    [Serializable]
    public class FileInformation
    {
        public int FileId { get; set; }
        public string Signature { get; set; }
        public string FileName { get; set; }
        public PublisherInformation PublisherInfo { get; set; }
        public string ProductName { get; set; }
        public string Version { get; set; }
        public DateTime EntryAddedTime { get; set; }
        public bool Trusted { get; set; }
        public string PathName { get; set; }
        public string Type { get; set; }
        public string Comment { get; set; }
        public string UserName { get; set; }
        public string ComputerName { get; set; }
    }

    [Serializable]
    public class PublisherInformation
    {
        public int PublisherId { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public DateTime DateDiscovered { get; set; }
        public string UserName { get; set; }
        public string ComputerName { get; set; }

        /// <summary>
        /// Returns Name so a publisher shows by name wherever it is turned into text, such as in a
        /// list; a null Name yields null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class UpdatePolicyInfo
    {
        public bool UpdatePolicies { get; set; }
        public List<int> PolicyIds { get; set; }
        public bool AddAsAllowed { get; set; }
        public UpdatePolicyAddType AddType { get; set; }

        /// <summary>
        /// Defaults mean no policies are updated, no policy ids are chosen, items go in as allowed
        /// and the items added are files.
        /// </summary>
        public UpdatePolicyInfo()
        {
            this.UpdatePolicies = false;
            this.PolicyIds = new List<int>();
            this.AddAsAllowed = true;
            this.AddType = UpdatePolicyAddType.AddFiles;
        }
    }

    /// <summary>
    /// Has no constructor, so both the dictionary and UpdatePolicyInfo are null until a caller
    /// assigns them.
    /// </summary>
    public class NewlyAddedFilesInfo
    {
        public Dictionary<string, FileInformation> NewlyAddedFiles { get; set; }
        public UpdatePolicyInfo UpdatePolicyInfo { get; set; }
    }

    public enum UpdatePolicyAddType
    {
        AddFiles,
        AddFolder,
        AddPublishers
    }
    #endregion

    #region MVM models

    /// <summary>
    /// One row per file and machine pair with its latest violation time and count; MVPRecord below
    /// has the same shape without the machine.
    /// </summary>
    public class MVMRecord
    {
        public string FileName { get; set; }
        public string MachineName { get; set; }
        public DateTime LastViolation { get; set; }
        public int ViolationsCount { get; set; }
    }

    public class MVPRecord
    {
        public string FileName { get; set; }
        public DateTime LastViolation { get; set; }
        public int ViolationsCount { get; set; }
    }
    #endregion

    #region LEF models

    /// <summary>
    /// EventType and AEAction are raw ints with no enum in this file, so their meaning is fixed
    /// only by the code that fills them.
    /// </summary>
    public class LogRecord
    {
        public int EventType { get; set; }
        public int UserId { get; set; }
        public int MachineId { get; set; }
        public string UserName { get; set; }
        public string ComputerName { get; set; }
        public string FilePath { get; set; }
        public string FileHash { get; set; }
        public DateTime TimeStamp { get; set; }
        public int AEAction { get; set; }
        public string FileName { get; set; }
    }

    #endregion

    #region ECL models

    /// <summary>
    /// Top of a four-level tree, publisher to products to files to versions, each level holding
    /// string-keyed children and its own Enabled flag. None of the Products, Files or Versions
    /// dictionaries is created by a constructor, so each is null until assigned.
    /// </summary>
    [Serializable]
    public class PolicyPublisherInfo
    {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public bool Enabled { get; set; }
        public Dictionary<string, PolicyProductInfo> Products { get; set; }
    }

    [Serializable]
    public class PolicyProductInfo
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public Dictionary<string, PolicyFileInfo> Files { get; set; }
    }

    [Serializable]
    public class PolicyFileInfo
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public Dictionary<string, PolicyFileVersionInfo> Versions { get; set; }
    }

    [Serializable]
    public class PolicyFileVersionInfo
    {
        public string Name { get; set; }
        public string Signature { get; set; }
        public bool Enabled { get; set; }
    }
    #endregion ECL models

    #region Quick Fix Rules models

    /// <summary>
    /// Two parallel lists of policy names and file ids with no constructor, so both start null;
    /// nothing here ties an entry in one list to an entry in the other.
    /// </summary>
    public class InUseFileInfo
    {
        public List<string> PolicyNames { get; set; }
        public List<int> FileIds { get; set; }
    }

    [Serializable]
    public class PublisherRuleInfo
    {
        public string PublisherName { get; set; }
        public string PublisherSerialNo { get; set; }
        public string ProductName { get; set; }
        public string FileName { get; set; }
        public string FileVersion { get; set; }
        public string Signature { get; set; }
        /// <summary>
        /// RulePattern uses an int here too, as PolicyRule.RulePattern does, with no conversion to
        /// RuleTypes in this class.
        /// </summary>
        public int RulePattern { get; set; }
        public string UserName { get; set; }
        public string ComputerName { get; set; }
    }

    #endregion Quick Fix Rules models

    #region User model

    public class UserInfo
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string ComputerName { get; set; }
    }

    #endregion User model

    #region Backward Compatibility models

    /// <summary>
    /// Keeps the action ids and XML-style element names used for the older whitelist and blacklist
    /// formats. The static ActionIds are built once, on first use of the class, from the product id
    /// and the action names, and the parameterless-ActionId constructors below pass them to the
    /// base class.
    /// </summary>
    [Serializable]
    public class BackWardCompatibly
    {
        public static ActionId ApplyWhiteListActionId = new ActionId(AELoadinConstants.AEProductId, "ApplyWhiteList");
        public static ActionId ApplyBlackListActionId = new ActionId(AELoadinConstants.AEProductId, "ApplyBlackList");

        // for BW compatibility
        public const string CFG_ROOT = "ANTIEXECUTABLECONFIG";

        // for WHITELIST
        public const string WL_ROOT = "ANTIEXECUTABLEWHITELIST";
        /// <summary>
        /// Whitelist element names; most share their string values with the BL_ names, so only the
        /// root names and the surrounding context tell a whitelist from a blacklist.
        /// </summary>
        public const string WL_TITLE = "TITLE";
        public const string WL_DESC = "DESCRIPTION";
        public const string WL_ITEMS = "ITEMS";
        public const string WL_DLLITEMS = "DLLITEMS";
        public const string WL_ITEM = "ITEM";
        public const string WL_ITEM_SIGNATURE = "SIGNATURE";
        public const string WL_ITEM_PATHNAME = "PATHNAME";
        public const string WL_ITEM_COMMENT = "COMMENT";
        public const string WL_ITEM_DATE = "DATE";
        public const string WL_ITEM_TRUSTED = "TRUSTED";
        public const string WL_ITEM_TYPE = "TYPE";
        /// <summary>
        /// Same string as WL_ITEM_PATHNAME, so the two constants can't be told apart by value, only
        /// by where they are used.
        /// </summary>
        public const string WL_ACTIVE_PATHNAME = "PATHNAME";
        public const string WL_ITEM_PUBLISHER = "PUBLISHER";
        public const string WL_ITEM_PRODUCTNAME = "PRODUCTNAME";
        public const string WL_ITEM_FILENAME = "FILENAME";
        public const string WL_ITEM_FILEVERSION = "FILEVERSION";
        public const string WL_ITEM_PUBID = "PUBID";

        // for BLACKLIST
        public const string BL_ROOT = "ANTIEXECUTABLEBLACKLIST";
        /// <summary>
        /// Mirrors the whitelist names but has no TRUSTED entry, matching that blacklist items
        /// carry no trusted flag here.
        /// </summary>
        public const string BL_TITLE = "TITLE";
        public const string BL_DESC = "DESCRIPTION";
        public const string BL_ITEMS = "ITEMS";
        public const string BL_DLLITEMS = "DLLITEMS";
        public const string BL_ITEM = "ITEM";
        public const string BL_ITEM_SIGNATURE = "SIGNATURE";
        public const string BL_ITEM_PATHNAME = "PATHNAME";
        public const string BL_ITEM_COMMENT = "COMMENT";
        public const string BL_ITEM_DATE = "DATE";
        public const string BL_ITEM_TYPE = "TYPE";
        public const string BL_ACTIVE_PATHNAME = "PATHNAME";
        public const string BL_ITEM_PUBLISHER = "PUBLISHER";
        public const string BL_ITEM_PRODUCTNAME = "PRODUCTNAME";
        public const string BL_ITEM_FILENAME = "FILENAME";
        public const string BL_ITEM_FILEVERSION = "FILEVERSION";
        public const string BL_ITEM_PUBID = "PUBID";
    }

    /// <summary>
    /// Task action parameters that carry one AEWhiteList plus a hidden flag and a timeout. Two
    /// constructors differ only in whether the caller supplies the ActionId or the stored
    /// ApplyWhiteListActionId is used; both start with a new, empty AEWhiteList.
    /// </summary>
    [Serializable]
    internal class ApplyWhiteListActionParams : TaskActionParams
    {
        private Obvilix.Console.Common.Tracing m_tracer = null;
        public AEWhiteList m_AEWhiteList = null;

        private bool m_bTaskHidden;
        private double m_TaskTimeOutPeriod;

        /// <summary>
        /// Used by Clone. AEWhiteList is a class, so the copy shares the same list object with the
        /// source, and changes made to the list through either one show in both.
        /// </summary>
        public ApplyWhiteListActionParams(ApplyWhiteListActionParams src)
            : base(src)
        {
            this.m_AEWhiteList = src.m_AEWhiteList;
            this.m_bTaskHidden = src.m_bTaskHidden;
            this.m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        public ApplyWhiteListActionParams(ActionId actionId, bool i_bTaskHidden, double i_taskTimeOutPeriod)
            : base(actionId)
        {
            this.m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "ApplyWhiteListActionParams");

            this.m_AEWhiteList = new AEWhiteList();

            this.m_bTaskHidden = i_bTaskHidden;
            this.m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        public ApplyWhiteListActionParams(bool i_bTaskHidden, double i_taskTimeOutPeriod)
            : base(BackWardCompatibly.ApplyWhiteListActionId)
        {
            this.m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "ApplyWhiteListActionParams");

            this.m_AEWhiteList = new AEWhiteList();

            this.m_bTaskHidden = i_bTaskHidden;
            this.m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        /// <summary>
        /// Returns a new instance through the copy constructor, so hidden flag and timeout are
        /// copied by value while the whitelist object is shared.
        /// </summary>
        public override TaskActionParams Clone()
        {
            return new ApplyWhiteListActionParams(this);
        }

        public bool IsTaskHidden
        {
            get
            {
                return this.m_bTaskHidden;
            }

            set
            {
                this.m_bTaskHidden = value;
            }
        }

        /// <summary>
        /// Stored and returned as given, with no check for zero or negative values.
        /// </summary>
        public double TaskTimeOutPeriod
        {
            get
            {
                return this.m_TaskTimeOutPeriod;
            }

            set
            {
                this.m_TaskTimeOutPeriod = value;
            }
        }
    }

    /// <summary>
    /// Blacklist version of the whitelist parameters above, with the same constructor pattern and
    /// the same shared-list behaviour on Clone; here every constructor, the copy constructor
    /// included, creates its own tracer.
    /// </summary>
    [Serializable]
    internal class ApplyBlackListActionParams : TaskActionParams
    {
        private Obvilix.Console.Common.Tracing m_tracer = null;
        public AEBlackList m_AEBlackList = null;

        private bool m_bTaskHidden;
        private double m_TaskTimeOutPeriod;

        public ApplyBlackListActionParams(ApplyBlackListActionParams src)
            : base(src)
        {
            // Reference copy: the clone and the source point to one AEBlackList.
            this.m_AEBlackList = src.m_AEBlackList;
            this.m_bTaskHidden = src.m_bTaskHidden;
            this.m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
            this.m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "ApplyBlackListActionParams");
        }

        public ApplyBlackListActionParams(ActionId actionId, bool i_bTaskHidden, double i_taskTimeOutPeriod)
            : base(actionId)
        {
            this.m_AEBlackList = new AEBlackList();
            this.m_bTaskHidden = i_bTaskHidden;
            this.m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
            this.m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "ApplyBlackListActionParams");
        }

        public ApplyBlackListActionParams(bool i_bTaskHidden, double i_taskTimeOutPeriod)
            : base(BackWardCompatibly.ApplyBlackListActionId)
        {
            this.m_AEBlackList = new AEBlackList();
            this.m_bTaskHidden = i_bTaskHidden;
            this.m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
            this.m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "ApplyBlackListActionParams");
        }

        public override TaskActionParams Clone()
        {
            return new ApplyBlackListActionParams(this);
        }

        public bool IsTaskHidden
        {
            get
            {
                return this.m_bTaskHidden;
            }

            set
            {
                this.m_bTaskHidden = value;
            }
        }

        public double TaskTimeOutPeriod
        {
            get
            {
                return this.m_TaskTimeOutPeriod;
            }

            set
            {
                this.m_TaskTimeOutPeriod = value;
            }
        }
    }

    /// <summary>
    /// Wraps one ANTIEXECUTABLEWHITELIST value behind the WHITELIST property, with no checks on get
    /// or set.
    /// </summary>
    [Serializable]
    public class AEWhiteList
    {
        private ANTIEXECUTABLEWHITELIST m_structAEWhiteList;

        public ANTIEXECUTABLEWHITELIST WHITELIST
        {
            get
            {
                return this.m_structAEWhiteList;
            }
            set
            {
                this.m_structAEWhiteList = value;
            }
        }
    }

    /// <summary>
    /// Blacklist counterpart of AEWhiteList, exposing its value through BLACKLIST with no checks.
    /// </summary>
    [Serializable]
    public class AEBlackList
    {
        private ANTIEXECUTABLEBLACKLIST m_structAEBlackList;

        public ANTIEXECUTABLEBLACKLIST BLACKLIST
        {
            get
            {
                return this.m_structAEBlackList;
            }
            set
            {
                this.m_structAEBlackList = value;
            }
        }
    }

    /// <summary>
    /// A struct, so an item read from an array, list or property is a copy: change a local copy and
    /// write it back, or the change is lost. A default instance has Trusted false and every string
    /// null.
    /// </summary>
    [Serializable]
    public struct _AE_WHITE_LIST_ITEM
    {
        private bool _bTrusted;
        private string _strSignature;
        private string _strPathName;
        private string _strComment;
        private string _strDate;

        private string _strPublisher;
        private string _strProductName;
        private string _strSignFileName;
        private string _strFileVersion;
        private string _strPubID;
        private string _strType;

        /// <summary>
        /// Internal, so code outside this assembly can only get the default instance and fill it
        /// through setters. The ten string-typed or bool arguments map one to one onto the fields
        /// in declaration order, so passing two strings in swapped order compiles and stores them
        /// under the wrong property.
        /// </summary>
        internal _AE_WHITE_LIST_ITEM(bool i_bTrusted,
                string i_strSignature, string i_strPathName,
                string i_strComment, string i_strDate,
                string i_strPublisher, string i_strProductName,
                string i_strSignFileName, string i_strFileVersion, string i_strPubID, string i_strType)
        {
            _bTrusted = i_bTrusted;
            _strSignature = i_strSignature;
            _strPathName = i_strPathName;
            _strComment = i_strComment;
            _strDate = i_strDate;

            _strPublisher = i_strPublisher;
            _strProductName = i_strProductName;
            _strSignFileName = i_strSignFileName;
            _strFileVersion = i_strFileVersion;

            _strPubID = i_strPubID;
            _strType = i_strType;
        }

        public bool Trusted
        {
            get { return _bTrusted; }
            set { _bTrusted = value; }
        }

        public string Signature
        {
            get { return _strSignature; }
            set { _strSignature = value; }
        }

        public string PathName
        {
            get { return _strPathName; }
            set { _strPathName = value; }
        }

        public string Comment
        {
            get { return _strComment; }
            set { _strComment = value; }
        }

        /// <summary>
        /// The date is kept as an unparsed string; no format is checked or enforced here.
        /// </summary>
        public string strDate
        {
            get { return _strDate; }
            set { _strDate = value; }
        }

        public string strPublisher
        {
            get { return _strPublisher; }
            set { _strPublisher = value; }
        }

        public string strProductName
        {
            get { return _strProductName; }
            set { _strProductName = value; }
        }

        public string strSignFileName
        {
            get { return _strSignFileName; }
            set { _strSignFileName = value; }
        }

        public string strFileVersion
        {
            get { return _strFileVersion; }
            set { _strFileVersion = value; }
        }

        public string strPubID
        {
            get { return _strPubID; }
            set { _strPubID = value; }
        }

        public string strType
        {
            get
            {
                return _strType;
            }
            set
            {
                _strType = value;
            }
        }
    }

    #endregion Backward Compatibility Models
}
