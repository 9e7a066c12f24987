/*
 * Lets a user edit a policy's publisher allow rules in a checkable tree. Each root is a publisher,
 * and product, file name and signature nodes beneath it form levels 2 to 4. The tree is filled
 * from the central list for the policy's publisher names, from the rules themselves after an
 * import, and from the add dialog: one FillPublisherTreeView overload adds publisher roots, the
 * other merges file chains under them, and existing rules then check the matching nodes. A check
 * change, removal or import records the root publisher's name in _ModifiedPublisherNames.
 * SaveConfigSettings turns only those publishers' subtrees back into rules, reusing their old rule
 * ids, and keeps the rules of publishers not recorded. A search box highlights matching nodes and
 * expands their ancestors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using DataGridViewAutoFilter;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Types;
using Obvilix.Console.SDK.Interfaces;
using Obvilix.Console.SDK.Utils;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class PublishersDlg : Form, IAEConfigFormBase
    {
        #region Private Members
        /// <summary>
        /// Console used for message boxes, for the central list manager and for the add dialog.
        /// </summary>
        ICoreConsole _OwnerConsole;
        ProductInfo _ProductInfo;
        /// <summary>
        /// Backing field for IsPageDirty; nothing in this class changes it except that property's
        /// setter.
        /// </summary>
        bool _bIsPageDirty = false;

        /// <summary>
        /// Its PolicyPublisherNames and PublisherRules feed the tree, and SaveConfigSettings writes
        /// the rebuilt rules back into PublisherRules and RemovedRuleIds.
        /// </summary>
        Policy _Policy;
        /// <summary>
        /// True while InitTreeNodes checks nodes itself, so tvPublishers_AfterCheck does not count
        /// those checks as user edits.
        /// </summary>
        bool _InitializingTreeView;
        /// <summary>
        /// Its ApplyEnabled flag is raised after each user edit, and its UserName is passed to the
        /// add dialog.
        /// </summary>
        private AntiExecutablePolicy _AEPolicy;

        /// <summary>
        /// Names of ancestors that FindRecursive expanded for a match; a non-matching node does not
        /// collapse a parent listed here, so a matching sibling keeps that parent open.
        /// </summary>
        List<String> _NodeName;
        /// <summary>
        /// Root publisher names whose rules must be rebuilt by the next SaveConfigSettings; entries
        /// are added only if absent, and the list is emptied after each save.
        /// </summary>
        List<String> _ModifiedPublisherNames = new List<string>();
        
        #endregion

        #region Constructor
        /// <summary>
        /// The fields are assigned before InitTreeNodes because filling the tree reads _Policy,
        /// _OwnerConsole and _ProductInfo. Remove starts disabled until a root node is selected.
        /// </summary>
        public PublishersDlg(Policy policy, ICoreConsole ownerConsole, ProductInfo productInfo, AntiExecutablePolicy aePolicy)
        {

            _AEPolicy = aePolicy; 
            _Policy = policy;
            _ProductInfo = productInfo;
            _OwnerConsole = ownerConsole;
            InitializeComponent();            
            // The tree is filled before SetLocalizedStrings, so the group box title shows the
            // loaded root count.
            InitTreeNodes(false);
            SetLocalizedStrings();
            btnRemove.Enabled = false;
            txtSearchText.TextChanged += new EventHandler(txtSearchText_TextChanged);
            _NodeName = new List<String>();            
        }

        #endregion

        #region Set Localized Strings
        private void SetLocalizedStrings()
        {
            btnAdd.Text = AEResourceManager.GetString("tag_common_btnAdd");
            btnRemove.Text = AEResourceManager.GetString("tag_common_btnRemove");
            lblDescription.Text = AEResourceManager.GetString("tag_policy_lblPublishersDesc");
            btnImport.Text = AEResourceManager.GetString("tag_common_btnImport");
            btnExport.Text = AEResourceManager.GetString("tag_common_btnExport");
            txtSearchText.InactiveText = AEResourceManager.GetString("tag_SearchTextBox_DefaultInactiveText");
            setGroupBoxText();
        }

        private void setGroupBoxText()
        {
            if (tvPublishers.Nodes != null)
            {
                // The title is the group label followed by the entry-count format filled with the
                // number of root publisher nodes; product, file and signature nodes are not
                // counted.
                gbPublishers.Text = AEResourceManager.GetString("tag_pd_groupBoxPublisherText") + string.Format(AEResourceManager.GetString("tag_aeconfig_lblEntriesText"), tvPublishers.Nodes.Count);
            }
        }
        #endregion

        #region Binding Table
        /// <summary>
        /// Returns an empty table with one string column per tag, each named by the tag text itself
        /// rather than by a looked-up resource string.
        /// </summary>
        private DataTable GetBindingDataTable(string[] columnNameTags)
        {
            DataTable dt = new DataTable();

            foreach (string columnNameTag in columnNameTags)
            {
                dt.Columns.Add(columnNameTag);
            }
            return dt;
        }
        #endregion
                
        #region TreeNode Functions
        private void InitTreeNodes(bool fromImport)
        {
            // With no publisher names nothing is loaded, but the Export button state is still
            // refreshed at the end.
            if (_Policy.PolicyPublisherNames.Count > 0)
            {
                // Checks set in the steps below raise AfterCheck; this flag stops them from being
                // counted as user edits.
                _InitializingTreeView = true;
                //Update TreeNodes with the new Publishers
                CentralListFileManager CLFileMngr = new CentralListFileManager(_OwnerConsole, _ProductInfo);
                Dictionary<string, List<PublisherInformation>> publishersInfo = CLFileMngr.GetPublishersInformation(_Policy.PolicyPublisherNames);
                // Publisher roots are added before file chains so that the chains merge under
                // roots whose Tag is a publisher list. In the reverse order, roots would get file
                // dictionaries and the publisher overload would leave them without publisher
                // information.
                FillPublisherTreeView(publishersInfo);

                Dictionary<string, List<FileInformation>> publisherNameToFiles = CLFileMngr.GetAllFilesSignedByPublishers(_Policy.PolicyPublisherNames);
                FillPublisherTreeView(publisherNameToFiles);
                
                if (fromImport)
                {
                    // After an import, each imported publisher name that is also known to the
                    // central list is marked modified, so saving replaces its old rules with what
                    // the tree now shows.
                    List<string> aggregatedPublisherNames = _Policy.PolicyPublisherNames.Where(item => publishersInfo.ContainsKey(item)).ToList();
                    foreach (string name in _Policy.PolicyPublisherNames)
                    {
                        if (aggregatedPublisherNames.Contains(name))
                        {
                            if (!_ModifiedPublisherNames.Contains(name))
                            {
                                _ModifiedPublisherNames.Add(name);
                            }
                        }
                    }

                    // Adds nodes built from the imported rules themselves and merges them with any
                    // central-list nodes already present.
                    AddNodeForImportedPublishersAndFiles();
                }
                // Each rule walks down from the roots, starting at level 1, until it reaches its
                // own pattern level, and the node found there is checked.
                foreach (PolicyRule rule in _Policy.PublisherRules)
                {
                    CheckTreeNodeAsPerRule(null, rule, 1);
                }
                _InitializingTreeView = false;
            }
            // Export is available only when at least one root node exists.
            btnExport.Enabled = tvPublishers.Nodes != null && tvPublishers.Nodes.Count > 0;
        }

        /// <summary>
        /// Groups the policy's publisher rules by publisher name twice: as publisher lists, and,
        /// for file rules only, as file lists. It then calls both FillPublisherTreeView overloads
        /// in the same publisher-first order as InitTreeNodes.
        /// </summary>
        private void AddNodeForImportedPublishersAndFiles()
        {
            if (_Policy.PublisherRules != null && _Policy.PublisherRules.Any())
            {
                Dictionary<string, List<FileInformation>> publisherNameToFiles = new Dictionary<string, List<FileInformation>>();
                Dictionary<string, List<PublisherInformation>> publisherNameToPublishers = new Dictionary<string, List<PublisherInformation>>();
                foreach (PolicyRule rule in _Policy.PublisherRules)
                {
                    // A publisher rule carries its publisher directly; any other rule takes the
                    // publisher from its file's PublisherInfo. Rules for which this gives null are
                    // skipped.
                    PublisherInformation publisherInfo = rule.IsPublisherRule ? rule.PublisherInformation : rule.FileInformation.PublisherInfo;
                    if (publisherInfo != null)
                    {
                        if (publisherNameToPublishers.ContainsKey(publisherInfo.Name))
                        {
                            publisherNameToPublishers[publisherInfo.Name].Add(publisherInfo);
                        }
                        else
                        {
                            publisherNameToPublishers.Add(publisherInfo.Name, new List<PublisherInformation> { publisherInfo });
                        }

                        // Only file rules add a file entry, so a pure publisher rule produces a
                        // root with no chain below it.
                        if (rule.IsFileRule)
                        {
                            if (publisherNameToFiles.ContainsKey(rule.FileInformation.PublisherInfo.Name))
                            {
                                publisherNameToFiles[rule.FileInformation.PublisherInfo.Name].Add(rule.FileInformation);
                            }
                            else
                            {
                                publisherNameToFiles.Add(rule.FileInformation.PublisherInfo.Name, new List<FileInformation> { rule.FileInformation });
                            }
                        }
                    }
                }
                FillPublisherTreeView(publisherNameToPublishers);

                FillPublisherTreeView(publisherNameToFiles);
            }
        }

        /// <summary>
        /// Maps a tree level to the key used at that level: 1 publisher name, 2 product name, 3
        /// file name, 4 signature. These match the node keys that FillPublisherTreeView assigns.
        /// Any other level gives an empty string.
        /// </summary>
        private string GetSearchKey(PolicyRule rule, int RulePattern)
        {
            string SearchKey = "";

            switch (RulePattern)
            {
                case 1:
                    SearchKey = rule.IsPublisherRule ? rule.PublisherInformation.Name : rule.FileInformation.PublisherInfo.Name;
                    break;
                case 2:
                    SearchKey = rule.FileInformation.ProductName;
                    break;
                case 3:
                    SearchKey = rule.FileInformation.FileName;
                    break;
                case 4:
                    SearchKey = rule.FileInformation.Signature;
                    break;
            }
            return SearchKey;
        }

        /// <summary>
        /// Descends one level per call, following the first node whose key matches the rule's value
        /// at that level. Example: a rule with RulePattern 3 finds its publisher root at level 1
        /// and its product child at level 2, then checks the file-name node at level 3. If no node
        /// matches at some level, the rule checks nothing.
        /// </summary>
        private void CheckTreeNodeAsPerRule(TreeNode currentNode, PolicyRule rule, int RulePattern)
        {
            TreeNode[] foundNodes;

            if (currentNode == null)
            {
                foundNodes = tvPublishers.Nodes.Find(GetSearchKey(rule, RulePattern), false);
            }
            else
            {
                foundNodes = currentNode.Nodes.Find(GetSearchKey(rule, RulePattern), false);
            }

            if (foundNodes.Length > 0)
            {
                if (rule.RulePattern == RulePattern)
                {
                    if (!foundNodes[0].Checked)
                    {
                        foundNodes[0].Checked = true;
                    }
                }
                else
                {
                    CheckTreeNodeAsPerRule(foundNodes[0], rule, RulePattern+1);
                }
            }
        }

        /// <summary>
        /// Turns each file into a four-node chain (publisher, product, file name, signature) and
        /// merges it into the tree through AddECLItemNode. At every level the Tag is a one-entry
        /// dictionary from the publisher serial number to the file, which UpdatePolicyRules later
        /// reads.
        /// </summary>
        internal void FillPublisherTreeView(Dictionary<string, List<FileInformation>> publisherNameToFiles)
        {
            foreach (string publisherName in publisherNameToFiles.Keys)
            {
                List<FileInformation> allFilesSignedByPublisher = publisherNameToFiles[publisherName];

                foreach (FileInformation fileInformation in allFilesSignedByPublisher)
                {
                    // Files without a publisher name cannot be placed under a root, so they are
                    // skipped.
                    if (fileInformation.PublisherInfo == null || string.IsNullOrEmpty(fileInformation.PublisherInfo.Name))
                    {
                        continue;
                    }

                    // Each level gets its own dictionary because AddECLItemNode adds entries to an
                    // existing node's Tag. If the levels shared one dictionary, a merge at one
                    // level would also change the others.
                    Dictionary<string, FileInformation> publisherDictionary = new Dictionary<string, FileInformation>() { { fileInformation.PublisherInfo.SerialNumber, fileInformation } };
                    Dictionary<string, FileInformation> productDictionary = new Dictionary<string, FileInformation>() { { fileInformation.PublisherInfo.SerialNumber, fileInformation } };
                    Dictionary<string, FileInformation> fileDictionary = new Dictionary<string, FileInformation>() { { fileInformation.PublisherInfo.SerialNumber, fileInformation } };
                    Dictionary<string, FileInformation> signatureDictionary = new Dictionary<string, FileInformation>() { { fileInformation.PublisherInfo.SerialNumber, fileInformation } };

                    TreeNode publisherNode = new TreeNode(fileInformation.PublisherInfo.Name);
                    publisherNode.Name = fileInformation.PublisherInfo.Name;

                    publisherNode.Tag = publisherDictionary;
                    publisherNode.Nodes.Add(fileInformation.ProductName, fileInformation.ProductName);
                    publisherNode.Nodes[0].Tag = productDictionary;
                    publisherNode.Nodes[0].Nodes.Add(fileInformation.FileName, fileInformation.FileName);
                    publisherNode.Nodes[0].Nodes[0].Tag = fileDictionary;
                    // The signature node is keyed by Signature, which level-4 rules search for,
                    // but its text shows the Version.
                    publisherNode.Nodes[0].Nodes[0].Nodes.Add(fileInformation.Signature, fileInformation.Version);
                    publisherNode.Nodes[0].Nodes[0].Nodes[0].Tag = signatureDictionary;

                    // If a root with this publisher name already exists, this new root is
                    // discarded and only the parts of its chain with new keys are attached further
                    // down.
                    AddECLItemNode(publisherNode, null);
                    // If the root was merged rather than added, this sets Checked on a node that
                    // is not in the tree. Outside InitTreeNodes, any AfterCheck this raises marks
                    // the publisher modified.
                    publisherNode.Checked = true;
                }
            }
            btnExport.Enabled = tvPublishers.Nodes != null && tvPublishers.Nodes.Count > 0;    //Update the btnExport, incase all nodes are removed
            setGroupBoxText();
        }

        /// <summary>
        /// Merges a node and its single-child chain into parentNode's children, or into the roots
        /// when parentNode is null, matching by Name. A new name attaches the whole chain there. An
        /// existing name adds the new serial entries to the existing Tag dictionary and repeats one
        /// level down with the only child. The result is true on every path.
        /// </summary>
        private bool AddECLItemNode(TreeNode eclItemNode, TreeNode parentNode)
        {
            bool bItemAdded = false;

            TreeNode[] foundNodes;
            if (parentNode == null)
            {
                foundNodes = tvPublishers.Nodes.Find(eclItemNode.Name, false);
            }
            else
            {
                foundNodes = parentNode.Nodes.Find(eclItemNode.Name, false);
            }

            if (foundNodes.Length > 0)
            {
                // A leaf whose key already exists is a duplicate, so nothing is added or merged.
                if (eclItemNode.Nodes.Count == 0)
                {
                    bItemAdded = true;
                }
                else
                {
                    //Check if TreeView contains same file names refering to different Product,Signature
                    Dictionary<string, FileInformation> capturedInformation = eclItemNode.Tag as Dictionary<string, FileInformation>;
                    Dictionary<string, FileInformation> existingInformation = foundNodes[0].Tag as Dictionary<string, FileInformation>;
                    if (existingInformation != null)
                    {
                        // When called from FillPublisherTreeView this dictionary holds one entry,
                        // so the recursion below runs once; serial numbers already present are not
                        // overwritten.
                        foreach (string serialNumber in capturedInformation.Keys)
                        {
                            if (!existingInformation.ContainsKey(serialNumber))
                            {
                                existingInformation.Add(serialNumber, capturedInformation[serialNumber]);
                            }
                            bItemAdded = AddECLItemNode(eclItemNode.Nodes[0], foundNodes[0]);
                        }
                    }
                    else
                    {
                        //Aggregated publishers
                        List<PublisherInformation> ListOfPublisherInformation = foundNodes[0].Tag as List<PublisherInformation>;
                        // A root built by the publisher overload holds a publisher list instead of
                        // a dictionary, so its Tag is left unchanged and only the children are
                        // merged. If the found node's Tag is neither type, the new node is added
                        // beside it under the same name.
                        if (ListOfPublisherInformation != null)
                        {
                            bItemAdded = AddECLItemNode(eclItemNode.Nodes[0], foundNodes[0]);
                        }
                    }
                }
            }

            // Reached when no node has this key, or when the existing node's Tag type is not
            // recognised.
            if (!bItemAdded)
            {
                if (parentNode == null)
                {
                    tvPublishers.Nodes.Add(eclItemNode);
                }
                else
                {
                    parentNode.Nodes.Add(eclItemNode);
                }
                bItemAdded = true;
            }

            return bItemAdded;
        }

        /// <summary>
        /// Clears the previous highlight from each node, then highlights nodes whose text contains
        /// the search text (both upper-cased) and expands all of their ancestors. A non-matching
        /// node collapses its parent unless _NodeName holds that parent. Example: under parent P,
        /// if child A matches and child B does not, visiting A expands P and records it, so
        /// visiting B leaves P open.
        /// </summary>
        private void FindRecursive(TreeNodeCollection treeNodes)
        {
            foreach (TreeNode n in treeNodes)
            {
                // Only nodes with the exact highlight colour are reset; any other back colour is
                // left alone.
                if (n.BackColor == Color.FromArgb(220, 238, 156))
                {
                    n.BackColor = Color.White;
                }

                // With an empty search text no node matches, so this pass only removes old
                // highlights.
                if (!String.IsNullOrEmpty(txtSearchText.Text) && n.Text.ToUpper().Contains(txtSearchText.Text.ToUpper()))
                {
                    n.BackColor = Color.FromArgb(220, 238, 156);
                    if (n.Parent != null)
                    {
                        TreeNode tn = n.Parent;
                        while (tn != null)
                        {
                            tn.Expand();
                            _NodeName.Add(tn.Name);
                            tn = tn.Parent;
                        }
                    }
                }
                else if (n.Parent != null && !_NodeName.Contains(n.Parent.Name))
                {
                    n.Parent.Collapse();
                }
                // Recurses into each node's children whether or not the node itself matched.
                FindRecursive(n.Nodes);
            }
        }

        /// <summary>
        /// Removes new/existing Item from the Item TreeView 
        /// </summary>
        private void RemoveNode()
        {
            // Confirmation is asked only when a node is selected; answering No leaves the tree and
            // the modified list unchanged.
            if (
                (tvPublishers.SelectedNode != null) &&
                (DialogResult.Yes == _OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_DeleteConfirmation_Message"),
                                                                  AEResourceManager.GetString("tag_ae_ProductMotto"),
                                                                  MessageBoxButtons.YesNo,
                                                                  MessageBoxIcon.Question)
                )
                )
            {
                // The name is recorded before removal so that SaveConfigSettings drops the
                // publisher's old rules. Since the node is gone, no new rules are made for it.
                TreeNode rootNode = tvPublishers.SelectedNode;
                while (rootNode.Parent != null)
                {
                    rootNode = rootNode.Parent;
                }
                if (!_ModifiedPublisherNames.Contains(rootNode.Name))
                {
                    _ModifiedPublisherNames.Add(rootNode.Name);
                }
                tvPublishers.Nodes.Remove(tvPublishers.SelectedNode);
                // Removal counts as a policy change at once, although the rules are rebuilt only
                // when SaveConfigSettings runs.
                _AEPolicy.ApplyEnabled = true;                
                tvPublishers.Focus();
                // Remove stays enabled only if the node now selected is a root, the same rule
                // tvPublishers_AfterSelect applies.
                btnRemove.Enabled = tvPublishers.SelectedNode != null && tvPublishers.SelectedNode.Parent == null;
                btnExport.Enabled = tvPublishers.Nodes != null && tvPublishers.Nodes.Count > 0;    //Update the btnExport, incase all nodes are removed
            }
        }
        #endregion

        #region Form Events
        /// <summary>
        /// Opens the add dialog and loads only publishers that are not yet roots. Example: picking
        /// A and B while A is already a root fetches B alone; picking only A shows the
        /// already-exists message and returns with no change.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            AddFilesPublishers addPublisher = new AddFilesPublishers(false, _OwnerConsole, _ProductInfo, _AEPolicy.UserName);
            if (DialogResult.OK == addPublisher.ShowDialog())
            {
                if (addPublisher.NewlyAddedPublisherNames.Count > 0)
                {
                    List<string> namesToAdd = new List<string>();

                    if (addPublisher.NewlyAddedPublisherNames.Count == 1)
                    {
                        TreeNode[] foundNodes = tvPublishers.Nodes.Find(addPublisher.NewlyAddedPublisherNames[0], false);

                        // Here and in the filter below, a name counts as existing only when
                        // exactly one root has it.
                        if (foundNodes.Length == 1)
                        {
                            _OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_ItemAlreadyExist_Message"), AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                    }

                    //Remove publishers already added.
                    foreach (string name in addPublisher.NewlyAddedPublisherNames)
                    {
                        TreeNode[] foundNodes = tvPublishers.Nodes.Find(name, false);

                        if (foundNodes.Length != 1)
                        {
                            namesToAdd.Add(name);
                        }
                    }
                    if (namesToAdd.Count != 0)
                    {
                        CentralListFileManager CLFileMngr = new CentralListFileManager(_OwnerConsole,_ProductInfo);
                        
                        // Uses the same publisher-then-files order as InitTreeNodes, so the file
                        // chains merge under the new publisher roots.
                        FillPublisherTreeView(CLFileMngr.GetPublishersInformation(namesToAdd));

                        Dictionary<string, List<FileInformation>> names = CLFileMngr.GetAllFilesSignedByPublishers(namesToAdd);
                        FillPublisherTreeView(names);

                        // Apply is enabled only when at least one name was actually fetched.
                        _AEPolicy.ApplyEnabled = true;
                    }
                }
                // Refreshes the entry count; the already-exists return above skips this because
                // nothing changed.
                setGroupBoxText();
            }
        }

        /// <summary>
        /// Updates the publisher tree with the new publishers
        /// </summary>
        /// <param name="publishersInfo"></param>
        private void FillPublisherTreeView(Dictionary<string, List<PublisherInformation>> publishersInfo)
        {
            // For a single existing root holding a publisher list, appends only the publishers
            // whose serial number is not yet stored; a root with any other Tag is left alone.
            // Otherwise a new root is created with the incoming list as its Tag.
            foreach (string publisherName in publishersInfo.Keys)
            {
                TreeNode[] foundNodes = tvPublishers.Nodes.Find(publisherName, false);
                if (foundNodes.Length == 1)
                {
                    TreeNode publisherNode = foundNodes[0];
                    List<PublisherInformation> storedPublishersInfo = publisherNode.Tag as List<PublisherInformation>;
                    if (storedPublishersInfo != null)
                    {
                        List<string> serialNumbers = new List<string>();
                        foreach (PublisherInformation publisher in storedPublishersInfo)
                        {
                            if (!serialNumbers.Contains(publisher.SerialNumber))
                            {
                                serialNumbers.Add(publisher.SerialNumber);
                            }
                        }

                        foreach (PublisherInformation publisher in publishersInfo[publisherName])
                        {
                            if (!serialNumbers.Contains(publisher.SerialNumber))
                            {
                                storedPublishersInfo.Add(publisher);
                            }
                        }
                    }
                }
                else
                {
                    TreeNode publisherNode = new TreeNode(publisherName);
                    publisherNode.Name = publisherName;
                    publisherNode.Tag = publishersInfo[publisherName];
                    tvPublishers.Nodes.Add(publisherNode);
                    // Checked is set after the node joins the tree; outside InitTreeNodes, any
                    // AfterCheck this raises records the publisher as modified.
                    publisherNode.Checked = true;
                }
            }
        }

        /// <summary>
        /// Removes new/existing Item from the Item TreeView when Remove button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveNode();
            setGroupBoxText();
        }

        private void tvPublishers_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only root publisher nodes can be removed with the button; selecting a product, file
            // or signature node disables it.
            btnRemove.Enabled = (e.Node.Parent == null);
        }

        /// <summary>
        /// Fires whenever the tree node is checked/unchecked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvPublishers_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Checks set by InitTreeNodes must not mark publishers modified or enable Apply.
            if (_InitializingTreeView)
            {
                return;
            }

            // A check change anywhere below a publisher marks the whole publisher, because
            // SaveConfigSettings rebuilds rules per root. Example: unchecking a signature node
            // under publisher P records P, so all of P's old rules are replaced on save.
            TreeNode rootNode = e.Node;
            while (rootNode.Parent != null)
            {
                rootNode = rootNode.Parent;
            }

            if (!_ModifiedPublisherNames.Contains(rootNode.Name))
            {
                _ModifiedPublisherNames.Add(rootNode.Name);
            }
            
            _AEPolicy.ApplyEnabled = true;
            
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // Saving first writes the tree into _Policy, so the exported file matches what is
            // shown; this also empties the modified list, as a normal save does.
            SaveConfigSettings();
            _Policy.ToXmlFile(_OwnerConsole, PolicySaveLoadOptions.Publishers);
        }

        private void txtSearchText_TextChanged(object sender, EventArgs e)
        {
            // Clearing the box collapses every node, and the pass below still runs to remove any
            // leftover highlights.
            if (String.IsNullOrEmpty(txtSearchText.Text))
            {
                tvPublishers.CollapseAll();
            }

            FindRecursive(tvPublishers.Nodes);
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            // The tree is rebuilt only if loading succeeded; InitTreeNodes(true) then marks the
            // imported publishers as modified.
            if (_Policy.FromXmlFile(_OwnerConsole, _ProductInfo, PolicySaveLoadOptions.Publishers))
            {
                // The tree is cleared first because both fill overloads merge into existing roots
                // by name.
                tvPublishers.Nodes.Clear();
                InitTreeNodes(true);
                _AEPolicy.ApplyEnabled = true;
            }
        }

        private void tvPublishers_KeyUp(object sender, KeyEventArgs e)
        {
            // The Delete key calls RemoveNode without the root-only condition that controls the
            // Remove button.
            if (e.KeyCode == Keys.Delete)
                {
                    RemoveNode();
                    setGroupBoxText();
                }
            }
        #endregion

        #region IAEConfigFormBase Implementation

        /// <summary>
        /// Rebuilds rules for the modified publishers from the tree, then replaces those
        /// publishers' old rules. The new rules take over the ids of the replaced ones in order,
        /// and only leftover ids go to RemovedRuleIds. Example: three old rules with ids 7, 8 and 9
        /// and two new rules give the new rules ids 7 and 8 and list 9 as removed; with four new
        /// rules, the fourth keeps the id it was created with.
        /// </summary>
        public bool SaveConfigSettings()
        {
            int RulePattern = 1;
            List<PolicyRule> policyRules = new List<PolicyRule>();
            UpdatePolicyRules(tvPublishers.Nodes, RulePattern,ref policyRules);

            // A rule belongs to a modified publisher either through its file's publisher name or
            // through its own publisher name.
            List<int> removedIds = (_Policy.PublisherRules.Where(rule => (rule.FileInformation != null && _ModifiedPublisherNames.Contains(rule.FileInformation.PublisherInfo.Name)) || (rule.PublisherInformation != null && _ModifiedPublisherNames.Contains(rule.PublisherInformation.Name))).Select(rule => rule.RuleId)).ToList();
            List<PolicyRule> existingPolicyRules = (_Policy.PublisherRules.Where(rule => (rule.FileInformation != null && !_ModifiedPublisherNames.Contains(rule.FileInformation.PublisherInfo.Name)) || (rule.PublisherInformation != null && !_ModifiedPublisherNames.Contains(rule.PublisherInformation.Name)))).ToList();

            foreach (PolicyRule rule in policyRules)
            {
                if (removedIds.Count == 0)
                    break;
                rule.RuleId = removedIds[0];
                removedIds.RemoveAt(0);
            }

            // The rebuilt list holds the unmodified publishers' rules first, then the new ones.
            _Policy.PublisherRules.Clear();
            _Policy.PublisherRules.AddRange(existingPolicyRules);
            _Policy.PublisherRules.AddRange(policyRules);
            _Policy.RemovedRuleIds.AddRange(removedIds);
            // Emptied so that a later save with no edits keeps every current rule.
            _ModifiedPublisherNames.Clear();
            return true;
        }

        /// <summary>
        /// Walks one tree level and appends rules to policyRules. A root is visited only if its
        /// publisher is modified. A node with state image index 0 produces rules at the current
        /// level, a node with index 1 is descended into at the next level, and any other index
        /// produces nothing for the node or its children.
        /// </summary>
        void UpdatePolicyRules(TreeNodeCollection Nodes, int RulePattern, ref List<PolicyRule> policyRules)
        {
            List<PolicyRule> temPolicyRules = null;
            foreach (TreeNode tvParentNode in Nodes)
            {
                // Only roots have no parent, so the modified check runs once per publisher and
                // deeper calls skip it.
                if (tvParentNode.Parent == null)
                {
                    if (!_ModifiedPublisherNames.Contains(tvParentNode.Name))
                    {
                        continue;
                    }
                    // A root at index 0 produces one publisher rule per stored publisher when its
                    // Tag is a publisher list; either way, its children are not visited.
                    if (tvParentNode.StateImageIndex == 0)
                    {
                        #region Publisher
                        List<PublisherInformation> publishersInfo = tvParentNode.Tag as List<PublisherInformation>;
                        if (publishersInfo != null)
                        {
                            temPolicyRules = new List<PolicyRule>();
                            // All rules built from one node get the same AddedDate.
                            DateTime dateTime = DateTime.Now;
                            foreach (PublisherInformation publisherInfo in publishersInfo)
                            {
                                PolicyRule policyRule = new PolicyRule();
                                policyRule.Allowed = true;
                                policyRule.AddedDate = dateTime;
                                policyRule.PublisherInformation = publisherInfo;
                                policyRule.RulePattern = RulePattern;
                                policyRule.ECLItemId = publisherInfo.PublisherId;
                                policyRule.IsRuleModified = true;
                                temPolicyRules.Add(policyRule);
                            }
                            policyRules.AddRange(temPolicyRules);
                        }
                        continue;                        
                        #endregion
                    }
                }
                
                if (tvParentNode.StateImageIndex == 0)
                {
                    #region Files
                    // Each serial entry in the node's Tag produces one rule at this level.
                    Dictionary<string, FileInformation> nodeTagInformation = tvParentNode.Tag as Dictionary<string, FileInformation>;
                    if (nodeTagInformation != null)
                    {
                        temPolicyRules = new List<PolicyRule>();
                        DateTime dateTime = DateTime.Now;
                        foreach (string serialNumber in nodeTagInformation.Keys)
                        {
                            PolicyRule policyRule = new PolicyRule();
                            policyRule.AddedDate = dateTime;
                            policyRule.Allowed = true;
                            policyRule.RulePattern = RulePattern;
                            // Which field is filled depends on what the rule reports once
                            // RulePattern is set: a file rule gets the file and its FileId, and a
                            // publisher rule gets the file's publisher and its PublisherId.
                            if (policyRule.IsFileRule)
                            {
                                policyRule.FileInformation = nodeTagInformation[serialNumber];
                                policyRule.ECLItemId = policyRule.FileInformation.FileId;
                            }
                            else if (policyRule.IsPublisherRule)
                            {
                                policyRule.PublisherInformation = nodeTagInformation[serialNumber].PublisherInfo;
                                policyRule.ECLItemId = policyRule.PublisherInformation.PublisherId;
                            }
                            policyRule.IsRuleModified = true;
                            temPolicyRules.Add(policyRule);
                        }

                        for (int i = 0; i < temPolicyRules.Count; i++)
                        {
                            temPolicyRules[i].RulePattern = RulePattern;
                            temPolicyRules[i].IsRuleModified = true;
                        }
                        policyRules.AddRange(temPolicyRules);
                    }
                    #endregion
                }
                else if (tvParentNode.StateImageIndex == 1)
                {
                    // RulePattern grows with depth, so a rule's pattern records the level at which
                    // its node had index 0: 2 product, 3 file name, 4 signature.
                    UpdatePolicyRules(tvParentNode.Nodes, RulePattern+1, ref policyRules);
                }
            }
        }

        /// <summary>
        /// Returns true without reading anything, because the tree is already loaded in the
        /// constructor.
        /// </summary>
        public bool LoadConfigSettings()
        {
            return true;
        }

        /// <summary>
        /// Accepts the page in every case, including cancellation.
        /// </summary>
        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        /// <summary>
        /// Only stores and returns the flag; edits in this form raise _AEPolicy.ApplyEnabled
        /// instead.
        /// </summary>
        public bool IsPageDirty
        {
            get
            {
                return _bIsPageDirty;
            }
            set
            {
                _bIsPageDirty = value;
            }
        }
        #endregion
    }
}
