/*
 * Hosts two embedded child dialogs, one for the files and one for the publishers of a central
 * list, beside a two-node tree that switches which one is visible. The constructor builds both
 * dialogs, wires their add, remove and modify events to handlers here that mirror each change into
 * the other dialog, and docks them in the right-hand panel. Load then fills both dialogs from the
 * file manager. Pending changes stay in the dialogs' collections until Save, reached through OK or
 * the close prompt, pushes them to the file manager in a fixed order and refreshes the affected
 * policies. Closing also writes the console configuration under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AntiExecutableCentralList : Obvilix.Console.SDK.CoreForm
    {
        #region Private Data Memebers

        private Obvilix.Console.Common.Tracing m_tracer = new Common.Tracing("AntiExecutable", "AntiExecutableCentralList");
        private List<AntiExecutableForms> m_lstForms;
        /// <summary>
        /// Pairs a tree-node key with the embedded form that node shows; the list holds one entry
        /// per node.
        /// </summary>
        private struct AntiExecutableForms
        {
            public string strFormName;
            public Form frmForm;
        }

        private TreeNode m_CurrentTreeNode;
        private string m_selectedTreeNodeText;

        private Form m_CurrentForm;
        /// <summary>
        /// While this is true, the AfterSelect handler ignores tree selection changes.
        /// </summary>
        private bool m_bNodeClicked = false;

        CentralListFilesDlg centralListFiles;
        CentralListPublishersDlg centralListPublishers;

        /// <summary>
        /// Reference to the files dialog's dictionary of modified entries, taken on each
        /// FilesModified event; it is null until the first one, and Save sends it and then clears
        /// it.
        /// </summary>
        private Dictionary<string, string> ModifiedFileInfo;
        private Obvilix.Console.SDK.ICoreConsole OwnerConsole = null;
        AEConsoleConfiguration _AEConsoleConfiguration = null;
        Obvilix.Console.SDK.ProductInfo ProductInfo = null;
        CentralListFileManager centralListFileManager = null;
        /// <summary>
        /// Built from the settings passed to the constructor, or left null when those settings are
        /// null.
        /// </summary>
        Dictionary<string, int> _PolicyNameToId = null;
        /// <summary>
        /// This is the same dictionary object the caller passed in, so the refreshed settings that
        /// Save writes into it are visible to the caller.
        /// </summary>
        Dictionary<string, PolicySettings> _PolicyNameToSettings;
        string _UserName;
        List<FileInformation> _CCLFiles;

        #endregion

        #region Constructor\Destructor

        /// <summary>
        /// Raised by Save once for each refreshed policy whose name is in the name-to-settings
        /// dictionary.
        /// </summary>
        public event ListSavedEventHandler ListSaved;

        public AntiExecutableCentralList(Obvilix.Console.SDK.ICoreConsole ownerConsole, Obvilix.Console.SDK.ProductInfo productInfo, Dictionary<string, PolicySettings> policyNameToSettings, string userName)
        {
            this.ProductInfo = productInfo;
            _UserName = userName;
            // InitializeComponent must run first, because it creates the tree control that the
            // next call fills.
            InitializeComponent();
            this.InitializeTreeCtrl();
            this.OwnerConsole = ownerConsole;
            _PolicyNameToId = null;
            if (policyNameToSettings != null)
            {
                _PolicyNameToId = new Dictionary<string,int>();
                foreach (string policyName in policyNameToSettings.Keys)
                {
                    // The keys come from a dictionary, so Add cannot meet a duplicate here.
                    _PolicyNameToId.Add(policyName, policyNameToSettings[policyName].Id);
                }
            }
            _PolicyNameToSettings = policyNameToSettings;
            centralListFileManager = new CentralListFileManager(OwnerConsole, ProductInfo);
            // Falls back to a fresh configuration when the console returns none, so the files
            // dialog and the save on closing always have an object to use.
            _AEConsoleConfiguration = (AEConsoleConfiguration)OwnerConsole.GetConsoleLoadinConfiguration(AELoadinConstants.AEProductId);
            if (_AEConsoleConfiguration == null)
            {
                _AEConsoleConfiguration = new AEConsoleConfiguration();
            }

            // On false, the constructor stops before the forms list, the layout and the localized
            // text are set up.
            if (false == InitializeAntiExecutableForm())
            {
                return;
            }

            InitAntiExecutableFormsList();
            AddFormsToMainForm();
            // The localized title reads the selected node's text, so it must come after
            // LoadAllPages, which selects the first node; with no selection it would throw.
            LoadAllPages();

            SetLocalisedString();
        }

        public string UserName
        {
            get { return _UserName; }
        }

        /// <summary>
        /// A caller can set this before the form loads, so that Load does not fetch all file
        /// information from the manager.
        /// </summary>
        public List<FileInformation> CCLFiles
        {
            get { return _CCLFiles; }
            set { _CCLFiles = value;}
        }

        /// <summary>
        /// Every Save sets this, whether or not anything was pending.
        /// </summary>
        public bool IsCCLChanged { get; set; }
        #endregion

        #region Init Functions
        public void InitializeTreeCtrl()
        {
            this.splitContPolicySettings.Panel1.VerticalScroll.Enabled = true;
            // The first argument is the key that AfterSelect matches against form names; the
            // second is the displayed, localized text.
            this.tvPolicyDetails.Nodes.Add("Files", AEResourceManager.GetString("tag_tvNode_Files"));
            this.tvPolicyDetails.Nodes.Add("Publishers", AEResourceManager.GetString("tag_tvNode_Publishers"));
            this.tvPolicyDetails.Update();
        }

        private void SetLocalisedString()
        {
            this.Text = AEResourceManager.GetString("tag_ae_ProductName") + " " + AEResourceManager.GetString("tag_cld_titleCentralControlList") + " " + tvPolicyDetails.SelectedNode.Text;
            btnOK.Text = AEResourceManager.GetString("tag_common_btnOk");
            btnCancel.Text = AEResourceManager.GetString("tag_common_btnCancel");
        }
        #endregion

        #region Initialize All Forms
        /// <summary>
        /// Creates both child dialogs and subscribes to their events, so each change in one dialog
        /// is routed through this form; it returns true in every case.
        /// </summary>
        public bool InitializeAntiExecutableForm()
        {
            centralListFiles = new CentralListFilesDlg(_AEConsoleConfiguration.CentralListFileViewColumnInfo, OwnerConsole, ProductInfo, this);
            centralListFiles.FilesAdded +=new FilesAddedEventHandler(centralListFiles_FilesAdded);
            centralListFiles.FilesRemoved += new FilesRemovedEventHandler(centralListFiles_FilesRemoved);
            centralListFiles.FilesModified += new FilesModifiedEventHandler(centralListFiles_FilesModified);
            centralListPublishers = new CentralListPublishersDlg(OwnerConsole, ProductInfo, this);
            centralListPublishers.PublisherAdded +=new PublisherAddedEventHandler(centralListPublishers_PublisherAdded);
            centralListPublishers.PublisherRemoved += new PublisherRemovedEventHandler(centralListPublishers_PublisherRemoved);
            return true;
        }

        /// <summary>
        /// After a publisher is removed, the files dialog drops that publisher's files, and any
        /// paths it then lists as removed are purged from pending additions.
        /// </summary>
        private void centralListPublishers_PublisherRemoved()
        {
            centralListFiles.RemovePublisherFiles(centralListPublishers.RemovedPublisher);
            UpdateNewlyAddedItemInfos();
        }

        /// <summary>
        /// Removes each path in the files dialog's removed list from the pending-addition
        /// dictionaries of both dialogs, so a file that is added and then removed before Save is
        /// not sent. The removed list is then cleared, so the next removal starts empty and does
        /// not process the same paths again.
        /// </summary>
        private void UpdateNewlyAddedItemInfos()
        {
            foreach(string filePath in centralListFiles.RemovedFileInfo)
            {
                foreach (NewlyAddedFilesInfo newlyAddedFilesInfo in centralListFiles.NewlyAddedFilesInfoFromFiles)
                {
                    if(newlyAddedFilesInfo.NewlyAddedFiles.ContainsKey(filePath))
                    {
                        newlyAddedFilesInfo.NewlyAddedFiles.Remove(filePath);
                    }
                }
                foreach (NewlyAddedFilesInfo newlyAddedFilesInfo in centralListPublishers.NewlyAddedFilesInfoFromPublishers)
                {
                    if(newlyAddedFilesInfo.NewlyAddedFiles.ContainsKey(filePath))
                    {
                        newlyAddedFilesInfo.NewlyAddedFiles.Remove(filePath);
                    }
                }
            }
            centralListFiles.RemovedFileInfo.Clear();
        }

        /// <summary>
        /// A publisher added in the publishers view is passed on to the files view (second argument
        /// false).
        /// </summary>
        private void centralListPublishers_PublisherAdded(object sender, EventArgs e)
        {
            AddNewlyAddedFileInfo(centralListPublishers.LastAddedFileInfo, false);
        }

        private void centralListFiles_FilesModified(object sender, EventArgs e)
        {
            ModifyFileInfo(centralListFiles.ModifiedFileInfo);
        }

        private void centralListFiles_FilesRemoved()
        {
            RemoveFile(centralListFiles.RemovedFileInfo);
            UpdateNewlyAddedItemInfos();
        }

        /// <summary>
        /// Files added in the files view are passed on to the publishers view (second argument
        /// true).
        /// </summary>
        private void centralListFiles_FilesAdded(object sender, EventArgs e)
        {
            AddNewlyAddedFileInfo(centralListFiles.LastAddedFileInfo, true);
        }

        /// <summary>
        /// These names must equal the tree node keys added in InitializeTreeCtrl, because
        /// AfterSelect matches on them.
        /// </summary>
        private void InitAntiExecutableFormsList()
        {
            m_lstForms = new List<AntiExecutableForms>();
            AntiExecutableForms strcL= new AntiExecutableForms();
            AntiExecutableForms strcP= new AntiExecutableForms();

            strcL.strFormName = "Files";
            strcL.frmForm = this.centralListFiles;
            m_lstForms.Add(strcL);

            strcP.strFormName = "Publishers";
            strcP.frmForm = this.centralListPublishers;
            m_lstForms.Add(strcP);
        }

        /// <summary>
        /// Turns each form into a child control of the right panel; TopLevel must be false before a
        /// form can be placed inside another control.
        /// </summary>
        private void AddFormsToMainForm()
        {
            foreach (AntiExecutableForms frmForm in m_lstForms)
            {
                frmForm.frmForm.TopLevel = false;
                frmForm.frmForm.Parent = this.splitContPolicySettings.Panel2;
                frmForm.frmForm.Location = new Point(0,0);
                frmForm.frmForm.Size = splitContPolicySettings.Panel2.Size;
                frmForm.frmForm.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// Selecting node 0 raises AfterSelect, which shows the Files form. The lookup that follows
        /// then replaces the current form with the one matched by displayed text. The method always
        /// returns true.
        /// </summary>
        private bool LoadAllPages()
        {
            m_CurrentTreeNode = tvPolicyDetails.Nodes[0];
            this.tvPolicyDetails.SelectedNode = m_CurrentTreeNode;
            m_CurrentForm = GetFormFromTreeNode(m_CurrentTreeNode).frmForm;
            this.tvPolicyDetails.ExpandAll();
            return true;
        }

        /// <summary>
        /// Compares the node's displayed text, ignoring case, with each form name; when nothing
        /// matches, the returned struct is the default and its form is null.
        /// </summary>
        private AntiExecutableForms GetFormFromTreeNode(TreeNode i_TreeNode)
        {
            AntiExecutableForms frmForm = new AntiExecutableForms();
            foreach (AntiExecutableForms formPage in m_lstForms)
            {
                if (i_TreeNode.Text.Equals(formPage.strFormName, StringComparison.CurrentCultureIgnoreCase))
                {
                    frmForm = formPage;
                    break;
                }
            }
            return frmForm;
        }

        private bool SelectedNodeClicked
        {
            get { return m_bNodeClicked; }
            set { m_bNodeClicked = value; }
        }

        /// <summary>
        /// Returns an empty string when no node has been made current yet.
        /// </summary>
        public string CurrentTreeNodeName
        {
            get
            {
                if (m_CurrentTreeNode != null)
                    return m_CurrentTreeNode.Text;

                return "";
            }
        }

        public string SelectedTreeNodeText
        {
            get
            {
                return m_selectedTreeNodeText;
            }
        }

        /// <summary>
        /// OK starts disabled in the designer; enabling it marks unsaved changes, and the close
        /// prompt checks that state.
        /// </summary>
        public bool ApplyEnabled
        {
            get
            {
                return (btnOK.Enabled);
            }
            set
            {
                btnOK.Enabled = value;
            }
        }

        public Dictionary<string, int> PolicyNameToId
        {
            get { return _PolicyNameToId; }
        }

        #endregion

        #region Local functions

        /// <summary>
        /// Routes the added entries to the opposite view: true sends them to the publishers dialog,
        /// false sends them to the files dialog.
        /// </summary>
        public void AddNewlyAddedFileInfo(Dictionary<string, FileInformation> dictFileInfo, bool addPublisher)
        {
            if (addPublisher)
            {
                centralListPublishers.AddCentralListFileInfo(dictFileInfo);
                return;
            }
            centralListFiles.AddCentralListFileInfo(dictFileInfo);
            
            
        }

        /// <summary>
        /// Each removed file path is passed to the publishers dialog, so the matching node there is
        /// removed too.
        /// </summary>
        private void RemoveFile(List<string> removedFile)
        {
            foreach (string publisher in removedFile)
            {
                centralListPublishers.RemoveNode(publisher);
            }
        }

        /// <summary>
        /// Keeps the reference itself, so later edits the files dialog makes to the same dictionary
        /// are seen by Save.
        /// </summary>
        private void ModifyFileInfo(Dictionary<string, string> dictFileInfo)
        {
            ModifiedFileInfo = dictFileInfo;
        }

        /// <summary>
        /// Publishers that have no files are added first; then the same list goes to both dialogs.
        /// </summary>
        public void CentralListFileInfoAdded(List<FileInformation> lstFileInfo)
        {
            centralListPublishers.AddCentralListPublishers(centralListFileManager.GetPublisherWithoutAnyFile());
            centralListPublishers.AddCentralListFileInfo(lstFileInfo);
            centralListFiles.AddCentralListFileInfo(lstFileInfo);
        }
        #endregion

        private void tvPolicyDetails_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if(SelectedNodeClicked)
            {
                return;
            }

            // Hides the form being left before it looks up the new one; if no form name equals the
            // node key, the old form stays hidden and stays current.
            if (m_CurrentForm != null)
                m_CurrentForm.Hide();

            foreach (AntiExecutableForms frmForm in m_lstForms)
            {
                // An ordinal comparison against the node key, not against its localized text.
                if (frmForm.strFormName == e.Node.Name)
                {
                    m_CurrentForm = frmForm.frmForm;
                    m_CurrentForm.Show();
                    m_CurrentTreeNode = e.Node;
                    break;
                }
            }
            this.Text = AEResourceManager.GetString("tag_ae_ProductName") + " " + AEResourceManager.GetString("tag_cld_titleCentralControlList") + " " + tvPolicyDetails.SelectedNode.Text;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Prompts only while OK is enabled. Yes saves and No discards the pending changes; the
        /// close goes ahead either way.
        /// </summary>
        private void OnCloseFormSave()
        {
            if (btnOK.Enabled)
            {
                if (DialogResult.Yes == OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_SaveConfirmationMsg"),
                                    AEResourceManager.GetString("tag_NoticeMsgBoxTitle"),
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question))
                {
                    Save();
                }
            }
        }

        private void AntiExecutableCentralList_Load(object sender, EventArgs e)
        {
            PleaseWaitHandler.ShowPleaseWaitDialog();
            // Fetches from the manager only when no list was supplied through CCLFiles.
            if(_CCLFiles == null)
            {
                _CCLFiles = centralListFileManager.GetAllFileInformation();
            }
            CentralListFileInfoAdded(_CCLFiles);
            PleaseWaitHandler.ClosePleaseWaitDialog();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Disabled before saving, so the prompt in FormClosing does not ask again and save a
            // second time.
            btnOK.Enabled = false;
            Save();
            this.Close();
        }

        /// <summary>
        /// Applies the pending changes in this order: removed file ids, removed publishers,
        /// publishers without files (stamped with the user name and machine name), new entries from
        /// both dialogs, and then modifications. Each collection is cleared after use, so a later
        /// Save does not send it again.
        /// </summary>
        private void Save()
        {
            PleaseWaitHandler.ShowPleaseWaitDialog();
            if (centralListFiles.RemovedFileId != null && centralListFiles.RemovedFileId.Any())
            {
                centralListFileManager.RemoveFileInfo(centralListFiles.RemovedFileId);
                centralListFiles.RemovedFileId.Clear();
            }
            if (centralListPublishers.RemovedPublisher != null && centralListPublishers.RemovedPublisher.Any())
            {
                centralListFileManager.RemovePublisher(centralListPublishers.RemovedPublisher);
                centralListPublishers.RemovedPublisher.Clear();
            }
            if (centralListPublishers.PublishersWithoutAnyFiles != null &&
                centralListPublishers.PublishersWithoutAnyFiles.Count > 0)
            { 
                centralListFileManager.UpdatePublishers(centralListPublishers.PublishersWithoutAnyFiles, _UserName, Environment.MachineName);
                centralListPublishers.PublishersWithoutAnyFiles.Clear();               
            }
            // AddFilesInfo fills this list without duplicates, so each affected policy is read
            // back and reported once.
            List<int> modifiedPolicyIds = new List<int>();
            if (centralListFiles.NewlyAddedFilesInfoFromFiles != null && centralListFiles.NewlyAddedFilesInfoFromFiles.Count > 0)
            {
                AddFilesInfo(modifiedPolicyIds, centralListFiles.NewlyAddedFilesInfoFromFiles);
            }
            if (centralListPublishers.NewlyAddedFilesInfoFromPublishers != null && centralListPublishers.NewlyAddedFilesInfoFromPublishers.Count > 0)
            {
                AddFilesInfo(modifiedPolicyIds, centralListPublishers.NewlyAddedFilesInfoFromPublishers);
            }
            if (ModifiedFileInfo != null && ModifiedFileInfo.Count > 0)
            {
                centralListFileManager.UpdateFileInfo(ModifiedFileInfo);
                ModifiedFileInfo.Clear();
            }

            // Each affected policy is read back; those found in the name-to-settings dictionary
            // are replaced there and announced through ListSaved.
            PolicyManager policyManager = new PolicyManager(OwnerConsole, ProductInfo);
            foreach (int id in modifiedPolicyIds)
            {
                PolicySettings policySettings = policyManager.GetPolicySettings(id);
                if(_PolicyNameToSettings != null && _PolicyNameToSettings.ContainsKey(policySettings.Name))
                {
                    _PolicyNameToSettings[policySettings.Name] = policySettings;
                    if (null != ListSaved)
                        ListSaved(policySettings);
                }
            }
            IsCCLChanged = true;
            PleaseWaitHandler.ClosePleaseWaitDialog();
        }

        /// <summary>
        /// Sends each entry that has at least one file to the manager together with its policy
        /// info, and adds that entry's policy ids that are not yet in the list. For example,
        /// entries with ids {3,5} and {5,7} give [3,5,7]. Entries with no files are skipped along
        /// with their ids, and the whole list is cleared at the end.
        /// </summary>
        private void AddFilesInfo(List<int> modifiedPolicyIds, List<NewlyAddedFilesInfo> newlyAddedFilesInfoFromFiles)
        {
            foreach (NewlyAddedFilesInfo newlyAddedFilesInfo in newlyAddedFilesInfoFromFiles)
            {
                if (newlyAddedFilesInfo.NewlyAddedFiles.Any())
                {
                    centralListFileManager.AddFilesInfo(new List<FileInformation>(newlyAddedFilesInfo.NewlyAddedFiles.Values), newlyAddedFilesInfo.UpdatePolicyInfo);
                    if (newlyAddedFilesInfo.UpdatePolicyInfo != null)
                    {
                        foreach (int policyId in newlyAddedFilesInfo.UpdatePolicyInfo.PolicyIds)
                        {
                            if (!modifiedPolicyIds.Contains(policyId))
                            {
                                modifiedPolicyIds.Add(policyId);
                            }
                        }
                    }
               }
            }
            newlyAddedFilesInfoFromFiles.Clear();
        }

        private void AntiExecutableCentralList_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Pending list changes are offered for saving before the column layout is taken from
            // the files dialog and the configuration is written.
            OnCloseFormSave();

            centralListFiles.UpdatedColumnInfo();

            Console.Common.LockId lockId = null;
            // The configuration is saved and unlocked only when a lock is obtained; without a
            // lock, the configuration changes are not written, and closing still goes ahead.
            lockId = this.OwnerConsole.Lock(this._AEConsoleConfiguration);

            if (lockId != null)
            {
                this.OwnerConsole.SaveConfiguration(lockId, this._AEConsoleConfiguration);
                this.OwnerConsole.Unlock(lockId, this._AEConsoleConfiguration);
            }
        }
    }
}
