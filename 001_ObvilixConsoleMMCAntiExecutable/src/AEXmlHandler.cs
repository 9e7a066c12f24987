/*
 * Reads and edits an Anti-Executable configuration that is held as XML in memory. The constructor
 * or SetConfigXml loads the text into one XmlDocument and caches its root element. Each property
 * and method then selects a node by an XPath relative to that root and reads or rewrites its text,
 * so a node missing from the loaded text makes reads fall back to a default and writes do nothing.
 * User lists, password entries and whole sections such as LOCALECL are rebuilt or replaced node by
 * node, and callers take the result back out through GetOuterXML or the trimmed copy from
 * GetUserUpdatedXml. The usual order is GetDecryptedFileData to turn the stored file into XML
 * text, then the constructor, then reads and writes, then GetOuterXML, with most members trapping
 * exceptions and tracing them through one shared static tracer instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Obvilix.Console.Common;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

#region theory of operation
/*
 This class handles the parsing and handling of the Anti-Executable XML configuration file
 1.GetAEAdminUsers(out...) This gets a List of admin users configured in the xml file
 2.GetTrustedUsers(out...) This gets a List of trusted users configured in the xml file
 3.SaveAEAdminUsers(List<..>) This sets the entries in <AEAdmins..> section to List user
 4.SaveAETrustedUsers(List<..>) This sets the entries in <AETrustedUsers..> section to List user
 5.ProductTypeCode This property gets the product type Server, pro, etc
 6.MajorVerNo This property gets the product major version
 7.WksVersion This property gets the product version (standard, pro, trial)
 8.MinorVerNo This property gets the product minor version
 9.ExpiryDate is a property which get the expirty date (the day when the license expires)
 10.InstallDate is a property which gets and sets the install date
 11.LicenseKey is a property which gets and sets the license key
 12.GetDecryptedFileData() Decrypts the Xml file "ConfigECL.ecl" in the path passed as parameter
 13.bool MKbdMouseMode is a property which gets and sets the Keyboard mouse mode
 14.bool StealthMode is a property which gets and sets the Stealth mode
 15.bool TEAccessMode is a property which gets and sets the Temporary Excemption mode
 16.int TEAccessModeUser is a property which gets and sets the Temporary Access Mode user
 17.bool TemLogState is a property which gets and sets the Temporary Excemption Logging
 18.int TemLogFiles is a property which gets and sets the Temporary Excemption Log Files count
 19.int TemLogFileSize is a property which gets and sets the Temporary Excemption Log Files Size
 20.GetUserPwdState()/SetUserPwdState() get and set allow password for Admin and Trusted Users
 21.bool MonitorDllState is a property which gets and sets Monitoring of executable .dlls
 22.bool MonitorJARState is a property which gets and sets Monitoring of executable .jar files
 23.SaveLicInfo() This sets the License informnation in the Xml Doc initiated
                when the XmlHandler class is initialised.
 24.GetUserPwd is a function that returns the password present in the xml doc, for the user-type(Admin/Trusted) provided as a parameter
 25.ValidPasswordExists is a function that checked whether a password for user type (admin/trusted) exists
 26.UpdateUserPwd is a function that updates the user password for user type (admin/trusted)
 27.GetOuterXML() Gets the OuterXml of the m_xmldoc (this is used to save once the save operation is done)
 28.IsDLLNodeEmpty() Checks whether the Whitellist/blacklists are empty.
 29.FillECLItem() Called during loading the ConfigECL.ecl file, this method collects the Whitelist/Blacklist items from the XmlNode and fills it up into ECLItem
 30.SetConfigXml(string i_strXML) This method initializes mXmlDoc member with the XML document.

*/
#endregion

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// One instance wraps one loaded document and has no file path of its own; loading the text and
    /// writing the edited text back both happen through the caller, using the static decoder and
    /// GetOuterXML.
    /// </summary>
    public class AEXmlHandler
    {
        #region Local Enum Declaration

        /// <summary>
        /// Names the three values the temporary exemption USERS node may hold. TEAccessModeUser
        /// stores the number as text, so 0, 1 and 2 map to these members in declaration order.
        /// </summary>
        public enum TEMAccessUser
        {
            /// <summary>
            /// Value 0.
            /// </summary>
            TEMUsers,
            /// <summary>
            /// Value 1.
            /// </summary>
            TEModeAEUsers,
            /// <summary>
            /// Value 2, which is also the number the TEAccessModeUser getter returns when nothing
            /// usable is stored.
            /// </summary>
            TEMAEAdmin
        }

        #endregion
        #region local constants
        // Anti-Executable XML Configuration File Constants
        // <AntiExecutableConfig>
        private const string m_strAeConfigRootNode = @"ANTIEXECUTABLECONFIG";
        //  <KbdMouseMode />
        private const string m_strKbdMouseMode = @"KBMOUSEMODE";
        //        <Enabled value="0|1" />
        private const string m_strKbdMouseMode_Enabled = @"ENABLED";
        //  <Applications />
        private const string m_strApplications = @"APPLICATIONS";
        //  <SystemProcesses />
        private const string m_strSystemProcesses = @"SYSTEMPROCESSES";
        //  <MergeUserList />
        private const string m_strMergeUserList = @"MERGEUSERLIST";
        //  <Protection>
        private const string m_strProtection = @"PROTECTION";
        //        <Enabled value="d" />
        private const string m_strProtection_Enabled = "ENABLED";
        //<Keyboard mouse key mode Enabled value="0|1" />
        private const string m_strKeyboardMouse_KeyMEnabled = "KBDMOUSESTATE";

        //        <Reminder>
        private const string m_strReminder = "REMINDER";
        //                  <Enabled value="0|1" />
        private const string m_strReminder_Enabled = "ENABLED";

        //                  <Interval value="ddd" />
        private const string m_strInterval = "INTERVAL";
        //                  <Unit value="" />Days/Hours/Minutes
        private const string m_strUnit = "UNIT";


        //  <LicenseInfo>

        private const string m_strLicenseInfo = @"LICENSEINFO";

        //    <Beta>true | false</Beta>

        private const string m_strLicenseInfo_Beta = "BETA";
        //    <Version value="c" />

        private const string m_strLicenseInfo_Version = "VERSION";
        //    <Key value="xxxx-xxxx-xxxx-xxxx-xxxx" />

        private const string m_strLicenseInfo_Key = "KEY";
        //    <TypeCode value="CCE" />

        private const string m_strLicenseInfo_TypeCode = "TYPECODE";
        //    <MajorVersion value="9.50">

        private const string m_strLicenseInfo_Majorversion = "MAJORVERSION";
        //    <MinorVersion value="b" />

        private const string m_strLicenseInfo_Minorversion = "MINORVERSION";
        //    <InstallDate>

        private const string m_strLicenseInfo_Installdate = "INSTALLDATE";
        //     <LowDateTime value="nnnnnnnn"/>
        private const string m_strLicenseInfo_Installdate_LowDateTime = "LOWDATETIME";
        //     <HighDateTime value="nnnnnnnn"/>
        private const string m_strLicenseInfo_Installdate_Highdatetime = "HIGHDATETIME";
        //    <ExpiryDate>

        private const string m_strLicenseInfo_ExpiryDate = "EXPIRYDATE";
        //     <Edl value="" />
        private const string m_strLicenseInfo_ExpiryDate_EDL = "EDL";
        //     <Edh value="" />
        private const string m_strLicenseInfo_ExpiryDate_EDH = "EDH";

        //  <DFCompatabililtyMode>
        private const string m_strDFCompatabilityMode = @"DFCOMPATIBILITYMODE";
        //         <Enabled value="0|1" />
        private const string m_strDFCompatabilityMode_Enabled = @"ENABLED";
        //         <Percentage value="0|100" />
        private const string m_strDFCompatabilityMode_Percentage = @"PERCENTAGE";

        //	<ActiveWhiteList>
        private const string m_strActiveWhiteList = "ANTIEXECUTABLEWHITELIST";
        //		<PathName>c:\program files|<PathName>
        private const string m_strActiveWhiteListPath = "PATHNAME";
        //		<Description>file|<Description>
        private const string m_strActiveWhiteListDescription = "DESCRIPTION";
        //		<Items>
        private const string m_strActiveWhiteListItems = "ITEMS";
        //		<DLLItems>
        private const string m_strActiveWhiteListDLLItems = "DLLITEMS";

        //	<ActiveBlackList>
        private const string m_strActiveBlackList = "ANTIEXECUTABLEBLACKLIST";
        //		<PathName>c:\program files|<PathName>
        private const string m_strActiveBlackListPath = "PATHNAME";
        //		<Description>file|<Description>
        private const string m_strActiveBlackListDescription = "DESCRIPTION";
        //		<Items>
        private const string m_strActiveBlackListItems = "ITEMS";
        //		<DLLItems>
        private const string m_strActiveBlackListDLLItems = "DLLITEMS";
        //	<AEAdmins>
        private const string m_strAEADmins = @"AEADMINS";
        //	    <User>Administrators|<USer>
        private const string m_strAEADmins_User = @"USER";

        //	<TrustedUsers>
        private const string m_strAETUsers = @"AETRUSTEDUSERS";
        //	    <User>Administrators|<USer>
        private const string m_strAETUsers_User = @"USER";

        //	<Passwords>
        private const string m_strPasswords = @"PASSWORDS";
        /// <summary>
        /// Unlike the element names around it, this is an attribute name on each password element
        /// and is lower case; attribute lookup is case-sensitive, so the file must spell it exactly
        /// enable or the password state methods fail into their catch blocks.
        /// </summary>
        private const string m_strPasswords_Enabled = @"enable";
        //	    <AEPassword>Strinfg encrypted</AEPassword>
        private const string m_strPwd_AEAdmin = @"AEADMIN";
        //	    <AETPassword>Strinfg encrypted</ AETPassword>
        private const string m_strPwd_AETUser = @"AETUSER";


        //  <StealthMode>
        private const string m_strStealthMode = @"STEALTHMODE";
        //         <Enabled value="0|1" />
        private const string m_strStealthMode_Enabled = @"ENABLED";
        //         <PolicyId value="" />
        private const string m_strPolicyId = @"POLICYID";

        //  <AlertMode>
        private const string m_strAltertMode = @"ALERTMODE";
        //         <Enabled value="0|1" />
        private const string m_strAltertMode_Enabled = @"ENABLED";
        //  <System Tray Icon State>
        private const string m_strSysTrayIconMode = @"SYSTRAYICONSTATE";
        //         <Enabled value="0|1" />
        private const string m_strSysTrayIconMode_Enabled = @"ENABLED";

        //  <Splash Window State>
        private const string m_strSplashWindowMode = @"SPLASHWINDOWSTATE";
        //         <Enabled value="0|1" />
        private const string m_strSplashWindowMode_Enabled = @"ENABLED";


        //         <PromptForPassword value="0|1" />
        private const string m_strAltertMode_Promptpwd = @"PROMPTPWD";
        //         <BitmapPath value="path" />
        private const string m_strAltertMode_Bitmappath = @"BITMAPPATH";
        //         <Text value="string" />
        private const string m_strAltertWLMode_Text = @"TEXT";
        /// <summary>
        /// Element under ALERTMODE whose text AlertBLText reads and writes, next to TEXT, which
        /// AlertWLText uses.
        /// </summary>
        private const string m_strAltertBLMode_Text = @"BLTEXT";

        //  <LogMode>
        private const string m_strLogMode = @"LOGMODE";
        //         <Enabled value="0|1" />
        private const string m_strLogMode_Enabled = @"ENABLED";
        //         <ConfigFolderPath value="path"/> log path
        private const string m_strLogMode_Filepath = @"CONFIGFOLDERPATH";
        //         <FileSizeLimit value="" />
        private const string m_strLogMode_Filesizelimit = @"FILESIZELIMIT";
        //         <FileSizeUnit value="GB" />
        private const string m_strLogMode_FilesizeUnit = @"FILESIZEUNIT";
        //  <DFCompatabililtyMode>
        private const string m_strDFCompatibilityMODE = "DFCOMPATIBILITYMODE";
        //         <Enabled value="0|1" />
        private const string m_strDFCompatibilityMODE_Enabled = "ENABLED";
        //  <FAVCompatabililtyMode>
        private const string m_strFAVCompatibilityMODE = "FAVECOMPATIBILITYMODE";
        //         <Enabled value="0|1" />
        private const string m_strFAVCompatibilityMODE_Enabled = "ENABLED";
        //  <TempMode>
        private const string m_strTemMode = @"TEMMODE";
        //         <Access>
        private const string m_strTemMode_Access = @"ACCESS";
        //         <Enabled value="0|1" />
        private const string m_strAccess_Enabled = @"ENABLED";
        //         <Users value="" />
        private const string m_strAccess_Users = @"USERS";
        //         <LOG>
        private const string m_strLog = @"LOG";
        //         <Enabled value="0|1" />
        private const string m_strLog_Enabled = @"ENABLED";
        //         <LogFiles value="" />
        private const string m_strLog_LogFiles = @"LOGFILES";
        //         <FileSize value="" />
        private const string m_strLog_FileSize = @"FILESIZE";

        //   Monitor Dll
        private const string m_strAE_MonitorDll = @"MONITORDLL";
        /// <summary>
        /// Child of MONITORDLL whose text is 1 when set; MonitorDllState builds the same path as a
        /// literal string rather than from these constants.
        /// </summary>
        private const string m_strAE_MonitorDll_Enabled = @"ENABLED";

        //   Monitor JAR
        private const string m_strAE_MonitorJAR = @"MONITORJAR";
        /// <summary>
        /// Child of MONITORJAR read and written by MonitorJARState through a literal path.
        /// </summary>
        private const string m_strAE_MonitorJAR_Enabled = @"ENABLED";

        #endregion

        #region local storage

        // the orgiginal XML and the class-level XML
        private string m_strorgXML;
        /// <summary>
        /// The single live document. It stays null when the constructor got null XML, and in that
        /// case each member that touches it either throws or traces a failure.
        /// </summary>
        private XmlDocument m_xmldoc = null;

        /// <summary>
        /// Cached DocumentElement of m_xmldoc. Every XPath in this class is relative to it, so it
        /// must be refreshed whenever the document is reloaded, which SetConfigXml does.
        /// </summary>
        private XmlNode m_rootNode = null;
        /// <summary>
        /// Static so that the static GetDecryptedFileData can trace; each constructor replaces it,
        /// so all instances share whichever tracer was created last.
        /// </summary>
        private static Tracing m_Tracer;
        /// <summary>
        /// Mirror of the temporary exemption user value, set only when the TEAccessModeUser setter
        /// manages to parse the stored text.
        /// </summary>
        private TEMAccessUser m_AccessUser = 0;

        #endregion

        /// <summary>
        /// Runs before the type is first used, which gives GetDecryptedFileData a tracer even when
        /// no instance has been built yet.
        /// </summary>
        static AEXmlHandler()
        {
            m_Tracer = new Tracing("AntiExecutableLoadin", "AEXmlHandler");
        }

        #region public properties

        /// <summary>
        /// Exposes the whitelist element name so callers can build queries such as the prefix given
        /// to FillECLItem, whose IsAllowed test searches for this same text.
        /// </summary>
        public string tagActiveWhiteList
        {
            get
            {
                return m_strActiveWhiteList;
            }
        }

        /// <summary>
        /// Blacklist counterpart; a query that contains this name and not the whitelist name makes
        /// FillECLItem mark its items as not allowed.
        /// </summary>
        public string tagActiveBlackList
        {
            get
            {
                return m_strActiveBlackList;
            }
        }

        #endregion

        #region public API

        /// <summary>
        /// Description	:Handle the "MergeUserList" node update operation
        /// </summary>
        /// <param name="i_bIsMultipleWksSelected"></param>
        public void HandleMergeNode(bool i_bIsMultipleWksSelected)
        {
            // Removes the first existing MERGEUSERLIST child and then, only for a
            // multi-workstation selection, appends a fresh empty one. Calling with false drops the
            // marker, and calling with true twice in a row still leaves one marker because the
            // second call removes the node the first added.
            try
            {
                string strXpath = m_strMergeUserList;
                XmlNode mergeNode = null;

                // The XPath is the bare element name, so only a direct child of the root is found;
                // a deeper MERGEUSERLIST is left alone.
                mergeNode = m_rootNode.SelectSingleNode(strXpath);
                if (mergeNode != null)
                {
                    m_rootNode.RemoveChild(mergeNode);
                }

                if (i_bIsMultipleWksSelected)
                {
                    XmlNode xmlMergeNode = m_xmldoc.CreateNode(XmlNodeType.Element, m_strMergeUserList, null);
                    // DocumentElement is the same node as m_rootNode, so the marker becomes the
                    // last child of the root. With no document loaded the first lookup throws and
                    // the failure is only traced.
                    m_xmldoc.DocumentElement.AppendChild(xmlMergeNode);
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("AEXmlHandler::InsertMergeNode, Exception : " + ex.Message);
            }
        }

        #region public constructor
        /// <summary>
        /// A null string is the case where no configuration file exists: the document stays null
        /// and later calls fail inside their own catch blocks. Malformed XML makes LoadXml throw
        /// inside SetConfigXml; the catch here traces it and leaves m_rootNode null, so the
        /// instance behaves as if nothing were loaded.
        /// </summary>
        public AEXmlHandler(string i_strXML)
        {
            try
            {
                // Replaces the static tracer made by the type constructor; the new one is shared
                // with every other instance.
                m_Tracer = new Tracing("AntiExecutableLoadin", "AEXmlHandler");
                if (i_strXML == null)
                {
                    // this is the default case when ConfigECL.ecl is not available, no xml doc is allocated
                    m_Tracer.Trace("Invalid Config Xml");
                }
                else
                {
                    m_xmldoc = new XmlDocument();
                    SetConfigXml(i_strXML);
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler()." + ex.Message);
            }
        }

        #endregion

        #region member admin apis
        /// <summary>
        ///  Description: Saves License info
        /// </summary>
        /// <param name="i_strLicenseKey"></param>
        /// <param name="i_lInstallDate"></param>
        /// <returns></returns>
        public void SaveLicInfo(string i_strLicenseKey, long i_lInstallDate)
        {
            // Writes the key first and then the install date split into two halves. Each setter
            // skips its part when its LICENSEINFO child is missing, so one value may be written
            // without the other and no error reaches the caller.
            LicenseKey = i_strLicenseKey;
            InstallDate = i_lInstallDate;
        }

        #region xml read helpers

        /// <summary>
        /// Description: Sets the XML document to be used for reading the current configuration
        /// </summary>
        /// <param name="i_strXML"></param>
        public void SetConfigXml(string i_strXML)
        {
            m_Tracer.Trace("AEXmlHandler::SetConfigXml");
            // Keeps the raw text as passed in, before any edit made through this instance.
            m_strorgXML = i_strXML;

            // Requires m_xmldoc to exist, which only the constructor's non-null branch provides.
            // LoadXml discards any previous content and throws XmlException on malformed text,
            // which this method does not catch.
            m_xmldoc.LoadXml(i_strXML);

            // Must follow LoadXml because the previous root element no longer belongs to the
            // reloaded document.
            m_rootNode = m_xmldoc.DocumentElement;
        }

        /// <summary>
        /// Description: Gets the list of AEAdmin users from ConfigECL.ecl
        /// </summary>
        /// <param name="o_lstAEAdminUsers"></param>
        public void GetAEAdminUsers(out List<AEUserInfo> o_lstAEAdminUsers)
        {
            m_Tracer.Trace("AEXmlHandler::GetAEAdminUsers");
            // The out value is replaced by a list at return, not left null: empty when the section
            // is missing, and partial when a USER element lacks a group attribute, because that
            // lookup throws and the loop stops there.
            o_lstAEAdminUsers = null;

            // Built before the try so that whatever was collected before an exception is still
            // handed back.
            List<AEUserInfo> lstAEAdminUsers = new List<AEUserInfo>();
            try
            {
                string strXpath = null;

                // Path AEADMINS/USER relative to the root, so only direct USER children of a
                // top-level AEADMINS element are found, in document order.
                strXpath = m_strAEADmins + @"/" + m_strAEADmins_User;
                XmlNodeList nodeList = m_rootNode.SelectNodes(strXpath);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    AEUserInfo info = new AEUserInfo();
                    // InnerXml gives the element's content as markup, so an entity such as the
                    // escaped ampersand stays escaped in the returned name; plain names come back
                    // as written.
                    info._AEUser = nodeList[i].InnerXml.ToString();
                    // A group attribute of 0 marks a single user and any other value a group;
                    // SaveAEAdminUsers writes the same encoding back, so true becomes 0.
                    info._bUser = (nodeList[i].Attributes["group"].Value.Equals("0")) ? true : false;
                    lstAEAdminUsers.Add(info);
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::GetAEAdminUsers()." + ex.Message);
            }

            // Assigned after the catch so the caller receives the list in both the success and the
            // failure path.
            o_lstAEAdminUsers = lstAEAdminUsers;
        }

        /// <summary>
        /// Description: Gets the list of Trusted users from ConfigECL.ecl
        /// </summary>
        /// <param name="o_lstAETUsers"></param>
        public void GetTrustedUsers(out List<AEUserInfo> o_lstAETUsers)
        {
            m_Tracer.Trace("AEXmlHandler::GetTrustedUsers");

            // Same flow as GetAEAdminUsers over AETRUSTEDUSERS/USER, with the same outcomes: an
            // empty list when the section is missing, a partial list when a USER element has no
            // group attribute.
            o_lstAETUsers = null;

            List<AEUserInfo> lstAETUsers = new List<AEUserInfo>();
            try
            {
                string strXpath = null;

                strXpath = m_strAETUsers + @"/" + m_strAETUsers_User;
                XmlNodeList nodeList = m_rootNode.SelectNodes(strXpath);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    AEUserInfo info = new AEUserInfo();
                    info._AEUser = nodeList[i].InnerXml.ToString();
                    // Same encoding as the admin list: 0 means an individual user, giving true,
                    // and anything else a group.
                    info._bUser = (nodeList[i].Attributes["group"].Value.Equals("0")) ? true : false;
                    lstAETUsers.Add(info);
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::GetTrustedUsers(). " + ex.Message);
            }
            // Hands back the list built so far whether or not the loop finished.
            o_lstAETUsers = lstAETUsers;
        }

        /// <summary>
        /// Description: Saves list of AEAdmin users in ConfigECL.ecl
        /// </summary>
        /// <param name="lstAEAdminUsers"></param>
        public void SaveAEAdminUsers(List<AEUserInfo> lstAEAdminUsers)
        {
            m_Tracer.Trace("AEXmlHandler::SaveAEAdminUsers");
            try
            {
                XmlNode nodeAdmins = null;

                // The list fully replaces the section: the first existing AEADMINS is removed and
                // a new one is built and appended at the end of the root, so the section moves to
                // the last position among its siblings. Removal happens before the list is walked,
                // so a null list drops the section and the resulting exception is only traced.
                nodeAdmins = m_rootNode.SelectSingleNode(m_strAEADmins);
                if (nodeAdmins != null)
                {
                    m_rootNode.RemoveChild(nodeAdmins);
                }
                XmlElement nodeTmp = null;
                // Created detached from the tree; it only becomes part of the document once all
                // users have been added to it.
                nodeTmp = m_xmldoc.CreateElement(m_strAEADmins);

                XmlNode nodeUser;
                XmlAttribute nodeAttr;
                foreach (AEUserInfo entry in lstAEAdminUsers)
                {
                    // The element name is the literal USER, matching the XPath the readers use;
                    // InnerText escapes any markup characters contained in the name.
                    nodeUser = m_xmldoc.CreateNode(XmlNodeType.Element, @"USER", "");
                    if (nodeUser != null)
                    {
                        nodeUser.InnerText = entry._AEUser;
                        nodeAttr = m_xmldoc.CreateAttribute("group");
                        if (nodeAttr != null)
                        {
                            // The attribute is the inverse of the boolean: an entry with _bUser
                            // true gets group 0 and false gets 1, matching how GetAEAdminUsers
                            // decodes it.
                            nodeAttr.Value = (entry._bUser) ? "0" : "1";
                            nodeUser.Attributes.Append(nodeAttr);
                        }
                        if (nodeTmp != null)
                        {
                            nodeTmp.AppendChild(nodeUser);
                        }
                    }
                }
                if (nodeTmp != null)
                {
                    // Appending to DocumentElement appends to m_rootNode; an empty list still
                    // produces an empty AEADMINS element rather than none.
                    m_xmldoc.DocumentElement.AppendChild(nodeTmp);
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::SaveAEAdminUsers()." + ex.Message);
            }
        }

        /// <summary>
        /// Description: Saves list of Trusted users in ConfigECL.ecl
        /// </summary>
        /// <param name="lstAETUsers"></param>
        public void SaveAETrustedUsers(List<AEUserInfo> lstAETUsers)
        {
            m_Tracer.Trace("AEXmlHandler::SaveAETrustedUsers");
            try
            {
                XmlNode nodeAETUsers = null;

                // Mirrors SaveAEAdminUsers for AETRUSTEDUSERS: remove the first existing section,
                // rebuild it from the list, append it last. A null list leaves the section removed
                // and the failure traced.
                nodeAETUsers = m_rootNode.SelectSingleNode(m_strAETUsers);
                if (nodeAETUsers != null)
                {
                    m_rootNode.RemoveChild(nodeAETUsers);
                }
                XmlElement nodeTmp = m_xmldoc.CreateElement(m_strAETUsers);

                XmlNode nodeUser;
                XmlAttribute nodeAttr;
                foreach (AEUserInfo entry in lstAETUsers)
                {
                    // Same USER element name and group encoding as the admin list, so
                    // GetTrustedUsers reads these entries back unchanged.
                    nodeUser = m_xmldoc.CreateNode(XmlNodeType.Element, @"USER", "");
                    if (nodeUser != null)
                    {
                        nodeUser.InnerText = entry._AEUser;
                        nodeAttr = m_xmldoc.CreateAttribute("group");
                        if (nodeAttr != null)
                        {
                            nodeAttr.Value = (entry._bUser) ? "0" : "1";
                            nodeUser.Attributes.Append(nodeAttr);
                        }
                        if (nodeTmp != null)
                        {
                            nodeTmp.AppendChild(nodeUser);
                        }
                    }
                }
                if (nodeTmp != null)
                {
                    // Even an empty list leaves an empty AETRUSTEDUSERS element, which
                    // GetTrustedUsers reads back as an empty list.
                    m_xmldoc.DocumentElement.AppendChild(nodeTmp);
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::SaveAETrustedUsers()." + ex.Message);
            }
        }

        #endregion

        #endregion

        #region misc
        /// <summary>
        /// Description: Updates the User password in the XML Doc. m_xmldoc.Save() further saves this into the file system
        /// </summary>
        /// <param name="i_strUserType"></param>
        /// <param name="i_strPassword"></param>
        /// <returns></returns>
        public bool UpdateUserPwd(string i_strUserType, string i_strPassword)
        {
            m_Tracer.Trace("AEXmlHandler::UpdateUserPwd");
            // i_strUserType is an element name under PASSWORDS, such as the AEADMIN or AETUSER
            // names defined above, joined into the XPath as given; an empty value returns false
            // before any lookup.
            if (string.IsNullOrEmpty(i_strUserType))
            {
                return false;
            }

            bool fRet = false;
            try
            {
                string strXpath = null;

                // Example: the type AEADMIN gives the path PASSWORDS/AEADMIN, relative to the
                // root.
                strXpath = m_strPasswords + @"/" + i_strUserType;
                string strEncrypted;
                XmlNode nodePwd = null;

                nodePwd = m_rootNode.SelectSingleNode(strXpath);
                if (nodePwd != null)
                {
                    // True is returned whenever the element exists, even when encryption reports
                    // failure, in which case the old stored text stays. The enable attribute is
                    // not touched here; SetUserPwdState handles it.
                    if (MsiHelper.EncryptString(i_strPassword, out strEncrypted))
                    {
                        nodePwd.InnerText = strEncrypted;
                    }
                    fRet = true;
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::UpdateUserPwd(). " + ex.Message);
            }
            return fRet;
        }

        /// <summary>
        /// Description: Gets the Password for UserType (Admin/Trusted) from the XMLDoc
        /// </summary>
        /// <param name="i_strUserType"></param>
        /// <param name="o_strPassword"></param>
        /// <returns></returns>
        public bool GetUserPwd(string i_strUserType, out string o_strPassword)
        {
            m_Tracer.Trace("AEXmlHandler::GetUserPwd");

            // Output starts empty so every return path, including a missing element or a failed
            // decryption, hands back an empty string rather than null.
            o_strPassword = "";
            if (string.IsNullOrEmpty(i_strUserType))
            {
                return false;
            }
            bool fRet = false;
            try
            {
                string strXpath = null;

                strXpath = m_strPasswords + @"/" + i_strUserType;
                XmlNode nodePwd = null;

                // Only the first matching element is used, the same one UpdateUserPwd writes to.
                nodePwd = m_rootNode.SelectSingleNode(strXpath);
                if (nodePwd != null)
                {
                    string strDecrypted;
                    // The stored text is expected in the form UpdateUserPwd writes. True only
                    // means the element was found, so true with an empty output means decryption
                    // failed or nothing was stored.
                    if (MsiHelper.DecryptString(nodePwd.InnerText.ToString(), out strDecrypted))
                    {
                        o_strPassword = strDecrypted;
                    }
                    fRet = true;
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::GetUserPwd(). " + ex.Message);
            }
            return fRet;
        }

        /// <summary>
        /// Description: Gets and checks whether a password exists for the user type (admin/trusted) and whether its enabled
        /// </summary>
        /// <param name="i_strUserType"></param>
        /// <returns></returns>
        public bool ValidPasswordExists(string i_strUserType)
        {
            m_Tracer.Trace("AEXmlHandler::ValidPasswordExists");
            bool fRet = false;

            if (string.IsNullOrEmpty(i_strUserType))
            {
                return fRet;
            }

            try
            {
                string strXpath = null;
                string strValue = null;
                string strEnabled = null;

                strXpath = m_strPasswords + @"/" + i_strUserType;
                XmlNode nodePwd = null;

                // Both conditions must hold: non-empty stored text and an enable attribute other
                // than 0. Any other attribute value counts as enabled, so 2 passes here while
                // GetUserPwdState reports false for it; a missing attribute throws and ends as
                // false.
                nodePwd = m_rootNode.SelectSingleNode(strXpath);
                if (nodePwd != null)
                {
                    strValue = nodePwd.InnerText;
                    // Read straight from the attribute collection by name; with no such attribute
                    // this yields null and the following property access throws into the catch.
                    strEnabled = nodePwd.Attributes[m_strPasswords_Enabled].InnerText;
                    if ((strValue.Length > 0) && (false == strEnabled.Equals("0")))
                    {
                        fRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::ValidPasswordExists(). " + ex.Message);
            }
            return fRet;
        }

        /// <summary>
        /// Description: Gets the publisher's list from ConfigECL.ecl - Supports both - Local ECLs or policy ECLs
        /// </summary>
        /// <param></param>
        /// <returns></returns>
        public List<PolicyPublisherInfo> GetPublishersList(bool bLocalECL)
        {
            m_Tracer.Trace("AEXmlHandler::GetPublishersList");
            List<PolicyPublisherInfo> lstPolicyPublisherInfo = new List<PolicyPublisherInfo>();

            try
            {
                // Selects the local or the policy publisher tree. If the chosen PUBLISHERS node is
                // absent, iterating its children throws and the method returns the empty list.
                string strXpath = (bLocalECL ? "LOCALECL/PUBLISHERS" : "POLICYECL/PUBLISHERS");
                XmlNode PublishersNode = m_rootNode.SelectSingleNode(strXpath);

                // Every child node is read as a publisher. Each level needs its fixed child,
                // PRODUCTS then FILES then VERSIONS, and a missing one throws, which ends the walk
                // with only the publishers already finished in the list.
                foreach (XmlNode PublisherNode in PublishersNode.ChildNodes)
                {
                    PolicyPublisherInfo ppi = new PolicyPublisherInfo();
                    // Only the exact text 1 enables; a missing attribute comes back empty from
                    // GetStringAttribute and so reads as disabled.
                    ppi.Enabled = GetStringAttribute(PublisherNode, "Enabled").Equals("1");
                    ppi.Name = GetStringAttribute(PublisherNode, "Name");
                    ppi.SerialNumber = GetStringAttribute(PublisherNode, "SerialNo");
                    ppi.Products = new Dictionary<string, PolicyProductInfo>();

                    // Looked up by name among the publisher's own children, so PRODUCTS must sit
                    // directly under each publisher element.
                    XmlNode ProductsNode = PublisherNode.SelectSingleNode("PRODUCTS");

                    foreach (XmlNode ProductNode in ProductsNode.ChildNodes)
                    {
                        PolicyProductInfo ppdi = new PolicyProductInfo();

                        ppdi.Files = new Dictionary<string, PolicyFileInfo>();
                        ppdi.Enabled = GetStringAttribute(ProductNode, "Enabled").Equals("1");
                        ppdi.Name = GetStringAttribute(ProductNode, "Name");

                        // FILES must sit directly under each product, just as VERSIONS must under
                        // each file below.
                        XmlNode FilesNode = ProductNode.SelectSingleNode("FILES");
                        foreach (XmlNode FileNode in FilesNode.ChildNodes)
                        {
                            PolicyFileInfo pfi = new PolicyFileInfo();

                            pfi.Enabled = GetStringAttribute(FileNode, "Enabled").Equals("1");
                            pfi.Name = GetStringAttribute(FileNode, "Name");

                            XmlNode FileVersionsNode = FileNode.SelectSingleNode("VERSIONS");
                            pfi.Versions = new Dictionary<string, PolicyFileVersionInfo>();
                            foreach (XmlNode FileVersion in FileVersionsNode.ChildNodes)
                            {
                                PolicyFileVersionInfo pfvi = new PolicyFileVersionInfo();

                                pfvi.Enabled = GetStringAttribute(FileVersion, "Enabled").Equals("1");
                                pfvi.Name = GetStringAttribute(FileVersion, "Name");
                                pfvi.Signature = GetStringAttribute(FileVersion, "SHA1");
                                // Dictionaries are keyed by the Name attribute, so two versions
                                // with the same name make Add throw and the catch returns the list
                                // without that publisher. Example: two VERSIONS children both
                                // named 1.0 drop their whole publisher and every publisher after
                                // it.
                                pfi.Versions.Add(pfvi.Name, pfvi);

                            }
                            // The same keying rule applies to files within a product: a repeated
                            // file name ends the walk.
                            ppdi.Files.Add(pfi.Name, pfi);

                        }

                        // A repeated product name within one publisher ends the walk in the same
                        // way.
                        ppi.Products.Add(ppdi.Name, ppdi);
                    }

                    // A publisher is added only after all its products, files and versions are
                    // built, so the list never holds a half-filled publisher.
                    lstPolicyPublisherInfo.Add(ppi);
                }

            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::GetPublishersList(). " + ex.Message);
            }

            return lstPolicyPublisherInfo;
        }

        /// <summary>
        /// Description: Gets the StringAttribute Value from current XmlNode
        /// </summary>
        /// <param></param>
        /// <returns></returns>
        private string GetStringAttribute(XmlNode CurrentNode, string AttributeName)
        {
            // Returns empty rather than null for a missing attribute, which lets callers chain
            // Equals without a null check. A node with no attribute collection at all, such as a
            // comment, makes the lookup throw to the caller.
            string sResult = "";

            // GetNamedItem matches the attribute name exactly, including case.
            XmlAttribute attributeNode = (XmlAttribute)CurrentNode.Attributes.GetNamedItem(AttributeName);

            if (attributeNode == null)
            {
                return sResult;
            }

            sResult = attributeNode.Value;

            return sResult;
        }

        /// <summary>
        /// Description: Gets the value of "<Enabled>" node from "<XXXXX_Pwd>" node   
        /// </summary>
        /// <param name="i_strUserType"></param>
        /// <returns></returns>
        public bool GetUserPwdState(string i_strUserType)
        {
            m_Tracer.Trace("AEXmlHandler::GetUserPwdState");
            // Only 1 counts as enabled here; a missing element or an empty type gives false, and a
            // missing enable attribute throws into the catch and also gives false.
            bool fRet = false;

            if (string.IsNullOrEmpty(i_strUserType))
            {
                return fRet;
            }
            try
            {
                string strXpath = null;

                strXpath = m_strPasswords + @"/" + i_strUserType;

                XmlNode nodeState = null;

                nodeState = m_rootNode.SelectSingleNode(strXpath);
                if (nodeState != null)
                {
                    // Compared as text, so 1 with surrounding spaces would not match.
                    if (nodeState.Attributes[m_strPasswords_Enabled].InnerText == "1")
                    {
                        fRet = true;
                    }
                    else
                    {
                        fRet = false;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::GetUserPwdState(). " + ex.Message);
            }
            return fRet;
        }

        /// <summary>
        /// Description: Sets the value of "<Enabled>" node for "<XXXX_Pwd>" node
        /// </summary>
        /// <param name="i_strUserType"></param>
        /// <param name="i_bEnable"></param>
        /// <returns></returns>
        public bool SetUserPwdState(string i_strUserType, bool i_bEnable)
        {
            m_Tracer.Trace("AEXmlHandler::SetUserPwdState");
            bool fRet = false;

            if (string.IsNullOrEmpty(i_strUserType))
            {
                return fRet;
            }
            try
            {
                string strXpath = null;

                strXpath = m_strPasswords + @"/" + i_strUserType;

                XmlNode nodeState = null;

                // Writes 1 or 0 into the existing enable attribute. The attribute is never
                // created, so an element without it throws and the method returns false; true
                // comes back once the element is found and written.
                nodeState = m_rootNode.SelectSingleNode(strXpath);
                if (nodeState != null)
                {
                    if (i_bEnable == true)
                    {
                        // GetNamedItem returns the attribute node itself, so setting its InnerText
                        // changes the attribute value in the live document.
                        nodeState.Attributes.GetNamedItem(m_strPasswords_Enabled).InnerText = "1";
                        fRet = true;
                    }
                    else
                    {
                        nodeState.Attributes.GetNamedItem(m_strPasswords_Enabled).InnerText = "0";
                        fRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEXmlHandler::SetUserPwdState(). " + ex.Message);
            }
            return fRet;
        }

        #endregion

        #region Alert settings API

        /// <summary>
        /// Description: Alert Mode Enabled/Disabled (0/1) (Tag-Value pair exists as a part of AEUserClass.cs, which implements IAEUser). 
        /// Refer for Tags: <AlertMode>, <Enabled value=, "<PromptForPassword value=, "<BitmapPath value=" and "<Text value="
        /// </summary>
        public bool AlertModeState
        {
            get
            {
                // The stored flag is inverted: text 0 reads as true and anything else as false,
                // and the setter writes 0 for true and 1 for false, so a round trip keeps the
                // meaning. A missing ALERTMODE/ENABLED node reads as false and ignores writes.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "ALERTMODE/ENABLED";

                    XmlNode nodeAlertModeState = null;

                    nodeAlertModeState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeAlertModeState != null)
                    {
                        if (nodeAlertModeState.InnerText == "0")
                        {
                            fRet = true;
                        }
                        else
                        {
                            fRet = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get AlertModeState. " + ex.Message);
                }

                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "ALERTMODE/ENABLED";

                    XmlNode AlertModeState = null;

                    AlertModeState = m_rootNode.SelectSingleNode(strXpath);
                    if (AlertModeState != null)
                    {
                        if (value == true)
                        {
                            AlertModeState.InnerText = "0";
                        }
                        else
                        {
                            AlertModeState.InnerText = "1";
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set AlertModeState. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: This returns the Protection States 
        /// Refer for Tags:<Protection> = 
        /// 0 - Off
        /// 1 - Standard
        /// 2 - Whitelist
        /// 3 - Blacklist
        /// </summary>
        public int ProtectionState
        {
            get
            {
                // Only the texts 0 to 3 are recognised; any other text, a missing node or a
                // failure returns 0. Example: stored text 2 returns 2, stored text 5 returns 0.
                int Protection_State = 0;

                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/ENABLED";

                    XmlNode nodeProtectionState = null;

                    nodeProtectionState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeProtectionState != null)
                    {
                        // The switch compares the exact text, so leading or trailing spaces fall
                        // to the default of 0.
                        switch (nodeProtectionState.InnerText)
                        {
                            case "0":
                                Protection_State = 0;
                                break;
                            case "1":
                                Protection_State = 1;
                                break;
                            case "2":
                                Protection_State = 2;
                                break;
                            case "3":
                                Protection_State = 3;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get ProtectionState. " + ex.Message);
                }

                return Protection_State;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/ENABLED";

                    XmlNode nodeProtectionState = null;

                    nodeProtectionState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeProtectionState != null)
                    {
                        // Values outside 0 to 3 fall through the switch and leave the stored text
                        // unchanged; a missing node also leaves the document untouched.
                        switch (value)
                        {
                            case 0:
                                nodeProtectionState.InnerText = "0";
                                break;
                            case 1:
                                nodeProtectionState.InnerText = "1";
                                break;
                            case 2:
                                nodeProtectionState.InnerText = "2";
                                break;
                            case 3:
                                nodeProtectionState.InnerText = "3";
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set ProtectionState. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Display Anti-Executable System Tray icon while Anti-Executable is active on the computer 
        /// Refer for Tags:<SysTrayIconState><Enabled value=
        /// </summary>
        public bool SysTrayIconMode
        {
            get
            {
                // Uses the same inverted encoding as AlertModeState: 0 stored means true. Setting
                // true writes 0 and false writes 1, and a missing SYSTRAYICONSTATE/ENABLED node
                // reads as false.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = @"SYSTRAYICONSTATE/ENABLED";

                    XmlNode nodeSysTrayIconMode = null;
                    nodeSysTrayIconMode = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeSysTrayIconMode != null)
                    {
                        if (nodeSysTrayIconMode.InnerText == "0")
                        {
                            fRet = true;
                        }
                        else
                        {
                            fRet = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get SysTrayIconMode. " + ex.Message);
                }

                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = @"SYSTRAYICONSTATE/ENABLED";

                    XmlNode nodeSysTrayIconMode = null;
                    nodeSysTrayIconMode = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeSysTrayIconMode != null)
                    {
                        if (value == true)
                        {
                            nodeSysTrayIconMode.InnerText = "0";
                        }
                        else
                        {
                            nodeSysTrayIconMode.InnerText = "1";
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set SysTrayIconMode. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Enabled/Disables Keyboard/Mouse Lock during Start-up. 
        /// (Tag-Values - m_strProtection/m_strKeyboardMouse_KeyMEnabled
        /// </summary>
        public bool MKbdMouseMode
        {
            get
            {
                // Unlike the alert and tray flags, this one is not inverted: 1 means true. The
                // node lives under PROTECTION next to the protection level; a missing node reads
                // as false and a write to it is skipped.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/KBDMOUSESTATE";

                    XmlNode nodMKbdMouseMode = null;

                    nodMKbdMouseMode = m_rootNode.SelectSingleNode(strXpath);
                    if (nodMKbdMouseMode != null)
                    {
                        if (nodMKbdMouseMode.InnerText == "1")
                        {
                            fRet = true;
                        }
                        else
                        {
                            fRet = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get MKbdMouseMode. " + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "PROTECTION/KBDMOUSESTATE";
                    XmlNode nodMKbdMouseMode = null;

                    nodMKbdMouseMode = m_rootNode.SelectSingleNode(strXpath);
                    if (nodMKbdMouseMode != null)
                    {
                        if (value == true)
                        {
                            nodMKbdMouseMode.InnerText = "1";
                        }
                        else
                        {
                            nodMKbdMouseMode.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set MKbdMouseMode. " + ex.Message);
                }
            }
        }

        #endregion Alert settings API

        #region license settings API

        /// <summary>
        /// Description: Product Type Code which is read from XML Configuration file (<LicenseInfo><TypeCode value=)
        /// </summary>
        public string ProductTypeCode
        {
            get
            {
                // Returns null, not empty, when LICENSEINFO/TYPECODE is absent or the lookup
                // fails; an empty element gives an empty string, so callers can tell the two
                // apart.
                string strValue = null;
                try
                {
                    string strXpath = null;

                    strXpath = "LICENSEINFO/TYPECODE";

                    XmlNode nodeVersion = null;

                    nodeVersion = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeVersion != null)
                    {
                        strValue = nodeVersion.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get ProductTypeCode. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "LICENSEINFO/TYPECODE";
                    XmlNode nodeVersion = null;
                    nodeVersion = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeVersion != null)
                    {
                        // Only existing text is changed; TYPECODE is never created, so with no
                        // such element the value is dropped without an error.
                        nodeVersion.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set ProductTypeCode. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Major Version number which is (e.g. 9.50), read from XML Configuration file (<LicenseInfo><MajorVersion value=)
        /// </summary>
        public string MajorVerNo
        {
            get
            {
                // Read-only and returned as raw text, so a value like 9.50 stays a string with no
                // numeric parsing; null when the element is absent.
                string strValue = null;
                try
                {
                    string strXpath = null;

                    strXpath = "LICENSEINFO/MAJORVERSION";

                    XmlNode nodeVersion = null;

                    nodeVersion = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeVersion != null)
                    {
                        strValue = nodeVersion.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get MajorVerNo. " + ex.Message);
                }
                return strValue;
            }

        }

        /// <summary>
        /// Description: Work station version (e.g. Trial/Stardard/Pro), read from read from XML Configuration file (<LicenseInfo><Version value=)
        /// </summary>
        public string WksVersion
        {
            get
            {
                // Read-only raw text of LICENSEINFO/VERSION; null when the element is missing.
                string strValue = null;
                try
                {
                    string strXpath = null;

                    strXpath = "LICENSEINFO/VERSION";

                    XmlNode nodeVersion = null;

                    nodeVersion = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeVersion != null)
                    {
                        strValue = nodeVersion.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get WksVersion. " + ex.Message);
                }
                return strValue;
            }
        }

        /// <summary>
        /// Description: MinoZ VersionNumber which is alphabet (e.g b), read from XML Configuration file 
        /// (<LicenseInfo><MinorVersion value=)
        /// </summary>
        public string MinorVerNo
        {
            get
            {
                // Read-only raw text of LICENSEINFO/MINORVERSION; null when the element is
                // missing.
                string strValue = null;
                try
                {
                    string strXpath = null;

                    strXpath = "LICENSEINFO/MINORVERSION";

                    XmlNode nodeVersion = null;

                    nodeVersion = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeVersion != null)
                    {
                        strValue = nodeVersion.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get MinorVerNo. " + ex.Message);
                }
                return strValue;
            }
        }

        /// <summary>
        /// Description: This is the last day of license validity, read from XML Configuration file (<LicenseInfo><ExpiryDate>)
        /// </summary>
        public long ExpiryDate
        {
            get
            {
                // Stays 0 when either half is missing, when a half does not parse as a long, or on
                // any other failure; a blank half counts as 0 while its partner is still used.
                long lValue = 0;
                // read the 64bit data
                string strLowDate = null;
                string strHighDate = null;
                try
                {
                    string strXpath = null;

                    strXpath = "LICENSEINFO/EXPIRYDATE/EDL";

                    XmlNode nodeLowDate = null;

                    nodeLowDate = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeLowDate != null)
                    {
                        strLowDate = nodeLowDate.InnerText;
                    }

                    strXpath = "LICENSEINFO/EXPIRYDATE/EDH";
                    nodeLowDate = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeLowDate != null)
                    {
                        strHighDate = nodeLowDate.InnerText;
                    }

                    if ((strLowDate != null) && (strHighDate != null))
                    {
                        long lLow = 0;
                        if (strLowDate.Trim().Length != 0)
                        {
                            // long.Parse rejects text with a sign or digits it cannot read; that
                            // throws, and the whole result falls back to 0 through the catch.
                            lLow = long.Parse(strLowDate);
                        }

                        long lHigh = 0;
                        if (strHighDate.Trim().Length != 0)
                        {
                            lHigh = long.Parse(strHighDate);
                        }

                        // The high half is shifted into the upper 32 bits and the low half is
                        // added. Example: EDH 1 and EDL 5 give 1 times 4294967296 plus 5, which is
                        // 4294967301.
                        lValue = (lHigh << 32) + lLow;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get ExpiryDate. " + ex.Message);
                }

                return lValue;
            }
        }

        /// <summary>
        /// Description: Date of Installation, read from XML Configuration file (<LicenseInfo><InstallDate>)
        /// </summary>
        public long InstallDate
        {
            get
            {
                // Same combination rule as ExpiryDate, applied to LOWDATETIME and HIGHDATETIME
                // under INSTALLDATE.
                long lValue = 0;
                // read the 64bit data
                string strLowDate = null;
                string strHighDate = null;
                try
                {
                    string strXpath = null;

                    strXpath = "LICENSEINFO/INSTALLDATE/LOWDATETIME";

                    XmlNode nodeLowDate = null;

                    nodeLowDate = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeLowDate != null)
                    {
                        strLowDate = nodeLowDate.InnerText;
                    }

                    strXpath = "LICENSEINFO/INSTALLDATE/HIGHDATETIME";
                    nodeLowDate = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeLowDate != null)
                    {
                        strHighDate = nodeLowDate.InnerText;
                    }

                    if ((strLowDate != null) && (strHighDate != null))
                    {
                        long lLow = 0;
                        if (strLowDate.Trim().Length != 0)
                        {
                            lLow = long.Parse(strLowDate);
                        }

                        long lHigh = 0;
                        if (strHighDate.Trim().Length != 0)
                        {
                            lHigh = long.Parse(strHighDate);
                        }

                        // Example: HIGHDATETIME 2 and LOWDATETIME 10 give 2 times 4294967296 plus
                        // 10, which is 8589934602; the setter splits that back into the same two
                        // numbers.
                        lValue = (lHigh << 32) + lLow;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get InstallDate. " + ex.Message);
                }
                return lValue;
            }
            set
            {
                // write the 64bit data
                try
                {
                    string strXpath = null;

                    strXpath = "LICENSEINFO/INSTALLDATE/LOWDATETIME";

                    XmlNode nodeLowDate = null;

                    nodeLowDate = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeLowDate != null)
                    {
                        // Keeps the lower 32 bits as a non-negative decimal. Example: 8589934602
                        // masks to 10.
                        long lLow = value & 0xffffffff;
                        nodeLowDate.InnerText = lLow.ToString();
                    }

                    strXpath = "LICENSEINFO/INSTALLDATE/HIGHDATETIME";

                    nodeLowDate = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeLowDate != null)
                    {
                        // Shifts down and masks so the high part is also written as an unsigned
                        // 32-bit decimal. Example: 8589934602 shifted right by 32 gives 2.
                        long lHigh = (value >> 32) & 0xffffffff;
                        nodeLowDate.InnerText = lHigh.ToString();
                    }

                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set InstallDate. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: License Key value, as read from XML Configuration file (<LicenseInfo><Key value=). This is transformed to a string format.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                // Plain text of LICENSEINFO/KEY with no reformatting in either direction; null
                // when the element is missing.
                string strValue = null;
                try
                {
                    string strXpath = null;

                    strXpath = "LICENSEINFO/KEY";

                    XmlNode nodeVersion = null;

                    nodeVersion = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeVersion != null)
                    {
                        strValue = nodeVersion.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get LicenseKey. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "LICENSEINFO/KEY";

                    XmlNode nodeVersion = null;

                    nodeVersion = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeVersion != null)
                    {
                        // Writes the key exactly as given; a missing KEY element means the value
                        // is dropped.
                        nodeVersion.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set LicenseKey. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: This is used to decrypt the encrypted Xml stored as ConfigECL.ecl
        /// </summary>
        /// <param name="i_strFilePath"></param>
        /// <returns>String value of ConfigECL.ecl (decrypted) filedata</returns>
        public static string GetDecryptedFileData(string i_strFilePath)
        {
            m_Tracer.Trace("AEXmlHandler::GetDecryptedFileData");
            string strData = null;
            // Returns null for an empty path; an unreadable or empty file also ends as null,
            // because the failure, including the byte-order check indexing an empty buffer, lands
            // in the catch before strData is set.
            if (string.IsNullOrEmpty(i_strFilePath))
            {
                return strData;
            }

            try
            {
                if (!string.IsNullOrEmpty(i_strFilePath))
                {
                    byte[] decrypted;
                    // FileShare.ReadWrite lets the file be opened while another process holds it
                    // open for writing.
                    using (FileStream fs = new FileStream(i_strFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        decrypted = new byte[fs.Length];
                        fs.Read(decrypted, 0, (int)fs.Length);
                    }

                    // The xml tag may carry an encoding attribute (utf-16),
                    // hence the offset for data needs to be changed for finding decrypted data.
                    Encoding stringConverter = Encoding.Unicode;

                    // understands BOM and reads the deisred number of  elements
                    int count = 0;

                    // sanity check for BOM
                    if ((decrypted[0] == 0xFF) || (decrypted[0] == 0xFE))
                    {
                        // A leading 0xFF or 0xFE is taken as the start of a two-byte UTF-16 byte
                        // order mark, and those two bytes are skipped before decoding.
                        count = 2;
                    }
                    // The copy holds only the body after the mark; it is used both for decoding
                    // and as the input to decryption.
                    byte[] decryptedTemp = new byte[decrypted.Length - count];

                    Buffer.BlockCopy(decrypted, count, decryptedTemp, 0, decrypted.Length - count);
                    // Encoding.Unicode decodes little-endian UTF-16 at two bytes per character, so
                    // a 20-byte body yields a 10-character string.
                    strData = stringConverter.GetString(decryptedTemp);
                    string str = strData.Substring(0, 10);
                    // True means the text xml is absent from the first ten characters, so the data
                    // is sent for decryption; text that begins with an XML declaration passes the
                    // check and is returned as read. A decoded text shorter than ten characters
                    // makes Substring throw, and the catch then returns the decoded text already
                    // held in strData.
                    bool isDecrypted = (-1 == str.IndexOf("xml"));
                    if (isDecrypted)
                    {
                        AECryptoHelper objAEECrypto = new AECryptoHelper();
                        // Decryption works on the raw bytes after the mark, not on the decoded
                        // string.
                        byte[] dummyDecrypted = objAEECrypto.DecryptData(decryptedTemp);

                        if (dummyDecrypted != null)
                        {
                            // The decrypted bytes are decoded with the same UTF-16 converter; a
                            // null result keeps the earlier decode in strData.
                            strData = stringConverter.GetString(dummyDecrypted);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEConfigUI::GetDecryptedFileData. Reason : " + ex.Message);
            }

            return strData;
        }

        #endregion license settings API

        #region stealth, reminder, windows mode API
        /// <summary>
        /// Description: Stealth mode - this is enabled/disbaled, handledt via <StealthMode><Enabled tag
        /// </summary>
        public bool StealthMode
        {
            get
            {
                // Only text 1 means on. A missing STEALTHMODE/ENABLED node throws when its text is
                // read; the catch traces it and the getter returns false.
                bool fRet = false;

                try
                {
                    string strXpath = null;

                    strXpath = "STEALTHMODE/ENABLED";

                    XmlNode nodeStealthModeState = null;

                    nodeStealthModeState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeStealthModeState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get StealthMode. " + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "STEALTHMODE/ENABLED";

                    XmlNode nodeStealthModeState = null;

                    nodeStealthModeState = m_rootNode.SelectSingleNode(strXpath);
                    // Writes 1 for true and 0 for false; with the node missing the value is
                    // dropped.
                    if (nodeStealthModeState != null)
                    {
                        if (value == true)
                        {
                            nodeStealthModeState.InnerText = "1";
                        }
                        else
                        {
                            nodeStealthModeState.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set StealthMode. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Temporary exemption mode - this is enabled/disbaled, handled via <TemMode><Access><Enabled tag
        /// </summary>
        public bool TEAccessMode
        {
            get
            {
                // Only 1 means on; a missing TEMMODE/ACCESS/ENABLED throws into the catch and
                // reads as false.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/ACCESS/ENABLED";

                    XmlNode nodeAccessModeState = null;

                    nodeAccessModeState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeAccessModeState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get AccessMode." + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/ACCESS/ENABLED";

                    XmlNode nodeAccessModeState = null;

                    nodeAccessModeState = m_rootNode.SelectSingleNode(strXpath);
                    // Writes 1 or 0 into the existing node.
                    if (nodeAccessModeState != null)
                    {
                        if (value == true)
                        {
                            nodeAccessModeState.InnerText = "1";
                        }
                        else
                        {
                            nodeAccessModeState.InnerText = "0";
                        }
                    }
                    else
                    {
                        nodeAccessModeState.InnerText = "1";
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set ReminderState. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Temporary exemption mode user - this is enabled/disbaled via <TemMode>,<Access> and <Users>
        /// </summary>
        public int TEAccessModeUser
        {
            get
            {
                // Defaults to 2 when the USERS text is blank, missing or not an integer, which
                // matches TEMAEAdmin in the enum order. Example: stored text 1 returns 1.
                int nValue = 2;
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/ACCESS/USERS";

                    XmlNode nodeTEAccessModeUser = null;

                    nodeTEAccessModeUser = m_rootNode.SelectSingleNode(strXpath);
                    if ((nodeTEAccessModeUser.InnerText != null) && (nodeTEAccessModeUser.InnerText.Trim().Length != 0))
                    {
                        nValue = int.Parse(nodeTEAccessModeUser.InnerText);
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get TEAccessModeUser. " + ex.Message);
                }
                return nValue;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/ACCESS/USERS";

                    XmlNode nodeTEAccessModeUser = null;

                    nodeTEAccessModeUser = m_rootNode.SelectSingleNode(strXpath);
                    // The number is stored as decimal text, so any int is accepted, including
                    // values no enum member matches.
                    if (nodeTEAccessModeUser != null)
                    {
                        nodeTEAccessModeUser.InnerText = value.ToString();
                    }
                    // Re-reads the text just written and parses it into the enum; Enum.Parse
                    // accepts numeric text, so 1 becomes TEModeAEUsers. With the node missing this
                    // line throws and the failure is only traced, leaving m_AccessUser unchanged.
                    m_AccessUser = (TEMAccessUser)Enum.Parse(typeof(TEMAccessUser), nodeTEAccessModeUser.InnerText, true);
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set TEAccessModeUser. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Temporary exemption logging - this is enabled/disbaled via <TemMode>,<LOG> and <Enabled>
        /// </summary>
        public bool TemLogState
        {
            get
            {
                // Only 1 means on; a missing TEMMODE/LOG/ENABLED node throws into the catch and
                // reads as false.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/LOG/ENABLED";

                    XmlNode nodeTempLogState = null;

                    nodeTempLogState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeTempLogState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get TemLogState." + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/LOG/ENABLED";

                    XmlNode nodeTempLogState = null;

                    nodeTempLogState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeTempLogState != null)
                    {
                        if (value == true)
                        {
                            nodeTempLogState.InnerText = "1";
                        }
                        else
                        {
                            nodeTempLogState.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set TemLogState. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Temporary exemption log file count
        /// </summary>
        public int TemLogFiles
        {
            get
            {
                // Returns 0 when the LOGFILES node is missing, blank or not an int; otherwise the
                // parsed count, so text 5 gives 5.
                int nValue = 0;
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/LOG/LOGFILES";

                    XmlNode nodeTempLogFiles = null;

                    nodeTempLogFiles = m_rootNode.SelectSingleNode(strXpath);

                    // Trim is used only for the emptiness test; int.Parse itself accepts the
                    // surrounding white space.
                    if ((nodeTempLogFiles.InnerText != null) && (nodeTempLogFiles.InnerText.Trim().Length != 0))
                    {
                        nValue = int.Parse(nodeTempLogFiles.InnerText);
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get TempLogFiles. " + ex.Message);
                }
                return nValue;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/LOG/LOGFILES";

                    XmlNode nodeTempLogFiles = null;

                    nodeTempLogFiles = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeTempLogFiles != null)
                    {
                        // Stored as decimal text; the value is not range-checked, so negative
                        // counts are written as they are.
                        nodeTempLogFiles.InnerText = value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set TempLogFiles. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Temporary exemption log file size
        /// </summary>
        public int TemLogFileSize
        {
            get
            {
                // Same rules as TemLogFiles over TEMMODE/LOG/FILESIZE: 0 on a missing, blank or
                // unparsable node, otherwise the parsed int.
                int nValue = 0;
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/LOG/FILESIZE";

                    XmlNode nodeTemLogFileSize = null;

                    nodeTemLogFileSize = m_rootNode.SelectSingleNode(strXpath);

                    if ((nodeTemLogFileSize.InnerText != null) && (nodeTemLogFileSize.InnerText.Trim().Length != 0))
                    {
                        nValue = int.Parse(nodeTemLogFileSize.InnerText);
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: getter ActiveBlackListName. " + ex.Message);
                }
                return nValue;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "TEMMODE/LOG/FILESIZE";

                    XmlNode nodeTemLogFileSize = null;

                    nodeTemLogFileSize = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeTemLogFileSize != null)
                    {
                        // Stored as decimal text with no unit attached; any unit is held
                        // elsewhere.
                        nodeTemLogFileSize.InnerText = value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: getter ActiveBlackListName. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description:  the DLL Monitoring - this is enabled/disbaled via <MonitorDll><Enabled>
        /// </summary>
        public bool MonitorDllState
        {
            get
            {
                // Only 1 enables monitoring; a missing MONITORDLL/ENABLED node throws into the
                // catch and reads as false, and the setter then writes nothing.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "MONITORDLL/ENABLED";

                    XmlNode nodeMonitorDllState = null;

                    nodeMonitorDllState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeMonitorDllState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {

                    m_Tracer.Trace("Failed in AEXmlHandler:: get MonitorDllState. " + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "MONITORDLL/ENABLED";

                    XmlNode nodeMonitorDllState = null;

                    nodeMonitorDllState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeMonitorDllState != null)
                    {
                        if (value == true)
                        {
                            nodeMonitorDllState.InnerText = "1";
                        }
                        else
                        {
                            nodeMonitorDllState.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {

                    m_Tracer.Trace("Failed in AEXmlHandler:: set MonitorDllState. " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Description:  the JAR Monitoring - this is enabled/disbaled via <MonitorJAR><Enabled>
        /// </summary>
        public bool MonitorJARState
        {
            get
            {
                // Only 1 enables monitoring; a missing MONITORJAR/ENABLED node throws into the
                // catch and reads as false, and the setter then writes nothing.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "MONITORJAR/ENABLED";

                    XmlNode nodeMonitorJARState = null;

                    nodeMonitorJARState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeMonitorJARState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {

                    m_Tracer.Trace("Failed in AEXmlHandler:: get MonitorJARState. " + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "MONITORJAR/ENABLED";

                    XmlNode nodeMonitorJARState = null;

                    nodeMonitorJARState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeMonitorJARState != null)
                    {
                        if (value == true)
                        {
                            nodeMonitorJARState.InnerText = "1";
                        }
                        else
                        {
                            nodeMonitorJARState.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {

                    m_Tracer.Trace("Failed in AEXmlHandler:: set MonitorJARState. " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Description:Reminder - this is enabled/disbaled via <Protection><Reminder><Enabled tag
        /// </summary>
        public bool ReminderState
        {
            get
            {
                // Nested under PROTECTION/REMINDER; only 1 reads as true, and a missing node reads
                // as false through the catch.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/REMINDER/ENABLED";

                    XmlNode nodeReminderState = null;

                    nodeReminderState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeReminderState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {

                    m_Tracer.Trace("Failed in AEXmlHandler:: get ReminderState. " + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/REMINDER/ENABLED";

                    XmlNode nodeReminderState = null;

                    nodeReminderState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeReminderState != null)
                    {
                        if (value == true)
                        {
                            nodeReminderState.InnerText = "1";
                        }
                        else
                        {
                            nodeReminderState.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {

                    m_Tracer.Trace("Failed in AEXmlHandler:: set ReminderState. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description:Reminder interval
        /// </summary>
        public string Interval
        {
            get
            {
                // Returned as raw text with no number parsing, so any conversion, and the unit
                // read from Units, are left to the caller; null when absent.
                string strValue = null;
                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/REMINDER/INTERVAL";

                    XmlNode nodeInterval = null;

                    nodeInterval = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeInterval != null)
                    {
                        strValue = nodeInterval.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get Interval. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/REMINDER/INTERVAL";

                    XmlNode nodeInterval = null;

                    nodeInterval = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeInterval != null)
                    {
                        nodeInterval.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set Interval. " + ex.Message);
                }
            }
        }

        /// <summary>
        ///  Description:Reminder - Unit <Unit>
        /// </summary>
        public string Units
        {
            get
            {
                // Raw text of PROTECTION/REMINDER/UNIT, null when absent; the setter does not
                // check the value against any list.
                string strValue = null;
                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/REMINDER/UNIT";

                    XmlNode nodeUnit = null;

                    nodeUnit = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeUnit != null)
                    {
                        strValue = nodeUnit.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get Unit. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "PROTECTION/REMINDER/UNIT";

                    XmlNode nodeUnit = null;

                    nodeUnit = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeUnit != null)
                    {
                        nodeUnit.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set Unit. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Policy ID <PolicyId>
        /// </summary>
        public int PolicyId
        {
            get
            {
                // Read from a POLICYID element directly under the root; a missing element gives 0,
                // and text that is not an integer throws inside int.Parse and also yields 0.
                int nVal = 0;
                try
                {
                    string strXpath = null;

                    strXpath = m_strPolicyId;

                    XmlNode nodePolicyId = null;

                    nodePolicyId = m_rootNode.SelectSingleNode(strXpath);
                    if (nodePolicyId != null)
                    {
                        // Read-only: nothing in this class writes POLICYID, so the value stays
                        // whatever the loaded text held.
                        nVal = int.Parse(nodePolicyId.InnerText);
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get PolicyId. " + ex.Message);
                }
                return nVal;
            }
        }

        /// <summary>
        /// Description: Bitmap path of the alert dialog, tag is <BitmapPath>
        /// </summary>
        public string AlertBmpPath
        {
            get
            {
                // Raw path text from ALERTMODE/BITMAPPATH; the path is neither checked for
                // existence nor normalised.
                string strValue = null;
                try
                {
                    string strXpath = null;

                    strXpath = "ALERTMODE/BITMAPPATH";

                    XmlNode nodeBmpPath = null;

                    nodeBmpPath = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeBmpPath != null)
                    {
                        strValue = nodeBmpPath.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get AlertBmpPath. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "ALERTMODE/BITMAPPATH";

                    XmlNode nodeBmpPath = null;

                    nodeBmpPath = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeBmpPath != null)
                    {
                        nodeBmpPath.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set AlertBmpPath. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Alert Mode Text shown in the dialog message section, TextTag is <Text>
        /// </summary>
        public string AlertWLText
        {
            get
            {
                // Raw text of ALERTMODE/TEXT, null when absent; AlertBLText keeps its separate
                // text in ALERTMODE/BLTEXT, and the setter skips a missing element.
                string strAlertText = null;
                try
                {
                    string strXpath = null;
                    strXpath = "ALERTMODE/TEXT";

                    XmlNode nodePwd = null;

                    nodePwd = m_rootNode.SelectSingleNode(strXpath);
                    if (nodePwd != null)
                    {
                        strAlertText = nodePwd.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get AlertWLText. " + ex.Message);
                }
                return strAlertText;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "ALERTMODE/TEXT";

                    XmlNode nodePwd = null;

                    nodePwd = m_rootNode.SelectSingleNode(strXpath);
                    if (nodePwd != null)
                    {
                        nodePwd.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set AlertWLText. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Counterpart of AlertWLText over ALERTMODE/BLTEXT, with the same null-on-missing read and
        /// skip-on-missing write.
        /// </summary>
        public string AlertBLText
        {
            get
            {
                string strValue = null;
                try
                {
                    string strXpath = null;
                    strXpath = "ALERTMODE/BLTEXT";

                    XmlNode nodePwd = null;

                    nodePwd = m_rootNode.SelectSingleNode(strXpath);
                    if (nodePwd != null)
                    {
                        strValue = nodePwd.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get AlertBLText. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "ALERTMODE/BLTEXT";

                    XmlNode nodePwd = null;

                    nodePwd = m_rootNode.SelectSingleNode(strXpath);
                    if (nodePwd != null)
                    {
                        nodePwd.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set AlertBLText. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Log file statistics section, Log Mode Enable option tag is <LogMode><Enabled>
        /// </summary>
        public bool LogModeState
        {
            get
            {
                // Only 1 reads as true; a missing LOGMODE/ENABLED node throws into the catch and
                // gives false.
                bool fRet = false;
                try
                {
                    string strXpath = null;
                    strXpath = "LOGMODE/ENABLED";

                    XmlNode nodeLogState = null;
                    nodeLogState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeLogState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get LogModeState. " + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "LOGMODE/ENABLED";
                    XmlNode nodeLogState = null;

                    nodeLogState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeLogState != null)
                    {
                        if (value == true)
                        {
                            nodeLogState.InnerText = "1";
                        }
                        else
                        {
                            nodeLogState.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set LogModeState. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Log file Path tag <ConfigFolderPath>
        /// </summary>
        public string LogFilePath
        {
            get
            {
                // Looks up CONFIGFOLDERPATH directly under the root, not under LOGMODE as the size
                // limit and unit are; null when that element is absent.
                string strValue = null;
                try
                {
                    XmlNode nodeLogPath = null;
                    nodeLogPath = m_rootNode.SelectSingleNode(m_strLogMode_Filepath);
                    if (nodeLogPath != null)
                    {
                        strValue = nodeLogPath.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get LogFilePath. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    XmlNode nodeLogPath = null;
                    nodeLogPath = m_rootNode.SelectSingleNode(m_strLogMode_Filepath);
                    if (nodeLogPath != null)
                    {
                        nodeLogPath.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set LogFilePath. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Log file size limit tag is <FileSizeLimit>
        /// </summary>
        public string LogFileSizeLimit
        {
            get
            {
                // Raw text with no unit applied; the unit is stored separately and read through
                // LogFileSizeUnit.
                string strValue = null;
                try
                {
                    string strXpath = null;
                    strXpath = "LOGMODE/FILESIZELIMIT";
                    XmlNode nodeLogSize = null;
                    nodeLogSize = m_rootNode.SelectSingleNode(strXpath);

                    if (nodeLogSize != null)
                    {
                        strValue = nodeLogSize.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get LogFileSizeLimit. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "LOGMODE/FILESIZELIMIT";
                    XmlNode nodeLogSize = null;

                    nodeLogSize = m_rootNode.SelectSingleNode(strXpath);

                    if (nodeLogSize != null)
                    {
                        nodeLogSize.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set LogFileSizeLimit. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: DrawFrame Compatibility mode - Enable option <DFCompatibilityMode><Enabled>
        /// </summary>
        public bool DFCompatibilityMODE
        {
            get
            {
                // Only 1 means on; a missing DFCOMPATIBILITYMODE/ENABLED node reads as false
                // through the catch.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "DFCOMPATIBILITYMODE/ENABLED";

                    XmlNode nodeStealthModeState = null;

                    nodeStealthModeState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeStealthModeState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get DFCompatibilityMODE. " + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "DFCOMPATIBILITYMODE/ENABLED";

                    XmlNode nodeStealthModeState = null;

                    nodeStealthModeState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeStealthModeState != null)
                    {
                        if (value == true)
                        {
                            nodeStealthModeState.InnerText = "1";
                        }
                        else
                        {
                            nodeStealthModeState.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set DFCompatibilityMODE. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: FAV Compatibility mode - Enable option <FAVECompatibilityMode><Enabled>
        /// </summary>
        public bool FAVCompatibilityMODE
        {
            get
            {
                // The element name FAVECOMPATIBILITYMODE must match the file exactly, since XPath
                // is case- and spelling-sensitive; only 1 means on.
                bool fRet = false;
                try
                {
                    string strXpath = null;

                    strXpath = "FAVECOMPATIBILITYMODE/ENABLED";

                    XmlNode nodeStealthModeState = null;

                    nodeStealthModeState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeStealthModeState.InnerText == "1")
                    {
                        fRet = true;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get FAVCompatibilityMODE. " + ex.Message);
                }
                return fRet;
            }
            set
            {
                try
                {
                    string strXpath = null;

                    strXpath = "FAVECOMPATIBILITYMODE/ENABLED";

                    XmlNode nodeStealthModeState = null;

                    nodeStealthModeState = m_rootNode.SelectSingleNode(strXpath);
                    if (nodeStealthModeState != null)
                    {
                        if (value == true)
                        {
                            nodeStealthModeState.InnerText = "1";
                        }
                        else
                        {
                            nodeStealthModeState.InnerText = "0";
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set FAVCompatibilityMODE. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Description: Log file size unit size tag is <FileSizeUnit>
        /// </summary>
        public string LogFileSizeUnit
        {
            get
            {
                // Raw text of LOGMODE/FILESIZEUNIT; null when absent, and the setter only changes
                // an existing element.
                string strValue = null;
                try
                {
                    string strXpath = null;
                    strXpath = "LOGMODE/FILESIZEUNIT";
                    XmlNode nodeLogSizeUnit = null;
                    nodeLogSizeUnit = m_rootNode.SelectSingleNode(strXpath);

                    if (nodeLogSizeUnit != null)
                    {
                        strValue = nodeLogSizeUnit.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: get LogFileSizeUnit. " + ex.Message);
                }
                return strValue;
            }
            set
            {
                try
                {
                    string strXpath = null;
                    strXpath = "LOGMODE/FILESIZEUNIT";
                    XmlNode nodeLogSizeUnit = null;

                    nodeLogSizeUnit = m_rootNode.SelectSingleNode(strXpath);

                    if (nodeLogSizeUnit != null)
                    {
                        nodeLogSizeUnit.InnerText = value;
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Trace("Failed in AEXmlHandler:: set LogFileSizeUnit. " + ex.Message);
                }
            }
        }

        #endregion stealth, reminder, windows mode API

        #region xml state

        /// <summary>
        /// Description: The settings are in <m_xmldoc>, this is used to get entire contents of m_xmldoc variable 
        /// </summary>
        /// <returns></returns>
        public string GetOuterXML()
        {
            m_Tracer.Trace("AEXmlHandler::GetOuterXML");
            // Serialises the whole current document, including every edit made through this
            // instance; nothing is written to disk here. With no document loaded m_xmldoc is null
            // and this throws to the caller, since there is no catch.
            return m_xmldoc.OuterXml;
        }
        #endregion xml state

        #region support API to BinaryConfigHandler class

        /// <summary>
        /// Description: HandlerBinaryConfig class uses this to check whether the DLLItems are empty = prior to doing any operations
        /// </summary>
        /// <returns></returns>
        public bool IsDLLNodeEmpty()
        {
            // Returns false as soon as either LOCALECL whitelist or blacklist DLLITEMS has any
            // child node. A comment child counts here, unlike in FillECLItem, which skips
            // comments; missing nodes count as empty.
            bool retVal = true;
            //test for trusted dll items node
            string strWhiteDllNode = "LOCALECL/ANTIEXECUTABLEWHITELIST/DLLITEMS";
            // Needs a loaded document; with m_rootNode null this throws to the caller.
            XmlNode whitelistDLLNode = m_rootNode.SelectSingleNode(strWhiteDllNode);
            //test for blocked dll items node
            strWhiteDllNode = "LOCALECL/ANTIEXECUTABLEBLACKLIST/DLLITEMS";
            XmlNode blacklistDLLNode = m_rootNode.SelectSingleNode(strWhiteDllNode);
            // HasChildNodes already implies a count of at least one, so each side is true exactly
            // when the node exists and has a child.
            if ((whitelistDLLNode != null && whitelistDLLNode.HasChildNodes && whitelistDLLNode.ChildNodes.Count >= 1)
                || (blacklistDLLNode != null && blacklistDLLNode.HasChildNodes && blacklistDLLNode.ChildNodes.Count >= 1))
            {
                retVal = false;//some dll node information found
            }
            return retVal;
        }

        /// <summary>
        /// Description: Called during loading the ConfigECL.ecl file, this method collects the Whitelist/Blacklist items from the XmlNode
        ///              and fills it up into ECLItem
        /// </summary>
        /// <param name="objECL"></param>
        /// <param name="strQuery"></param>
        /// <param name="bIsDLLItems"></param>
        public void FillECLItem(ref List<ConfigECLItem> objECL, string strQuery, bool bIsDLLItems)
        {
            try
            {
                XmlNode dicItems = null;
                // strQuery is a prefix that must end with a slash, since DLLITEMS or ITEMS is
                // appended directly. Example: LOCALECL/ANTIEXECUTABLEWHITELIST/ selects
                // LOCALECL/ANTIEXECUTABLEWHITELIST/ITEMS.
                if (bIsDLLItems)
                {
                    dicItems = m_rootNode.SelectSingleNode(strQuery + "DLLITEMS");// dll node 
                }
                else
                {
                    dicItems = m_rootNode.SelectSingleNode(strQuery + "ITEMS");//non dll node					
                }
                // A missing or childless node adds nothing and raises no error.
                if (dicItems != null && dicItems.HasChildNodes && dicItems.ChildNodes.Count >= 1)
                {
                    int noOfChildNodes = dicItems.ChildNodes.Count;
                    XmlNodeList lstChildNodes = dicItems.ChildNodes;
                    // Items are appended to the caller's list, which is never cleared, so one call
                    // for ITEMS and one for DLLITEMS collect both into one list; a failure
                    // part-way keeps the items already added.
                    for (int iCntr = 0; iCntr < noOfChildNodes; iCntr++)
                    {
                        //skip the comment node
                        string localname = lstChildNodes[iCntr].LocalName;
                        // Comments are skipped by name so that a commented-out entry in the file
                        // does not become an empty item.
                        if (localname.Equals("#comment"))
                        {
                            continue;
                        }
                        XmlNode curNode = lstChildNodes[iCntr];
                        ConfigECLItem tempObj = new ConfigECLItem();
                        // Each field is read from a direct child of the item element; any missing
                        // child leaves that field at its default.
                        XmlNode mTempXmlNode = curNode.SelectSingleNode("TRUSTED");
                        if (mTempXmlNode != null)
                        {
                            // Only 1 counts as trusted; any other text gives 0, and with no
                            // TRUSTED child the item keeps its default.
                            tempObj.Trusted = mTempXmlNode.InnerText.Equals("1") ? 1 : 0;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("SIGNATURE");
                        if (mTempXmlNode != null)
                        {
                            tempObj.Signature = mTempXmlNode.InnerText;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("PATHNAME");
                        if (mTempXmlNode != null)
                        {
                            tempObj.PathName = mTempXmlNode.InnerText;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("DATE");
                        if (mTempXmlNode != null)
                        {
                            tempObj.DateAdded = mTempXmlNode.InnerText;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("COMMENT");
                        if (mTempXmlNode != null)
                        {
                            tempObj.Comment = mTempXmlNode.InnerText;
                        }

                        //find the type of file
                        mTempXmlNode = curNode.SelectSingleNode("TYPE");
                        if (mTempXmlNode != null)
                        {
                            tempObj.Type = mTempXmlNode.InnerText;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("PUBLISHER");
                        if (mTempXmlNode != null)
                        {
                            tempObj.Publisher = mTempXmlNode.InnerText;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("SERIALNO");
                        if (mTempXmlNode != null)
                        {
                            // SERIALNO is stored into FileVersion, and FILEVERSION below writes
                            // the same field, so when both are present the FILEVERSION text wins.
                            tempObj.FileVersion = mTempXmlNode.InnerText;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("PRODUCTNAME");
                        if (mTempXmlNode != null)
                        {
                            tempObj.ProductName = mTempXmlNode.InnerText;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("FILENAME");
                        if (mTempXmlNode != null)
                        {
                            tempObj.FileName = mTempXmlNode.InnerText;
                        }

                        mTempXmlNode = curNode.SelectSingleNode("FILEVERSION");
                        if (mTempXmlNode != null)
                        {
                            tempObj.FileVersion = mTempXmlNode.InnerText;
                        }

                        // The extension test is exact and case-sensitive: C:\Tools\a.dll is a DLL
                        // but C:\Tools\A.DLL is not, and whether the item came from ITEMS or
                        // DLLITEMS plays no part.
                        tempObj.IsDLL = ((tempObj.PathName != null) && (Path.GetExtension(tempObj.PathName).Equals(".dll"))) ? true : false;

                        // Allowed status is taken from the query text alone: any prefix containing
                        // ANTIEXECUTABLEWHITELIST marks the item allowed, and every other prefix,
                        // including blacklist queries, marks it not allowed.
                        tempObj.IsAllowed = (strQuery.Contains(m_strActiveWhiteList)) ? true : false;
                        // Added in document order, so the list follows the order of entries in the
                        // file.
                        objECL.Add(tempObj);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("AEXmlHandler::GetAEWhiteList, Exception : " + ex.Message);
            }
        }

        #endregion
        #endregion

        #region internal API

        /// <summary>
        /// Description: This functions is used to update the LocalECL with the ECL files generated from the ECL WorkDialog
        /// </summary>
        /// <param name="strListXml"></param>
        /// <returns></returns>
        internal bool UpdateLocalECL(string strListXml)
        {
            bool retVal = false;
            try
            {
                // An empty or null string is ignored. Otherwise the root element of the given XML
                // supplies the new children of LOCALECL.
                if (string.IsNullOrEmpty(strListXml))
                {
                    return retVal;
                }

                XmlDocument tmpXmlDocument = new XmlDocument();
                // The text is parsed into a separate document first so that malformed input throws
                // here, before LOCALECL is touched.
                tmpXmlDocument.LoadXml(strListXml);

                XmlNode DummyNode = tmpXmlDocument.DocumentElement;
                if (DummyNode != null)
                {
                    // Setting InnerXml parses the markup into m_xmldoc, so nodes need no import
                    // between documents. Only the contents are replaced: LOCALECL keeps its own
                    // attributes and the incoming root's name and attributes are dropped. If
                    // LOCALECL is missing this throws, and the catch leaves the document
                    // unchanged.
                    m_rootNode.SelectSingleNode("LOCALECL").InnerXml = DummyNode.InnerXml;
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("AEXmlHandler::UpdateLocalECL, Exception : " + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Description: This functions is used to update the Merge information
        /// </summary>
        /// <param name="strMMInfo"></param>
        /// <returns></returns>
        internal bool UpdateMMInfo(string strMMInfo)
        {
            bool retVal = false;
            try
            {
                string strXpath = @"MMINFO";

                // Same replacement as UpdateLocalECL, aimed at a top-level MMINFO element;
                // malformed input makes LoadXml throw and is only traced.
                if (string.IsNullOrEmpty(strMMInfo))
                {
                    return retVal;
                }

                XmlDocument tmpXmlDocument = new XmlDocument();
                tmpXmlDocument.LoadXml(strMMInfo);
                XmlNode DummyNode = tmpXmlDocument.DocumentElement;
                if (DummyNode != null)
                {
                    // Replaces only the contents of the first MMINFO under the root; a missing
                    // MMINFO throws into the catch with the document unchanged.
                    m_rootNode.SelectSingleNode(strXpath).InnerXml = DummyNode.InnerXml;
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("AEXmlHandler::UpdateMMInfo, Exception : " + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Description: Returns the Userspecified updated xml. The entire configuration file is scrubbed to isolate
        ///              usermodified information.
        /// </summary>
        /// <returns></returns>
        internal string GetUserUpdatedXml()
        {
            // Builds a detached root that is never attached to m_xmldoc, so the live document is
            // not changed; only the admin, trusted-user and password sections go into it, in that
            // order.
            XmlNode nodeRoot = m_xmldoc.CreateNode(XmlNodeType.Element, m_strAeConfigRootNode, "");

            XmlNode tempNode = null;
            //group of users with admin priv
            tempNode = m_rootNode.SelectSingleNode(m_strAEADmins);
            if (tempNode != null)
            {
                // Clone copies the whole subtree, so later edits to the live sections do not
                // affect the returned text. A missing section is left out, and with none present
                // the result is an empty ANTIEXECUTABLECONFIG element.
                nodeRoot.AppendChild(tempNode.Clone());
            }
            //group of users considered as trusted
            tempNode = m_rootNode.SelectSingleNode(m_strAETUsers);
            if (tempNode != null)
            {
                nodeRoot.AppendChild(tempNode.Clone());
            }
            //pwds for both the groups
            tempNode = m_rootNode.SelectSingleNode(m_strPasswords);
            if (tempNode != null)
            {
                nodeRoot.AppendChild(tempNode.Clone());
            }
            // The returned text holds only the sections copied above; the rest of the
            // configuration has to come from GetOuterXML.
            return nodeRoot.OuterXml;
        }

        #endregion
    }
}
