/*
 * Shows an editable tree of allowed publishers with four levels: publisher, product, file and file
 * version. Each node's Tag holds the list of publisher serial numbers it belongs to, and each
 * version node is keyed by its hash and shows its version. Entries come from a native folder scan
 * (Add), from XML or decrypted .aewl imports, or from callers through the internal Add methods.
 * Scanned and imported files are merged through AddECLItemNode, and publishers without files
 * through UpdatePublisherTreeView. Removals are checked against policies, recorded in
 * RemovedPublisher and announced through PublisherRemoved, while additions are batched in
 * NewlyAddedFilesInfoFromPublishers. Changes set ApplyEnabled on the owning central list, and
 * Export writes the tree in the same XML layout that the XML import reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.IO;
using System.Xml.XPath;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Shown inside the owner console without border or control box; the owner reads
    /// RemovedPublisher, LastAddedFileInfo, PublishersWithoutAnyFiles and
    /// NewlyAddedFilesInfoFromPublishers after user actions to learn what changed in the tree.
    /// </summary>
    public class CentralListPublishersDlg : Form
    {
        #region Members

        /// <summary>
        /// Receives the errors swallowed by XML parsing, export and import so they are logged
        /// instead of surfacing to the user.
        /// </summary>
        Tracing m_Tracer = new Tracing("Anti-Executable", "CentralListPublishersDlg");
        /// <summary>
        /// Used for confirmation boxes, file dialogs and modal dialogs, so those are shown through
        /// the console rather than directly by this form.
        /// </summary>
        ICoreConsole OwnerConsole;
        /// <summary>
        /// Keyed by file signature; null until the first Add click, and each Add click replaces it
        /// with a fresh dictionary.
        /// </summary>
        Dictionary<string, FileInformation> _LastAddedFileInfo;
        ProductInfo ProductInfo;
        /// <summary>
        /// Output flag of AddECLItemNode: AddECLItem clears it, the merge sets it when a new node
        /// or a new serial number enters the tree, and btnAdd_Click reads it right after each item
        /// to tell new entries from duplicates.
        /// </summary>
        bool NodeAdded = false;
        /// <summary>
        /// One entry per Add click that added files and per XML import, pairing the added files
        /// with the policy-update choice made for them.
        /// </summary>
        private List<NewlyAddedFilesInfo> _NewlyAddedFilesInfo;
        // Events which are required for handling entry addition or removal
        public event PublisherAddedEventHandler PublisherAdded;
        public event PublisherRemovedEventHandler PublisherRemoved;
        /// <summary>
        /// Names of top-level nodes the user removed; every add path deletes a name from here when
        /// that publisher comes back, so it only holds publishers still absent from the tree.
        /// </summary>
        List<string> _RemovedPublisher;
        /// <summary>
        /// Owning central list: supplies the user name and the policy name map, and gets
        /// ApplyEnabled set whenever this dialog changes the tree.
        /// </summary>
        AntiExecutableCentralList _AECentralList;
        /// <summary>
        /// Names of ancestors expanded during one search pass, so that later non-matching siblings
        /// do not collapse them again; the TextChanged handler clears it after each pass.
        /// </summary>
        List<string> _NodeName;
        /// <summary>
        /// This contains list of Publishers which doesn't have any application
        /// </summary>
        Dictionary<string, List<string>> _PublishersWithoutAnyFiles;
        #endregion

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first because it creates the controls that
        /// SetLocalizedStrings, the search handler and btnRemove then touch.
        /// </summary>
        public CentralListPublishersDlg(ICoreConsole ownerConsole, ProductInfo productInfo, AntiExecutableCentralList aeCentralList)
        {
            _AECentralList = aeCentralList;
            this.OwnerConsole = ownerConsole;
            this.ProductInfo = productInfo;
            _NewlyAddedFilesInfo = new List<NewlyAddedFilesInfo>();
            NodeAdded = false;
            InitializeComponent();
            SetLocalizedStrings();
            txtSearchText.TextChanged += new EventHandler(txtSearchText_TextChanged);
            // Stays disabled until AfterSelect sees a top-level node selected.
            btnRemove.Enabled = false;
            _RemovedPublisher = new List<string>();
            _NodeName = new List<string>();
            _PublishersWithoutAnyFiles = new Dictionary<string, List<string>>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The live list, not a copy, so later adds of the same publisher change what the caller
        /// sees.
        /// </summary>
        public List<string> RemovedPublisher
        {
            get { return _RemovedPublisher; }
        }

        /// <summary>
        /// Null until the first Add click; holds only the files that the most recent Add click put
        /// into the tree.
        /// </summary>
        public Dictionary<string, FileInformation> LastAddedFileInfo
        {
            get
            {
                return _LastAddedFileInfo;
            }
        }

        /// <summary>
        /// Returns the live dictionary that imports and removals keep editing.
        /// </summary>
        public Dictionary<string, List<string>> PublishersWithoutAnyFiles
        {
            get { return _PublishersWithoutAnyFiles; }
        }
        #endregion
        /// <summary>
        /// Reads the export layout Publishers/Publisher(name,
        /// serialNumber)/Products/Product(name)/Files/File(name)/Versions/Version(name, hash) into
        /// CentralPublisherInfo objects. At each level it walks ChildNodes by position without
        /// checking element names.
        /// </summary>
        private List<CentralPublisherInfo> XmlToFileInformation(XmlNode rootNode)
        {
            List<FileInformation> lstFileInfo_Import = new List<FileInformation>();
            List<CentralPublisherInfo> lstPublisherInfo = new List<CentralPublisherInfo>();
            try
            {
                // Without a Publishers element the user gets an error box and an empty list comes
                // back, so FromXmlFile imports nothing.
                XmlNode publishersNode = rootNode.SelectSingleNode("Publishers");
                if(publishersNode == null)
                {
                    MessageBox.Show(AEResourceManager.GetString("tag_Msg_NotcontainPubProperties"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return lstPublisherInfo;
                }
                foreach (XmlNode publisherNode in publishersNode.ChildNodes)
                {
                    CentralPublisherInfo publisherInfo = new CentralPublisherInfo();
                    if (publisherNode != null)
                    {
                        // GetNamedItem returns null for a missing attribute, so .Value throws; the
                        // catch below then keeps only the publishers finished before this one.
                        publisherInfo.PublisherName = publisherNode.Attributes.GetNamedItem("name").Value;
                        publisherInfo.SerialNumber = publisherNode.Attributes.GetNamedItem("serialNumber").Value;
                        foreach (XmlNode prodsNode in publisherNode.ChildNodes)
                        {
                            if (prodsNode != null)
                            {
                                foreach (XmlNode prodNode in prodsNode.ChildNodes)
                                {
                                    FileProductInfo fileProdInfo = new FileProductInfo();
                                    fileProdInfo.ProductName = prodNode.Attributes.GetNamedItem("name").Value;
                                    foreach (XmlNode filesNode in prodNode.ChildNodes)
                                    {
                                        if (filesNode != null)
                                        {
                                            foreach (XmlNode fileNode in filesNode.ChildNodes)
                                            {
                                                if (fileNode != null)
                                                {
                                                    AddedFile addedFile = new AddedFile();
                                                    addedFile.FileName = fileNode.Attributes.GetNamedItem("name").Value;
                                                    foreach (XmlNode versionsNode in fileNode.ChildNodes)
                                                    {
                                                        if (versionsNode != null)
                                                        {
                                                            foreach (XmlNode versionNode in versionsNode.ChildNodes)
                                                            {
                                                                if (versionNode != null)
                                                                {
                                                                    FileVersion fileVersion = new FileVersion();
                                                                    fileVersion.Version = versionNode.Attributes.GetNamedItem("name").Value;
                                                                    fileVersion.Hash = versionNode.Attributes.GetNamedItem("hash").Value;
                                                                    addedFile.lstVersion.Add(fileVersion);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    fileProdInfo.lstFiles.Add(addedFile);
                                                }
                                            }
                                        }
                                        publisherInfo.lstProductInfo.Add(fileProdInfo);
                                    }
                                }
                            }
                        }
                        lstPublisherInfo.Add(publisherInfo);
                    }
                }
            }
            catch (Exception e)
            {
                // Parsing errors are only logged; the caller receives the publishers completed
                // before the failure, and the one being built is dropped.
                m_Tracer.Error("CentralListPublishersDlg::XmlToFileInformation - Reading Event Xml failed.", e);
            }
            return lstPublisherInfo;
        }


        /// <summary>
        /// Copies a TreeNodeCollection into a List&lt;TreeNode&gt; so that the LINQ Where and
        /// Select in SaveExportXml can run over it.
        /// </summary>
        private List<TreeNode> GetNodeList(TreeNodeCollection nodeCollection)
        {
            List<TreeNode> nodeList = new List<TreeNode>();
            foreach (TreeNode node in nodeCollection)
            {
                nodeList.Add(node);
            }
            return nodeList;
        }
        /// <summary>
        /// Writes one Publisher element per serial number of each top-level node, keeping only
        /// descendants whose Tag lists that serial. Example: publisher A tagged [S1, S2] with
        /// product P tagged [S1] and Q tagged [S2] gives two Publisher elements named A, the first
        /// holding only P and the second only Q.
        /// </summary>
        private void SaveExportXml(string fileName)
        {
            XDocument xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            XElement rootElement = new XElement("AntiExecutableCCL");
            XElement publishersElement = new XElement("Publishers");
            foreach (TreeNode publisherNode in tvPublishers.Nodes)
            {
                // Top-level nodes without a serial-number list, such as those built by
                // AddDefaultPublishers, produce no output.
                List<string> publisherSerialNumbers = publisherNode.Tag as List<string>;

                if(publisherSerialNumbers != null)
                {
                    foreach(string serialNumber in publisherSerialNumbers)
                    {
                        // Version elements take their name from the node Text (the version string)
                        // and their hash from the node Name (the signature), mirroring how the
                        // tree stores them and how XmlToFileInformation reads them back.
                        XElement pubElement = new XElement("Publisher", new XAttribute("name", publisherNode.Name),
                            new XAttribute("serialNumber", serialNumber),
                            new XElement("Products", GetNodeList(publisherNode.Nodes).Where(prodNode => (prodNode.Tag as List<string>).Contains(serialNumber)).Select(
                                prodNode => new XElement("Product", new XAttribute("name", prodNode.Name),
                                new XElement("Files", GetNodeList(prodNode.Nodes).Where(fileNode => (fileNode.Tag as List<string>).Contains(serialNumber)).Select(
                                fileNode => new XElement("File", new XAttribute("name", fileNode.Name),
                                new XElement("Versions", GetNodeList(fileNode.Nodes).Where(versionNode => (versionNode.Tag as List<string>).Contains(serialNumber)).Select(
                                versionNode => new XElement("Version", new XAttribute("name", versionNode.Text),new XAttribute("hash", versionNode.Name))
                                )))))))));
                        publishersElement.Add(pubElement);
                    }
                }
            }
            rootElement.Add(publishersElement);
            xDoc.Add(rootElement);
            // Overwrites an existing file; any exception goes up to btnExport_Click, which logs
            // it.
            xDoc.Save(fileName);
        }
        #region Methods
        /// <summary>
        /// Grows for the dialog's lifetime; each entry is one batch of added files with its
        /// optional policy-update choice.
        /// </summary>
        public List<NewlyAddedFilesInfo> NewlyAddedFilesInfoFromPublishers
        {
            get { return _NewlyAddedFilesInfo; }
        }

        /// <summary>
        /// Merges an item's publisher, product, file and version chain into the tree at the first
        /// level whose key is not found, attaching the remaining part of the chain there. Nodes
        /// built here carry no serial-number Tag, and an item without a publisher is ignored.
        /// </summary>
        private void AddDefaultPublishers(ECLItem eclItem)
        {
            if (String.IsNullOrEmpty(eclItem.Publisher))
                return;

            TreeNode newNode = new TreeNode(eclItem.Publisher);
            newNode.Name = eclItem.Publisher;
            newNode.Nodes.Add(eclItem.ProductName, eclItem.ProductName);
            newNode.Nodes[0].Nodes.Add(eclItem.FileName, eclItem.FileName);
            newNode.Nodes[0].Nodes[0].Nodes.Add(eclItem.Signature, eclItem.FileVersion);
            TreeNode foundNode;
            if (IsNodeExists(tvPublishers.Nodes, eclItem.Publisher, out foundNode))
            {
                TreeNode foundProdNode;
                if (IsNodeExists(foundNode.Nodes, eclItem.ProductName, out foundProdNode))
                {
                    TreeNode foundFileNode;
                    if (IsNodeExists(foundProdNode.Nodes, eclItem.FileName, out foundFileNode))
                    {
                        TreeNode foundVersionNode;
                        if (IsNodeExists(foundFileNode.Nodes, eclItem.FileVersion, out foundVersionNode))
                        {
                            return;
                        }
                        else
                            foundFileNode.Nodes.Add(newNode.Nodes[0].Nodes[0].Nodes[0]);
                    }
                    else
                        foundProdNode.Nodes.Add(newNode.Nodes[0].Nodes[0]);
                }
                else
                    foundNode.Nodes.Add(newNode.Nodes[0]);
            }
            else
            {
                tvPublishers.Nodes.Add(newNode);
            }
            setGroupBoxText();
        }

        /// <summary>
        /// Recursively merges a one-child-per-level chain into the tree, matching each level by
        /// Name under parentNode (or the roots when null). Trace: with A[S1]&gt;P&gt;f.exe&gt;H1
        /// present, merging A[S2]&gt;P&gt;f.exe&gt;H2 adds S2 to A, P and f.exe, then attaches H2
        /// under f.exe and returns true. Merging A[S1]&gt;P&gt;f.exe&gt;H1 again finds every level,
        /// adds no serial and returns true with NodeAdded still false.
        /// </summary>
        private bool AddECLItemNode(TreeNode eclItemNode, TreeNode parentNode)
        {
            bool retValue = false;
            TreeNode[] nodes;
            if (parentNode == null)
                nodes = tvPublishers.Nodes.Find(eclItemNode.Name, false);
            else
                nodes = parentNode.Nodes.Find(eclItemNode.Name, false);
            if (nodes.Length > 0)
            {
                // A matching leaf, which is a version node, means the entry already exists, so
                // nothing is attached.
                if (eclItemNode.Nodes.Count == 0)
                {
                    retValue = true;
                }
                else
                {
                    // New serial numbers are copied into the existing node's list and flag the
                    // merge as a change even if no node gets attached.
                    List<string> newItems = eclItemNode.Tag as List<string>;
                    List<string> items = nodes[0].Tag as List<string>;
                    if (items != null)
                    {
                        foreach (string item in newItems)
                        {
                            if(!items.Contains(item))
                            {
                                items.Add(item);
                                NodeAdded = true;
                            }
                        }
                        // Chains built by AddECLItem and AddCentralListFileInfo have exactly one
                        // child per level, so only Nodes[0] needs merging.
                        retValue = AddECLItemNode(eclItemNode.Nodes[0], nodes[0]);
                    }
                }
            }

            // Reached when no node with this name exists at this level; the whole remaining chain
            // is attached here in one step.
            if(!retValue)
            {
                if (parentNode == null)
                {
                    tvPublishers.Nodes.Add(eclItemNode);
                }
                else
                {
                    parentNode.Nodes.Add(eclItemNode);
                }
                retValue = true;
                NodeAdded = true;
            }
            return retValue;
        }

        /// <summary>
        /// Looks only one level deep and matches the node Name key, not the displayed text; the
        /// first match is returned and a null collection gives false.
        /// </summary>
        private bool IsNodeExists(TreeNodeCollection treeNodeCollection, string nodeText, out TreeNode foundNode)
        {
            bool retValue = false;
            foundNode = null;
            if (treeNodeCollection == null)
            {
                return retValue;
            }
            TreeNode[] nodes = treeNodeCollection.Find(nodeText, false);
            if (nodes.Length > 0)
            {
                retValue = true;
                foundNode = nodes[0];
            }
            return retValue;
        }

        /// <summary>
        /// Replaces the designer captions with localized resource strings; gbPublishers gets its
        /// entry count appended later by setGroupBoxText.
        /// </summary>
        private void SetLocalizedStrings()
        {
            btnRemove.Text = AEResourceManager.GetString("tag_common_btnRemove");
            btnAdd.Text = AEResourceManager.GetString("tag_common_btnAdd");
            lblDescription.Text = AEResourceManager.GetString("tag_ccl_lblPublishersDesc");
            gbPublishers.Text = AEResourceManager.GetString("tag_pd_groupBoxPublisherText");
            btnImport.Text = AEResourceManager.GetString("tag_common_btnImport");
            btnExport.Text = AEResourceManager.GetString("tag_common_btnExport");
            txtSearchText.InactiveText = AEResourceManager.GetString("tag_SearchTextBox_DefaultInactiveText");
        }

        /// <summary>
        /// Appends the top-level node count to the base caption, so three publishers give the base
        /// title followed by the entries text formatted with 3; nested levels are not counted.
        /// </summary>
        private void setGroupBoxText()
        {
            if (tvPublishers.Nodes != null)
                gbPublishers.Text = AEResourceManager.GetString("tag_pd_groupBoxPublisherText") + String.Format(AEResourceManager.GetString("tag_aeconfig_lblEntriesText"), tvPublishers.Nodes.Count);
        }

        #endregion

        #region Dll calls

        /// <summary>
        /// Wraps the native publisher browser: the strings cross as BSTRs, the subfolder flag is
        /// passed by ref, and the native return value is handed back unchanged.
        /// </summary>
        private bool ShowBrowseDialog(ref String o_Selection, ref bool o_subFolders, ref String o_comment)
        {
            IntPtr selectionPtr = IntPtr.Zero;
            // o_comment goes in as a BSTR allocated here; whatever pointer comes back in
            // allowCommentPtr is read into o_comment and freed below.
            IntPtr allowCommentPtr = Marshal.StringToBSTR(o_comment);

            // allowCommentPtr has description for aewl policy
            bool retValue = AELoadinConstants.BrowsePublishers(ref selectionPtr, ref o_subFolders, ref allowCommentPtr);

            // o_Selection is only overwritten when the native side returns a pointer, so
            // btnAdd_Click passes an empty string and treats it still being empty as a cancel.
            if (selectionPtr != IntPtr.Zero)
            {
                o_Selection = Marshal.PtrToStringBSTR(selectionPtr);
                Obvilix.Console.MMC.AntiExecutable.AELoadinConstants.SysFreeString(selectionPtr);
            }

            if (allowCommentPtr != IntPtr.Zero)
            {
                o_comment = Marshal.PtrToStringBSTR(allowCommentPtr);
                Obvilix.Console.MMC.AntiExecutable.AELoadinConstants.SysFreeString(allowCommentPtr);
            }
            return retValue;
        }

        #endregion

        /// <summary>
        /// Turns scan XML into ECLItem objects, one per ITEM element anywhere in the document; null
        /// or empty input gives an empty list, while malformed XML makes XDocument.Parse throw.
        /// </summary>
        internal static List<ECLItem> GetECLItemsFromXML(string strEcl)
        {
            List<ECLItem> retValue = new List<ECLItem>();

            if (string.IsNullOrEmpty(strEcl))
            {
                return retValue;
            }

            XDocument doc = XDocument.Parse(strEcl);
            IEnumerable<ECLItem> items = from item in doc.Descendants(XName.Get("ITEM"))
                                         select new ECLItem
                                         {
                                             Trusted = item.ElementValue<bool>("TRUSTED"),
                                             Signature = item.ElementValue<String>("SIGNATURE"),
                                             PathName = item.ElementValue<string>("PATHNAME"),
                                             DateAdded = item.ElementValue<DateTime>("DATE"),
                                             Comment = item.ElementValue<string>("COMMENT"),
                                             Type = item.ElementValue<string>("TYPE"),
                                             Publisher = item.ElementValue<string>("PUBLISHER"),
                                             SerialNumber = item.ElementValue<string>("SERIALNO"),
                                             ProductName = item.ElementValue<string>("PRODUCTNAME"),
                                             FileName = Path.GetFileName(item.ElementValue<string>("PATHNAME")),
                                             FileVersion = item.ElementValue<string>("FILEVERSION")
                                         };
            // The query is lazy; Count() runs the projection, and AddRange then enumerates it
            // again to fill the list.
            if (items != null && items.Count() > 0)
            {
                retValue.AddRange(items);
            }

            return retValue;
        }

        /// <summary>
        /// Builds a publisher &gt; product &gt; file &gt; version chain with a one-element serial
        /// list on every level. The version node is keyed by Signature and shows FileVersion, and
        /// the chain is then merged by AddECLItemNode, which leaves NodeAdded telling whether
        /// anything was new.
        /// </summary>
        internal void AddECLItem(ECLItem eclItem)
        {
            NodeAdded = false;
            
            TreeNode newNode = new TreeNode(eclItem.Publisher);
            newNode.Name = eclItem.Publisher;
            newNode.Tag = new List<string>() { eclItem.SerialNumber };
            newNode.Nodes.Add(eclItem.ProductName, eclItem.ProductName);
            newNode.Nodes[0].Tag = new List<string>() { eclItem.SerialNumber };
            newNode.Nodes[0].Nodes.Add(eclItem.FileName, eclItem.FileName);
            newNode.Nodes[0].Nodes[0].Tag = new List<string>() { eclItem.SerialNumber };
            newNode.Nodes[0].Nodes[0].Nodes.Add(eclItem.Signature, eclItem.FileVersion);
            newNode.Nodes[0].Nodes[0].Nodes[0].Tag = new List<string>() { eclItem.SerialNumber };

            // A publisher added back is no longer reported as removed.
            if (_RemovedPublisher != null && _RemovedPublisher.Contains(eclItem.Publisher))
            {
                _RemovedPublisher.Remove(eclItem.Publisher);
            }
            AddECLItemNode(newNode, null);
            // Sorting after each insert keeps siblings in alphabetical order at every level.
            tvPublishers.Sort();
            setGroupBoxText();
        }

        /// <summary>
        /// Adds publisher-only nodes keyed by name; a name already in the tree gets the serial
        /// number attached to its existing node instead of a second node.
        /// </summary>
        internal void AddCentralListPublishers(List<PublisherInformation> publishersInformation)
        {
            foreach (PublisherInformation publisherInfo in publishersInformation)
            {
                TreeNode newNode = new TreeNode(publisherInfo.Name);
                newNode.Name = publisherInfo.Name;
                newNode.Tag = new List<string>() { publisherInfo.SerialNumber };
                TreeNode[] matchingNodes = tvPublishers.Nodes.Find(publisherInfo.Name, false);
                if (matchingNodes.Length > 0)
                {
                    // The serial is appended without a duplicate check; a node without a list
                    // adopts the new node's one-element list.
                    List<string> serialNumbers = matchingNodes[0].Tag as List<string>;
                    if (serialNumbers != null)
                    {
                        serialNumbers.Add(publisherInfo.SerialNumber);
                    }
                    else
                    {
                        matchingNodes[0].Tag = newNode.Tag;
                    }
                }
                else
                {
                    if (_RemovedPublisher != null && _RemovedPublisher.Contains(publisherInfo.Name))
                    {
                        _RemovedPublisher.Remove(publisherInfo.Name);
                    }
                    tvPublishers.Nodes.Add(newNode);
                }
            }
        }

        /// <summary>
        /// Builds a four-level chain for each file entry, tagged with its publisher's serial
        /// number, and merges it through AddECLItemNode, then sorts and refreshes the caption once
        /// for the whole batch.
        /// </summary>
        internal void AddCentralListFileInfo(List<FileInformation> lstFileInfo)
        {
            TreeNode prevProductNode = null;
            TreeNode prevPublisherNode = null;
            TreeNode prevFileNode = null;

            foreach (FileInformation fileinfo in lstFileInfo)
            {
                // Entries without publisher information cannot be placed under a publisher and are
                // skipped.
                if (fileinfo.PublisherInfo != null)
                {
                    prevPublisherNode = new TreeNode(fileinfo.PublisherInfo.Name);
                    prevPublisherNode.Name = fileinfo.PublisherInfo.Name;
                    prevPublisherNode.Tag = new List<string>() { fileinfo.PublisherInfo.SerialNumber };
                    prevPublisherNode.Nodes.Add(fileinfo.ProductName, fileinfo.ProductName);
                    prevProductNode = prevPublisherNode.Nodes[0];
                    prevProductNode.Tag = new List<string>() { fileinfo.PublisherInfo.SerialNumber };
                    prevProductNode.Nodes.Add(fileinfo.FileName, fileinfo.FileName);
                    prevFileNode = prevProductNode.Nodes[0];
                    prevFileNode.Tag = new List<string>() { fileinfo.PublisherInfo.SerialNumber };
                    prevFileNode.Nodes.Add(fileinfo.Signature, fileinfo.Version);
                    TreeNode versionNode = prevFileNode.Nodes[0];
                    versionNode.Tag = new List<string>() { fileinfo.PublisherInfo.SerialNumber };
                    if (_RemovedPublisher != null && _RemovedPublisher.Contains(fileinfo.PublisherInfo.Name))
                    {
                        _RemovedPublisher.Remove(fileinfo.PublisherInfo.Name);
                    }
                    AddECLItemNode(prevPublisherNode, null);
                }
            }
            
            // Export needs at least one top-level node to write anything.
            btnExport.Enabled = (tvPublishers.Nodes != null && (tvPublishers.Nodes.Count >= 1)) ? true: false;
            tvPublishers.Sort();
            setGroupBoxText();
        }

        /// <summary>
        /// Convenience overload; only the dictionary values are used, since the keys (signatures)
        /// are already in each FileInformation.
        /// </summary>
        internal void AddCentralListFileInfo(Dictionary<string, FileInformation> dictFileInfo)
        {

            AddCentralListFileInfo(new List<FileInformation>(dictFileInfo.Values));
        }

        /// <summary>
        /// Finds the first node named file at any depth, removes it, then climbs the tree removing
        /// each ancestor left without children. Trace: A[S1]&gt;P[S1]&gt;f[S1]&gt;H[S1] with
        /// RemoveNode("H") removes H, then f, then removes S1 from A's list and removes P, and
        /// finally removes A because its list is now empty. A publisher that still has serials is
        /// kept.
        /// </summary>
        internal void RemoveNode(string file)
        {
            // The search covers all levels and takes only the first match, so a name repeated in
            // several places loses only one node per call.
            TreeNode[] nodes = tvPublishers.Nodes.Find(file, true);
            if(nodes.Length == 0)
            {
                setGroupBoxText();
                return;
            }
            TreeNode node = nodes[0];
            TreeNode parentNode = null;
            do
            {
                bool removeParent = true;
                parentNode = node.Parent;
                // A publisher that still lists serial numbers stays, even without children, so it
                // remains as a publisher without files.
                if (node.Level == 0)
                {
                    List<string> serialNumbers = node.Tag as List<string>;
                    if (serialNumbers != null && serialNumbers.Count > 0)
                    {
                        removeParent = false;
                    }
                }

                // Before a product goes, its serial numbers are taken off the publisher, which
                // then decides at level 0 whether the publisher goes too.
                if (node.Level == 1)
                {
                    List<string> serialNumbers = node.Tag as List<string>;
                    List<string> parentSerialNumbers = parentNode.Tag as List<string>;
                    if(serialNumbers != null && parentSerialNumbers != null)
                    {
                        foreach(string serialNumber in serialNumbers)
                        {
                            if (parentSerialNumbers.Contains(serialNumber))
                            {
                                parentSerialNumbers.Remove(serialNumber);
                            }
                        }
                    }
                }
                
                if (removeParent)
                {
                    node.Remove();
                }
                // Climbing stops at the root or at the first ancestor that still has other
                // children.
                node = parentNode;

            } while (node != null && node.Nodes.Count == 0);
            setGroupBoxText();
        }

        #region Event Handlers
        
        /// <summary>
        /// Highlights every node whose text contains the search text and expands its ancestors,
        /// then recurses into all children. A non-matching node collapses its parent unless a
        /// matching sibling already recorded that parent's name in _NodeName during this pass.
        /// </summary>
        private void FindRecursive(TreeNodeCollection treeNodes)
        {
            foreach (TreeNode trn in treeNodes)
            {
                // Clears the highlight from the previous search before the node is tested again.
                if (trn.BackColor == Color.FromArgb(220, 238, 156))
                {
                    trn.BackColor = Color.White;
                }
                // Comparison is case-insensitive through ToUpper, so a search of soft highlights a
                // node reading Microsoft; an empty search highlights nothing.
                if (!string.IsNullOrEmpty(txtSearchText.Text) && (trn.Text.ToUpper().Contains(txtSearchText.Text.ToUpper())))
                {
                    trn.BackColor = Color.FromArgb(220, 238, 156);
                    if (trn.Parent != null)
                    {
                        for (TreeNode parNode = trn.Parent; parNode != null; parNode = parNode.Parent)
                        {
                            parNode.Expand();
                            _NodeName.Add(parNode.Name);
                        }
                    }
                }
                else if ((trn.Parent != null) && (!_NodeName.Contains(trn.Parent.Name)))
                    trn.Parent.Collapse();
                // Recursion covers every level of the tree, so matches on files and versions
                // expand their publisher and product.
                FindRecursive(trn.Nodes);
            }
        }
        /// <summary>
        /// Removes the selected node after confirmation, unless a policy still refers to its name.
        /// On success it records the name, drops any file-less entry for it, updates the buttons
        /// and raises PublisherRemoved.
        /// </summary>
        private void RemoveNode()
        {
            if (this.tvPublishers.SelectedNode != null)
            {
                if (DialogResult.Yes == OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_CentralList_PublisherRemoveConfirmation") + "\n\n" +
                        AEResourceManager.GetString("tag_DeleteConfirmation_Message"),
                        AEResourceManager.GetString("tag_CentralList_DeleteTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    // A publisher used by policies cannot be removed
                    CentralListFileManager fileManager = new CentralListFileManager(OwnerConsole, ProductInfo);
                    // When any policy uses the publisher, those policy names are listed in a
                    // dialog and the removal is abandoned, leaving the tree unchanged.
                    List<string> policiesUsingPublisher = fileManager.GetPoliciesNameUsesPublisher(this.tvPublishers.SelectedNode.Name);
                    if (policiesUsingPublisher.Count > 0)
                    {
                        List<string> policyNames = new List<string>();
                        foreach (string policy in policiesUsingPublisher)
                        {
                            string policyName = "\n- " + policy;
                            policyNames.Add(policyName);
                        }
                        CCLRemovedItemMsgDlg removedItemMsgDlg = new CCLRemovedItemMsgDlg(policyNames);
                        OwnerConsole.ShowDialog(removedItemMsgDlg);
                        return;
                    }
                    // Recorded so the owner can read which publishers disappeared through
                    // RemovedPublisher.
                    _RemovedPublisher.Add(this.tvPublishers.SelectedNode.Name);
                    if (_PublishersWithoutAnyFiles.ContainsKey(this.tvPublishers.SelectedNode.Name))
                    {
                        _PublishersWithoutAnyFiles.Remove(this.tvPublishers.SelectedNode.Name);
                    }
                    // Removing the node also removes its whole product, file and version subtree.
                    this.tvPublishers.SelectedNode.Remove();
                    _AECentralList.ApplyEnabled = true;
                    if (tvPublishers.Nodes != null)
                    {
                        btnRemove.Enabled = (tvPublishers.Nodes.Count >= 1) ? true : false;
                        btnExport.Enabled = (tvPublishers.Nodes.Count >= 1) ? true : false;
                    }
                    if (PublisherRemoved != null)
                    {
                        PublisherRemoved();
                    }
                }
                // Focus returns to the tree whether or not the user confirmed, so keyboard use can
                // continue.
                tvPublishers.Focus();
            }
        }

        /// <summary>
        /// Lets the user browse for publishers, optionally choose policies to update, runs the
        /// native scan, and merges each scanned item into the tree. Items that were new are
        /// collected by signature into _LastAddedFileInfo and queued as a NewlyAddedFilesInfo batch
        /// with the chosen policy update.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            String selectedPubPath = "";

            // allowCommentPtr has description for aewl policy
            String allowComment = String.Format(
                AEResourceManager.GetString("tag_column_Comment"), 
                _AECentralList.UserName, 
                DateTime.Now.ToShortDateString());

            // initialize all input and output parameters 
            bool subDir = false;
            // Set when any scanned item was already fully present; it is only reported when the
            // scan returned exactly one item.
            bool containsDups = false;
            
            // browse for selecting publishers
            ShowBrowseDialog(ref selectedPubPath, ref subDir, ref allowComment);
            // An empty selection means the browse dialog was cancelled, so nothing is scanned.
            if (string.IsNullOrEmpty(selectedPubPath))
            {
                return;
            }
            UpdatePolicyInfo updatePolicyInfo = null;
            // Policy selection is only offered when the central list has a policy map, and a
            // cancelled dialog leaves updatePolicyInfo null.
            if (_AECentralList.PolicyNameToId != null)
            {
                UpdatePolicy updatePolicyDlg = new UpdatePolicy(true, _AECentralList.PolicyNameToId);
                if (OwnerConsole.ShowDialog(updatePolicyDlg) == DialogResult.OK)
                    updatePolicyInfo = updatePolicyDlg.UpdatePolicyInfo;
            }

            #region Calling Dll call for generating Publishers
            IntPtr outputECL = IntPtr.Zero;
            // The scan's result XML comes back as a BSTR in outputECL, which is copied into a
            // managed string and freed right after.
            bool succeeded = AELoadinConstants.ScanEcl(selectedPubPath, true, subDir, 
                true, 1, allowComment, 
                ref outputECL) != 0;
            String retValue = "";
            if (outputECL != IntPtr.Zero)
            {
                retValue = Marshal.PtrToStringBSTR(outputECL);
                Obvilix.Console.MMC.AntiExecutable.AELoadinConstants.SysFreeString(outputECL);
            }
            #endregion
            // An empty or missing result gives an empty list, so the loop below adds nothing.
            List<ECLItem> eclList = GetECLItemsFromXML(retValue);
            _LastAddedFileInfo = new Dictionary<string, FileInformation>();
            
                // The wait dialog is shown across the merge loop and closed at the end of this
                // method.
                PleaseWaitHandler.ShowPleaseWaitDialog();
                foreach (ECLItem eclItem in eclList)
                {
                    AddECLItem(eclItem);
                    // NodeAdded was set by AddECLItem for this item alone, since AddECLItem clears
                    // it before merging.
                    if (NodeAdded)
                    {
                        FileInformation fileInfo = new FileInformation();
                        fileInfo.FileId = 0;
                        fileInfo.Signature = eclItem.Signature;
                        fileInfo.FileName = eclItem.FileName;

                        if (!string.IsNullOrEmpty(eclItem.Publisher))
                        {
                            PublisherInformation publisherInfo = new PublisherInformation();
                            publisherInfo.PublisherId = 0;
                            publisherInfo.Name = eclItem.Publisher;
                            publisherInfo.SerialNumber = eclItem.SerialNumber;
                            fileInfo.PublisherInfo = publisherInfo;
                        }

                        fileInfo.ProductName = eclItem.ProductName;
                        // Versions longer than 50 characters are cut for the stored record, so a
                        // 60-character version keeps its first 50; the tree node built earlier
                        // keeps the full text.
                        if (!string.IsNullOrEmpty(eclItem.FileVersion) && eclItem.FileVersion.Length > 50)
                        {
                            eclItem.FileVersion = eclItem.FileVersion.Substring(0, 50);
                        }
                        fileInfo.Version = eclItem.FileVersion;
                        fileInfo.EntryAddedTime = eclItem.DateAdded;
                        fileInfo.Comment = eclItem.Comment;
                        fileInfo.UserName = _AECentralList.UserName;
                        fileInfo.ComputerName = Environment.MachineName;

                        string sSignature = fileInfo.Signature;
                        // Keyed by signature; Dictionary.Add throws if a second new item in the
                        // same scan carries the same signature.
                        _LastAddedFileInfo.Add(sSignature, fileInfo);

                        // Reset node addition here
                        NodeAdded = false;
                        _AECentralList.ApplyEnabled = true;
                    }
                    else
                    {
                        // Nothing new entered the tree for this item, so it is treated as a
                        // duplicate.
                        containsDups = true;
                    }
                }

                // create mapping for added files to update policy name
                if (_LastAddedFileInfo.Count > 0)
                {
                    // Only batches that added at least one file are queued for the owner.
                    NewlyAddedFilesInfo newFilesInfo = new NewlyAddedFilesInfo();
                    newFilesInfo.NewlyAddedFiles = _LastAddedFileInfo;
                    newFilesInfo.UpdatePolicyInfo = updatePolicyInfo;
                    _NewlyAddedFilesInfo.Add(newFilesInfo);
                }
                
                // show proper message if nodes are already existing
                if (containsDups && eclList != null && eclList.Count == 1)
                {
                    // With a policy chosen, the message also says the policy was not updated,
                    // since a duplicate adds no file to it.
                    if (updatePolicyInfo == null)
                        OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_ItemAlreadyExist_Message"),
                                    AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_ItemAlreadyExist_Message") + " " + AEResourceManager.GetString("tag_PolicyNotUpdated_Message"),
                                    AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                }

                // Raised after every completed scan, even when every item was a duplicate.
                if (PublisherAdded != null)
                {
                    PublisherAdded(sender, e);
                }

                btnExport.Enabled = (tvPublishers.Nodes != null && (tvPublishers.Nodes.Count >= 1)) ? true : false;
                setGroupBoxText();
                PleaseWaitHandler.ClosePleaseWaitDialog();
            
        }

        /// <summary>
        /// Runs the confirmed removal, then refreshes the entry count in the caption.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveNode();
            setGroupBoxText();
        }

        /// <summary>
        /// An emptied search box collapses everything; either way FindRecursive resets highlights
        /// and _NodeName is cleared so the next pass starts fresh.
        /// </summary>
        private void txtSearchText_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtSearchText.Text))
                tvPublishers.CollapseAll();
            FindRecursive(tvPublishers.Nodes);
            _NodeName.Clear();
        }

        /// <summary>
        /// Only top-level nodes can be removed through the button.
        /// </summary>
        private void tvPublishers_AfterSelect(object sender, TreeViewEventArgs e)
        {
            btnRemove.Enabled = (e.Node.Parent == null) ? true : false;
        }
        /// <summary>
        /// Asks for a target file and writes the tree through SaveExportXml, reporting success in a
        /// message box.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            SaveFileDialog fd = new SaveFileDialog();
            string strbuilder = "XML File (*.xml)|*.xml";
            fd.Filter = strbuilder;
            fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (DialogResult.OK == OwnerConsole.ShowCommonDialog(fd))
            {
                //format the file name
                if (!fd.FileName.EndsWith(".xml", true, null))
                {
                    // The extension check ignores case, so list becomes list.xml while LIST.XML
                    // stays as typed.
                    fd.FileName += ".xml";
                }
                try
                {
                    SaveExportXml(fd.FileName);

                    OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_Publishers_ExportSuccessful"),
                        AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch(Exception ex)
                {
                    // A failed write is only logged; the user sees no success message.
                    m_Tracer.Error("CentralListPublishersDlg::btnExport_Click - Writing export Event Xml failed.", ex);
                }
            }
        }
        /// <summary>
        /// Imports an .xml export or a decrypted .aewl list, chosen by file extension, and
        /// refreshes the caption afterwards.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            string strbuilder = AEResourceManager.GetString("tag_Import_ConfigFile") + " (*.xml)(*.aewl)|*.xml;*.aewl";
            fd.Filter = strbuilder;
            fd.Multiselect = false;
            fd.ShowReadOnly = true;
            if (OwnerConsole.ShowCommonDialog(fd) == DialogResult.OK)
            {
                try
                {
                    // The extension is lowercased before matching, so IMPORT.XML and import.xml
                    // take the same path.
                    switch (Path.GetExtension(fd.FileName).ToLower())
                    {
                        case ".xml":
                            {
                                PleaseWaitHandler.ShowPleaseWaitDialog();
                                FromXmlFile(fd.FileName);
                                PleaseWaitHandler.ClosePleaseWaitDialog();
                                break;
                            }

                        case ".aewl":
                            {
                                PleaseWaitHandler.ShowPleaseWaitDialog();
                                FromAewlFile(fd.FileName);
                                PleaseWaitHandler.ClosePleaseWaitDialog();
                                break;
                            }

                        // A typed .aebl name gets its own refusal message instead of the generic
                        // invalid-file message.
                        case ".aebl":
                            OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_Import_AEBLPubNotAllowed"),
                                        AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;

                        default:
                            OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_InvalidXML"),
                                        AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                    }

                    setGroupBoxText();
                }
                catch (Exception ex)
                {
                    // Closes the wait dialog in case an exception skipped the Close call inside
                    // the switch, then reports the failure and logs it.
                    PleaseWaitHandler.ClosePleaseWaitDialog();
                    OwnerConsole.ShowMessageBox(String.Format(AEResourceManager.GetString("tag_ImportPolicy_PubNotFound"), fd.FileName),
                                AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    m_Tracer.Error("In CentralListPublishersDlg::btnImport_Click(): Got Exception : ", ex);
                }
            }
        }

        /// <summary>
        /// Reads the decrypted list, takes each ITEM whose TYPE is Publisher, and records its
        /// PUBLISHER with the SIGNATURE value as a serial number in _PublishersWithoutAnyFiles
        /// before showing them as file-less publisher nodes.
        /// </summary>
        private void FromAewlFile(string aewlFile)
        {
            string fileData = AEXmlHandler.GetDecryptedFileData(aewlFile);
            XDocument doc = XDocument.Parse(fileData);
            XElement n = doc.Root;

            string whitelistComment = String.Format(AEResourceManager.GetString("tag_Msg_WhitelistImportedFiles"), Path.GetFileNameWithoutExtension(aewlFile));
            DateTime filterdate = DateTime.Now;
            Dictionary<string, FileInformation> tmpPublishers = new Dictionary<string, FileInformation>();
            // Only publisher-type items are used here, and items missing a publisher or serial are
            // skipped below.
            IEnumerable<XElement> itemElements = n.Descendants("ITEM").Where(item => item.ElementValue<String>("TYPE") == "Publisher");
            foreach (XElement item in itemElements)
            {
                String publisher = item.ElementValue<String>("PUBLISHER");
                String serialNo = item.ElementValue<String>("SIGNATURE");
                if (!String.IsNullOrEmpty(publisher) && !String.IsNullOrEmpty(serialNo))
                {
                    if (_PublishersWithoutAnyFiles.ContainsKey(publisher))
                    {
                        // Serials are appended without a duplicate check here;
                        // UpdatePublisherTreeView skips serials already on an existing node.
                        _PublishersWithoutAnyFiles[publisher].Add(serialNo);
                    }
                    else
                    {
                        _PublishersWithoutAnyFiles.Add(publisher, new List<string> { serialNo });
                    }
                }
            }

            // The check is on the whole dictionary, so publishers recorded by an earlier import
            // also keep this from reporting an error.
            if (_PublishersWithoutAnyFiles.Count == 0)
            {
                MessageBox.Show(AEResourceManager.GetString("tag_InvalidXML"), AEResourceManager.GetString("tag_ae_ProductMotto"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            UpdatePublisherTreeView();
        }

        /// <summary>
        /// For each recorded file-less publisher, adds the serials it lacks to an existing
        /// top-level node, or creates a childless top-level node tagged with a copy of the serial
        /// list. An existing node without a list is left unchanged.
        /// </summary>
        private void UpdatePublisherTreeView()
        {
            foreach (string publisher in _PublishersWithoutAnyFiles.Keys)
            {
                TreeNode[] foundNodes = tvPublishers.Nodes.Find(publisher, false);
                if(foundNodes.Length > 0)
                {
                    List<string> centralListSerialNumbers = foundNodes[0].Tag as List<string>;
                    if (centralListSerialNumbers != null)
                    {
                        foreach (string importedSerialNumber in _PublishersWithoutAnyFiles[publisher])
                        {
                            if (!centralListSerialNumbers.Contains(importedSerialNumber))
                            {
                                centralListSerialNumbers.Add(importedSerialNumber);
                            }
                        }
                    }
                }
                else
                {
                    TreeNode parentNode = new TreeNode(publisher);
                    parentNode.Name = publisher;
                    List<string> serialNumbers = new List<string>();
                    serialNumbers.AddRange(_PublishersWithoutAnyFiles[publisher]);
                    parentNode.Tag = serialNumbers;
                    if (_RemovedPublisher != null && _RemovedPublisher.Contains(publisher))
                    {
                        _RemovedPublisher.Remove(publisher);
                    }
                    tvPublishers.Nodes.Add(parentNode);
                }
                _AECentralList.ApplyEnabled = true;
            }
        }
        /// <summary>
        /// Loads an exported XML file and flattens each Version into a FileInformation carrying
        /// publisher, serial, product, file, version and hash, all stamped with one import time.
        /// The files are then merged through AddCentralListFileInfo, handed to the owner and queued
        /// as a batch with no policy update.
        /// </summary>
        private void FromXmlFile(string xmlFile)
        {
            XmlDocument doc = new XmlDocument();
            // Clearing the resolver keeps the load from fetching external resources that the
            // document refers to.
            doc.XmlResolver = null;
            doc.Load(xmlFile);
            XmlNode rootNode = doc.DocumentElement;

            if (rootNode == null)
            {
                MessageBox.Show(AEResourceManager.GetString("tag_InvalidXML"), AEResourceManager.GetString("tag_ae_ProductMotto"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DateTime filterdate = DateTime.Now;
            List<CentralPublisherInfo> lstPublisherInfo = XmlToFileInformation(rootNode);
            Dictionary<string, FileInformation> lstFileInfo_Import = new Dictionary<string, FileInformation>();

            foreach (CentralPublisherInfo publisherInfo in lstPublisherInfo)
            {
                string publisher = publisherInfo.PublisherName;
                string serialno = publisherInfo.SerialNumber;
                // Used below to tell whether this publisher contributed any version.
                int lastCount = lstFileInfo_Import.Count;
                foreach (FileProductInfo fileProdIno in publisherInfo.lstProductInfo)
                {
                    string productname = fileProdIno.ProductName;
                    foreach (AddedFile addedFile in fileProdIno.lstFiles)
                    {
                        string filename = addedFile.FileName;
                        foreach(FileVersion fileVersion in addedFile.lstVersion)
                        {
                            FileInformation fileInfo = new FileInformation();
                            fileInfo.PublisherInfo = new PublisherInformation();
                            fileInfo.PublisherInfo.Name = publisher;
                            fileInfo.PublisherInfo.SerialNumber = serialno;
                            fileInfo.ProductName = productname;
                            fileInfo.FileName = filename;
                            fileInfo.Version = fileVersion.Version;
                            fileInfo.Signature = fileVersion.Hash;
                            fileInfo.EntryAddedTime = filterdate;
                            fileInfo.UserName = _AECentralList.UserName;
                            fileInfo.ComputerName = Environment.MachineName;
                            // Keyed by hash, so a hash appearing twice in the file makes Add
                            // throw, and btnImport_Click reports the import as failed.
                            lstFileInfo_Import.Add(fileInfo.Signature, fileInfo);
                        }
                    }
                }
                // A publisher with no versions is kept as a file-less publisher, so it still
                // appears in the tree.
                if(lastCount == lstFileInfo_Import.Count)
                {
                    if(_PublishersWithoutAnyFiles.ContainsKey(publisher))
                    {
                        if(!(_PublishersWithoutAnyFiles[publisher].Contains(serialno)))
                        {
                            _PublishersWithoutAnyFiles[publisher].Add(serialno);
                        }
                    }
                    else
                    {
                        _PublishersWithoutAnyFiles.Add(publisher, new List<string>{serialno});
                    }
                }

                // Runs over the whole dictionary on every publisher; repeated passes find the node
                // already present and only add serials it lacks.
                UpdatePublisherTreeView();
            }

            // Merges all imported files at once, then sorts the tree and enables Export when it
            // has nodes.
            AddCentralListFileInfo(lstFileInfo_Import);

            _AECentralList.ApplyEnabled = true;
            _AECentralList.AddNewlyAddedFileInfo(lstFileInfo_Import, false);

            NewlyAddedFilesInfo newFilesInfo = new NewlyAddedFilesInfo();
            newFilesInfo.NewlyAddedFiles = lstFileInfo_Import;
            newFilesInfo.UpdatePolicyInfo = null;
            _NewlyAddedFilesInfo.Add(newFilesInfo);
        }
        #endregion

        /// <summary>
        /// Export starts enabled only if nodes were added before the form loaded.
        /// </summary>
        private void CentralListPublishersDlg_Load(object sender, EventArgs e)
        {
            if (tvPublishers.Nodes != null)
                btnExport.Enabled = (tvPublishers.Nodes.Count >= 1) ? true : false;
        }

        /// <summary>
        /// The Delete key runs the same confirmed removal as the Remove button, for whichever node
        /// is selected.
        /// </summary>
        private void tvPublishers_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                RemoveNode();
                setGroupBoxText();
            }
        }

        /// <summary>
        /// Designer container released in Dispose; the controls below are created in
        /// InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox gbPublishers;
        private DataGridViewAutoFilter.SearchTextBox txtSearchText;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.TreeView tvPublishers;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnExport;

        /// <summary>
        /// Disposes the designer container only when called from Dispose(), then lets the base form
        /// release the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the group box, tree, search box and buttons, and wires the Click,
        /// AfterSelect, KeyUp and Load handlers; the search box's TextChanged handler is wired in
        /// the constructor instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbPublishers = new System.Windows.Forms.GroupBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.lblDescription = new System.Windows.Forms.Label();
            this.tvPublishers = new System.Windows.Forms.TreeView();
            this.txtSearchText = new DataGridViewAutoFilter.SearchTextBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.gbPublishers.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbPublishers
            // 
            this.gbPublishers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbPublishers.Controls.Add(this.btnImport);
            this.gbPublishers.Controls.Add(this.btnExport);
            this.gbPublishers.Controls.Add(this.lblDescription);
            this.gbPublishers.Controls.Add(this.tvPublishers);
            this.gbPublishers.Controls.Add(this.txtSearchText);
            this.gbPublishers.Controls.Add(this.btnAdd);
            this.gbPublishers.Controls.Add(this.btnRemove);
            this.gbPublishers.Location = new System.Drawing.Point(12, 12);
            this.gbPublishers.Name = "gbPublishers";
            this.gbPublishers.Size = new System.Drawing.Size(677, 409);
            this.gbPublishers.TabIndex = 35;
            this.gbPublishers.TabStop = false;
            this.gbPublishers.Text = "Publishers";
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnImport.Location = new System.Drawing.Point(181, 373);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(75, 23);
            this.btnImport.TabIndex = 49;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnExport.Location = new System.Drawing.Point(263, 373);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 48;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // lblDescription
            // 
            this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDescription.Location = new System.Drawing.Point(16, 20);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(491, 27);
            this.lblDescription.TabIndex = 47;
            this.lblDescription.Text = "The following list of Publishers, Program Names, individual files and file versio" +
                "ns is available for granular configuration via individual policies.";
            // 
            // tvPublishers
            // 
            this.tvPublishers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tvPublishers.Location = new System.Drawing.Point(16, 52);
            this.tvPublishers.Name = "tvPublishers";
            this.tvPublishers.Size = new System.Drawing.Size(646, 313);
            this.tvPublishers.TabIndex = 46;
            this.tvPublishers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPublishers_AfterSelect);
            this.tvPublishers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tvPublishers_KeyUp);
            // 
            // txtSearchText
            // 
            this.txtSearchText.ActiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSearchText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearchText.BackColor = System.Drawing.SystemColors.Window;
            this.txtSearchText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSearchText.ForeColor = System.Drawing.SystemColors.GrayText;
            this.txtSearchText.InactiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold| System.Drawing.FontStyle.Italic);
            this.txtSearchText.Location = new System.Drawing.Point(512, 23);
            this.txtSearchText.Name = "txtSearchText";
            this.txtSearchText.Size = new System.Drawing.Size(150, 20);
            this.txtSearchText.TabIndex = 45;
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAdd.Location = new System.Drawing.Point(17, 373);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 43;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemove.Location = new System.Drawing.Point(99, 373);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 38;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // CentralListPublishersDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(702, 439);
            this.ControlBox = false;
            this.Controls.Add(this.gbPublishers);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CentralListPublishersDlg";
            this.Text = "CentralListPublishersDlg";
            this.Load += new System.EventHandler(this.CentralListPublishersDlg_Load);
            this.gbPublishers.ResumeLayout(false);
            this.ResumeLayout(false);
		}
    }
}
