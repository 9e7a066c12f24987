/*
 * Collects, in one static class, the fixed values this module shares. These include protection and
 * status codes, status item names, file and folder names, and the XML templates from which reports
 * are built with string.Format. It also declares entry points into a native scanner DLL and
 * OleAut32's SysFreeString. Several properties read the executing assembly's attributes and
 * version and build script paths from them. A group of static fields builds product, group, event,
 * action and status identifiers from one product GUID. Those fields are set once, in textual
 * order, when the class is first touched.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    public static class AELoadinConstants
    {
        #region ProtectionType

        /// <summary>
        /// Protection state codes run from 0 to 3. TEMODE_DEF_ACCESSUSER has the same value 2 as
        /// PROTECTION_MAINTENANCE, so a bare 2 cannot show which of the two was meant.
        /// </summary>
        public const int PROTECTION_OFF = 0;
        public const int PROTECTION_ON = 1;
        public const int PROTECTION_MAINTENANCE = 2;
        public const int PROTECTION_TEM = 3;
        public const int TEMODE_DEF_ACCESSUSER = 2;
        #endregion

        #region Miscellaneous

        public const string tagProduct = "AntiExecutableLoadin";
        public const string AntiExecutableLoadinModuleId = "AntiExecutableLoadin";
        public const string tagWorkstationProductName = "Obvilix Anti-Executable Workstation";
        /// <summary>
        /// A property rather than a const, so callers read it at run time; it always yields
        /// EReleaseType.Public.
        /// </summary>
        public static Obvilix.Console.SDK.EReleaseType ReleaseType
        {
            get
            {
                return EReleaseType.Public;
            }
        }

        public const string AEDefaultConfigFileName = "AEConfig.xml";
        public const string AEReportFormatXsltFileName = @"AeConsoleReportFormat.xslt";
        public const string AEImg_AboutName = @"AE_About.jpg";
        public const string AEImg_SplashName = @"AE_Splash.jpg";
        public const string AEImg_AlertMessageGraphicName = @"AE_AlertMessageGraphic.bmp";
        public const string AEImg_ProdLogo = @"Anti-ExecutableLogo.jpg";
        /// <summary>
        /// Both folder names end in a backslash, so they concatenate directly with a file name,
        /// e.g. AEImagesDir + AEImg_AboutName gives "Images\AE_About.jpg".
        /// </summary>
        public const string AEImagesDir = @"Images\";
        public const string AEXsltDir = @"Xslt\";
        public const string DefaultWksInstallConfigFilepath = "";

        public const string AE_VERSION_EMPTYSTRING = "1700";
        public const int CoreAgentStartedAfterUnInstallation = 1300;

        /// <summary>
        /// Returns EnterpriseEditionLicenseProductCode, currently "AEE", so changing that constant
        /// changes this value too.
        /// </summary>
        public static string FarLabsId
        {
            get
            {
                return (AELoadinConstants.EnterpriseEditionLicenseProductCode);
            }
        }

        public const string aeReportProdImg = @"ObvilixAnti-Executable.jpg";
        public const string HiddenPolicyGroupPrefix = "faehpc-";
        /// <summary>
        /// Each read builds a new list, so a caller that adds or removes entries does not affect
        /// other callers. Entries are lower case with a leading dot, so an extension must be
        /// lower-cased before a case-sensitive Contains will match, e.g. ".DLL".
        /// </summary>
        public static List<String> UnTrustedFileExtension
        {
            get
            {
                return new List<string>() { ".dll", ".jar", ".bat", ".com" };
            }
        }
        /// <summary>
        /// As a mask this bit is 1 &lt;&lt; 6 = 64.
        /// </summary>
        public const int ProductInstalledBitPosition = 6;
        /// <summary>
        /// At this size, 1000 items split into 4 chunks and 1001 items into 5.
        /// </summary>
        public const int MigrationChunkSize = 250;
        public const int AE_STATUS_PAGE_INDEX = 0;
        public const int AE_USER_PAGE_INDEX = 2;
        public const int AE_SETUP_PAGE_INDEX = 4;

        public const string WhiteListEditorName = "WhiteListEditor.exe";
        public const string BlackListEditorName = "BlackListEditor.exe";
        #endregion

        #region Workststion Install/Config
        public const string WksInstallerFolderName = "Workstation Installers";

        #endregion

        #region Help File
        public const string HelpfileName = @"AEHelp.chm";
        /// <summary>
        /// HelpfileRootDir + HelpfileName gives ".\AEHelp.chm", which resolves against the
        /// process's current directory, not the assembly's folder.
        /// </summary>
        public const string HelpfileRootDir = @".\";
        #endregion

        #region DefaultPolicy

        /// <summary>
        /// Concatenated, these give "DefaultPolicy\DefaultPolicyConfig.xml".
        /// </summary>
        public const string aeDefaultPolicyDir = @"DefaultPolicy\";
        public const string aeDefaultolicyName = @"DefaultPolicyConfig.xml";

        #endregion

        #region Status Item Names

        /// <summary>
        /// Status item names that pair with AEProductId, as the StatusItemId fields at the end do
        /// with the same strings.
        /// </summary>
        public const string AEStatusItemName_PolicyId = "PolicyId";
        public const string AEStatusItemName_PolicyTimeStamp = "PolicyTimeStamp";

        public const string AEStatusItemName_Stealth = "StealthMode";
        public const string AEStatusItemName_Protection = "Protection";
        public const string AEStatusItemName_Logging = "Logging";
        public const string AEStatusItemName_License_Type = "License";
        public const string AEStatusItemName_License_Key = "LicenseKey";
        public const string AEStatusItemName_Mouse_Keyboard = "KeyboardMouse";
        public const string AEStatusItemName_Version = "Version";
        public const string AEStatusItemName_DeepFreezeStatus = "DeepFreezeState";
        public const string AEStatusItemName_DFCompatibility = "DFCompatibility";
        public const string AEStatusItemName_FAVCompatibility = "FaveInstalled";

        /// <summary>
        /// AEStatusItem_PolicyId and AEStatusItem_PolicyTimeStamp hold the same strings as
        /// AEStatusItemName_PolicyId and AEStatusItemName_PolicyTimeStamp, so either constant of
        /// each pair matches the same item.
        /// </summary>
        public const string AEStatusItem_StatusFlags = "StatusFlags";
        public const string AEStatusItem_LastEvent = "LastEvent";
        public const string AEStatusItem_PolicyName = "PolicyName";
        public const string AEStatusItem_PolicyId = "PolicyId";
        public const string AEStatusItem_PolicyTimeStamp = "PolicyTimeStamp";

        #endregion

        #region AEConfig

        public const string AEXmlPWDNode = "PASSWORDS";

        #endregion AEConfig

        #region Status Item Value to String Names


        /// <summary>
        /// Each column name is "tbl", then AEProductId's GUID in lower case with '-' turned into
        /// '_', then "_Status_", then a status item name. For example, the GUID plus "_Status_" +
        /// AEStatusItemName_Protection gives this first column. A change to the GUID or to an item
        /// name must be repeated here by hand.
        /// </summary>
        public const string AE_PROTECTION_COLUMN_NAME = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_Protection";
        public const string AE_DFREEZE_STATUS_COLUMN_NAME = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_DeepFreezeState";
        public const string AE_FAV_STATUS_COLUMN_NAME = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_FaveInstalled";
        public const string AE_DFREEZE_DFCOMP_COLUMN_NAME = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_DFCompatibility";
        public const string AE_POLICYID_COLUMN_NAME = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_PolicyId";

        public const int AE_WKT_PROTECTION_ENABLE = 1100;
        public const int AE_WKT_PROTECTION_DISABLE = 1101;
        public const int AE_WKT_PROTECTION_MAINTENANCE = 1102;
        public const int AE_WKT_PROTECTION_TEMODE = 1103;

        /// <summary>
        /// AE_WKT_FAV_COMPATIBLE, AE_WKT_DFCOMPTAIBILITY_STATE and AE_WKT_DFFROZEN_STATE all equal
        /// 1, so each value is meaningful only when read against its own status column.
        /// </summary>
        public const int AE_WKT_DF_VERSION_INCOMPATIBLE = 0;
        public const int AE_WKT_FAV_COMPATIBLE = 1;
        public const int AE_WKT_DFCOMPTAIBILITY_STATE = 1;
        public const int AE_WKT_DFFROZEN_STATE = 1;
        public const int AE_WKT_DF_THAWED_STATE = 2;

        /// <summary>
        /// Durations in minutes, matching the 5, 15, 30, 45 and 60 in the EnableTEM action names
        /// further down.
        /// </summary>
        public const int AE_WKT_TEM_DURATION_5MIN = 5;
        public const int AE_WKT_TEM_DURATION_15MIN = 15;
        public const int AE_WKT_TEM_DURATION_30MIN = 30;
        public const int AE_WKT_TEM_DURATION_45MIN = 45;
        public const int AE_WKT_TEM_DURATION_60MIN = 60;

        public const string AE_ADMINISTRATOR = "AE Administrator";
        public const string AE_TRUSTED_USER = "AE Trusted User";

        public const int IDS_PWD_BELOW_MIN_LIMIT = 4;

        public const int MINOR_VERSION_DEVISENT = 10;

        /// <summary>
        /// A char array, the form string.IndexOfAny accepts, so a whole name can be checked against
        /// all sixteen characters in one call.
        /// </summary>
        public static char[] AE_WKT_USER_NAME_INVALID_CHAR = new char[] { '\\','/', '"', '[', ']', ':', '|', '<', '>', '+', '=', ';', ',', '?', '*', '@' };
        /// <summary>
        /// Begins with a backslash, so appending it to "\\" plus a machine name gives a full WMI
        /// scope path such as \\host\root\cimv2.
        /// </summary>
        public const string Wmi_ManagementPath = @"\root\cimv2";
        // The agent's WMI provider and the methods the initialize task calls on it (the names
        // the other action processors pass to InvokeRemoteMethod).
        public const string AEWMINameSpace = "root\\Obvilix|AntiExecutable_v2|";
        public const string SetLicense = "SetLicense";
        public const string SetConfig = "SetConfig";
        // Root element that marks a configuration as the one that initializes a policy
        // (ReassignPolicyActionProcessor adds the same element).
        public const string PolicyInitializerId = "POLICYINITIALIZER";

        public const string Unknown = "Unknown";
        /// <summary>
        /// 1048576 is 1024 * 1024 bytes, one mebibyte.
        /// </summary>
        public const int MAX_ICON_SIZE = 1048576;
        public const int ALERT_STRING_CHUNK_SIZE = 50000;

        #endregion Status Item Value to String Names

        #region Report Generation

        /// <summary>
        /// Starts and ends with a backslash so it can sit between a base folder and a file name
        /// without extra separators.
        /// </summary>
        public const string antiExecutableDataDir = @"\Obvilix\Obvilix Core 3\Loadins\Anti-Executable\";
        /// <summary>
        /// Needs eleven format arguments, {0} to {10}, and uses {0} twice: once as the title
        /// attribute and once as the first summary value. It leaves reportXml open; a section
        /// header and a matching footer complete the document, e.g. this header, then
        /// aeWksReportHeader, then ActivityReportXml records, then aeReportFooter.
        /// </summary>
        public const string aeReportHeader = "<reportXml title=\"{0}\" docVersion=\"{1}\"><reportTitle>{2}</reportTitle><reportSubTitle>{3}</reportSubTitle><reportPrint>{4}</reportPrint><reportSummary><SummaryTitle>{5}</SummaryTitle><SummaryInfo><SummaryDesc><tagLabel>{6}</tagLabel><Value>{0}</Value></SummaryDesc><SummaryDesc><tagLabel>{7}</tagLabel><Value>{8}</Value></SummaryDesc><SummaryDesc><tagLabel>{9}</tagLabel><Value>{10}</Value></SummaryDesc></SummaryInfo></reportSummary>";
        /// <summary>
        /// Closes LOGDETAILS and WksReportInfo, which aeWksReportHeader opens, and then reportXml,
        /// so it only fits after that header.
        /// </summary>
        public const string aeReportFooter = "</LOGDETAILS></WksReportInfo></reportXml>";

        public const string aeWksReportHeader = "<WksReportInfo><WksReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><colHeader5>{4}</colHeader5><EmptyReportMsg>{5}</EmptyReportMsg></WksReportHeaderInfo><LOGDETAILS>";
        /// <summary>
        /// Opens TEMReportInfo and ReportItems; aeTEMReportFooter closes both and reportXml, with
        /// TEMReportXml records in between.
        /// </summary>
        public const string aeTEMReportHeader = "<TEMReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><SERVERNAMECOL>{4}</SERVERNAMECOL><URL>{5}</URL><EmptyReportMsg>{6}</EmptyReportMsg></ReportHeaderInfo><ReportItems>";
        public const string aeTEMReportFooter = "</ReportItems></TEMReportInfo></reportXml>";
        public const string aeLocalControlListReportHeader = "<LocalControlListReportInfo><LCLReportInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><colHeader5>{4}</colHeader5><colHeader6>{5}</colHeader6><colHeader7>{6}</colHeader7><SERVERNAMECOL>{7}</SERVERNAMECOL><URL>{8}</URL><EmptyReportMsg>{9}</EmptyReportMsg></LCLReportInfo><ReportItems>";
        public const string aeLocalControlListReportFooter = "</ReportItems></LocalControlListReportInfo></reportXml>";
        /// <summary>
        /// Writes TotalViolations as the first child of ReportItems, so {5} must be known before
        /// any MVMReportXml record is appended. The MVP template below follows the same layout.
        /// </summary>
        public const string aeMVMReportHeader = "<MVMReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><EmptyReportMsg>{4}</EmptyReportMsg></ReportHeaderInfo><ReportItems><TotalViolations>{5}</TotalViolations>";
        public const string aeMVMReportFooter = "</ReportItems></MVMReportInfo></reportXml>";
        public const string aeMVPReportHeader = "<MVPReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><EmptyReportMsg>{4}</EmptyReportMsg></ReportHeaderInfo><ReportItems><TotalViolations>{5}</TotalViolations>";
        public const string aeMVPReportFooter = "</ReportItems></MVPReportInfo></reportXml>";
        /// <summary>
        /// Unlike the other section footers, aeCCLFileReportFooter closes only its own element. The
        /// document still needs reportXmlFooter appended, and the publisher section below behaves
        /// the same way.
        /// </summary>
        public const string aeCCLFileReportHeader = "<CentralControlListFileReportInfo><CCLFileReportInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><URL>{3}</URL><colHeader4>{4}</colHeader4><colHeader5>{5}</colHeader5><SERVERNAMECOL>{6}</SERVERNAMECOL><EmptyReportMsg>{7}</EmptyReportMsg></CCLFileReportInfo>";
        public const string aeCCLFileReportFooter = "</CentralControlListFileReportInfo>";
        public const string reportXmlFooter = "</reportXml>";
        public const string aeCCLPublisherReportHeader = "<CentralControlListPublisherReportInfo><CCLPublisherReportInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><colHeader5>{4}</colHeader5><SERVERNAMECOL>{5}</SERVERNAMECOL><EmptyReportMsg>{6}</EmptyReportMsg></CCLPublisherReportInfo>";
        public const string aeCCLPublisherReportFooter = "</CentralControlListPublisherReportInfo>";

        /// <summary>
        /// Slots {0} and {1} fill the allow list's ITEMS and DLLITEMS, and {2} and {3} fill the
        /// block list's. Each slot takes already built ITEM elements, such as those formatted from
        /// aeECLItemNode.
        /// </summary>
        public const string aeLocalECLChildNode = "<LOCALECL><ANTIEXECUTABLEWHITELIST><ITEMS>{0}</ITEMS><DLLITEMS>{1}</DLLITEMS></ANTIEXECUTABLEWHITELIST><ANTIEXECUTABLEBLACKLIST><ITEMS>{2}</ITEMS><DLLITEMS>{3}</DLLITEMS></ANTIEXECUTABLEBLACKLIST></LOCALECL>";

        /// <summary>
        /// Eleven arguments, {0} to {10}, one for each child element in the order written.
        /// </summary>
        public const string aeECLItemNode = "<ITEM><TRUSTED>{0}</TRUSTED><SIGNATURE>{1}</SIGNATURE><PATHNAME>{2}</PATHNAME><DATE>{3}</DATE><COMMENT>{4}</COMMENT><TYPE>{5}</TYPE><PUBLISHER>{6}</PUBLISHER><SERIALNO>{7}</SERIALNO><PRODUCTNAME>{8}</PRODUCTNAME><FILENAME>{9}</FILENAME><FILEVERSION>{10}</FILEVERSION></ITEM>";

        /// <summary>
        /// Leaves ReportItem and LOGDETAILS open. After the records are appended, the caller has to
        /// close both to keep the XML well formed.
        /// </summary>
        public const string tagWksName = "<ReportItem><WksName>{0}</WksName><SERVERNAME>{1}</SERVERNAME><LOGDETAILS>";
        public const string tagItemsFound = "<ItemsFound>{0}</ItemsFound>";
        public const string aeWksMachineName = "MachineName";
        /// <summary>
        /// string.Format inserts arguments verbatim, so any text passed to these record templates
        /// must already be escaped for XML; a raw '&lt;' or '&amp;' would break the report.
        /// </summary>
        public const string ActivityReportXml = "<LOGRECORD><TIMESTAMP>{0}</TIMESTAMP><MACHINEINFO>{1}</MACHINEINFO><USERINFO>{2}</USERINFO><EVENTID>{3}</EVENTID><DESCRIPTION>{4}</DESCRIPTION></LOGRECORD>";
        public const string TEMReportXml = "<LOGRECORD><TIMESTAMP>{0}</TIMESTAMP><FILENAME>{1}</FILENAME><SHA1>{2}</SHA1></LOGRECORD>";
        public const string WksLCLReport = "<LOGRECORD><USERINFO>{0}</USERINFO><TIMESTAMP>{1}</TIMESTAMP><FILENAME>{2}</FILENAME><AEACTION>{3}</AEACTION><PATH>{4}</PATH><SIGNATURE>{5}</SIGNATURE></LOGRECORD>";
        public const string MVMReportXml = "<LOGRECORD><MACINENAME>{0}</MACINENAME><VIOLATIONSCOUNT>{1}</VIOLATIONSCOUNT><LASTVIOLATION>{2}</LASTVIOLATION></LOGRECORD>";
        public const string MVPReportXml = "<LOGRECORD><FILENAME>{0}</FILENAME><VIOLATIONSCOUNT>{1}</VIOLATIONSCOUNT><LASTVIOLATION>{2}</LASTVIOLATION></LOGRECORD>";


        /// <summary>
        /// Bare file names with no folder; callers prefix the directory they live in.
        /// </summary>
        public const string aeBottomImg = "Bottom.gif";
        public const string aeBottomLeftImg = "BottomLeft.gif";
        public const string aeBottomRightImg = "BottomRight.gif";
        public const string aeLeftSideImg = "LeftSide.gif";
        public const string aeRightSideImg = "RightSide.gif";
        public const string aeSpacerImg = "spacer.gif";
        public const string aeTopImg = "Top.gif";
        public const string aeTopLeftImg = "TopLeft.gif";
        public const string aeTopRightImg = "TopRight.gif";
        public const string aePrintImg = "print.gif";

        #endregion

        #region Unmanaged DLL Imports

        /// Return Type: int
        ///i_RootDirs: LPCWSTR->WCHAR*
        ///i_bAEAction: bool
        ///i_bSubFolder: bool
        ///i_bScanDlls: bool
        ///i_Comment: LPCWSTR->WCHAR*
        ///o_bstrEcl: BSTR->WCHAR*
        [DllImport("AEScanner.dll", EntryPoint = "ScanEcl", CharSet = CharSet.Unicode)]
        public static extern int ScanEcl(
            string i_RootDirs,

            bool i_bAEAction,

            bool i_bSubFolder,

            bool i_bScanDlls,

            int i_scanPriority,

            string i_Comment,
            ref IntPtr o_bstrEcl
        );


        #endregion Unmanaged Dll Imports

        #region Managed Dll Imports



        /// <summary>
        /// Without a CharSet these imports take no strings, only IntPtr and bool. By default each
        /// bool is marshalled as a 4-byte Win32 BOOL, both as a return value and by ref. Text comes
        /// back through the raw IntPtr parameters, which the marshaller neither converts nor frees.
        /// ScanEcl's o_bstrEcl is described above as a BSTR, and such a string is released with
        /// SysFreeString.
        /// </summary>
        [DllImport("AEScanner.dll")]
        public static extern bool BrowseFiles(ref IntPtr bstrSelection, ref bool bsubFolders, ref bool bIncludeDlls, ref IntPtr bstrComment);

        [DllImport("AEScanner.dll")]
        public static extern bool BrowsePublishers(ref IntPtr bstrSelection, ref bool bsubFolders, ref IntPtr bstrComment);

        [DllImport("AEScanner.dll")]
        public static extern bool BrowseFolders(ref IntPtr bstrSelection, ref IntPtr bstrComment, ref bool bAeActionAllow);

        [DllImport("AEScanner.dll")]
        public static extern bool BrowseFilesFolders(ref IntPtr bstrSelection, ref bool bsubFolders, ref bool bIncludeDlls, ref bool bAeActionAllow, ref bool bFile);

        /// <summary>
        /// Releases a BSTR allocated by the COM string allocator. Calling it a second time on the
        /// same pointer is not allowed, so it should be called once per string after reading it,
        /// e.g. with Marshal.PtrToStringBSTR.
        /// </summary>
        [DllImport("OleAut32.dll")]
        public static extern void SysFreeString(IntPtr bstrString);

        #endregion //Managed Dll Imports


        #region Application Settings Reader
        /// <summary>
        /// GetExecutingAssembly is the assembly that holds this class, whichever assembly calls it.
        /// Inherited attributes are ignored, and an empty string is returned when the attribute is
        /// absent. The two properties below follow the same pattern.
        /// </summary>
        public static string AssemblyCompany
        {
            get
            {
                // Get the Company property.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public static string AssemblyCopyright
        {
            get
            {
                // Get the Copyright property.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }
        public static string AssemblyProduct
        {
            get
            {
                // Get the Product property.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
        /// <summary>
        /// Gives the assembly's full version string, which also becomes a folder name in the three
        /// script paths below and a suffix in the group names further down.
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Each read rebuilds the path from the assembly's folder. For folder D and version V the
        /// result is
        /// D\Scripts\Database\ReportingDatabase\V\Create\Anti_ExecutableReportingDatabase.sql. The
        /// separators are Windows backslashes.
        /// </summary>
        public static string SQLCreateFilePath
        {
            get
            {
                string filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Scripts\Database\ReportingDatabase\" + AssemblyVersion + @"\Create\Anti_ExecutableReportingDatabase.sql";
                return filePath;
            }
        }

        /// <summary>
        /// Same base path as SQLCreateFilePath, differing only in the Upgrade subfolder and the
        /// file name.
        /// </summary>
        public static string SQLUpgradeFilePath
        {
            get
            {
                string filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Scripts\Database\ReportingDatabase\" + AssemblyVersion + @"\Upgrade\Anti_ExecutableReportingDatabase_v2.sql";
                return filePath;
            }
        }

        /// <summary>
        /// Same base path again, with the stored procedure script directly under the version
        /// folder.
        /// </summary>
        public static string SQLStoredProcFilePath
        {
            get
            {
                string filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Scripts\Database\ReportingDatabase\" + AssemblyVersion + @"\StoreProcedures.sql";
                return filePath;
            }
        }

        #endregion //Application Settings Reader

        #region Product Info

        /// <summary>
        /// The identifiers below are built from this GUID, so it must keep its place above them.
        /// </summary>
        public static ProductId AEProductId = new ProductId(new Guid("{064ABC97-E328-46C6-AAE1-55CD191408B0}"));

        /// <summary>
        /// Evaluated once when the class initializes. For version V the name is
        /// "AEInstalledGroup-V", and AELicenseGroupName follows the same rule.
        /// </summary>
        public static string AEInstalledGroupName = "AEInstalledGroup-" + AssemblyVersion;

        public static string AELicenseGroupName = "AELoadinLicense-" + AssemblyVersion;

        public const int MaxVersionLimit = 50;
        /// <summary>
        /// As a mask this is 1 &lt;&lt; 30 = 1073741824, the highest bit below the sign bit of an
        /// int.
        /// </summary>
        public const int AEUnInitializedBitPosition = 30;

        public const string UnInitializedWorkstationsGroupName = "UnInitializedWorkstations";

        #region License Info
        public const string ServerEnterpriseEditionProductName = "Anti-Executable Server Enterprise";
        public const string EnterpriseEditionProductName = "Anti-Executable Enterprise";
        public const string ServerEditionLicenseProductCode = "ASE";
        public const string EnterpriseEditionLicenseProductCode = "AEE";
        #endregion

        #endregion //Product Info

        #region ObvilixCore Invoke Info's

        /// <summary>
        /// A second product identity, distinct from AEProductId, used when addressing that other
        /// product.
        /// </summary>
        public static ProductId ObvilixCoreProductId = new ProductId(new Guid("B6267655-C0DE-4057-B801-F9FF8612A9C9"));

        #endregion


        #region Miscellaneous

        public static int iMaxVersionStringLength = 20;
        public static int iMaxLicStringLength = 100;

        public static int enabledMaxStringLen = 25;
        public static int enabledMaxStringLen50 = 50;

        public static int iWaitTimeSpanForTask = 1000;

        public static int iStatusPullingTimeDelayInSeconds = 15;

        public static string defaultPolicyName = "Default";
        public static string PolicyExistenceClauseGroupName = "FAEPolicyExistenceClause";
        #endregion
        #region Core Actions

        /// <summary>
        /// Static field initializers run in textual order. This line reads AEProductId, which is
        /// declared higher up; moved above it, the line would read null. The same ordering holds
        /// for the event, action and status fields that follow.
        /// </summary>
        public static GroupId AELoadinGroupId = new GroupId(AEProductId.Guid);

        #endregion Core Actions
        #region RDB

        public static string antiExecutableRDBSchemaVersion = "3";
        public static string RDBServiceName = "RDBService";

        #endregion

        #region Events 

        /// <summary>
        /// Registers seven event ids, all under AEProductId. Each one is cast from an
        /// AEInstalledBaseLoadIn.Events member to uint.
        /// </summary>
        public static List<ProductEventId> lstProductEventId = new List<ProductEventId>
        {
             new ProductEventId(AEProductId, (uint)AEInstalledBaseLoadIn.Events.ValidLicense),
             new ProductEventId(AEProductId, (uint)AEInstalledBaseLoadIn.Events.InValidLicense),
             new ProductEventId(AEProductId, (uint)AEInstalledBaseLoadIn.Events.AEActivated),
             new ProductEventId(AEProductId, (uint)AEInstalledBaseLoadIn.Events.AEDeactivated),
             new ProductEventId(AEProductId,(uint)AEInstalledBaseLoadIn.Events.AEOutOfSync),
             new ProductEventId(AEProductId,(uint)AEInstalledBaseLoadIn.Events.AEAssingPolicyFailed),
             new ProductEventId(AEProductId,(uint)AEInstalledBaseLoadIn.Events.AEAssingPolicyRecovered)
        };
        #endregion Events

        #region Action Identifier

        /// <summary>
        /// Each ActionId pairs AEProductId with a name string, so two fields built with the same
        /// name carry the same pair of values.
        /// </summary>
        public static ActionId KeyboardMouseActionId = new ActionId(AEProductId, "KeyboardMouse");
        public static ActionId EnableKeyboardMouseActionId = new ActionId(AEProductId, "EnableKeyboardMouse");
        public static ActionId DisableKeyboardMouseActionId = new ActionId(AEProductId, "DisableKeyboardMouse");

        public static ActionId ManageAEUsersActionId = new ActionId(AEProductId, "ManageAEUsers");

        public static ActionId ProtectionActionId = new ActionId(AEProductId, "Protection");
        public static ActionId EnableProtectionActionId = new ActionId(AEProductId, "EnableProtection");
        public static ActionId DisableProtectionActionId = new ActionId(AEProductId, "DisableProtection");

        public static ActionId EnableAlertsActionId = new ActionId(AEProductId, "EnableAlert");
        public static ActionId DisableAlertsActionId = new ActionId(AEProductId, "DisableAlert");

        public static ActionId SetLicenseActionId = new ActionId(AEProductId, "SetLicense");


        public static ActionId SetMaintenanceActionId = new ActionId(AEProductId, "SetMaintenanceMode");

        public static ActionId ImmediateApplyWhiteListActionId = new ActionId(AEProductId, "ImmediateApplyWhiteList");

        public static ActionId NewWhiteListActionId = new ActionId(AEProductId, "NewWhiteList");
        public static ActionId OpenWhiteListActionId = new ActionId(AEProductId, "OpenWhiteList");

        public static ActionId NewBlackListActionId = new ActionId(AEProductId, "NewBlackList");
        public static ActionId OpenBlackListActionId = new ActionId(AEProductId, "OpenBlackList");

        public static ActionId UninstallAntiExecutableActionId = new ActionId(AEProductId, "UninstallAntiExecutable");
        public static ActionId UpgradeAntiExecutableActionId = new ActionId(AEProductId, "UpgradeAntiExecutable");

        public static ActionId SetAEConfigActionId = new ActionId(AEProductId, "SetAEConfig");
        public static ActionId GetAEConfigActionId = new ActionId(AEProductId, "GetAEConfig");

        /// <summary>
        /// Built from the same product and name, "SetAEConfig", as SetAEConfigActionId.
        /// </summary>
        public static ActionId ConfigAntiExecutableActionId = new ActionId(AEProductId, "SetAEConfig");


        public static ActionId AEReportActionId = new ActionId(AEProductId, "AEReport");
        public static ActionId TEMReportActionId = new ActionId(AEProductId, "AETEMReport");
        public static ActionId LocalControlListReportActionId = new ActionId(AEProductId, "AELocalControlListReport");
        public static ActionId CCLFileReportActionId = new ActionId(AEProductId, "AECCLFileReport");
        public static ActionId MostViolatedProgReportActionId = new ActionId(AEProductId, "AEMostViolatedProgReport");
        public static ActionId MostViolatedMachineReportActionId = new ActionId(AEProductId, "AEMostViolatedMachineReport");
        public static ActionId CCLPublisherReportActionId = new ActionId(AEProductId, "AECCLPublisherReport");

        /// <summary>
        /// TimeSpan(hours, minutes, seconds), so this is one hour.
        /// </summary>
        public static TimeSpan ActionBehaviour_ActiveTime = new TimeSpan(1, 0, 0);

        /// <summary>
        /// The numbers in these names match the AE_WKT_TEM_DURATION_ constants above.
        /// CustomEnableTEM and DisableTEM carry no duration.
        /// </summary>
        public static ActionId EnableTEM5ActionId = new ActionId(AEProductId, "EnableTEMfor5Minutes");
        public static ActionId EnableTEM15ActionId = new ActionId(AEProductId, "EnableTEMfor15Minutes");
        public static ActionId EnableTEM30ActionId = new ActionId(AEProductId, "EnableTEMfor30Minutes");
        public static ActionId EnableTEM45ActionId = new ActionId(AEProductId, "EnableTEMfor45Minutes");
        public static ActionId EnableTEM60ActionId = new ActionId(AEProductId, "EnableTEMfor60Minutes");
        public static ActionId CustomEnableTEMActionId = new ActionId(AEProductId, "CustomEnableTEM");
        public static ActionId DisableTEMActionId = new ActionId(AEProductId, "DisableTEM");

        public static ActionId AntiExecutableManageCentralList = new ActionId(AEProductId, "ManageCentralList");
        public static ActionId AntiExecutableNewPolicy = new ActionId(AEProductId, "AENewPolicy");

        public static ActionId InitiateLCLScan = new ActionId(AEProductId, "InitiateLCLScan");

        #endregion Action Identifier

        #region Policy Identifier


        /// <summary>
        /// Policy management actions, built the same way as the action ids above.
        /// </summary>
        public static ActionId PolicyControlCenter = new ActionId(AEProductId, "PolicyControlCenter");

        public static ActionId ViewPolicyControlCenter = new ActionId(AEProductId, "ViewPolicyControlCenter");

        public static ActionId NewPolicy = new ActionId(AEProductId, "NewPolicy");

        public static ActionId CopyPolicy = new ActionId(AEProductId, "CopyPolicy");

        public static ActionId RenamePolicy = new ActionId(AEProductId, "RenamePolicy");


        public static ActionId DeletePolicy = new ActionId(AEProductId, "DeletePolicy");

        public static ActionId ImportPolicy = new ActionId(AEProductId, "ImportPolicy");

        public static ActionId ImportPolicyForPowerUser = new ActionId(AEProductId, "ImportPolicyForPowerUser");
        
        public static ActionId ExportPolicy = new ActionId(AEProductId, "ExportPolicy");

        public static ActionId ReassignPolicy = new ActionId(AEProductId, "ReassignPolicy");
        public static ActionId SyncWksPolicy = new ActionId(AEProductId, "SyncWksPolicy");
        #endregion Policy Identifier

        #region tempPolicyidentifier

        /// <summary>
        /// Same pattern, for the action that initializes a client.
        /// </summary>
        public static ActionId InitializeAEClient = new ActionId(AEProductId, "InitializeAEClient");

        #endregion

        #region Status Info Identifier

        /// <summary>
        /// The name literals equal the AEStatusItemName_ and AEStatusItem_ constants above, e.g.
        /// "PolicyId", so changing either side alone makes them differ.
        /// </summary>
        public static StatusItemId m_sidAEVersion = new StatusItemId(AEProductId, "Version");
        public static StatusItemId m_sidAELicenseKey = new StatusItemId(AEProductId, "LicenseKey");
        /// <summary>
        /// Despite its field name, this item is built on the name "Protection", the same string as
        /// AEStatusItemName_Protection.
        /// </summary>
        public static StatusItemId m_sidAEUnInstallEvent = new StatusItemId(AEProductId, "Protection");
        public static StatusItemId m_sidAELastEvent = new StatusItemId(AEProductId, "LastEvent");
        public static StatusItemId m_sidAEPolicyName = new StatusItemId(AEProductId, "PolicyName");
        public static StatusItemId m_sidAEPolicyId = new StatusItemId(AEProductId, "PolicyId");
        public static StatusItemId m_sidAEPolicyTimeStamp = new StatusItemId(AEProductId, "PolicyTimeStamp");

        #endregion //Status Info Identifier
    }
}
