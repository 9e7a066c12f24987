/*
 * Holds one policy's settings and its file, folder and publisher rules, and converts them to and
 * from XML. Export goes through ToXmlString, which picks the parts by the PolicySaveLoadOptions
 * flags and records those flags in the root eType attribute. It then builds the settings elements,
 * the white and black list items and a nested publisher tree, and ToXmlFile saves the result to a
 * file the user picks. Import goes through FromXmlFile, which hands the file to FromXmlString,
 * FromWhiteListString or FromBlackListString by extension. Each of these replaces the chosen rule
 * lists after saving the ids of the discarded rules in RemovedRuleIds. IsExportPolicy and
 * IsImportPolicy are read by the settings code and cleared there, so they act for a single export
 * or import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using System.Diagnostics;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Windows.Forms;
using System.IO;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Represents Anti-Executable Policy.
    /// </summary>
    [Serializable()]
    public class Policy
    {
        /// <summary>
        /// Settings object written by the settings export and filled by the settings import. The
        /// XML code reaches into its TEMSettings, GeneralSettings and AlertsSettings members
        /// without null checks, so these must be non-null whenever the policy is exported or
        /// imported.
        /// </summary>
        public PolicySettings Settings { get; set; }
        /// <summary>
        /// Tracer for the trace and error lines written by the import and publisher-tree code.
        /// Because it is an instance field, the copy constructor copies it too.
        /// </summary>
        Tracing m_Tracer = new Tracing("Anti-Executable", "Policy");
        ///<Summary>
        ///initializes new instance of Policy
        ///</Summary>
        public Policy()
        {
            // Every list and the publisher dictionary start empty and both flags start false. A
            // new policy can therefore be exported or imported at once without null checks.
            Settings = new PolicySettings();
            _AllPolicyPublisherInfo = new Dictionary<string, PolicyPublisherInfo>();
            _FileRules = new List<PolicyRule>();
            _FoldersRules = new List<PolicyRule>();
            _PublisherRules = new List<PolicyRule>();
            _PublisherRules = new List<PolicyRule>();
            _RemovedRuleIds = new List<int>();
            _PolicyPublisherNames = new List<string>();
            _ExportPolicy = false;
            _ImportPolicy = false;
        }

        /// <summary>
        /// Makes a shallow copy of src by reflection: every instance field of src's type and of
        /// each base type, public or not, is assigned into this object. Reference fields such as
        /// the rule lists, the Settings object and the tracer end up shared with src. A change to a
        /// list through either policy is therefore seen by both.
        /// </summary>
        public Policy(Policy src)
        {
            FieldInfo[] fis = this.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // GetFields on a type does not return private fields declared in its base types. The
            // loop therefore climbs BaseType until it reaches null and copies each level's fields
            // in turn.
            for (Type t = src.GetType(); t != null; t = t.BaseType)
            {
                CopyDataForType(t, src, this);
            }
        }

        /// <summary>
        /// Copies the current value of each instance field visible on the given type from source to
        /// destination with FieldInfo.SetValue. For reference-type fields only the reference is
        /// assigned, so the objects themselves are shared.
        /// </summary>
        private static void CopyDataForType(Type type, Policy source, Policy destination)
        {
            FieldInfo[] fis = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo fi in fis)
            {
                fi.SetValue(destination, fi.GetValue(source));
            }
        }

        #region Serialization Methods

        /// <summary>
        /// Returns Whitelist Policy as Xml String.
        /// </summary>
        /// <returns>Whitelist Policy Xml String</returns>
        public string ToXmlString(PolicySaveLoadOptions options)
        {
            // The equality test against All, rather than a flag test, makes All export every part
            // whatever bits it has. Any other value exports only the parts whose flags are set.
            bool exportAll = (options == PolicySaveLoadOptions.All);
            XDeclaration Declaration = new XDeclaration("1.0", "utf-16", "yes");
            XDocument PolicyXMLDocument = new XDocument(Declaration);
            // The options go into eType as an integer, and FromXmlString later compares this value
            // against the part being imported. Example: exporting with Files writes eType =
            // (int)Files, and that file can then be imported only with the Files option.
            XElement rootElement = new XElement("ANTIEXECUTABLECONFIG", new XAttribute("eType",(int)options));
            // The settings elements go directly under the root, not under POLICYECL, because
            // FillPolicySettings reads its paths relative to the root element.
            if (exportAll || (options & PolicySaveLoadOptions.Settings) == PolicySaveLoadOptions.Settings)
            {
                rootElement.Add(GetPolicySettingsElement());
            }
            // POLICYECL is written when any rule part is requested. It holds the white and black
            // lists for files and folders and the PUBLISHERS tree.
            if (exportAll || (options & PolicySaveLoadOptions.Files) == PolicySaveLoadOptions.Files ||
                (options & PolicySaveLoadOptions.Folders) == PolicySaveLoadOptions.Folders || 
                (options & PolicySaveLoadOptions.Publishers) == PolicySaveLoadOptions.Publishers)
            {
                XElement policyECLElement = new XElement("POLICYECL");
                if (exportAll || (options & PolicySaveLoadOptions.Files) == PolicySaveLoadOptions.Files ||
                    (options & PolicySaveLoadOptions.Folders) == PolicySaveLoadOptions.Folders)
                {
                    // Both lists are added even when only files or only folders are asked for. The
                    // item builders test the flags again, so an unrequested kind yields an empty
                    // DLLITEMS or no ITEM entries of that kind.
                    policyECLElement.Add(GetWhiteListElement(options));
                    policyECLElement.Add(GetBlackListElement(options));

                }
                if (exportAll || (options & PolicySaveLoadOptions.Publishers) == PolicySaveLoadOptions.Publishers)
                {
                    // Building the publisher tree fills the publisher dictionary from
                    // PublisherRules and empties it again, so each export recomputes the tree.
                    policyECLElement.Add(GetPublishersElement());
                }
                rootElement.Add(policyECLElement);
            }

            PolicyXMLDocument.Add(rootElement); 
            // XDocument.ToString leaves out the declaration, so it is prepended here to keep the
            // utf-16 header in the returned string.
            return PolicyXMLDocument.Declaration.ToString() + PolicyXMLDocument.ToString();
        }

        /// <summary>
        /// Lets the user choose a file and saves the policy there as Xml.
        /// </summary>
        /// <param name="OwnerConsole">console that shows the dialogs</param>
        /// <param name="options">parts of the policy to save</param>
        public void ToXmlFile(ICoreConsole OwnerConsole, PolicySaveLoadOptions options)
        {
            // The save dialog opens in the user's documents folder and offers only xml files,
            // under the localized policy label.
            SaveFileDialog sDlg = new SaveFileDialog();
            sDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string strExport = AEResourceManager.GetString("tag_Policy") + " (*.xml)|*.xml";
            sDlg.Filter = strExport;
            string currentDate = null;
            // The suggested file name is the current date in yyyy-MM-dd form, a space, then
            // Settings.Name.
            currentDate = DateTime.Now.ToString("yyyy-MM-dd ") + Settings.Name;
            sDlg.FileName = currentDate;
            // Nothing is written when the dialog is cancelled.
            if (OwnerConsole.ShowCommonDialog(sDlg) == DialogResult.OK)
            {
                // The extension test ignores case. 'Policy.XML' is kept as it is, while 'Policy'
                // becomes 'Policy.xml'.
                if (!sDlg.FileName.EndsWith(".xml", true, null))
                {
                    sDlg.FileName += ".xml";
                }
                string policyStr = ToXmlString(options);
                if (!string.IsNullOrEmpty(policyStr))
                {
                    // The string is parsed back into an XDocument and written by XDocument.Save. A
                    // parse or write failure here is not caught, and the success message appears
                    // only after the save returns.
                    var exportedData = XDocument.Parse(policyStr);
                    exportedData.Save(sDlg.FileName);
                    OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_ExportPolicy_SuccessMessage"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }        
        }

        /// <summary>
        /// Returns the settings part of the export as sibling elements that ToXmlString adds under
        /// the root. Booleans are written as 1 or 0. The two hide flags are inverted:
        /// SYSTRAYICONSTATE and ALERTMODE ENABLED are 1 when the icon or the notification is shown.
        /// FillPolicySettings reads the same paths and inverts those two back.
        /// </summary>
        private List<XElement> GetPolicySettingsElement()
        {
            List<XElement> policySettingElement = new List<XElement>();

            // ID, name and timestamp are written here, but FillPolicySettings does not read them.
            // An import therefore keeps the receiving policy's own values.
            policySettingElement.Add( new XElement("POLICYID", Settings.Id));
            policySettingElement.Add(new XElement("POLICYNAME", Settings.Name));
            policySettingElement.Add(new XElement("POLICYTIMESTAMP", Settings.TimeStamp));
            policySettingElement.Add(new XElement("TEMMODE",
                                        new XElement("ACCESS",
                                            new XElement("ENABLED", (Settings.TEMSettings.UserAccessEnabled) ? 1 : 0),
                                            new XElement("USERS", Settings.TEMSettings.UserType)),
                                        new XElement("LOG",
                                            new XElement("ENABLED", (Settings.TEMSettings.LoggingEnabled) ? 1 : 0),
                                            new XElement("LOGFILES", Settings.TEMSettings.RollingFileNumber),
                                            new XElement("FILESIZE", Settings.TEMSettings.RollingFileSize))));

            policySettingElement.Add(new XElement("MONITORDLL", new XElement("ENABLED", (Settings.GeneralSettings.MonitorDllExecution) ? 1 : 0)));
            policySettingElement.Add(new XElement("MONITORJAR", new XElement("ENABLED", (Settings.GeneralSettings.MonitorJARExecution) ? 1 : 0)));
            // Inverted on purpose: HideSysTrayIcon true is written as ENABLED 0.
            policySettingElement.Add(new XElement("SYSTRAYICONSTATE", new XElement("ENABLED", (Settings.GeneralSettings.StealthModeSettings.HideSysTrayIcon) ? 0 : 1)));
            policySettingElement.Add(new XElement("LOGMODE",
                new XElement("ENABLED", (Settings.GeneralSettings.LoggingSettings.Enabled) ? 1 : 0),
                new XElement("LOGFILES", Settings.GeneralSettings.LoggingSettings.RollingFileNumber),
                new XElement("FILESIZE", Settings.GeneralSettings.LoggingSettings.RollingFileSize)));
            // The image parts are joined into one string only when IsExportPolicy is set and an
            // image exists; otherwise ALERTIMAGE is written empty. On import, an empty ALERTIMAGE
            // keeps the current image unless IsImportPolicy is set.
            policySettingElement.Add(new XElement("ALERTMODE",
                new XElement("ENABLED", (Settings.GeneralSettings.StealthModeSettings.HideNotification) ? 0 : 1),
                new XElement("ALERTIMAGE", (IsExportPolicy && Settings.AlertsSettings.Image != null ? String.Join("", Settings.AlertsSettings.Image) : "")),
                new XElement("BITMAPPATH", Settings.AlertsSettings.ImagePath),
                new XElement("TEXT", Settings.AlertsSettings.ECLAllowedMessage),
                new XElement("BLTEXT", Settings.AlertsSettings.ECLBlockedMessage)));
            policySettingElement.Add(new XElement("DFCOMPATIBILITYMODE", new XElement("ENABLED", (Settings.GeneralSettings.CompatibilitySettings.DFCompatibility) ? 1 : 0)));
            policySettingElement.Add(new XElement("FAVECOMPATIBILITYMODE", new XElement("ENABLED", (Settings.GeneralSettings.CompatibilitySettings.FAVECompatibility) ? 1 : 0)));
            // The export flag is cleared here whether or not it was used. A caller must set
            // IsExportPolicy again before each export that should carry the alert image.
            IsExportPolicy=false;
            return policySettingElement;
        }


        /// <summary>
        /// Lets the user choose a policy file and initializes the policy from it.
        /// </summary>
        /// <returns>true if success, false if fail</returns>
        public bool FromXmlFile(ICoreConsole OwnerConsole, ProductInfo ProductInfo,  PolicySaveLoadOptions options)
        {
            // Starts as Failed, so a cancelled dialog, or any path that never sets the status,
            // makes the method return false.
            ImportActionResult nImportStatus = ImportActionResult.Failed;
            OpenFileDialog oDlg = new OpenFileDialog();
            oDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            oDlg.Title = AEResourceManager.GetString("tag_ImportPolicy_SelectFileTitle");
            string strImport = AEResourceManager.GetString("tag_Import_ConfigFile");
            string strExtension = "";
            string strFilterValue = "";
            // The valid extensions depend on the option, and each is added to the dialog filter
            // twice: once as a visible pattern and once as a mask. Example: for Files the filter
            // becomes the resource text followed by
            // '(*.xml)(*.aewl)(*.aebl)|*.xml;*.aewl;*.aebl;'.
            List<string> lstExtensions = GetValidExtension(options);
            foreach (string strExt in lstExtensions)
            {
                strExtension += string.Format("(*{0})", strExt);
                strFilterValue += string.Format("*{0};", strExt);
            }
            strImport = strImport + strExtension + "|" + strFilterValue;
            oDlg.Filter = strImport;
            oDlg.Multiselect = false;

            if (OwnerConsole.ShowCommonDialog(oDlg) == DialogResult.OK)
            {
                // The extension is lowercased before the check, so 'POLICY.AEWL' is compared as
                // '.aewl'.
                string aefileExtn = Path.GetExtension(oDlg.FileName).ToLower();
                // A file whose extension the option does not allow is rejected before any parsing.
                // Under All a list file gets the not-found message, and under Publishers an .aebl
                // file gets its own message. Any other disallowed extension gets the invalid-XML
                // message. A list file under any remaining option is refused with no message.
                if (!lstExtensions.Contains(aefileExtn))
                {
                    if (aefileExtn.Equals(".aebl") || aefileExtn.Contains(".aewl"))
                    {
                        if (options == PolicySaveLoadOptions.All)
                        {
                            OwnerConsole.ShowMessageBox(string.Format(AEResourceManager.GetString("tag_ImportPolicy_NotFound"), oDlg.FileName), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else if (options == PolicySaveLoadOptions.Publishers)
                        {
                            OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_Import_AEBLPubNotAllowed"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_InvalidXML"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    return false;
                }

                try
                {
                    // The status is reset, then the switch picks the reader by extension. Each
                    // reader returns an ImportActionResult, which the finally block turns into a
                    // message.
                    nImportStatus = ImportActionResult.Failed;
                    switch (Path.GetExtension(oDlg.FileName).ToLower())
                    {
                        case ".xml":
                            if (!oDlg.FileName.EndsWith(".xml", true, null))
                            {
                                oDlg.FileName += ".xml";
                            }
                            // The file is loaded and turned back into a string with its
                            // declaration. It then goes through the same FromXmlString path used
                            // for strings.
                            XDocument Document = XDocument.Load(oDlg.FileName);
                            string Xmlstring = Document.Declaration.ToString() + Document.ToString();
                            nImportStatus = FromXmlString(OwnerConsole, ProductInfo, Xmlstring, options);
                            break;
                        case ".aewl":
                            // .aewl and .aebl files are read through
                            // AEXmlHandler.GetDecryptedFileData. The returned text is parsed as a
                            // white list or black list document.
                            string strDecrpytedWlData = AEXmlHandler.GetDecryptedFileData(oDlg.FileName);
                            nImportStatus = FromWhiteListString(OwnerConsole, ProductInfo,strDecrpytedWlData, options);
                            break;
                        case ".aebl":
                            string strDecrpytedBlData = AEXmlHandler.GetDecryptedFileData(oDlg.FileName);
                            nImportStatus = FromBlackListString(OwnerConsole, ProductInfo, strDecrpytedBlData, options);
                            break;
                        default:
                            OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_InvalidXML"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                    }
                    // Only a successful import stamps the policy with a new timestamp: the current
                    // DateTime ticks as a decimal string.
                    if (nImportStatus == ImportActionResult.Success)
                    {
                        Settings.TimeStamp = DateTime.Now.Ticks.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // An exception, such as malformed XML thrown from a parser, is traced here.
                    // The status stays as it was, normally Failed, so the finally block reports
                    // invalid XML.
                    m_Tracer.Error("In Policy::FromXmlFile(): Got Exception : ", ex);
                }
                finally
                {
                    // Runs after success, failure and exception alike. Each non-success result
                    // maps to one resource message, most of them naming the chosen file; Success
                    // shows nothing here.
                    switch (nImportStatus)
                    {
                        case ImportActionResult.Failed:
                            OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_InvalidXML"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        case ImportActionResult.FileItemNotFound:
                            OwnerConsole.ShowMessageBox(string.Format(AEResourceManager.GetString("tag_ImportPolicy_FileNotFound"), oDlg.FileName), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        case ImportActionResult.PolicyItemNotFound:
                            OwnerConsole.ShowMessageBox(string.Format(AEResourceManager.GetString("tag_ImportPolicy_NotFound"), oDlg.FileName), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        case ImportActionResult.FolderItemNotFound:
                            OwnerConsole.ShowMessageBox(string.Format(AEResourceManager.GetString("tag_ImportPolicy_FolderNotFound"), oDlg.FileName), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        case ImportActionResult.PublisherItemNotFound:
                            OwnerConsole.ShowMessageBox(string.Format(AEResourceManager.GetString("tag_ImportPolicy_PubNotFound"), oDlg.FileName), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                    }
                }
            }

            if (nImportStatus != ImportActionResult.Success)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Maps the option to the extensions the import dialog accepts. All allows only .xml; Files
        /// and Folders allow .xml, .aewl and .aebl; Publishers allows .xml and .aewl, since
        /// FromBlackListString reads no publishers. Any other value, Settings or a combination of
        /// flags included, gets an empty list, so FromXmlFile rejects every file for it.
        /// </summary>
        private List<string> GetValidExtension(PolicySaveLoadOptions option)
        {
            List<string> lstValidExtn = new List<string>();
            switch (option)
            {
                case PolicySaveLoadOptions.All:
                    lstValidExtn.Add(".xml");
                    break;
                case PolicySaveLoadOptions.Files:
                case PolicySaveLoadOptions.Folders:
                    lstValidExtn.Add(".xml");
                    lstValidExtn.Add(".aewl");
                    lstValidExtn.Add(".aebl");
                    break;
                case PolicySaveLoadOptions.Publishers:
                    lstValidExtn.Add(".xml");
                    lstValidExtn.Add(".aewl");
                    break;
            }
            return lstValidExtn;
        }

        /// <summary>
        /// initializes Whitelist Policy with Xml string.
        /// </summary>
        /// <param name="xmlString">XML string</param>
        /// <returns>result of the import</returns>
        public ImportActionResult FromXmlString(ICoreConsole OwnerConsole, ProductInfo ProductInfo, string xmlString, PolicySaveLoadOptions options)
        {
            // A null or empty string fails before parsing. Malformed XML makes XDocument.Parse
            // throw, and FromXmlFile catches that.
            if (string.IsNullOrEmpty(xmlString))
            {
                return ImportActionResult.Failed;
            }

            bool importAll = (options == PolicySaveLoadOptions.All);
            XDocument PolicyXMLDocument = XDocument.Parse(xmlString);
            XElement rootElement = PolicyXMLDocument.Root; 
            // Only a full policy document with the ANTIEXECUTABLECONFIG root is accepted here; the
            // list formats have their own readers.
            if (!rootElement.Name.LocalName.Equals("ANTIEXECUTABLECONFIG"))
            {
                return ImportActionResult.Failed;
            }

            // eType holds the options the file was exported with and limits which parts can be
            // taken from it.
            int filteredOptions = rootElement.AttributeValue<int>("eType");  

            // Settings can be imported only from a file exported with All. With importAll this
            // check runs first, so a partial export imported as All returns PolicyItemNotFound
            // before any rule list is touched.
            if (importAll || options == PolicySaveLoadOptions.Settings)
            {
                if (filteredOptions != (int)PolicySaveLoadOptions.All) // If All Parts are not imported, then restrict import of policy settings otherwise
                    return ImportActionResult.PolicyItemNotFound;
                FillPolicySettings(rootElement);
            }
            if (importAll ||  options == PolicySaveLoadOptions.Files)
            {
                // A part is taken only from a file exported with exactly that part or with All. A
                // combined eType matches only if it equals All.
                if (filteredOptions == (int)PolicySaveLoadOptions.Files || filteredOptions == (int)PolicySaveLoadOptions.All)
                {
                    // FillFileRules clears FileRules first, so the rules from this file replace
                    // the current ones rather than extend them.
                    FillFileRules(OwnerConsole, ProductInfo, rootElement.Element("POLICYECL"));
                }
                else
                {
                    return ImportActionResult.FileItemNotFound;
                }
            }
            // The checks run in order and return at the first failure. With importAll, eType is
            // already known to be All at this point, so every check passes; with a single option
            // only one branch runs.
            if (importAll || options == PolicySaveLoadOptions.Folders)
            {
                if (filteredOptions == (int)PolicySaveLoadOptions.Folders || filteredOptions == (int)PolicySaveLoadOptions.All)
                {
                    FillFolderRules(rootElement.Element("POLICYECL"));
                }
                else
                {
                    return ImportActionResult.FolderItemNotFound;
                }
            }
            if (importAll || options == PolicySaveLoadOptions.Publishers)
            {
                if (filteredOptions == (int)PolicySaveLoadOptions.Publishers || filteredOptions == (int)PolicySaveLoadOptions.All)
                {
                    // The PUBLISHERS element is read under POLICYECL, the same shape that
                    // GetPublishersElement writes.
                    FillPublisherRules(OwnerConsole, ProductInfo, rootElement.Element("POLICYECL").Element("PUBLISHERS"));
                }
                else
                {
                    return ImportActionResult.PublisherItemNotFound;
                }
                
            }

            return ImportActionResult.Success;
        }

        /// <summary>
        /// initializes Whitelist Policy with Xml string.
        /// </summary>
        /// <param name="xmlString">XML string</param>
        /// <returns>result of the import</returns>
        public ImportActionResult FromWhiteListString(ICoreConsole OwnerConsole, ProductInfo ProductInfo, string xmlString, PolicySaveLoadOptions options)
        {
            // Reads the list format with the ANTIEXECUTABLEWHITELIST root. Unlike FromXmlString it
            // has no eType check, so any part can be taken from it, and every file or folder rule
            // it creates is an allowed rule.
            if (string.IsNullOrEmpty(xmlString))
            {
                return ImportActionResult.Failed;
            }

            bool importAll = (options == PolicySaveLoadOptions.All);
            XDocument PolicyXMLDocument = XDocument.Parse(xmlString);
            XElement rootElement = PolicyXMLDocument.Root; 
            if (!rootElement.Name.LocalName.Equals("ANTIEXECUTABLEWHITELIST"))
            {
                return ImportActionResult.Failed;
            }
            if (importAll || options == PolicySaveLoadOptions.Settings)
            {
                // Settings are read from the list root with the same relative paths as in a full
                // policy.
                FillPolicySettings(rootElement);
            }
            if (importAll || options == PolicySaveLoadOptions.Files)
            {
                // The ids of the rules about to be dropped are saved to RemovedRuleIds before the
                // list is cleared. Clearing first would lose them.
                FillRemovedPolicyRules(FileRules);
                FileRules.Clear();
                // The whole root is searched, so File items anywhere under it, in DLLITEMS or in
                // ITEMS, become rules.
                UpdateFileRules(OwnerConsole, ProductInfo,rootElement, true);
            }
            if (importAll || options == PolicySaveLoadOptions.Folders)
            {
                FillRemovedPolicyRules(FolderRules);
                FolderRules.Clear();
                // Folders are read only from the ITEMS element directly under the root.
                AddFolderRules(rootElement.Element("ITEMS"), true);
            }
            if (importAll ||options == PolicySaveLoadOptions.Publishers)
            {
                // Publisher items in this format are flat ITEM entries under ITEMS, not the nested
                // tree of a full policy.
                FillWLPublisherRules(OwnerConsole, ProductInfo, rootElement.Element("ITEMS"));
            }

            return ImportActionResult.Success;
        }

        /// <summary>
        /// initailize blacklist policy with Xml string
        /// </summary>
        /// <param name="xmlString"> XML string </param>
        /// <returns>result of the import</returns>
        public ImportActionResult FromBlackListString(ICoreConsole OwnerConsole, ProductInfo ProductInfo, string xmlString, PolicySaveLoadOptions options)
        {
            // Mirrors FromWhiteListString for the ANTIEXECUTABLEBLACKLIST root, with two
            // differences: every rule is created as blocked, and no publisher part is read. Called
            // with the Publishers option, it imports nothing and still returns Success.
            if (string.IsNullOrEmpty(xmlString))
            {
                return ImportActionResult.Failed;
            }

            bool importAll = (options == PolicySaveLoadOptions.All);
            XDocument PolicyXMLDocument = XDocument.Parse(xmlString);
            XElement rootElement = PolicyXMLDocument.Root;
            if (!rootElement.Name.LocalName.Equals("ANTIEXECUTABLEBLACKLIST"))
            {
                return ImportActionResult.Failed;
            }
            if (importAll || options == PolicySaveLoadOptions.Settings)
            {
                FillPolicySettings(rootElement);
            }
            if (importAll || options == PolicySaveLoadOptions.Files)
            {   
                FillRemovedPolicyRules(FileRules);
                FileRules.Clear();
                UpdateFileRules(OwnerConsole, ProductInfo, rootElement, false);
            }

            if (importAll || options == PolicySaveLoadOptions.Folders)
            {
                FillRemovedPolicyRules(FolderRules);
                FolderRules.Clear();
                AddFolderRules(rootElement.Element("ITEMS"), false);
            }

            return ImportActionResult.Success;
        }

        /// <summary>
        /// Copies settings from the paths GetPolicySettingsElement writes, relative to the given
        /// element. That element is the document root for full policies and for list files alike.
        /// </summary>
        private void FillPolicySettings(XElement rootElement)
        {
            Settings.TEMSettings.UserAccessEnabled = rootElement.ElementValue<bool>("TEMMODE/ACCESS/ENABLED");
            Settings.TEMSettings.UserType = rootElement.ElementValue<int>("TEMMODE/ACCESS/USERS");
            Settings.TEMSettings.LoggingEnabled = rootElement.ElementValue<bool>("TEMMODE/LOG/ENABLED");
            Settings.TEMSettings.RollingFileNumber = rootElement.ElementValue<int>("TEMMODE/LOG/LOGFILES");
            Settings.TEMSettings.RollingFileSize = rootElement.ElementValue<int>("TEMMODE/LOG/FILESIZE");

            Settings.GeneralSettings.MonitorDllExecution = rootElement.ElementValue<bool>("MONITORDLL/ENABLED");
            Settings.GeneralSettings.MonitorJARExecution = rootElement.ElementValue<bool>("MONITORJAR/ENABLED");
            // Negated because the XML stores whether the icon is shown, while the setting stores
            // whether it is hidden.
            Settings.GeneralSettings.StealthModeSettings.HideSysTrayIcon = !rootElement.ElementValue<bool>("SYSTRAYICONSTATE/ENABLED");

            Settings.GeneralSettings.LoggingSettings.Enabled = rootElement.ElementValue<bool>("LOGMODE/ENABLED");
            Settings.GeneralSettings.LoggingSettings.RollingFileNumber = rootElement.ElementValue<int>("LOGMODE/LOGFILES");
            Settings.GeneralSettings.LoggingSettings.RollingFileSize = rootElement.ElementValue<int>("LOGMODE/FILESIZE");
            Settings.GeneralSettings.StealthModeSettings.HideNotification = !rootElement.ElementValue<bool>("ALERTMODE/ENABLED");
            Settings.AlertsSettings.ImagePath = rootElement.ElementValue<string>("ALERTMODE/BITMAPPATH");  //alert image path
            // A non-empty ALERTIMAGE is split and stored as the image. When the result has
            // entries, the element is emptied in the given XML tree and the image is marked
            // modified, so later readers of that tree no longer see the image text.
            string alertImage = rootElement.ElementValue<string>("ALERTMODE/ALERTIMAGE");

            if (!string.IsNullOrEmpty(alertImage))
            {
                string[] alertimage = alertImage.Split(50000);
                Settings.AlertsSettings.Image = alertimage;
                if (alertimage.Length > 0)
                {
                    rootElement.Element("ALERTMODE").SetElementValue("ALERTIMAGE", null);
                    Settings.AlertsSettings.IsAlertImageModified = true;
                }
            }
            else if (IsImportPolicy)
            {
                // An empty ALERTIMAGE clears the current image only while IsImportPolicy is set,
                // and the flag is then reset. Otherwise the existing image is kept.
                Settings.AlertsSettings.Image = null;
                IsImportPolicy = false;
            }

            Settings.AlertsSettings.ECLAllowedMessage = rootElement.ElementValue<string>("ALERTMODE/TEXT");
            Settings.AlertsSettings.ECLBlockedMessage = rootElement.ElementValue<string>("ALERTMODE/BLTEXT");
            Settings.GeneralSettings.CompatibilitySettings.DFCompatibility = rootElement.ElementValue<bool>("DFCOMPATIBILITYMODE/ENABLED");
            Settings.GeneralSettings.CompatibilitySettings.FAVECompatibility = rootElement.ElementValue<bool>("FAVECOMPATIBILITYMODE/ENABLED");
        }


        /// <summary>
        /// Replaces FileRules from a POLICYECL element. The ids of the old rules are recorded and
        /// the list is cleared; then white list items become allowed rules and black list items
        /// blocked ones. A null POLICYECL leaves the list empty.
        /// </summary>
        private void FillFileRules(ICoreConsole OwnerConsole, ProductInfo ProductInfo, XElement policyECLElement)
        {
            FillRemovedPolicyRules(FileRules);
            FileRules.Clear();

            if (policyECLElement == null) return;
            UpdateFileRules(OwnerConsole, ProductInfo, policyECLElement.Element("ANTIEXECUTABLEWHITELIST"), true);
            UpdateFileRules(OwnerConsole, ProductInfo, policyECLElement.Element("ANTIEXECUTABLEBLACKLIST"), false);
        }

        /// <summary>
        /// Uses the same replace pattern for folders. Either list element may be absent, and it is
        /// then skipped.
        /// </summary>
        private void FillFolderRules(XElement policyECLElement)
        {
            FillRemovedPolicyRules(FolderRules);
            FolderRules.Clear();
            if (policyECLElement == null) return;

            XElement whitelistElement = policyECLElement.Element("ANTIEXECUTABLEWHITELIST");
            if (whitelistElement != null)
            {
                AddFolderRules(whitelistElement.Element("ITEMS"), true);
            }
            XElement blacklistElement = policyECLElement.Element("ANTIEXECUTABLEBLACKLIST");
            if (blacklistElement != null)
            {
                AddFolderRules(blacklistElement.Element("ITEMS"), false);
            }
        }

        /// <summary>
        /// Replaces the publisher rules and names from a list-format ITEMS element. Each ITEM of
        /// TYPE Publisher becomes a publisher-level request, with PUBLISHER as the name and
        /// SIGNATURE as the serial number. CreatePublisherRulesFromImportedDate then turns the
        /// requests into rules.
        /// </summary>
        private void FillWLPublisherRules(ICoreConsole OwnerConsole, ProductInfo ProductInfo, XElement publishersElement)
        {
            FillRemovedPolicyRules(PublisherRules);
            PublisherRules.Clear();
            // The names are cleared together with the rules, because PolicyPublisherNames is
            // rebuilt from the rules added afterwards.
            PolicyPublisherNames.Clear();

            if (publishersElement == null) return;

            List<PublisherRuleInfo> pubrules = (from item in publishersElement.Descendants("ITEM")
                                                where (item.ElementValue<string>("TYPE") == "Publisher")
                                                select new PublisherRuleInfo
                                                {
                                                    RulePattern = (int)RuleTypes.Publisher,
                                                    PublisherName = item.ElementValue<string>("PUBLISHER"),
                                                    PublisherSerialNo = item.ElementValue<string>("SIGNATURE")
                                                }).ToList();
            CreatePublisherRulesFromImportedDate(OwnerConsole,ProductInfo,pubrules);
        }

        /// <summary>
        /// Flattens the nested PUBLISHERS tree into one request per leaf, and the deepest non-empty
        /// level sets the rule type. A publisher with no products gives a Publisher rule, a product
        /// with no files gives a PublisherProduct rule, a file with no versions gives a
        /// PublisherProductFile rule, and each version gives a PublisherProductFileVersion rule
        /// with its SHA1 and name. Example: one product holding two versions of one file yields two
        /// version-level requests.
        /// </summary>
        private void FillPublisherRules(ICoreConsole OwnerConsole, ProductInfo ProductInfo, XElement publishersElement)
        {
            FillRemovedPolicyRules(PublisherRules);
            PublisherRules.Clear();
            PolicyPublisherNames.Clear();

            if (publishersElement == null) return;

            List<PublisherRuleInfo> pubrules = new List<PublisherRuleInfo>();
            foreach (XElement publisherElement in publishersElement.Elements())
            {
                string publisherSerialNo = publisherElement.AttributeValue<string>("SerialNo");
                string pubName = publisherElement.AttributeValue<string>("Name");
                // A publisher missing its Name or SerialNo attribute is skipped, together with
                // everything under it.
                if (!string.IsNullOrEmpty(pubName) && !string.IsNullOrEmpty(publisherSerialNo))
                {
                    // PRODUCTS, FILES and VERSIONS are used without null checks, so each level
                    // must have them. GetPublishersElement writes all three for every node it
                    // emits.
                    XElement productslist = publisherElement.Element("PRODUCTS");
                    if (productslist.Elements().Count() == 0)
                    {
                        pubrules.Add(new PublisherRuleInfo
                        {
                            RulePattern = (int)RuleTypes.Publisher,
                            PublisherSerialNo = publisherSerialNo,
                            PublisherName = pubName
                        });
                    }
                    else
                    {
                        foreach (XElement product in productslist.Elements())
                        {
                            string productName = product.AttributeValue<string>("Name");
                            XElement files = product.Element("FILES");
                            if (files.Elements().Count() == 0)
                            {
                                pubrules.Add(new PublisherRuleInfo
                                {
                                    RulePattern = (int)RuleTypes.PublisherProduct,
                                    PublisherName = pubName,
                                    PublisherSerialNo = publisherSerialNo,
                                    ProductName = productName
                                });
                            }
                            else
                            {
                                foreach (XElement file in files.Elements())
                                {
                                    string fileName = file.AttributeValue<string>("Name");
                                    XElement versions = file.Element("VERSIONS");
                                    if (versions.Elements().Count() == 0)
                                    {
                                        pubrules.Add(new PublisherRuleInfo
                                        {
                                            RulePattern = (int)RuleTypes.PublisherProductFile,
                                            PublisherName = pubName,
                                            PublisherSerialNo = publisherSerialNo,
                                            ProductName = productName,
                                            FileName = fileName
                                        });
                                    }
                                    else
                                    {
                                        foreach (XElement version in versions.Elements())
                                        {
                                            string signature = version.AttributeValue<string>("SHA1");
                                            string fileVersion = version.AttributeValue<string>("Name");
                                            pubrules.Add(new PublisherRuleInfo
                                               {
                                                   RulePattern = (int)RuleTypes.PublisherProductFileVersion,
                                                   PublisherName = pubName,
                                                   PublisherSerialNo = publisherSerialNo,
                                                   ProductName = productName,
                                                   FileName = fileName,
                                                   Signature = signature,
                                                   FileVersion = fileVersion
                                               });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            CreatePublisherRulesFromImportedDate(OwnerConsole, ProductInfo, pubrules);

        }

        /// <summary>
        /// Turns the requests into PolicyRule objects level by level and appends them to
        /// PublisherRules. Publisher-level and version-level requests are built locally.
        /// Product-level and file-level requests are handed to
        /// CentralListFileManager.GetValidPublisherRules, and any rules it returns are kept. A null
        /// or empty request list returns at once.
        /// </summary>
        private void CreatePublisherRulesFromImportedDate(ICoreConsole OwnerConsole, ProductInfo ProductInfo, List<PublisherRuleInfo> publisherRules)
        {
            if (publisherRules == null || !publisherRules.Any())
                return;

            List<PolicyRule> policyRules = new List<PolicyRule>();
            List<PublisherRuleInfo> pubLevelRules = publisherRules.Where(rule => rule.RulePattern == (int)RuleTypes.Publisher).ToList();
            List<PolicyRule> pubLevelPolicyHashRules = GetPublisherLevelRules(pubLevelRules);
            if (pubLevelPolicyHashRules.Any())
                policyRules.AddRange(pubLevelPolicyHashRules);

            List<PublisherRuleInfo> fileVersionLevelRules = publisherRules.Where(rule => rule.RulePattern == (int)RuleTypes.PublisherProductFileVersion).ToList();
            List<PolicyRule> fileVersionLevelPolicyHashRules = GetFileVersionLevelRules(fileVersionLevelRules);
            if (fileVersionLevelPolicyHashRules.Any())
                policyRules.AddRange(fileVersionLevelPolicyHashRules);
            
            List<PublisherRuleInfo> fileProductLevelRules = publisherRules.Where(rule => rule.RulePattern == (int)RuleTypes.PublisherProduct || rule.RulePattern == (int)RuleTypes.PublisherProductFile).ToList();
            if (fileProductLevelRules.Any())
            {
                CentralListFileManager listManager = new CentralListFileManager(OwnerConsole, ProductInfo);
                List<PolicyRule> fileProductLevelHashRules = listManager.GetValidPublisherRules(fileProductLevelRules);
                if (fileProductLevelHashRules != null && fileProductLevelHashRules.Any())
                    policyRules.AddRange(fileProductLevelHashRules);
            }

            DateTime currTime = DateTime.Now;
            // The user and computer names come from the first request and are stamped onto every
            // rule. The empty-list return above keeps index 0 valid.
            string userName = publisherRules[0].UserName;
            string computerName = publisherRules[0].ComputerName;
            foreach (PolicyRule rule in policyRules)
            {
                string publisherName = "";
                rule.AddedDate = currTime;
                // Every rule created here is marked allowed and gets the same added time.
                rule.Allowed = true;
                // Publisher-level rules carry PublisherInformation. The others carry
                // FileInformation with a nested PublisherInfo, which must be non-null; both the
                // file data and its publisher data get the names.
                if (rule.IsPublisherRule)
                {
                    publisherName = rule.PublisherInformation.Name;
                    rule.PublisherInformation.UserName = userName;
                    rule.PublisherInformation.ComputerName = computerName;
                }
                else
                {
                    publisherName = rule.FileInformation.PublisherInfo.Name;
                    rule.FileInformation.UserName = userName;
                    rule.FileInformation.ComputerName = computerName;
                    rule.FileInformation.PublisherInfo.UserName = userName;
                    rule.FileInformation.PublisherInfo.ComputerName = computerName;
                }

                // A rule whose publisher name is empty is dropped. Each distinct name is recorded
                // once in PolicyPublisherNames.
                if (!string.IsNullOrEmpty(publisherName))
                {
                    PublisherRules.Add(rule);
                    if (!PolicyPublisherNames.Contains(publisherName))
                    {
                        PolicyPublisherNames.Add(publisherName);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one Publisher rule per request, holding only the name and serial number. A null
        /// or empty input gives an empty list.
        /// </summary>
        private List<PolicyRule> GetPublisherLevelRules(List<PublisherRuleInfo> pubLevelRules)
        {
            List<PolicyRule> policyRules = new List<PolicyRule>();
            if (pubLevelRules == null || !pubLevelRules.Any())
                return policyRules;

            foreach (PublisherRuleInfo pubInfo in pubLevelRules)
            {
                PolicyRule rule = new PolicyRule();
                rule.RulePattern = (int)RuleTypes.Publisher;
                rule.PublisherInformation = new PublisherInformation
                                            {
                                                Name = pubInfo.PublisherName,
                                                SerialNumber = pubInfo.PublisherSerialNo,
                                            };
                policyRules.Add(rule);
            }
            return policyRules;
        }

        /// <summary>
        /// Builds one version-level rule per request, with file name, version, signature and
        /// product plus a nested publisher. EntryAddedTime is read separately for each rule, so
        /// rules in one batch can differ slightly.
        /// </summary>
        private List<PolicyRule> GetFileVersionLevelRules(List<PublisherRuleInfo> fileLevelRules)
        {
            List<PolicyRule> policyRules = new List<PolicyRule>();
            if (fileLevelRules == null || !fileLevelRules.Any())
                return policyRules;

            foreach (PublisherRuleInfo fileInfo in fileLevelRules)
            {
                PolicyRule rule = new PolicyRule();
                rule.RulePattern = (int)RuleTypes.PublisherProductFileVersion;
                rule.FileInformation = new FileInformation
                                       {
                                           FileName = fileInfo.FileName,
                                           Version = fileInfo.FileVersion,
                                           Signature = fileInfo.Signature,
                                           EntryAddedTime = DateTime.Now,
                                           ProductName = fileInfo.ProductName,
                                           PublisherInfo = new PublisherInformation
                                                           {
                                                               Name = fileInfo.PublisherName,
                                                               SerialNumber = fileInfo.PublisherSerialNo,
                                                           }
                                       };
                policyRules.Add(rule);
            }
            return policyRules;
        }

        /// <summary>
        /// Adds the ids of rules about to be discarded to RemovedRuleIds. Null rules and id 0 are
        /// skipped, and an id already listed is not added again. Nothing in this class clears the
        /// list, so the ids stay unique across several imports.
        /// </summary>
        private void FillRemovedPolicyRules(List<PolicyRule> policyRule)
        {
            if (policyRule != null)
            {
                foreach (PolicyRule rule in policyRule)
                {
                    if (rule != null && rule.RuleId != 0 && !RemovedRuleIds.Contains(rule.RuleId))
                    {
                        RemovedRuleIds.Add(rule.RuleId);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one File rule per ITEM of TYPE File found at any depth under the element, with
        /// Allowed set from bAllowed. It does not clear FileRules, so every caller clears it first.
        /// </summary>
        private void UpdateFileRules(ICoreConsole OwnerConsole, ProductInfo ProductInfo, XElement element, bool bAllowed)
        {
            DateTime currentDate = DateTime.Now;
            // The query is lazy and runs once, in the foreach below, so the changes made there
            // apply to the objects that are stored.
            IEnumerable<FileInformation> itemsList = from item in element.Descendants("ITEM")
                                                     where (item.ElementValue<string>("TYPE") == "File")
                                                     select new FileInformation()
                                                     {
                                                         // Each field comes from a child element of the ITEM,
                                                         // and a missing product name or version gets the
                                                         // resource text for unknown ones. FileName is the
                                                         // last segment of PATHNAME when there is one, else
                                                         // FILENAME: 'C:\Tools\app.exe' gives 'app.exe'. The
                                                         // user and machine names are those of the current
                                                         // session, not values from the file.
                                                         Trusted = item.ElementValue<bool>("TRUSTED"),
                                                         Signature = item.ElementValue<string>("SIGNATURE"),
                                                         PathName = item.ElementValue<string>("PATHNAME"),
                                                         EntryAddedTime = currentDate,
                                                         Comment = item.ElementValue<string>("COMMENT"),
                                                         Type = item.ElementValue<string>("TYPE"),
                                                         PublisherInfo = new PublisherInformation
                                                         {
                                                             Name = item.ElementValue<string>("PUBLISHER"),
                                                             SerialNumber = item.ElementValue<string>("SERIALNO")
                                                         },
                                                         ProductName = string.IsNullOrEmpty(item.ElementValue<string>("PRODUCTNAME"))
                                                                       ? AEResourceManager.GetString("tag_column_UnknownProduct")
                                                                       : item.ElementValue<string>("PRODUCTNAME"),
                                                         FileName = !string.IsNullOrEmpty(item.ElementValue<string>("PATHNAME"))
                                                                    ? Path.GetFileName(item.ElementValue<string>("PATHNAME"))
                                                                    : item.ElementValue<string>("FILENAME"),
                                                         Version = string.IsNullOrEmpty(item.ElementValue<string>("FILEVERSION")) ? AEResourceManager.GetString("tag_column_UnknownVersion") : item.ElementValue<string>("FILEVERSION"),
                                                         UserName = Environment.UserName,
                                                         ComputerName = Environment.MachineName
                                                     };
            foreach (FileInformation fileInfo in itemsList)
            {
                // A file with no publisher serial number is stored without publisher data. The
                // export then writes it with empty PUBLISHER and SERIALNO.
                if (string.IsNullOrEmpty(fileInfo.PublisherInfo.SerialNumber))
                {
                    fileInfo.PublisherInfo = null;
                }

                // Versions longer than 50 characters are cut to their first 50, so a 60-character
                // version keeps characters 0 to 49.
                if (!string.IsNullOrEmpty(fileInfo.Version) && fileInfo.Version.Length > 50)
                {
                    fileInfo.Version = fileInfo.Version.Substring(0, 50);
                }

                PolicyRule rule = new PolicyRule();
                rule.FileInformation = fileInfo;
                rule.Allowed = bAllowed;
                rule.AddedDate = DateTime.Now;
                rule.ECLItemId = 0;
                rule.RulePattern = (int)RuleTypes.File;
                // Trusted is copied from the file data onto the rule, and the export writes it
                // back from there as TRUSTED 1 or 0.
                rule.Trusted = fileInfo.Trusted;
                FileRules.Add(rule);
            }
        }

        /// <summary>
        /// Appends one Folder rule per ITEM of TYPE Folder under the element, reading only
        /// PATHNAME. The comment and date in the file are not read; the added date is the import
        /// time.
        /// </summary>
        private void AddFolderRules(XElement element, bool bAllowed)
        {
            IEnumerable<XElement> itemsList = from item in element.Descendants("ITEM")
                                              where (item.ElementValue<string>("TYPE") == "Folder")
                                              select item;
            foreach (XElement item in itemsList)
            {
                PolicyRule rule = new PolicyRule();
                rule.FolderPath = item.ElementValue<string>("PATHNAME");
                rule.Allowed = bAllowed;
                rule.AddedDate = DateTime.Now;
                rule.ECLItemId = 0;
                rule.RulePattern = (int)RuleTypes.Folder;
                FolderRules.Add(rule);
            }
        }

        /// <summary>
        /// Adds the PolicyRules list to the policy 
        /// </summary>
        /// <param name="rules">The list of PolicyRules that shall be added to the Policy</param>
        public void AddRangeRule(List<PolicyRule> rules)
        {
            // Each rule goes through AddRule in list order, and no duplicate check is made, so a
            // rule listed twice is added twice.
            foreach (PolicyRule rule in rules)
            {
                AddRule(rule);
            }
        }

        /// <summary>
        /// Adds a PolicyRule to the current policy
        /// </summary>
        /// <param name="rule">the rule to be added to the policy</param>
        public void AddRule(PolicyRule rule)
        {
            // The routing uses RulePattern alone. File and Folder go to their own lists, and every
            // other pattern counts as a publisher rule.
            if (rule.RulePattern == (int)RuleTypes.File)
            {
                _FileRules.Add(rule);
            }
            else if (rule.RulePattern == (int)RuleTypes.Folder)
            {
                _FoldersRules.Add(rule);
            }
            else
            {
                _PublisherRules.Add(rule);
                string publisherName = "";
                // When both kinds of information are set, PublisherInformation is checked last, so
                // its name wins. A rule with FileInformation must also have a non-null
                // PublisherInfo here.
                if (rule.FileInformation != null)
                {
                    publisherName = rule.FileInformation.PublisherInfo.Name;
                }
                if (rule.PublisherInformation != null)
                {
                    publisherName = rule.PublisherInformation.Name;
                }

                // Each name is added once. A rule with neither kind of information records the
                // empty string as its name.
                if (!_PolicyPublisherNames.Contains(publisherName))
                    _PolicyPublisherNames.Add(publisherName);
            }
        }
        /// <summary>
        /// Adds the given policy rule to the ordered PolicyPublisher list.
        /// </summary>
        /// <param name="rule">A policy rule</param>
        private void AddToPublisherRule(PolicyRule rule)
        {
            // Merges one publisher rule into _AllPolicyPublisherInfo, a tree keyed by publisher
            // serial number, then product name, file name and version. Enabled at each level tells
            // whether the rule was made at or below that level. The range tests assume the
            // RuleTypes values run Publisher, PublisherProduct, PublisherProductFile,
            // PublisherProductFileVersion in ascending order. Any exception, such as a null key,
            // is traced, and the rule stays out of the tree.
            try
            {
                PolicyPublisherInfo publisherInfo;
                // A rule without file data is a publisher-level node, enabled only for the
                // Publisher pattern. It replaces any node under the same serial number, including
                // the products gathered so far, so the order of PublisherRules shapes the tree.
                if (rule.FileInformation == null) //Publisher rule
                {
                    publisherInfo = new PolicyPublisherInfo();
                    publisherInfo.SerialNumber = rule.PublisherInformation.SerialNumber;
                    publisherInfo.Name = rule.PublisherInformation.Name;
                    publisherInfo.Enabled = ( rule.RulePattern == (int)RuleTypes.Publisher );
                    publisherInfo.Products = new Dictionary<string, PolicyProductInfo>();
                    if (_AllPolicyPublisherInfo.ContainsKey(publisherInfo.SerialNumber))
                    {
                        _AllPolicyPublisherInfo[publisherInfo.SerialNumber] = publisherInfo;
                    }
                    else
                    {
                        m_Tracer.Trace("***### In AntiExecutable.Policy.AddToPublisherRule, rule.RuleId: " + rule.RuleId + ", rule.PublisherInformation.SerialNumber: " + rule.PublisherInformation.SerialNumber);
                        _AllPolicyPublisherInfo.Add(rule.PublisherInformation.SerialNumber, publisherInfo);
                    }
                    return;
                }

                // For file-based rules, a single branch is built from the version up and then
                // merged into any node already held for the publisher.
                PolicyFileVersionInfo fileVersionInfo = new PolicyFileVersionInfo();
                fileVersionInfo.Name = rule.FileInformation.Version;
                fileVersionInfo.Signature = rule.FileInformation.Signature;
                fileVersionInfo.Enabled = ( rule.RulePattern == (int)RuleTypes.PublisherProductFileVersion );
                PolicyFileInfo fileInformation = new PolicyFileInfo();
                fileInformation.Name = rule.FileInformation.FileName;
                // Example: for a PublisherProductFile rule the version is disabled while the file,
                // product and publisher are enabled; for a PublisherProduct rule only the product
                // and publisher are enabled.
                fileInformation.Enabled = (rule.RulePattern >= (int)RuleTypes.PublisherProductFile && rule.RulePattern <= (int)RuleTypes.PublisherProductFileVersion );
                fileInformation.Versions = new Dictionary<string, PolicyFileVersionInfo>();
                m_Tracer.Trace("***### In AntiExecutable.Policy.AddToPublisherRule, fileVersionInfo.Name: " + fileVersionInfo.Name);
                fileInformation.Versions.Add(fileVersionInfo.Name, fileVersionInfo);
                PolicyProductInfo productInfo = new PolicyProductInfo();
                if (string.IsNullOrEmpty(rule.FileInformation.ProductName))
                {
                    // An empty product name is replaced by 'Unknown' on the rule itself, so the
                    // key below and the rule stay in agreement.
                    rule.FileInformation.ProductName = "Unknown";
                }
                productInfo.Name = rule.FileInformation.ProductName;
                productInfo.Enabled = (rule.RulePattern >= (int)RuleTypes.PublisherProduct && rule.RulePattern <= (int)RuleTypes.PublisherProductFileVersion );
                productInfo.Files = new Dictionary<string, PolicyFileInfo>();
                m_Tracer.Trace("***### In AntiExecutable.Policy.AddToPublisherRule, fileVersionInfo.Name: " + fileVersionInfo.Name);
                productInfo.Files.Add(fileInformation.Name, fileInformation);
                PolicyPublisherInfo publisherInformation = new PolicyPublisherInfo();
                publisherInformation.Name = rule.FileInformation.PublisherInfo.Name;
                publisherInformation.Enabled = (rule.RulePattern >= (int)RuleTypes.Publisher && rule.RulePattern <= (int)RuleTypes.PublisherProductFileVersion );
                publisherInformation.SerialNumber = rule.FileInformation.PublisherInfo.SerialNumber;
                publisherInformation.Products = new Dictionary<string, PolicyProductInfo>();
                m_Tracer.Trace("***### In AntiExecutable.Policy.AddToPublisherRule, productInfo.Name: " + productInfo.Name);
                publisherInformation.Products.Add(productInfo.Name, productInfo);
                // Merging stops at the first level that is missing. A new product or file is
                // attached together with its branch, and a version is added only when that file
                // lacks it. The Enabled flags of nodes already present are left unchanged.
                if (_AllPolicyPublisherInfo.ContainsKey(rule.FileInformation.PublisherInfo.SerialNumber))
                {
                    PolicyPublisherInfo policyPublisherInfo = _AllPolicyPublisherInfo[rule.FileInformation.PublisherInfo.SerialNumber];
                    if (policyPublisherInfo.Products.ContainsKey(rule.FileInformation.ProductName))
                    {
                        PolicyProductInfo policyProductInfo = policyPublisherInfo.Products[rule.FileInformation.ProductName];
                        if (policyProductInfo.Files.ContainsKey(rule.FileInformation.FileName))
                        {
                            if (!policyProductInfo.Files[rule.FileInformation.FileName].Versions.ContainsKey(rule.FileInformation.Version))
                            {
                                policyProductInfo.Files[rule.FileInformation.FileName].Versions.Add(fileVersionInfo.Name, fileVersionInfo);
                            }
                        }
                        else
                        {
                            m_Tracer.Trace("***### In AntiExecutable.Policy.AddToPublisherRule, fileInformation.Name: " + fileInformation.Name);
                            policyProductInfo.Files.Add(fileInformation.Name, fileInformation);
                        }
                    }
                    else
                    {
                        m_Tracer.Trace("***### In AntiExecutable.Policy.AddToPublisherRule, productInfo.Name: " + productInfo.Name);
                        policyPublisherInfo.Products.Add(productInfo.Name, productInfo);
                    }
                }
                else
                {
                   m_Tracer.Trace("***### In AntiExecutable.Policy.AddToPublisherRule, publisherInfo.SerialNumber: " + publisherInformation.SerialNumber);
                   _AllPolicyPublisherInfo.Add(publisherInformation.SerialNumber, publisherInformation);
                }

            }
            catch (Exception ex)
            {
                m_Tracer.Error("***### Got exception in AntiExecutable.Policy.AddToPublisherRule().", ex);
            }
        }


        /// <summary>
        /// Builds the PUBLISHERS tree from PublisherRules, writing only enabled nodes. After its
        /// children are written, each node gets Enabled 1 if it has no child elements, meaning the
        /// rule stops at that node, and 0 otherwise. Example: a lone Publisher rule gives a
        /// PUBLISHER with an empty PRODUCTS and Enabled 1. A version rule gives Enabled 0 on the
        /// publisher, product and file, and a VERSION with Enabled 1.
        /// </summary>
        private XElement GetPublishersElement()
        {
            UpdatePolicyPublisherInfo();
            XElement publishersElement = new XElement("PUBLISHERS");
            foreach (PolicyPublisherInfo publisherInfo in _AllPolicyPublisherInfo.Values)
            {
                if (publisherInfo.Enabled)
                {
                    XElement publisherElement = new XElement("PUBLISHER", new XAttribute("Name", publisherInfo.Name), new XAttribute("SerialNo", publisherInfo.SerialNumber));
                    XElement productsListElement = new XElement("PRODUCTS");
                    publisherElement.Add(productsListElement);
                    publishersElement.Add(publisherElement);
                    foreach (PolicyProductInfo productInfo in publisherInfo.Products.Values)
                    {
                        if (productInfo.Enabled)
                        {
                            XElement productElement = new XElement("PRODUCT", new XAttribute("Name", productInfo.Name));
                            XElement filesListElement = new XElement("FILES");
                            productElement.Add(filesListElement);
                            productsListElement.Add(productElement);
                            foreach (PolicyFileInfo policyFileInfo in productInfo.Files.Values)
                            {
                                if (policyFileInfo.Enabled)
                                {
                                    XElement fileElement = new XElement("FILE", new XAttribute("Name", policyFileInfo.Name));
                                    XElement fileVersionsListElement = new XElement("VERSIONS");
                                    fileElement.Add(fileVersionsListElement);
                                    filesListElement.Add(fileElement);
                                    foreach (PolicyFileVersionInfo fileVersion in policyFileInfo.Versions.Values)
                                    {
                                        if (fileVersion.Enabled)
                                        {
                                            XElement versionElement = new XElement("VERSION", new XAttribute("Enabled", 1), new XAttribute("Name", fileVersion.Name), new XAttribute("SHA1", fileVersion.Signature));
                                            fileVersionsListElement.Add(versionElement);
                                        }
                                    }
                                    if (fileVersionsListElement.Nodes().Count() == 0)
                                    {
                                        fileElement.Add(new XAttribute("Enabled", 1));
                                    }
                                    else
                                    {
                                        fileElement.Add(new XAttribute("Enabled", 0));
                                    }
                                }
                            }
                            if (filesListElement.Nodes().Count() == 0)
                            {
                                productElement.Add(new XAttribute("Enabled", 1));
                            }
                            else
                            {
                                productElement.Add(new XAttribute("Enabled", 0));
                            }
                        }
                    }
                    if (productsListElement.Nodes().Count() == 0)
                    {
                        publisherElement.Add(new XAttribute("Enabled", 1));
                    }
                    else
                    {
                        publisherElement.Add(new XAttribute("Enabled", 0));
                    }
                }
            }
            // The dictionary is emptied after use, so the next export starts from an empty tree.
            _AllPolicyPublisherInfo.Clear();
            return publishersElement;
        }

        private void UpdatePolicyPublisherInfo()
        {
            // Feeds every publisher rule into the tree in list order.
            foreach (PolicyRule rule in _PublisherRules)
            {
                AddToPublisherRule(rule);
            }
        }

        private XElement GetWhiteListElement(PolicySaveLoadOptions options)
        {
            // White and black lists share one layout: DLLITEMS first, then ITEMS. Rules are split
            // between the two lists by their Allowed flag.
            return new XElement("ANTIEXECUTABLEWHITELIST", GetDllItemsElement(true, options), GetItemsElement(true, options));
        }

        private XElement GetBlackListElement(PolicySaveLoadOptions options)
        {
           return new XElement("ANTIEXECUTABLEBLACKLIST", GetDllItemsElement(false, options), GetItemsElement(false, options));
        }

        /// <summary>
        /// Writes the file rules whose file name contains '.dll' as a case-sensitive substring and
        /// whose Allowed flag matches. When files are not requested, the element is still written,
        /// empty, so the list always has both children.
        /// </summary>
        private XElement GetDllItemsElement(bool bAllowed, PolicySaveLoadOptions options)
        {
            if (options != PolicySaveLoadOptions.All && (options & PolicySaveLoadOptions.Files) != PolicySaveLoadOptions.Files)
            {
                return new XElement("DLLITEMS");
            }
            // Dates use MM/dd/yyyy HH:mm:ss with the invariant culture, so the text does not
            // depend on the machine's locale. A missing publisher is written as empty PUBLISHER
            // and SERIALNO, which UpdateFileRules turns back into no publisher.
            XElement dllitems = new XElement("DLLITEMS", from dllItem in _FileRules where (dllItem.FileInformation.FileName.Contains(".dll") && dllItem.Allowed == bAllowed) select new XElement
                                                                                                                 ("ITEM",
                                                                                                                    new XElement("TRUSTED", (dllItem.Trusted) ? 1 : 0),
                                                                                                                    new XElement("SIGNATURE", dllItem.FileInformation.Signature),
                                                                                                                    new XElement("PATHNAME", dllItem.FileInformation.PathName),
                                                                                                                    new XElement("DATE", dllItem.AddedDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)),
                                                                                                                    new XElement("COMMENT", dllItem.Comment),
                                                                                                                    new XElement("TYPE", "File"),
                                                                                                                    new XElement("PUBLISHER", (dllItem.FileInformation.PublisherInfo != null) ? dllItem.FileInformation.PublisherInfo.Name : ""),
                                                                                                                    new XElement("SERIALNO", (dllItem.FileInformation.PublisherInfo != null) ? dllItem.FileInformation.PublisherInfo.SerialNumber : ""),
                                                                                                                    new XElement("PRODUCTNAME", dllItem.FileInformation.ProductName),
                                                                                                                    new XElement("FILENAME", dllItem.FileInformation.FileName),
                                                                                                                    new XElement("FILEVERSION", dllItem.FileInformation.Version)));
            return dllitems;
        }

        /// <summary>
        /// Writes the other file rules, those whose name lacks '.dll', then the folder rules, each
        /// filtered by Allowed and by the requested flags. A name such as 'LIB.DLL' lacks the
        /// lowercase substring, so it is written here rather than in DLLITEMS.
        /// </summary>
        private XElement GetItemsElement(bool bAllowed, PolicySaveLoadOptions options)
        {
            XElement itemsElement = new XElement("ITEMS");
            if (options == PolicySaveLoadOptions.All || (options & PolicySaveLoadOptions.Files) == PolicySaveLoadOptions.Files)
            {
                var exeItems = from exeRules in _FileRules where (!exeRules.FileInformation.FileName.Contains(".dll") && exeRules.Allowed == bAllowed) select exeRules;
                
                foreach (var item in exeItems)
                {
                    XElement exeItem = new XElement("ITEM",
                        new XElement("TRUSTED", (item.Trusted) ? 1 : 0),
                        new XElement("SIGNATURE", item.FileInformation.Signature),
                        new XElement("PATHNAME", item.FileInformation.PathName),
                        new XElement("DATE", item.AddedDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)),
                        new XElement("COMMENT", item.Comment),
                        new XElement("TYPE", "File"),
                        new XElement("PUBLISHER", (item.FileInformation.PublisherInfo != null) ? item.FileInformation.PublisherInfo.Name : ""),
                        new XElement("SERIALNO", (item.FileInformation.PublisherInfo != null) ? item.FileInformation.PublisherInfo.SerialNumber : ""),
                        new XElement("PRODUCTNAME", item.FileInformation.ProductName),
                        new XElement("FILENAME", item.FileInformation.FileName),
                        new XElement("FILEVERSION", item.FileInformation.Version));

                    itemsElement.Add(exeItem);
                }
            }

            if (options == PolicySaveLoadOptions.All || (options & PolicySaveLoadOptions.Folders) == PolicySaveLoadOptions.Folders)
            {
                var folderItems = from folderRules in _FoldersRules where (folderRules.Allowed == bAllowed) select folderRules;
                foreach (var item in folderItems)
                {
                    // Folder items carry only path, date, comment and type, and AddFolderRules
                    // reads back only the path.
                    XElement folderItem = new XElement("ITEM",
                        new XElement("PATHNAME", item.FolderPath),
                        new XElement("DATE", item.AddedDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)),
                        new XElement("COMMENT", item.Comment),
                        new XElement("TYPE", "Folder"));

                    itemsElement.Add(folderItem);
                }
            }

            return itemsElement;
        }

        public List<PolicyRule> PublisherRules
        {
            // The rule and name lists are returned directly, not copied, so a caller that changes
            // them changes the policy itself.
            get { return _PublisherRules; }
        }

        public List<string> PolicyPublisherNames
        {
            get { return _PolicyPublisherNames; }
        }

        public List<PolicyRule> FolderRules
        {
            get { return _FoldersRules; }
        }

        public List<PolicyRule> FileRules
        {
            get { return _FileRules; }
        }

        public List<int> RemovedRuleIds
        {
            // Ids of the rules dropped by imports, gathered by FillRemovedPolicyRules.
            get { return _RemovedRuleIds; }
        }


        /// <summary>
        /// Indicates whether policy is being  exported or not
        /// </summary>
        public bool IsExportPolicy
        {
            // GetPolicySettingsElement reads this flag and then resets it, so it affects only the
            // next settings export.
            get { return _ExportPolicy; }
            set {  _ExportPolicy = value; }
        }

        /// <summary>
        /// Indicates whether the policy is being imported or not
        /// </summary>
        public bool IsImportPolicy
        {
            // FillPolicySettings reads this flag and clears it when it uses it to drop the alert
            // image.
            get { return _ImportPolicy; }
            set { _ImportPolicy = value; }
        }

        #endregion
        /// <summary>
        /// Publisher tree keyed by serial number. It is filled and emptied within
        /// GetPublishersElement.
        /// </summary>
        private Dictionary<string, PolicyPublisherInfo> _AllPolicyPublisherInfo;
        private List<PolicyRule> _FileRules;
        private List<PolicyRule> _FoldersRules;
        /// <summary>
        /// Holds every rule whose pattern is neither File nor Folder.
        /// </summary>
        private List<PolicyRule> _PublisherRules;
        private List<string> _PolicyPublisherNames;
        private List<int> _RemovedRuleIds;
        private bool _ExportPolicy;
        private bool _ImportPolicy;

        public List<PolicyRule> GetPolicyRules()
        {
            // The returned list is new and holds file, folder and publisher rules in that order,
            // but the rule objects are the same ones the policy holds.
            List<PolicyRule> policyRules = new List<PolicyRule>();
            policyRules.AddRange(_FileRules);
            policyRules.AddRange(_FoldersRules);
            policyRules.AddRange(_PublisherRules);
            return policyRules;
        }

    }

}
