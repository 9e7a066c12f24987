/*
 * Converts an anti-executable configuration between XML text and an in-memory object, in both
 * directions. Loading starts at FromXmlPath or FromXmlString, which parse the XML and pass the
 * document element to FromXml. FromXml reads each section with paths relative to that root and
 * hands most sections to Fill* helpers that write into the private fields. ToXml goes the other
 * way: Create* helpers build an ANTIEXECUTABLECONFIG document from the same fields, and ToXml
 * returns its text. IsManageAEUsers must be set before either direction, because when it is true
 * only the passwords, trusted users and admins are read or written. Exceptions in loading and
 * saving are traced through m_Tracer and swallowed, so the object keeps whatever was filled before
 * the failure.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Serializable marks the whole object graph, including the tracer field, for the
    /// formatter-based .NET serializers; XML persistence goes through FromXml and ToXml instead.
    /// </summary>
    [Serializable]
    public class AEConfiguration
    {
        /// <summary>
        /// Shared by every catch block in the class. Each message starts with a class::method
        /// prefix, so a logged exception can be traced to the step that failed.
        /// </summary>
        Obvilix.Console.Common.Tracing m_Tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "AEConfigConversion");

        /// <summary>
        /// Internal, so only code in the same assembly can create instances. Every collection and
        /// nested settings object is created here, so the Fill* helpers can append and the Create*
        /// helpers can enumerate without null checks. _ConfigFolderPath stays null, which
        /// CreateConfigFolderPathNode treats as "write nothing".
        /// </summary>
        internal AEConfiguration()
        {
            _LicInfo = new LICENSEINFO();
            _Protection = new PROTECTION();
            _TEMode = new TEMode();
            _Passwords = new PASSWORDS();
            _LogMode = new Log();
            _AlertMode = new ALERTMODE();
            _DFCompMode = new DFCOMPATIBILITYMODE();
            _AEApplication = new List<string>();
            _NewAEAdminUser = new List<AEUserInfo>();
            _NewAETrustedUser = new List<AEUserInfo>();
            _LocalAEWL = new ExecutionCtrlList();
            _LocalAEBL = new ExecutionCtrlList();
            _PolicyAEWL = new ExecutionCtrlList();
            _PolicyAEBL = new ExecutionCtrlList();
            _AEPublishers = new List<string>();
            _LocalECLPublisher = new List<PolicyPublisherInfo>();
            _PolicyECLPublisher = new List<PolicyPublisherInfo>();
            // The MMINFO values start as false and empty strings, so ToXml writes "0" and empty
            // text for them when nothing has been loaded.
            _MModeAddToECL = false;
            _MModeIncludeDLL = false;
            _MModePolicyStatus = false;
            _MModePolicyIdList = "";
            _MModeComment = "";
        }

        /// <summary>
        /// Loads a file and hands its root to FromXml. A missing file or malformed XML throws
        /// inside Load; the error is traced and swallowed, and no field changes.
        /// </summary>
        public void FromXmlPath(string i_strFilePath)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the loader does not fetch external resources such as DTDs or
                // external entities that the file refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(i_strFilePath);
                XmlNode rootNode = xmlDoc.DocumentElement;

                // Only the document element is passed on. Every query in FromXml is relative to
                // it, so the root element's own name is never checked.
                FromXml(rootNode);
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::FromXmlPath, Exception : " + ex.Message); }
        }

        /// <summary>
        /// Same as FromXmlPath, but parses XML text held in memory. Malformed text makes LoadXml
        /// throw before anything is read, so the object stays unchanged.
        /// </summary>
        public void FromXmlString(string i_strXML)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(i_strXML);
                XmlNode rootNode = xmlDoc.DocumentElement;

                FromXml(rootNode);
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::FromXmlString, Exception : " + ex.Message); }
        }

        /// <summary>
        /// Public so a caller that already holds a parsed node can load from it directly. The steps
        /// run in sequence inside one try block, so an exception in any step skips every step after
        /// it, including the password and user sections at the end. Lists are appended to, never
        /// cleared, so calling this twice on one instance duplicates applications, publishers,
        /// users and ECL items.
        /// </summary>
        public void FromXml(XmlNode rootNode)
        {
            try
            {
                // In user-management mode the general settings, lists and both ECLs are skipped,
                // and only the three user-related sections at the end are read.
                if (!IsManageAEUsers)
                {
                    _ConfigFolderPath = GetInnerText(rootNode, "CONFIGFOLDERPATH");

                    // TryParse writes 0 on failure. A missing element gives "" from GetInnerText,
                    // so "abc" and a missing CONFIGVERSION both leave _ConfigVersion at 0 rather
                    // than throwing.
                    int.TryParse(GetInnerText(rootNode, "CONFIGVERSION"), out _ConfigVersion);

                    // These helpers call int.Parse without their own catch. Non-numeric text such
                    // as "ten" throws a FormatException that jumps straight to the catch block
                    // below, so every later section is left unread.
                    FillLicenseInfo(rootNode);
                    FillProtectionState(rootNode);
                    FillTEModeState(rootNode);

                    // A flag is true only when the text is exactly "1". "true", " 1" and a missing
                    // element all give false. GetInnerText never returns null, so calling Equals
                    // here cannot fail.
                    _MModeAddToECL = GetInnerText(rootNode, "MMINFO/ADDTOCECL").Equals("1");
                    _MModeIncludeDLL = GetInnerText(rootNode, "MMINFO/INCLUDEDLL").Equals("1");
                    _MModePolicyStatus = GetInnerText(rootNode, "MMINFO/POLICYSTATUS").Equals("1");
                    // Copied verbatim; a missing element yields an empty string.
                    _MModePolicyIdList = GetInnerText(rootNode, "MMINFO/POLICYLIST");
                    _MModeComment = GetInnerText(rootNode, "MMINFO/COMMENT");
                    _MonitorDllEnabled = GetInnerText(rootNode, "MONITORDLL/ENABLED").Equals("1");
                    _MonitorJAREnabled = GetInnerText(rootNode, "MONITORJAR/ENABLED").Equals("1");
                    _StealthmodeEnabled = GetInnerText(rootNode, "STEALTHMODE/ENABLED").Equals("1");
                    _SysTrayIconStateEnabled = GetInnerText(rootNode, "SYSTRAYICONSTATE/ENABLED").Equals("1");
                    _SplashWindowEnabled = GetInnerText(rootNode, "SPLASHWINDOWSTATE/ENABLED").Equals("1");
                    FillLogModeState(rootNode);
                    FillAlertMode(rootNode);
                    _KbdMouseEnabled = GetInnerText(rootNode, "KBMOUSEMODE/ENABLED").Equals("1");
                    FillDFCompatablityMode(rootNode);
                    _FAVCompatibilityMode = GetInnerText(rootNode, "FAVECOMPATIBILITYMODE/ENABLED").Equals("1");
                    FillApplicationsList(rootNode);
                    FillPublishersList(rootNode);
                    
                    //Fill Whitelist Items in Local ECL
                    FillECLItem(_LocalAEWL, "LOCALECL/ANTIEXECUTABLEWHITELIST/", rootNode, false);
                    //Fill Whitelist DLL Items in Local ECL
                    FillECLItem(_LocalAEWL, "LOCALECL/ANTIEXECUTABLEWHITELIST/", rootNode, true);
                    //Fill Blacklist Items in Local ECL
                    FillECLItem(_LocalAEBL, "LOCALECL/ANTIEXECUTABLEBLACKLIST/", rootNode, false);
                    //Fill Blacklist DLL Items in Local ECL
                    FillECLItem(_LocalAEBL, "LOCALECL/ANTIEXECUTABLEBLACKLIST/", rootNode, true);
                    //Fill Whitelist Items in Policy ECL
                    FillECLItem(_PolicyAEWL, "POLICYECL/ANTIEXECUTABLEWHITELIST/", rootNode, false);
                    //Fill Whitelist DLL Items in Policy ECL
                    FillECLItem(_PolicyAEWL, "POLICYECL/ANTIEXECUTABLEWHITELIST/", rootNode, true);
                    //Fill Blacklist Items in Policy ECL
                    FillECLItem(_PolicyAEBL, "POLICYECL/ANTIEXECUTABLEBLACKLIST/", rootNode, false);
                    //Fill Blacklist DLL Items in Policy ECL
                    FillECLItem(_PolicyAEBL, "POLICYECL/ANTIEXECUTABLEBLACKLIST/", rootNode, true);

                    // Publisher trees are read after the ECL item lists. FillPublisher catches its
                    // own exceptions, so a missing PUBLISHERS node under one ECL does not stop the
                    // other ECL or the user sections.
                    FillPublisher(rootNode, true);
                    FillPublisher(rootNode, false);
                }

                // These run in both modes. Because they share FromXml's try block, a missing
                // "enable" attribute on a password element throws and leaves both user lists
                // unread.
                FillPasswordInfo(rootNode);
                FillAETUsersInfo(rootNode);
                FillAEAdminInfo(rootNode);
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::FromXml, Exception : " + ex.Message); }
        }

        /// <summary>
        /// Reads a four-level tree: each PUBLISHERS child has a PRODUCTS node, each product has
        /// FILES, each file has VERSIONS, and products, files and versions are stored in
        /// dictionaries keyed by their Name attribute. The result goes to the local or policy
        /// publisher list depending on bLocalECL. Child element names are not checked at any level,
        /// only their position in the tree.
        /// </summary>
        private void FillPublisher(XmlNode rootNode, bool bLocalECL)
        {
            try
            {
                string strLocalOrPolicyECL = bLocalECL ? "LOCALECL" : "POLICYECL";
                // If the PUBLISHERS node is absent, publishersNode is null and reading ChildNodes
                // throws. That exception is caught below, so no publishers are added for this ECL.
                // The same happens one level down when a publisher lacks PRODUCTS, a product lacks
                // FILES, or a file lacks VERSIONS.
                XmlNode publishersNode = rootNode.SelectSingleNode(strLocalOrPolicyECL + "/PUBLISHERS");

                foreach (XmlNode publisherNode in publishersNode.ChildNodes)
                {
                    // Comments are skipped only at the publisher level. The product, file and
                    // version loops visit every child node.
                    if (publisherNode.NodeType == XmlNodeType.Comment) continue;
                    PolicyPublisherInfo pNode = new PolicyPublisherInfo();
                    // A missing attribute yields "" from GetStringAttribute, which gives Enabled
                    // false and an empty Name.
                    pNode.Enabled = GetStringAttribute(publisherNode, "Enabled").Equals("1");
                    pNode.Name = GetStringAttribute(publisherNode, "Name");
                    pNode.SerialNumber = GetStringAttribute(publisherNode, "SerialNo");
                    pNode.Products = new Dictionary<string, PolicyProductInfo>();

                    XmlNode productsNode = publisherNode.SelectSingleNode("PRODUCTS");
                    foreach (XmlNode productNode in productsNode.ChildNodes)
                    {
                        PolicyProductInfo productInfo = new PolicyProductInfo();
                        productInfo.Files = new Dictionary<string, PolicyFileInfo>();
                        productInfo.Enabled = GetStringAttribute(productNode, "Enabled").Equals("1");
                        productInfo.Name = GetStringAttribute(productNode, "Name");

                        XmlNode filesNode = productNode.SelectSingleNode("FILES");
                        foreach (XmlNode fileNode in filesNode.ChildNodes)
                        {
                            PolicyFileInfo fileInfo = new PolicyFileInfo();
                            fileInfo.Enabled = GetStringAttribute(fileNode, "Enabled").Equals("1");
                            fileInfo.Name = GetStringAttribute(fileNode, "Name");

                            XmlNode versionsNode = fileNode.SelectSingleNode("VERSIONS");
                            fileInfo.Versions = new Dictionary<string, PolicyFileVersionInfo>();
                            foreach (XmlNode versionNode in versionsNode.ChildNodes)
                            {
                                PolicyFileVersionInfo versionInfo = new PolicyFileVersionInfo();
                                versionInfo.Enabled = GetStringAttribute(versionNode, "Enabled").Equals("1");
                                versionInfo.Name = GetStringAttribute(versionNode, "Name");
                                versionInfo.Signature = GetStringAttribute(versionNode, "SHA1");

                                // A duplicate Name within one parent makes Dictionary.Add throw
                                // ArgumentException; two VERSION nodes both named "1.0" under the
                                // same file do this. The catch then ends loading for this whole
                                // ECL. Publishers already added are kept, and the one being built
                                // is dropped because it is only added to the list after all its
                                // children are read.
                                fileInfo.Versions.Add(versionInfo.Name, versionInfo);
                            }
                            productInfo.Files.Add(fileInfo.Name, fileInfo);
                        }
                        pNode.Products.Add(productInfo.Name, productInfo);
                    }
                    // A publisher is added only after its whole subtree has been read, so the list
                    // never holds a half-built entry.
                    if (bLocalECL) { _LocalECLPublisher.Add(pNode); } else { _PolicyECLPublisher.Add(pNode); }
                }
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::FillPublisher, Exception : " + ex.Message); }
        }

        /// <summary>
        /// Returns "" when the node is missing or has empty text, never null, so callers can
        /// compare the result directly. NodeName is an XPath relative to ParentNode;
        /// "MMINFO/COMMENT" finds the COMMENT child of MMINFO under the root.
        /// </summary>
        private string GetInnerText(XmlNode ParentNode, string NodeName)
        {
            XmlNode noNode = ParentNode.SelectSingleNode(NodeName);

            return noNode == null || string.IsNullOrEmpty(noNode.InnerText) ? (string.Empty) : (noNode.InnerText);
        }

        /// <summary>
        /// Returns "" when the attribute is absent. CurrentNode must be an element, because
        /// XmlNode.Attributes is null for other node types such as comments, and GetNamedItem would
        /// then throw.
        /// </summary>
        private string GetStringAttribute(XmlNode CurrentNode, string AttributeName)
        {
            string strAttr = "";
            XmlAttribute xAttr = (XmlAttribute)CurrentNode.Attributes.GetNamedItem(AttributeName);
            if (xAttr == null) return strAttr;
            strAttr = xAttr.Value;
            return strAttr;
        }

        /// <summary>
        /// Each of the two sub-blocks is rebuilt only when its ENABLED element exists. If
        /// ACCESS/ENABLED or LOG/ENABLED is missing, _TEMode keeps the AccessUser or log object it
        /// already had.
        /// </summary>
        private void FillTEModeState(XmlNode i_rootNode)
        {
            string strNode = "TEMMODE/";

            XmlNode nTEModeNode = i_rootNode.SelectSingleNode(strNode + "ACCESS/ENABLED");
            if (nTEModeNode != null)
            {
                AccessUser _au = new AccessUser();
                _au.ENABLED = nTEModeNode.InnerText.Equals("1");
                nTEModeNode = i_rootNode.SelectSingleNode(strNode + "ACCESS/USERS");
                if (nTEModeNode != null)
                    _au.USER = string.IsNullOrEmpty(nTEModeNode.InnerText) ? (2) : (int.Parse(nTEModeNode.InnerText));
                // The new object replaces the old one entirely, so a field missing from the XML
                // takes AccessUser's initial value, not the previously loaded value.
                _TEMode.AccessUser = _au;
            }

            nTEModeNode = i_rootNode.SelectSingleNode(strNode + "LOG/ENABLED");
            if (nTEModeNode != null)
            {
                Log _log = new Log();
                _log.ENABLED = nTEModeNode.InnerText.Equals("1"); ;
                nTEModeNode = i_rootNode.SelectSingleNode(strNode + "LOG/LOGFILES");
                if (nTEModeNode != null)
                    _log.LogFilse = string.IsNullOrEmpty(nTEModeNode.InnerText) ? (4) : (int.Parse(nTEModeNode.InnerText));

                nTEModeNode = i_rootNode.SelectSingleNode(strNode + "LOG/FILESIZE");
                if (nTEModeNode != null)
                    _log.LogFileSize = string.IsNullOrEmpty(nTEModeNode.InnerText) ? (10) : (int.Parse(nTEModeNode.InnerText));
                _TEMode.log = _log;
            }
        }

        /// <summary>
        /// Unlike FillTEModeState, this updates the existing _LogMode in place. Nothing changes
        /// when ENABLED is missing, and each value not found keeps its earlier content.
        /// </summary>
        private void FillLogModeState(XmlNode i_rootNode)
        {
            string strNode = "LOGMODE/";
            XmlNode nLogMode = i_rootNode.SelectSingleNode(strNode + "ENABLED");
            if (nLogMode != null)
            {
                _LogMode.ENABLED = nLogMode.InnerText.Equals("1"); ;
                nLogMode = i_rootNode.SelectSingleNode(strNode + "/LOGFILES");

                if (nLogMode != null)
                    _LogMode.LogFilse = string.IsNullOrEmpty(nLogMode.InnerText) ? (4) : (int.Parse(nLogMode.InnerText));

                nLogMode = i_rootNode.SelectSingleNode(strNode + "/FILESIZE");
                if (nLogMode != null)
                    _LogMode.LogFileSize = string.IsNullOrEmpty(nLogMode.InnerText) ? (10) : (int.Parse(nLogMode.InnerText));
            }
        }

        /// <summary>
        /// Each license value is assigned only when its element exists, so a missing element leaves
        /// the field as it was. Strings are copied verbatim, including empty text.
        /// </summary>
        private void FillLicenseInfo(XmlNode i_rootNode)
        {
            string strNode = "LICENSEINFO/";
            XmlNode nVersion = i_rootNode.SelectSingleNode(strNode + "VERSION");

            if (nVersion != null)
                _LicInfo.VERSION = (nVersion.InnerText);

            nVersion = i_rootNode.SelectSingleNode(strNode + "KEY");
            if (nVersion != null)
                _LicInfo.KEY = (nVersion.InnerText);

            nVersion = i_rootNode.SelectSingleNode(strNode + "TYPECODE");
            if (nVersion != null)
                _LicInfo.TYPECODE = (nVersion.InnerText);

            nVersion = i_rootNode.SelectSingleNode(strNode + "MAJORVERSION");
            if (nVersion != null)
                _LicInfo.MAJORVERSION = string.IsNullOrEmpty(nVersion.InnerText) ? (5) : (int.Parse(nVersion.InnerText));

            nVersion = i_rootNode.SelectSingleNode(strNode + "MINORVERSION");
            if (nVersion != null)
                _LicInfo.MINORVERSION = string.IsNullOrEmpty(nVersion.InnerText) ? (0) : (int.Parse(nVersion.InnerText));

            // The install and expiry dates are kept as separate high and low strings. They are not
            // combined or parsed here, and ToXml writes them back unchanged.
            nVersion = i_rootNode.SelectSingleNode(strNode + "INSTALLDATE/HIGHDATETIME");
            if (nVersion != null)
                _LicInfo.INSTALLDATEHIGH = (nVersion.InnerText);

            nVersion = i_rootNode.SelectSingleNode(strNode + "INSTALLDATE/LOWDATETIME");
            if (nVersion != null)
                _LicInfo.INSTALLDATELOW = (nVersion.InnerText);

            nVersion = i_rootNode.SelectSingleNode(strNode + "EXPIRYDATE/EDH");
            if (nVersion != null)
                _LicInfo.EXPIRYDATEHIGH = (nVersion.InnerText);

            nVersion = i_rootNode.SelectSingleNode(strNode + "EXPIRYDATE/EDL");
            if (nVersion != null)
                _LicInfo.EXPIRYDATELOW = (nVersion.InnerText);
        }

        /// <summary>
        /// PROTECTION/ENABLED is parsed as an integer into PROTECTIONMODE, not as a flag. "2"
        /// becomes 2, empty text becomes 0, and CreateProtectionNode writes the number back as it
        /// is.
        /// </summary>
        private void FillProtectionState(XmlNode i_rootNode)
        {
            string strProtNode = "PROTECTION/";
            XmlNode nProt = i_rootNode.SelectSingleNode(strProtNode + "ENABLED");

            if (nProt != null)
                _Protection.PROTECTIONMODE = string.IsNullOrEmpty(nProt.InnerText) ? (0) : (int.Parse(nProt.InnerText));

            nProt = i_rootNode.SelectSingleNode(strProtNode + "KBDMOUSESTATE");
            if (nProt != null)
                _Protection.KBDMOUSESTATE = nProt.InnerText.Equals("1");

            nProt = i_rootNode.SelectSingleNode(strProtNode + "REMINDER/ENABLED");
            if (nProt != null)
            {
                // The reminder object is rebuilt only when REMINDER/ENABLED exists. Empty INTERVAL
                // text defaults to 1 and empty UNIT text defaults to 161.
                REMINDER _reminder = new REMINDER();
                _reminder.ENABLED = nProt.InnerText.Equals("1");

                nProt = i_rootNode.SelectSingleNode(strProtNode + "REMINDER/INTERVAL");
                if (nProt != null)
                    _reminder.INTERVAL = string.IsNullOrEmpty(nProt.InnerText) ? (1) : (int.Parse(nProt.InnerText));

                nProt = i_rootNode.SelectSingleNode(strProtNode + "REMINDER/UNIT");
                if (nProt != null)
                    _reminder.UNIT = string.IsNullOrEmpty(nProt.InnerText) ? (161) : (int.Parse(nProt.InnerText));

                _Protection.REMINDER = _reminder;
            }
        }

        /// <summary>
        /// Runs in both modes. Each password element must carry an "enable" attribute:
        /// Attributes["enable"] returns null when it is absent, so reading Value throws and FromXml
        /// skips the user lists. The element text is copied as it is, and the "enc" attribute that
        /// CreatePasswordNode writes on PASSWORDS is not read here.
        /// </summary>
        private void FillPasswordInfo(XmlNode i_rootNode)
        {
            string strPasswordNode = "PASSWORDS/";
            XmlNode nPassword = i_rootNode.SelectSingleNode(strPasswordNode + "AEADMIN");
            if (nPassword != null)
            {
                _Passwords.AEADMINPSWDENABLED = nPassword.Attributes["enable"].Value.Equals("1");
                _Passwords.AEADMINPSWD = nPassword.InnerText;
            }
            nPassword = i_rootNode.SelectSingleNode(strPasswordNode + "AETUSER");
            if (nPassword != null)
            {
                _Passwords.AETUSERPSWDENABLED = nPassword.Attributes["enable"].Value.Equals("1");
                _Passwords.AETUSERPSWD = nPassword.InnerText;
            }
        }

        /// <summary>
        /// The TEXT element maps to WLTEXT, and BLTEXT maps to BLTEXT. Each value is set only when
        /// its element exists.
        /// </summary>
        private void FillAlertMode(XmlNode i_rootNode)
        {
            string strAlertModeNode = "ALERTMODE/";
            XmlNode nAlertMode = i_rootNode.SelectSingleNode(strAlertModeNode + "ENABLED");
            if (nAlertMode != null)
            {
                _AlertMode.ALERTMODEENABLED = nAlertMode.InnerText.Equals("1");
            }
            nAlertMode = i_rootNode.SelectSingleNode(strAlertModeNode + "BITMAPPATH");
            if (nAlertMode != null)
            {
                _AlertMode.BITMAPPATH = nAlertMode.InnerText;
            }
            nAlertMode = i_rootNode.SelectSingleNode(strAlertModeNode + "BLTEXT");
            if (nAlertMode != null)
            {
                _AlertMode.BLTEXT = nAlertMode.InnerText;
            }
            nAlertMode = i_rootNode.SelectSingleNode(strAlertModeNode + "TEXT");
            if (nAlertMode != null)
            {
                _AlertMode.WLTEXT = nAlertMode.InnerText;
            }
        }

        /// <summary>
        /// Empty PERCENTAGE text defaults to 90. Any integer is stored as written, for example
        /// "150" becomes 150.
        /// </summary>
        private void FillDFCompatablityMode(XmlNode i_rootNode)
        {
            string strDFCompModeNode = "DFCOMPATIBILITYMODE/";
            XmlNode nDFCompMode = i_rootNode.SelectSingleNode(strDFCompModeNode + "ENABLED");
            if (nDFCompMode != null)
            {
                _DFCompMode.DFCOMPENABLED = nDFCompMode.InnerText.Equals("1");
            }
            nDFCompMode = i_rootNode.SelectSingleNode(strDFCompModeNode + "PERCENTAGE");
            if (nDFCompMode != null)
            {
                _DFCompMode.PERCENTAGE = string.IsNullOrEmpty(nDFCompMode.InnerText) ? (90) : (int.Parse(nDFCompMode.InnerText));
            }
        }

        /// <summary>
        /// Appends the text of every non-comment child of the root's APPLICATIONS element, whatever
        /// that child is named. An empty child adds "", and existing entries are kept, so repeated
        /// loads accumulate.
        /// </summary>
        private void FillApplicationsList(XmlNode i_rootNode)
        {
            XmlNode nAel = i_rootNode.SelectSingleNode("APPLICATIONS");
            if ((!object.ReferenceEquals(nAel, null)) && (nAel.HasChildNodes) && nAel.ChildNodes.Count >= 1)
            {
                int childCount = nAel.ChildNodes.Count;
                XmlNodeList childNodes = nAel.ChildNodes;

                for (int index = 0; index < childCount; index++)
                {
                    String nodeName = childNodes[index].LocalName;
                    // "#comment" is the LocalName an XmlComment reports, so this test drops
                    // comments while keeping elements and text nodes.
                    if (!nodeName.Equals("#comment"))
                    {

                        XmlNode oChildNode = childNodes[index];
                        if ((!oChildNode.InnerText.Equals(null)) && (!object.ReferenceEquals(_AEApplication, null)))
                        {
                            _AEApplication.Add(oChildNode.InnerText);
                        }
                    }
                }
            }
        }
                        
        /// <summary>
        /// The single-step path "PUBLISHERS" matches only a direct child of the root. This
        /// top-level list of names is therefore separate from the LOCALECL/PUBLISHERS and
        /// POLICYECL/PUBLISHERS trees that FillPublisher reads.
        /// </summary>
        private void FillPublishersList(XmlNode i_rootNode)
        {
            XmlNode nAel = i_rootNode.SelectSingleNode("PUBLISHERS");
            if ((!object.ReferenceEquals(nAel, null)) && (nAel.HasChildNodes) && nAel.ChildNodes.Count >= 1)
            {
                int childCount = nAel.ChildNodes.Count;
                XmlNodeList childNodes = nAel.ChildNodes;

                for (int index = 0; index < childCount; index++)
                {
                    String nodeName = childNodes[index].LocalName;
                    if (!nodeName.Equals("#comment"))
                    {

                        XmlNode oChildNode = childNodes[index];
                        if ((!oChildNode.InnerText.Equals(null)) && (!object.ReferenceEquals(_AEPublishers, null)))
                        {
                            _AEPublishers.Add(oChildNode.InnerText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each non-comment child becomes an AEUserInfo holding its text. The "group" attribute "0"
        /// sets _bUser true, and any other value sets it false; CreateAEAdminNode writes true as
        /// "0" and false as "1", so "2" comes back as "1" after a save. A child with no "group"
        /// attribute throws, and FromXml's catch ends loading.
        /// </summary>
        private void FillAEAdminInfo(XmlNode i_rootNode)
        {
            XmlNode nAel = i_rootNode.SelectSingleNode("AEADMINS");
            if ((!object.ReferenceEquals(nAel, null)) && (nAel.HasChildNodes) && nAel.ChildNodes.Count >= 1)
            {
                int childCount = nAel.ChildNodes.Count;
                XmlNodeList childNodes = nAel.ChildNodes;

                for (int index = 0; index < childCount; index++)
                {
                    String nodeName = childNodes[index].LocalName;
                    if (!nodeName.Equals("#comment"))
                    {

                        XmlNode oChildNode = childNodes[index];
                        if ((!oChildNode.InnerText.Equals(null)) && (!object.ReferenceEquals(_NewAEAdminUser, null)))
                        {
                            AEUserInfo userInfo = new AEUserInfo();
                            userInfo._AEUser = oChildNode.InnerText;
                            // Attributes["group"] is null when the attribute is missing, and
                            // reading Value then throws NullReferenceException.
                            userInfo._bUser = oChildNode.Attributes["group"].Value.Equals("0") ? true : false;
                            _NewAEAdminUser.Add(userInfo);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same rules as FillAEAdminInfo. FromXml calls it first, so an exception here
        /// also leaves the admins unread.
        /// </summary>
        private void FillAETUsersInfo(XmlNode i_rootNode)
        {
            XmlNode nAel = i_rootNode.SelectSingleNode("AETRUSTEDUSERS");
            if ((!object.ReferenceEquals(nAel, null)) && (nAel.HasChildNodes) && nAel.ChildNodes.Count >= 1)
            {
                int childCount = nAel.ChildNodes.Count;
                XmlNodeList childNodes = nAel.ChildNodes;

                for (int index = 0; index < childCount; index++)
                {
                    String nodeName = childNodes[index].LocalName;
                    if (!nodeName.Equals("#comment"))
                    {

                        XmlNode oChildNode = childNodes[index];
                        if ((!oChildNode.InnerText.Equals(null)) && (!object.ReferenceEquals(_NewAETrustedUser, null)))
                        {
                            AEUserInfo userInfo = new AEUserInfo();
                            userInfo._AEUser = oChildNode.InnerText;
                            userInfo._bUser = oChildNode.Attributes["group"].Value.Equals("0") ? true : false;
                            _NewAETrustedUser.Add(userInfo);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads either the ITEMS or the DLLITEMS children under strQuery, which must end with "/"
        /// because the two strings are joined directly. Each non-comment child becomes a
        /// ConfigECLItem; a sub-element that is absent leaves that property at the ConfigECLItem
        /// default. Items go into objECL's DLL list or general list according to bIsDLLItems.
        /// </summary>
        public void FillECLItem(ExecutionCtrlList objECL, string strQuery, XmlNode rootNode, bool bIsDLLItems)
        {
            try
            {
                XmlNode ECLNode = null;

                if (bIsDLLItems)
                {
                    // For example, "LOCALECL/ANTIEXECUTABLEWHITELIST/" plus "DLLITEMS" selects
                    // LOCALECL/ANTIEXECUTABLEWHITELIST/DLLITEMS under the root.
                    ECLNode = rootNode.SelectSingleNode(strQuery + "DLLITEMS");
                }
                else
                {
                    ECLNode = rootNode.SelectSingleNode(strQuery + "ITEMS");
                }

                if ((!object.ReferenceEquals(ECLNode, null)) && (ECLNode.HasChildNodes) && ECLNode.ChildNodes.Count >= 1)
                {
                    int childCount = ECLNode.ChildNodes.Count;
                    XmlNodeList childNodes = ECLNode.ChildNodes;

                    for (int index = 0; index < childCount; index++)
                    {
                        String nodeName = childNodes[index].LocalName;
                        if (!nodeName.Equals("#comment"))
                        {
                            XmlNode oChildNode = childNodes[index];
                            ConfigECLItem confItem = new ConfigECLItem();
                            XmlNode oSubNode = oChildNode.SelectSingleNode("TRUSTED");
                            if (oSubNode != null)
                            {
                                // Stored as an int. Only the exact text "1" gives 1; "0", "yes"
                                // and empty text all give 0.
                                confItem.Trusted = oSubNode.InnerText.Equals("1") ? 1 : 0;
                            }
                            oSubNode = oChildNode.SelectSingleNode("SIGNATURE");
                            if (oSubNode != null)
                            {
                                confItem.Signature = oSubNode.InnerText;
                            }
                            oSubNode = oChildNode.SelectSingleNode("PATHNAME");
                            if (oSubNode != null)
                            {
                                confItem.PathName = oSubNode.InnerText;
                            }
                            oSubNode = oChildNode.SelectSingleNode("COMMENT");
                            if (oSubNode != null)
                            {
                                confItem.Comment = oSubNode.InnerText;
                            }
                            oSubNode = oChildNode.SelectSingleNode("DATE");
                            if (oSubNode != null)
                            {
                                confItem.DateAdded = oSubNode.InnerText;
                            }
                            oSubNode = oChildNode.SelectSingleNode("TYPE");
                            if (oSubNode != null)
                            {
                                confItem.Type = oSubNode.InnerText;
                            }
                            oSubNode = oChildNode.SelectSingleNode("PUBLISHER");
                            if (oSubNode != null)
                            {
                                confItem.Publisher = oSubNode.InnerText;
                            }
                            oSubNode = oChildNode.SelectSingleNode("PRODUCTNAME");
                            if (oSubNode != null)
                            {
                                confItem.ProductName = oSubNode.InnerText;
                            }
                            oSubNode = oChildNode.SelectSingleNode("FILENAME");
                            if (oSubNode != null)
                            {
                                confItem.FileName = oSubNode.InnerText;
                            }
                            oSubNode = oChildNode.SelectSingleNode("FILEVERSION");
                            if (oSubNode != null)
                            {
                                confItem.FileVersion = oSubNode.InnerText;
                            }

                            // Derived from PathName rather than stored, and recomputed on every
                            // load, since the writers do not emit it. The comparison is ordinal
                            // and case-sensitive: "C:\\app\\lib.dll" gives true,
                            // "C:\\APP\\LIB.DLL" gives ".DLL" and false, and a null PathName gives
                            // false.
                            confItem.IsDLL = (confItem.PathName != null) ? Path.GetExtension(confItem.PathName).Equals(".dll") ? true : false : false;

                            // Comes from the caller's query, not from the item: anything read from
                            // a path containing ANTIEXECUTABLEWHITELIST is marked allowed, and
                            // everything else is not.
                            confItem.IsAllowed = (strQuery.Contains("ANTIEXECUTABLEWHITELIST")) ? true : false;

                            // The target list follows the section the item came from, not IsDLL,
                            // so a .dll path found under ITEMS goes into ECLItems with IsDLL true.
                            if (bIsDLLItems)
                            {
                                objECL.ECLDLLItems.Add(confItem);
                            }
                            else
                                objECL.ECLItems.Add(confItem);
                        }
                    }
                }
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::FillECLItem, Exception : " + ex.Message); }
        }

        /// <summary>
        /// ChildNodes.Count includes comment nodes, unlike the Fill* helpers. An AEADMINS with two
        /// USER elements and one comment gives 3 here while FillAEAdminInfo adds 2; a missing
        /// AEADMINS gives 0.
        /// </summary>
        private int GetAdminUserCount(XmlNode i_rootNode)
        {
            int iAdminUserCount = 0;
            try
            {
                XmlNode aEAdmins = i_rootNode.SelectSingleNode("AEADMINS");
                if (aEAdmins != null)
                {
                    iAdminUserCount = aEAdmins.ChildNodes.Count;
                }
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::GetAdminUserCount, Exception : " + ex.Message); }
            return iAdminUserCount;
        }


        /// <summary>
        /// Counts every child node of AETRUSTEDUSERS, comments included, and gives 0 when the
        /// element is absent.
        /// </summary>
        private int GetTrustedUserCount(XmlNode i_rootNode)
        {
            int iTrustedUserCount = 0;
            try
            {
                XmlNode aETrustedUsers = i_rootNode.SelectSingleNode("AETRUSTEDUSERS");
                if (aETrustedUsers != null)
                {
                    iTrustedUserCount = aETrustedUsers.ChildNodes.Count;
                }
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::GetTrustedUserCount, Exception : " + ex.Message); }
            return iTrustedUserCount;
        }

        /// <summary>
        /// Counts every child node of APPLICATIONS, comments included, and gives 0 when the element
        /// is absent.
        /// </summary>
        private int GetApplicationCount(XmlNode i_rootNode)
        {
            int iApplicationCount = 0;
            try
            {
                XmlNode applications = i_rootNode.SelectSingleNode("APPLICATIONS");
                if (applications != null)
                {
                    iApplicationCount = applications.ChildNodes.Count;
                }
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::GetApplicationCount, Exception : " + ex.Message); }

            return iApplicationCount;
        }

        /// <summary>
        /// Counts every child node of the top-level PUBLISHERS element only, and gives 0 when it is
        /// absent.
        /// </summary>
        private int GetPublisherCount(XmlNode i_rootNode)
        {
            int iPublisherCount = 0;
            try
            {
                XmlNode publisher = i_rootNode.SelectSingleNode("PUBLISHERS");
                if (publisher != null)
                {
                    iPublisherCount = publisher.ChildNodes.Count;
                }
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::GetPublisherCount, Exception : " + ex.Message); }

            return iPublisherCount;
        }
        
        /// <summary>
        /// Counts every child node of SYSTEMPROCESSES, and gives 0 when it is absent. No other
        /// method here reads or writes that element.
        /// </summary>
        private int GetSystemProcessCount(XmlNode i_rootNode)
        {
            int iProcessCount = 0;
            try
            {
                XmlNode systemProcesses = i_rootNode.SelectSingleNode("SYSTEMPROCESSES");
                if (systemProcesses != null)
                {
                    iProcessCount = systemProcesses.ChildNodes.Count;
                }
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::GetSysProcessCount, Exception : " + ex.Message); }

            return iProcessCount;
        }

        /// <summary>
        /// Builds a fresh document from the current fields and returns it as a string. Sections are
        /// written in a fixed order, but FromXml finds each one by name, so the order does not
        /// matter when this class reads the text back.
        /// </summary>
        public string ToXml()
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // An empty encoding string leaves the encoding attribute out of the declaration.
                XmlDeclaration xDoc = xmlDoc.CreateXmlDeclaration("1.0", "", null);
                XmlElement rootNode = xmlDoc.CreateElement("ANTIEXECUTABLECONFIG");

                // DocumentElement is still null here. InsertBefore with a null reference node
                // appends, which puts the declaration ahead of the root element added next.
                xmlDoc.InsertBefore(xDoc, xmlDoc.DocumentElement);
                xmlDoc.AppendChild(rootNode);

                // Mirrors the guard in FromXml, so in user-management mode the output holds only
                // PASSWORDS, AETRUSTEDUSERS and AEADMINS under the root.
                if(!IsManageAEUsers)
                { 
                CreateConfigFolderPathNode(ref rootNode, ref xmlDoc);
                CreateConfigVersionNode(ref rootNode, ref xmlDoc);
                CreateLicInfoNode(ref rootNode, ref xmlDoc);
                CreateProtectionNode(ref rootNode, ref xmlDoc);
                CreateTEModeNode(ref rootNode, ref xmlDoc);
                    #region Create M Mode node

                    CreateMModeNode(ref rootNode, ref xmlDoc);

                    #endregion
                CreateMonitorDllNode(ref rootNode, ref xmlDoc);
                CreateMonitorJARNode(ref rootNode, ref xmlDoc);
                CreateStealthNode(ref rootNode, ref xmlDoc);
                CreateSysTrayIconNode(ref rootNode, ref xmlDoc);
                CreateSplashWindowNode(ref rootNode, ref xmlDoc);
                CreateLogNode(ref rootNode, ref xmlDoc);
                CreateAlertNode(ref rootNode, ref xmlDoc);
                    CreateKbdMouseNode(ref rootNode, ref xmlDoc);                
                CreateDFCompatibilityNode(ref rootNode, ref xmlDoc);
                CreateFAVCompatibilityNode(ref rootNode, ref xmlDoc);
                CreateApplicationsNode(ref rootNode, ref xmlDoc);
                CreatePublishersNode(ref rootNode, ref xmlDoc);

                    // Both ECL containers are attached to the root before they are filled. The
                    // helpers append to the same element objects, so their content appears in the
                    // document.
                    XmlElement LocalECLNode = xmlDoc.CreateElement("LOCALECL");
                    XmlElement PolicyECLNode = xmlDoc.CreateElement("POLICYECL");

                    rootNode.AppendChild(LocalECLNode);
                    rootNode.AppendChild(PolicyECLNode);

                    // Each ECL receives its whitelist, then its blacklist, then, from
                    // CreatePublisherInECL below, its PUBLISHERS tree.
                    CreateLocalECLNode(ref LocalECLNode, ref xmlDoc, true);     //Create local ECL Whitelist
                    CreateLocalECLNode(ref LocalECLNode, ref xmlDoc, false);    //Create local ECL Blacklist

                    CreatePolicyECLNode(ref PolicyECLNode, ref xmlDoc, true);   //Create policy ECL Whitelist
                    CreatePolicyECLNode(ref PolicyECLNode, ref xmlDoc, false);   //Create policy ECL Blacklist
                    CreatePublisherInECL(ref LocalECLNode, ref xmlDoc, true);
                    CreatePublisherInECL(ref PolicyECLNode, ref xmlDoc, false);
                }
                // Written in both modes, and always present even when the values are empty.
                CreatePasswordNode(ref rootNode, ref xmlDoc);

                CreateAETrustedNode(ref rootNode, ref xmlDoc);
                CreateAEAdminNode(ref rootNode, ref xmlDoc);
            }
            catch (Exception ex) { m_Tracer.Trace("AEConfiguration::DSToXmlConfig, Exception : " + ex.Message); }
            
            // Runs after the catch too, so a failure partway through returns the sections built up
            // to that point rather than an empty string.
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Writes the five MMINFO values read in FromXml: flags as "1" or "0" and the two strings
        /// verbatim.
        /// </summary>
        private void CreateMModeNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement MModeNode = xmlDoc.CreateElement("MMINFO");
            XmlElement AddToECLNode = xmlDoc.CreateElement("ADDTOCECL");
            XmlElement IncludeDLLNode = xmlDoc.CreateElement("INCLUDEDLL");
            XmlElement PolicyStatusNode = xmlDoc.CreateElement("POLICYSTATUS");
            XmlElement PolicyIdListNode = xmlDoc.CreateElement("POLICYLIST");
            XmlElement CommentNode = xmlDoc.CreateElement("COMMENT");
            XmlText oAddToECLValue = xmlDoc.CreateTextNode(_MModeAddToECL ? "1" : "0");
            XmlText oIncludeDLLValue = xmlDoc.CreateTextNode(_MModeIncludeDLL ? "1" : "0");
            XmlText oPolicyStatusValue = xmlDoc.CreateTextNode(_MModePolicyStatus ? "1" : "0");
            XmlText oPolicyIdListValue = xmlDoc.CreateTextNode(_MModePolicyIdList);
            XmlText oCommentValue = xmlDoc.CreateTextNode(_MModeComment);

            rootNode.AppendChild(MModeNode);
            MModeNode.AppendChild(AddToECLNode);
            AddToECLNode.AppendChild(oAddToECLValue);
            MModeNode.AppendChild(IncludeDLLNode);
            IncludeDLLNode.AppendChild(oIncludeDLLValue);
            MModeNode.AppendChild(PolicyStatusNode);
            PolicyStatusNode.AppendChild(oPolicyStatusValue);
            MModeNode.AppendChild(PolicyIdListNode);
            PolicyIdListNode.AppendChild(oPolicyIdListValue);
            MModeNode.AppendChild(CommentNode);
            CommentNode.AppendChild(oCommentValue);
        }

        /// <summary>
        /// Mirrors FillPublisher, writing PUBLISHER, PRODUCT, FILE and VERSION elements with
        /// Enabled, Name, SerialNo and SHA1 attributes. The PRODUCTS, FILES and VERSIONS containers
        /// are always written, even when empty or when the dictionary is null. That keeps
        /// FillPublisher from finding a missing node on the next load.
        /// </summary>
        private void CreatePublisherInECL(ref XmlElement LocalECLNode, ref XmlDocument xmlDoc, bool bLocalECL)
        {
            try
            {
                XmlElement PublishersNode = xmlDoc.CreateElement("PUBLISHERS");
                LocalECLNode.AppendChild(PublishersNode);

                List<PolicyPublisherInfo> ECLPublisher;
                if (bLocalECL)
                {
                    ECLPublisher = _LocalECLPublisher;
                }
                else
                {
                    ECLPublisher = _PolicyECLPublisher;
                }

                #region Iterate through Publishers and populate the data
                // Entries are written in list order for publishers and in each dictionary's
                // enumeration order for products, files and versions.
                foreach (PolicyPublisherInfo pinfo in ECLPublisher)
                {
                    XmlElement PublisherNode = xmlDoc.CreateElement("PUBLISHER");
                    PublishersNode.AppendChild(PublisherNode);
                    PublisherNode.SetAttribute("Enabled", pinfo.Enabled ? "1" : "0");
                    PublisherNode.SetAttribute("Name", pinfo.Name.ToString());
                    PublisherNode.SetAttribute("SerialNo", pinfo.SerialNumber.ToString());

                    XmlElement ProductsNode = xmlDoc.CreateElement("PRODUCTS");
                    PublisherNode.AppendChild(ProductsNode);

                    if (pinfo.Products != null)
                    {
                        foreach (PolicyProductInfo prInfo in pinfo.Products.Values)
                        {
                            XmlElement ProductNode = xmlDoc.CreateElement("PRODUCT");
                            ProductsNode.AppendChild(ProductNode);
                            ProductNode.SetAttribute("Enabled", prInfo.Enabled ? "1" : "0");
                            ProductNode.SetAttribute("Name", prInfo.Name.ToString());

                            XmlElement FilesNode = xmlDoc.CreateElement("FILES");
                            ProductNode.AppendChild(FilesNode);

                            if (prInfo.Files != null)
                            {
                                foreach (PolicyFileInfo fInfo in prInfo.Files.Values)
                                {
                                    XmlElement FileNode = xmlDoc.CreateElement("FILE");
                                    FilesNode.AppendChild(FileNode);
                                    FileNode.SetAttribute("Enabled", fInfo.Enabled ? "1" : "0");
                                    FileNode.SetAttribute("Name", fInfo.Name.ToString());

                                    XmlElement VersionsNode = xmlDoc.CreateElement("VERSIONS");
                                    FileNode.AppendChild(VersionsNode);

                                    if (fInfo.Versions != null)
                                    {
                                        foreach (PolicyFileVersionInfo fversionInfo in fInfo.Versions.Values)
                                        {
                                            XmlElement VersionNode = xmlDoc.CreateElement("VERSION");
                                            VersionsNode.AppendChild(VersionNode);
                                            VersionNode.SetAttribute("Enabled", fversionInfo.Enabled ? "1" : "0");
                                            VersionNode.SetAttribute("Name", fversionInfo.Name.ToString());
                                            VersionNode.SetAttribute("SHA1", fversionInfo.Signature.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception leaves this PUBLISHERS element holding whatever was appended before
                // the failure, and ToXml goes on to the next section.
                m_Tracer.Trace("AEConfiguration::CreatePublisherInECL, Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the whitelist or blacklist element under LOCALECL, with DLLITEMS placed before
        /// ITEMS. Passing true as the local argument makes the item writers read from _LocalAEWL or
        /// _LocalAEBL.
        /// </summary>
        private void CreateLocalECLNode(ref XmlElement rootNode, ref XmlDocument xmlDoc, bool bWL)
        {
            XmlElement LocalECLWBLNode = xmlDoc.CreateElement(bWL ? "ANTIEXECUTABLEWHITELIST" : "ANTIEXECUTABLEBLACKLIST");
            rootNode.AppendChild(LocalECLWBLNode);
            XmlElement WL_BL_DLLItemsNode = xmlDoc.CreateElement("DLLITEMS");
            XmlElement WL_BL_ItemsNode = xmlDoc.CreateElement("ITEMS");
            LocalECLWBLNode.AppendChild(WL_BL_DLLItemsNode);
            LocalECLWBLNode.AppendChild(WL_BL_ItemsNode);

            if (bWL)
            {
                CreateWLNode(ref WL_BL_ItemsNode, ref xmlDoc, true, false);
                CreateWLNode(ref WL_BL_DLLItemsNode, ref xmlDoc, true, true);
            }
            else
            {
                CreateBLNode(ref WL_BL_ItemsNode, ref xmlDoc, true, false);
                CreateBLNode(ref WL_BL_DLLItemsNode, ref xmlDoc, true, true);
            }
        }

        /// <summary>
        /// Same layout as CreateLocalECLNode, but passes false so the item writers read from
        /// _PolicyAEWL or _PolicyAEBL.
        /// </summary>
        private void CreatePolicyECLNode(ref XmlElement rootNode, ref XmlDocument xmlDoc, bool bWL)
        {
            XmlElement PolicyECLWBLNode = xmlDoc.CreateElement(bWL ? "ANTIEXECUTABLEWHITELIST" : "ANTIEXECUTABLEBLACKLIST");
            rootNode.AppendChild(PolicyECLWBLNode);
            XmlElement WL_BL_DLLItemsNode = xmlDoc.CreateElement("DLLITEMS");
            XmlElement WL_BL_ItemsNode = xmlDoc.CreateElement("ITEMS");
            PolicyECLWBLNode.AppendChild(WL_BL_DLLItemsNode);
            PolicyECLWBLNode.AppendChild(WL_BL_ItemsNode);

            if (bWL)
            {
                CreateWLNode(ref WL_BL_ItemsNode, ref xmlDoc, false, false);
                CreateWLNode(ref WL_BL_DLLItemsNode, ref xmlDoc, false, true);
            }
            else
            {
                CreateBLNode(ref WL_BL_ItemsNode, ref xmlDoc, false, false);
                CreateBLNode(ref WL_BL_DLLItemsNode, ref xmlDoc, false, true);
            }
        }

        /// <summary>
        /// Writes the element name TEMMODE, which is the name FillTEModeState reads. Values come
        /// from _TEMode.AccessUser and _TEMode.log, with flags written as "1" or "0" and numbers as
        /// decimal text.
        /// </summary>
        private void CreateTEModeNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement TEModeNode = xmlDoc.CreateElement("TEMMODE");
            XmlElement ActiveUsersNode = xmlDoc.CreateElement("ACCESS");
            XmlElement ActiveUsersEnableNode = xmlDoc.CreateElement("ENABLED");
            XmlElement ActiveUsersUsersNode = xmlDoc.CreateElement("USERS");

            XmlElement LogNode = xmlDoc.CreateElement("LOG");
            XmlElement LogEnabledNode = xmlDoc.CreateElement("ENABLED");
            XmlElement LogFilesNode = xmlDoc.CreateElement("LOGFILES");
            XmlElement LogFileSizeNode = xmlDoc.CreateElement("FILESIZE");

            XmlText oActiveUsersEnableNodeValue = xmlDoc.CreateTextNode(_TEMode.AccessUser.ENABLED ? "1" : "0");
            XmlText oActiveUsersUsersNodeValue = xmlDoc.CreateTextNode(_TEMode.AccessUser.USER.ToString());

            XmlText oLogEnabledNodeValue = xmlDoc.CreateTextNode(_TEMode.log.ENABLED ? "1" : "0");
            XmlText oLogFilesNodeValue = xmlDoc.CreateTextNode(_TEMode.log.LogFilse.ToString());
            XmlText oLogFileSizeNodeValue = xmlDoc.CreateTextNode(_TEMode.log.LogFileSize.ToString());

            rootNode.AppendChild(TEModeNode);
            TEModeNode.AppendChild(ActiveUsersNode);
            ActiveUsersNode.AppendChild(ActiveUsersEnableNode);
            ActiveUsersNode.AppendChild(ActiveUsersUsersNode);

            TEModeNode.AppendChild(LogNode);
            LogNode.AppendChild(LogEnabledNode);
            LogNode.AppendChild(LogFilesNode);
            LogNode.AppendChild(LogFileSizeNode);

            ActiveUsersEnableNode.AppendChild(oActiveUsersEnableNodeValue);
            ActiveUsersUsersNode.AppendChild(oActiveUsersUsersNodeValue);

            LogEnabledNode.AppendChild(oLogEnabledNodeValue);
            LogFilesNode.AppendChild(oLogFilesNodeValue);
            LogFileSizeNode.AppendChild(oLogFileSizeNodeValue);
        }

        /// <summary>
        /// Writes MONITORDLL/ENABLED as "1" or "0", matching what FromXml reads.
        /// </summary>
        private void CreateMonitorDllNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement dllNode = xmlDoc.CreateElement("MONITORDLL");
            XmlElement enableNode = xmlDoc.CreateElement("ENABLED");
            XmlText monitorDllNodeValue = xmlDoc.CreateTextNode(_MonitorDllEnabled ? "1" : "0");

            rootNode.AppendChild(dllNode);
            dllNode.AppendChild(enableNode);
            enableNode.AppendChild(monitorDllNodeValue);
        }

        /// <summary>
        /// Writes MONITORJAR/ENABLED as "1" or "0".
        /// </summary>
        private void CreateMonitorJARNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement jarNode = xmlDoc.CreateElement("MONITORJAR");
            XmlElement enableNode = xmlDoc.CreateElement("ENABLED");
            XmlText monitorJARNodeValue = xmlDoc.CreateTextNode(_MonitorJAREnabled ? "1" : "0");

            rootNode.AppendChild(jarNode);
            jarNode.AppendChild(enableNode);
            enableNode.AppendChild(monitorJARNodeValue);
        }

        /// <summary>
        /// Always written; it is "0" when nothing was loaded or the loaded text did not parse.
        /// </summary>
        private void CreateConfigVersionNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement ConfigVersionNode = xmlDoc.CreateElement("CONFIGVERSION");
            XmlText ConfigVersionNodeValue = xmlDoc.CreateTextNode(_ConfigVersion.ToString());

            rootNode.AppendChild(ConfigVersionNode);
            ConfigVersionNode.AppendChild(ConfigVersionNodeValue);
        }

        /// <summary>
        /// Appends one element holding a single text value under rootNode.
        /// </summary>
        private void CreateNode(ref XmlElement rootNode, ref XmlDocument xmlDoc, string nodeName, string nodeValue)
        {
            XmlElement node = xmlDoc.CreateElement(nodeName);
            XmlText value = xmlDoc.CreateTextNode(nodeValue);

            rootNode.AppendChild(node);
            node.AppendChild(value);
        }

        /// <summary>
        /// Omitted when the path is null or empty. On reload GetInnerText then returns "", so an
        /// empty path survives a round trip as empty.
        /// </summary>
        private void CreateConfigFolderPathNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            if(!string.IsNullOrEmpty(_ConfigFolderPath))
            {
                XmlElement ConfigFolderPathNode = xmlDoc.CreateElement("CONFIGFOLDERPATH");
                XmlText ConfigFolderPathNodeValue = xmlDoc.CreateTextNode(_ConfigFolderPath.ToString());

                rootNode.AppendChild(ConfigFolderPathNode);
                ConfigFolderPathNode.AppendChild(ConfigFolderPathNodeValue);
            }
        }

        /// <summary>
        /// LOWDATETIME and EDL are appended before their HIGH counterparts. FillLicenseInfo looks
        /// each one up by name, so the order does not affect reloading.
        /// </summary>
        private void CreateLicInfoNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement LicenseInfoNode = xmlDoc.CreateElement("LICENSEINFO");

            XmlElement VersionNode = xmlDoc.CreateElement("VERSION");
            XmlElement KeyNode = xmlDoc.CreateElement("KEY");
            XmlElement TypeCodeNode = xmlDoc.CreateElement("TYPECODE");
            XmlElement MajorVersionNode = xmlDoc.CreateElement("MAJORVERSION");
            XmlElement MinorVersionNode = xmlDoc.CreateElement("MINORVERSION");
            XmlElement InstallDateNode = xmlDoc.CreateElement("INSTALLDATE");
            XmlElement InstallDateHighNode = xmlDoc.CreateElement("HIGHDATETIME");
            XmlElement InstallDateLowNode = xmlDoc.CreateElement("LOWDATETIME");
            XmlElement ExpiryDateNode = xmlDoc.CreateElement("EXPIRYDATE");
            XmlElement ExpiryDateHighNode = xmlDoc.CreateElement("EDH");
            XmlElement ExpiryDateLowNode = xmlDoc.CreateElement("EDL");

            XmlText VersionNodeValue = xmlDoc.CreateTextNode(_LicInfo.VERSION);
            XmlText KeyNodeValue = xmlDoc.CreateTextNode(_LicInfo.KEY);
            XmlText TypeCodeNodeValue = xmlDoc.CreateTextNode(_LicInfo.TYPECODE);
            XmlText MajorVersionNodeValue = xmlDoc.CreateTextNode(_LicInfo.MAJORVERSION.ToString());
            XmlText MinorVersionNodeValue = xmlDoc.CreateTextNode(_LicInfo.MINORVERSION.ToString());
            XmlText InstallDateLowNodeValue = xmlDoc.CreateTextNode(_LicInfo.INSTALLDATELOW);
            XmlText InstallDateHighNodeValue = xmlDoc.CreateTextNode(_LicInfo.INSTALLDATEHIGH);
            XmlText ExpiryDateLowNodeValue = xmlDoc.CreateTextNode(_LicInfo.EXPIRYDATELOW);
            XmlText ExpiryDateHighNodeValue = xmlDoc.CreateTextNode(_LicInfo.EXPIRYDATEHIGH);

            rootNode.AppendChild(LicenseInfoNode);
            LicenseInfoNode.AppendChild(VersionNode);
            LicenseInfoNode.AppendChild(KeyNode);
            LicenseInfoNode.AppendChild(TypeCodeNode);
            LicenseInfoNode.AppendChild(MajorVersionNode);
            LicenseInfoNode.AppendChild(MinorVersionNode);
            LicenseInfoNode.AppendChild(InstallDateNode);
            InstallDateNode.AppendChild(InstallDateLowNode);
            InstallDateNode.AppendChild(InstallDateHighNode);
            LicenseInfoNode.AppendChild(ExpiryDateNode);
            ExpiryDateNode.AppendChild(ExpiryDateLowNode);
            ExpiryDateNode.AppendChild(ExpiryDateHighNode);

            VersionNode.AppendChild(VersionNodeValue);
            KeyNode.AppendChild(KeyNodeValue);
            TypeCodeNode.AppendChild(TypeCodeNodeValue);
            MajorVersionNode.AppendChild(MajorVersionNodeValue);
            MinorVersionNode.AppendChild(MinorVersionNodeValue);
            InstallDateLowNode.AppendChild(InstallDateLowNodeValue);
            InstallDateHighNode.AppendChild(InstallDateHighNodeValue);
            ExpiryDateLowNode.AppendChild(ExpiryDateLowNodeValue);
            ExpiryDateHighNode.AppendChild(ExpiryDateHighNodeValue);
        }

        /// <summary>
        /// PROTECTION/ENABLED holds the integer PROTECTIONMODE, while KBDMOUSESTATE and
        /// REMINDER/ENABLED are written as "1" or "0".
        /// </summary>
        private void CreateProtectionNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement ProtectionNode = xmlDoc.CreateElement("PROTECTION");
            XmlElement EnabledNode = xmlDoc.CreateElement("ENABLED");
            XmlElement MouseKbdEnabledNode = xmlDoc.CreateElement("KBDMOUSESTATE");
            XmlElement ReminderNode = xmlDoc.CreateElement("REMINDER");
            XmlElement ReminderEnabledNode = xmlDoc.CreateElement("ENABLED");
            XmlElement ReminderIntervalNode = xmlDoc.CreateElement("INTERVAL");
            XmlElement ReminderIntervalUnitNode = xmlDoc.CreateElement("UNIT");

            XmlText EnabledNodeValue = xmlDoc.CreateTextNode(_Protection.PROTECTIONMODE.ToString());
            XmlText MouseKbdEnabledNodeValue = xmlDoc.CreateTextNode(_Protection.KBDMOUSESTATE ? "1" : "0");
            XmlText ReminderEnabledNodeValue = xmlDoc.CreateTextNode(_Protection.REMINDER.ENABLED ? "1" : "0");
            XmlText ReminderIntervalNodeValue = xmlDoc.CreateTextNode(_Protection.REMINDER.INTERVAL.ToString());
            XmlText ReminderIntervalUnitNodeValue = xmlDoc.CreateTextNode(_Protection.REMINDER.UNIT.ToString());

            rootNode.AppendChild(ProtectionNode);
            ProtectionNode.AppendChild(EnabledNode);
            ProtectionNode.AppendChild(MouseKbdEnabledNode);
            ProtectionNode.AppendChild(ReminderNode);
            ReminderNode.AppendChild(ReminderEnabledNode);
            ReminderNode.AppendChild(ReminderIntervalNode);
            ReminderNode.AppendChild(ReminderIntervalUnitNode);

            EnabledNode.AppendChild(EnabledNodeValue);
            MouseKbdEnabledNode.AppendChild(MouseKbdEnabledNodeValue);
            ReminderEnabledNode.AppendChild(ReminderEnabledNodeValue);
            ReminderIntervalNode.AppendChild(ReminderIntervalNodeValue);
            ReminderIntervalUnitNode.AppendChild(ReminderIntervalUnitNodeValue);
        }

        /// <summary>
        /// Writes STEALTHMODE/ENABLED as "1" or "0".
        /// </summary>
        private void CreateStealthNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement stealthNode = xmlDoc.CreateElement("STEALTHMODE");
            XmlElement enableNode = xmlDoc.CreateElement("ENABLED");
            XmlText stealthNodeValue = xmlDoc.CreateTextNode(_StealthmodeEnabled ? "1" : "0");

            rootNode.AppendChild(stealthNode);
            stealthNode.AppendChild(enableNode);
            enableNode.AppendChild(stealthNodeValue);
        }

        /// <summary>
        /// Writes SYSTRAYICONSTATE/ENABLED as "1" or "0".
        /// </summary>
        private void CreateSysTrayIconNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement stIcon = xmlDoc.CreateElement("SYSTRAYICONSTATE");
            XmlElement enableNode = xmlDoc.CreateElement("ENABLED");
            XmlText stIconValue = xmlDoc.CreateTextNode(_SysTrayIconStateEnabled ? "1" : "0");

            rootNode.AppendChild(stIcon);
            stIcon.AppendChild(enableNode);
            enableNode.AppendChild(stIconValue);
        }

        /// <summary>
        /// Writes SPLASHWINDOWSTATE/ENABLED as "1" or "0".
        /// </summary>
        private void CreateSplashWindowNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement splashNode = xmlDoc.CreateElement("SPLASHWINDOWSTATE");
            XmlElement enableNode = xmlDoc.CreateElement("ENABLED");
            XmlText splashNodeValue = xmlDoc.CreateTextNode(_SplashWindowEnabled ? "1" : "0");

            rootNode.AppendChild(splashNode);
            splashNode.AppendChild(enableNode);
            enableNode.AppendChild(splashNodeValue);
        }
       
        /// <summary>
        /// Sets enc="1" on PASSWORDS and writes each password text as _Passwords holds it, without
        /// changing it here. The "enable" attribute is always written, which FillPasswordInfo
        /// requires on reload.
        /// </summary>
        private void CreatePasswordNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement PasswordNode = xmlDoc.CreateElement("PASSWORDS");
            PasswordNode.SetAttribute("enc","1");
            XmlElement AdminPasswordNode = xmlDoc.CreateElement("AEADMIN");
            XmlElement TUserPasswordNode = xmlDoc.CreateElement("AETUSER");

            AdminPasswordNode.SetAttribute("enable", _Passwords.AEADMINPSWDENABLED ? "1" : "0");
            TUserPasswordNode.SetAttribute("enable", _Passwords.AETUSERPSWDENABLED ? "1" : "0");

            XmlText AdminPasswordNodeValue = xmlDoc.CreateTextNode(_Passwords.AEADMINPSWD);
            XmlText TUserPasswordNodeValue = xmlDoc.CreateTextNode(_Passwords.AETUSERPSWD);

            rootNode.AppendChild(PasswordNode);
            PasswordNode.AppendChild(AdminPasswordNode);
            PasswordNode.AppendChild(TUserPasswordNode);

            AdminPasswordNode.AppendChild(AdminPasswordNodeValue);
            TUserPasswordNode.AppendChild(TUserPasswordNodeValue);

        }

        /// <summary>
        /// Writes LOGMODE with ENABLED as "1" or "0" and LOGFILES and FILESIZE as decimal text.
        /// </summary>
        private void CreateLogNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement LogModeNode = xmlDoc.CreateElement("LOGMODE");
            XmlElement EnabledNode = xmlDoc.CreateElement("ENABLED");
            XmlElement LogFilesNode = xmlDoc.CreateElement("LOGFILES");
            XmlElement LogFileSizeNode = xmlDoc.CreateElement("FILESIZE");
            XmlText EnabledNodeValue = xmlDoc.CreateTextNode(_LogMode.ENABLED ? "1" : "0");
            XmlText LogFilesNodeValue = xmlDoc.CreateTextNode(_LogMode.LogFilse.ToString());
            XmlText LogFileSizeNodeValue = xmlDoc.CreateTextNode(_LogMode.LogFileSize.ToString());

            rootNode.AppendChild(LogModeNode);
            LogModeNode.AppendChild(EnabledNode);
            LogModeNode.AppendChild(LogFilesNode);
            LogModeNode.AppendChild(LogFileSizeNode);

            EnabledNode.AppendChild(EnabledNodeValue);
            LogFilesNode.AppendChild(LogFilesNodeValue);
            LogFileSizeNode.AppendChild(LogFileSizeNodeValue);
        }

        /// <summary>
        /// WLTEXT is written under the element name TEXT, which is the name FillAlertMode maps back
        /// to WLTEXT.
        /// </summary>
        private void CreateAlertNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement AlertModeNode = xmlDoc.CreateElement("ALERTMODE");
            XmlElement EnabledNode = xmlDoc.CreateElement("ENABLED");
            XmlElement BitMapNode = xmlDoc.CreateElement("BITMAPPATH");
            XmlElement TxtModeNode = xmlDoc.CreateElement("TEXT");
            XmlElement BLTxtModeNode = xmlDoc.CreateElement("BLTEXT");
            XmlText EnabledNodeValue = xmlDoc.CreateTextNode(_AlertMode.ALERTMODEENABLED ? "1" : "0");
            XmlText BitMapNodeValue = xmlDoc.CreateTextNode(_AlertMode.BITMAPPATH);
            XmlText TxtModeNodeValue = xmlDoc.CreateTextNode(_AlertMode.WLTEXT);
            XmlText BLTxtModeNodeValue = xmlDoc.CreateTextNode(_AlertMode.BLTEXT);

            rootNode.AppendChild(AlertModeNode);
            AlertModeNode.AppendChild(EnabledNode);
            AlertModeNode.AppendChild(BitMapNode);
            AlertModeNode.AppendChild(TxtModeNode);
            AlertModeNode.AppendChild(BLTxtModeNode);

            EnabledNode.AppendChild(EnabledNodeValue);
            BitMapNode.AppendChild(BitMapNodeValue);
            TxtModeNode.AppendChild(TxtModeNodeValue);
            BLTxtModeNode.AppendChild(BLTxtModeNodeValue);
        }

        /// <summary>
        /// Writes KBMOUSEMODE/ENABLED as "1" or "0".
        /// </summary>
        private void CreateKbdMouseNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement KbdModeNode = xmlDoc.CreateElement("KBMOUSEMODE");
            XmlElement EnabledNode = xmlDoc.CreateElement("ENABLED");
            XmlText EnabledNodeValue = xmlDoc.CreateTextNode(_KbdMouseEnabled ? "1" : "0");
            
            rootNode.AppendChild(KbdModeNode);
            KbdModeNode.AppendChild(EnabledNode);
            
            EnabledNode.AppendChild(EnabledNodeValue);
        }
        
        /// <summary>
        /// Writes the stored percentage as decimal text, with no range check.
        /// </summary>
        private void CreateDFCompatibilityNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement DFCompModeNode = xmlDoc.CreateElement("DFCOMPATIBILITYMODE");
            XmlElement EnabledNode = xmlDoc.CreateElement("ENABLED");
            XmlElement PercentageNode = xmlDoc.CreateElement("PERCENTAGE");

            XmlText EnabledNodeValue = xmlDoc.CreateTextNode(_DFCompMode.DFCOMPENABLED ? "1" : "0");
            XmlText PercentageValue = xmlDoc.CreateTextNode(_DFCompMode.PERCENTAGE.ToString());

            rootNode.AppendChild(DFCompModeNode);
            DFCompModeNode.AppendChild(EnabledNode);
            DFCompModeNode.AppendChild(PercentageNode);
            
            EnabledNode.AppendChild(EnabledNodeValue);
            PercentageNode.AppendChild(PercentageValue);
        }

        /// <summary>
        /// Writes FAVECOMPATIBILITYMODE/ENABLED, the spelling FromXml reads.
        /// </summary>
        private void CreateFAVCompatibilityNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement FAVCompModeNode = xmlDoc.CreateElement("FAVECOMPATIBILITYMODE");
            XmlElement EnabledNode = xmlDoc.CreateElement("ENABLED");
            XmlText EnabledNodeValue = xmlDoc.CreateTextNode(_FAVCompatibilityMode ? "1" : "0");
            
            rootNode.AppendChild(FAVCompModeNode);
            FAVCompModeNode.AppendChild(EnabledNode);
            EnabledNode.AppendChild(EnabledNodeValue);
        }
        /// <summary>
        /// Always writes the APPLICATIONS container, empty when the list is empty, with one
        /// APPLICATION element per entry in list order.
        /// </summary>
        private void CreateApplicationsNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement ApplicationsNode = xmlDoc.CreateElement("APPLICATIONS");
            rootNode.AppendChild(ApplicationsNode);
            foreach (string strApplication in _AEApplication)
            {
                XmlElement ApplicationNode = xmlDoc.CreateElement("APPLICATION");
                XmlText ApplicationNodeValue = xmlDoc.CreateTextNode(strApplication);
                ApplicationsNode.AppendChild(ApplicationNode);
                ApplicationNode.AppendChild(ApplicationNodeValue);
            }
        }

        /// <summary>
        /// Writes the top-level PUBLISHERS list of names. It is separate from the PUBLISHERS trees
        /// under LOCALECL and POLICYECL.
        /// </summary>
        private void CreatePublishersNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement PublishersNode = xmlDoc.CreateElement("PUBLISHERS");
            rootNode.AppendChild(PublishersNode);
            foreach (string strPublisher in _AEPublishers)
            {
                XmlElement PublisherNode = xmlDoc.CreateElement("PUBLISHER");
                XmlText PublisherNodeValue = xmlDoc.CreateTextNode(strPublisher);
                PublishersNode.AppendChild(PublisherNode);
                PublisherNode.AppendChild(PublisherNodeValue);
            }
        }

        /// <summary>
        /// Writes each admin as a USER element with group "0" when _bUser is true and "1" when it
        /// is false, the inverse of the mapping in FillAEAdminInfo.
        /// </summary>
        private void CreateAEAdminNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement AEAdminNode = xmlDoc.CreateElement("AEADMINS");
            rootNode.AppendChild(AEAdminNode);
            foreach (AEUserInfo aeAdmin in _NewAEAdminUser)
            {
                XmlElement UserNode = xmlDoc.CreateElement("USER");
                XmlText UserNodeValue = xmlDoc.CreateTextNode(aeAdmin._AEUser);
                XmlAttribute xAttribute = xmlDoc.CreateAttribute("group");
                xAttribute.Value = aeAdmin._bUser ? "0" : "1";
                UserNode.SetAttributeNode(xAttribute);
                AEAdminNode.AppendChild(UserNode);
                UserNode.AppendChild(UserNodeValue);
            }
        }

        /// <summary>
        /// Same layout and group mapping as CreateAEAdminNode, but writes the AETRUSTEDUSERS
        /// container from _NewAETrustedUser.
        /// </summary>
        private void CreateAETrustedNode(ref XmlElement rootNode, ref XmlDocument xmlDoc)
        {
            XmlElement AETrustedNode = xmlDoc.CreateElement("AETRUSTEDUSERS");
            rootNode.AppendChild(AETrustedNode);
            foreach (AEUserInfo aeTrustedUser in _NewAETrustedUser)
            {
                XmlElement UserNode = xmlDoc.CreateElement("USER");
                XmlText UserNodeValue = xmlDoc.CreateTextNode(aeTrustedUser._AEUser);
                XmlAttribute xAttribute = xmlDoc.CreateAttribute("group");
                xAttribute.Value = aeTrustedUser._bUser ? "0" : "1";
                UserNode.SetAttributeNode(xAttribute);
                AETrustedNode.AppendChild(UserNode);
                UserNode.AppendChild(UserNodeValue);
            }
        }

        /// <summary>
        /// Writes one ITEM per ConfigECLItem in the selected whitelist. bLocal chooses the local or
        /// policy list, and bDLLItems chooses ECLDLLItems or ECLItems. IsDLL and IsAllowed are not
        /// written, because FillECLItem derives them again on load.
        /// </summary>
        private void CreateWLNode(ref XmlElement wlItemsOrDLLItemsNode, ref XmlDocument xmlDoc, bool bLocal, bool bDLLItems)
        {
            List<ConfigECLItem> ECLItems = new List<ConfigECLItem>();

            if (bDLLItems)
            {
                ECLItems = bLocal ? (_LocalAEWL.ECLDLLItems) : (_PolicyAEWL.ECLDLLItems);
            }
            else
                ECLItems = bLocal ? (_LocalAEWL.ECLItems) : (_PolicyAEWL.ECLItems);

            foreach (ConfigECLItem it in ECLItems)
            {
                XmlElement ItemNode = xmlDoc.CreateElement("ITEM");
                XmlElement TrustedNode = xmlDoc.CreateElement("TRUSTED");
                XmlElement SignatureNode = xmlDoc.CreateElement("SIGNATURE");
                XmlElement PathNameNode = xmlDoc.CreateElement("PATHNAME");
                XmlElement DateNode = xmlDoc.CreateElement("DATE");
                XmlElement CommentNode = xmlDoc.CreateElement("COMMENT");
                XmlElement TypeNode = xmlDoc.CreateElement("TYPE");
                XmlElement PublisherNode = xmlDoc.CreateElement("PUBLISHER");
                XmlElement ProductNode = xmlDoc.CreateElement("PRODUCTNAME");
                XmlElement FileNameNode = xmlDoc.CreateElement("FILENAME");
                XmlElement FileVersionNode = xmlDoc.CreateElement("FILEVERSION");

                wlItemsOrDLLItemsNode.AppendChild(ItemNode);
                ItemNode.AppendChild(TrustedNode);
                ItemNode.AppendChild(SignatureNode);
                ItemNode.AppendChild(PathNameNode);
                ItemNode.AppendChild(DateNode);
                ItemNode.AppendChild(CommentNode);
                ItemNode.AppendChild(TypeNode);
                ItemNode.AppendChild(PublisherNode);
                ItemNode.AppendChild(ProductNode);
                ItemNode.AppendChild(FileNameNode);
                ItemNode.AppendChild(FileVersionNode);

                // Only a stored 1 is written as "1"; any other integer becomes "0".
                XmlText TrustedNodeValue = xmlDoc.CreateTextNode(it.Trusted.Equals(1) ? "1" : "0");
                XmlText SignatureNodeValue = xmlDoc.CreateTextNode(it.Signature);
                XmlText PathNameNodeValue = xmlDoc.CreateTextNode(it.PathName);
                XmlText DateNodeValue = xmlDoc.CreateTextNode(it.DateAdded);
                XmlText CommentNodeValue = xmlDoc.CreateTextNode(it.Comment);
                XmlText PublisherNodeValue = xmlDoc.CreateTextNode(it.Publisher);
                XmlText ProductNodeValue = xmlDoc.CreateTextNode(it.ProductName);
                XmlText FileNameNodeValue = xmlDoc.CreateTextNode(it.FileName);
                XmlText FileVersionNodeValue = xmlDoc.CreateTextNode(it.FileVersion);
                XmlText TypeNodeValue = xmlDoc.CreateTextNode(it.Type);
                TrustedNode.AppendChild(TrustedNodeValue);
                SignatureNode.AppendChild(SignatureNodeValue);
                DateNode.AppendChild(DateNodeValue);
                TypeNode.AppendChild(TypeNodeValue);
                CommentNode.AppendChild(CommentNodeValue);
                PathNameNode.AppendChild(PathNameNodeValue);
                PublisherNode.AppendChild(PublisherNodeValue);
                ProductNode.AppendChild(ProductNodeValue);
                FileNameNode.AppendChild(FileNameNodeValue);
                FileVersionNode.AppendChild(FileVersionNodeValue);
            }
        }

        /// <summary>
        /// Same layout as CreateWLNode, but reads from _LocalAEBL or _PolicyAEBL. FillECLItem sets
        /// IsAllowed false for these items on reload because their path names the blacklist.
        /// </summary>
        private void CreateBLNode(ref XmlElement blItemsOrDLLItemsNode, ref XmlDocument xmlDoc, bool bLocalECL, bool bDLLItems)
        {
            List<ConfigECLItem> ECLItems = new List<ConfigECLItem>();

            if (bDLLItems)
            {
                ECLItems = bLocalECL ? (_LocalAEBL.ECLDLLItems) : (_PolicyAEBL.ECLDLLItems);
            }
            else
                ECLItems = bLocalECL ? (_LocalAEBL.ECLItems) : (_PolicyAEBL.ECLItems);

            foreach (ConfigECLItem it in ECLItems)
            {
                XmlElement ItemNode = xmlDoc.CreateElement("ITEM");
                XmlElement TrustedNode = xmlDoc.CreateElement("TRUSTED");
                XmlElement SignatureNode = xmlDoc.CreateElement("SIGNATURE");
                XmlElement PathNameNode = xmlDoc.CreateElement("PATHNAME");
                XmlElement DateNode = xmlDoc.CreateElement("DATE");
                XmlElement CommentNode = xmlDoc.CreateElement("COMMENT");
                XmlElement PublisherNode = xmlDoc.CreateElement("PUBLISHER");
                XmlElement ProductNode = xmlDoc.CreateElement("PRODUCTNAME");
                XmlElement FileNameNode = xmlDoc.CreateElement("FILENAME");
                XmlElement FileVersionNode = xmlDoc.CreateElement("FILEVERSION");
                XmlElement TypeNode = xmlDoc.CreateElement("TYPE");

                blItemsOrDLLItemsNode.AppendChild(ItemNode);
                ItemNode.AppendChild(TrustedNode);
                ItemNode.AppendChild(SignatureNode);
                ItemNode.AppendChild(PathNameNode);
                ItemNode.AppendChild(DateNode);
                ItemNode.AppendChild(CommentNode);
                ItemNode.AppendChild(TypeNode);
                ItemNode.AppendChild(PublisherNode);
                ItemNode.AppendChild(ProductNode);
                ItemNode.AppendChild(FileNameNode);
                ItemNode.AppendChild(FileVersionNode);

                XmlText TrustedNodeValue = xmlDoc.CreateTextNode(it.Trusted.Equals(1) ? "1" : "0");
                XmlText SignatureNodeValue = xmlDoc.CreateTextNode(it.Signature);
                XmlText PathNameNodeValue = xmlDoc.CreateTextNode(it.PathName);
                XmlText DateNodeValue = xmlDoc.CreateTextNode(it.DateAdded);
                XmlText TypeNodeValue = xmlDoc.CreateTextNode(it.Type);
                XmlText CommentNodeValue = xmlDoc.CreateTextNode(it.Comment);
                XmlText PublisherNodeValue = xmlDoc.CreateTextNode(it.Publisher);
                XmlText ProductNodeValue = xmlDoc.CreateTextNode(it.ProductName);
                XmlText FileNameNodeValue = xmlDoc.CreateTextNode(it.FileName);
                XmlText FileVersionNodeValue = xmlDoc.CreateTextNode(it.FileVersion);
                TrustedNode.AppendChild(TrustedNodeValue);
                SignatureNode.AppendChild(SignatureNodeValue);
                DateNode.AppendChild(DateNodeValue);
                TypeNode.AppendChild(TypeNodeValue);
                CommentNode.AppendChild(CommentNodeValue);
                PathNameNode.AppendChild(PathNameNodeValue);
                PublisherNode.AppendChild(PublisherNodeValue);
                ProductNode.AppendChild(ProductNodeValue);
                FileNameNode.AppendChild(FileNameNodeValue);
                FileVersionNode.AppendChild(FileVersionNodeValue);
            }
        }

        #region Variables
        /// <summary>
        /// Set from CONFIGVERSION through TryParse, so it stays 0 when the text does not parse.
        /// </summary>
        private int _ConfigVersion;

        /// <summary>
        /// Null until loaded; ToXml writes CONFIGFOLDERPATH only when it is non-empty.
        /// </summary>
        private string _ConfigFolderPath;
        private LICENSEINFO _LicInfo;
        private PROTECTION _Protection;
        private TEMode _TEMode;
        private bool _MonitorDllEnabled;
        private bool _MonitorJAREnabled;
        private bool _StealthmodeEnabled;
        private bool _SysTrayIconStateEnabled;
        private bool _SplashWindowEnabled;
        private PASSWORDS _Passwords;
        private Log _LogMode;
        private ALERTMODE _AlertMode;
        private bool _KbdMouseEnabled;
        private DFCOMPATIBILITYMODE _DFCompMode;
        private bool _FAVCompatibilityMode;
        /// <summary>
        /// Filled by FillApplicationsList and written by CreateApplicationsNode; it keeps
        /// duplicates and any empty strings.
        /// </summary>
        private List<string> _AEApplication;        
        private List<string> _AEAdminUser;        
        private List<string> _AETrustedUser;        
        /// <summary>
        /// These two lists hold the users that FromXml reads and ToXml writes in both modes, each
        /// entry carrying the group flag from the "group" attribute.
        /// </summary>
        private List<AEUserInfo> _NewAEAdminUser;
        private List<AEUserInfo> _NewAETrustedUser;
        /// <summary>
        /// Each list keeps general items and DLL items apart in ECLItems and ECLDLLItems; the local
        /// and policy copies are filled from LOCALECL and POLICYECL.
        /// </summary>
        private ExecutionCtrlList _LocalAEWL;
        private ExecutionCtrlList _LocalAEBL;
        private ExecutionCtrlList _PolicyAEWL;
        private ExecutionCtrlList _PolicyAEBL;
        private List<string> _AEPublishers;
        /// <summary>
        /// Publisher trees for the local and policy ECLs, filled by FillPublisher and written by
        /// CreatePublisherInECL.
        /// </summary>
        private List<PolicyPublisherInfo> _LocalECLPublisher;
        private List<PolicyPublisherInfo> _PolicyECLPublisher;

        /// <summary>
        /// The MMINFO values, read from and written to MMINFO as "1" or "0" flags and two verbatim
        /// strings.
        /// </summary>
        private bool _MModeAddToECL;
        private bool _MModeIncludeDLL;
        private bool _MModePolicyStatus;
        private string _MModePolicyIdList;
        private string _MModeComment;

        /// <summary>
        /// Backing field for IsManageAEUsers; false after construction, so full loading and saving
        /// is the default.
        /// </summary>
        private bool _bManageAEUsers;
        #endregion

        #region Accessors
        /// <summary>
        /// Must be set before FromXml or ToXml to take effect. When it is true, both directions
        /// handle only passwords, trusted users and admins, and every other field is left untouched
        /// on load and left out on save.
        /// </summary>
        public bool IsManageAEUsers
        {
            set { _bManageAEUsers = value; }
            get { return _bManageAEUsers; }
        }
        #endregion
    }
}
