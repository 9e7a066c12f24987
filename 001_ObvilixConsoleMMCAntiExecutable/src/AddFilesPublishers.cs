/*
 * Presents one of two pick lists and turns the user's choice into results the caller reads back
 * through the two public list properties. The constructor flag picks the mode: file mode shows a
 * grid of central-list file entries, and publisher mode shows a checked list of publisher names.
 * On load, the matching data is fetched through CentralListFileManager behind a wait dialog and
 * bound to the visible control. The search box filters whichever control is active, and the manage
 * link opens the central-list editor and reloads the data when it reports a change. Add builds
 * PolicyRule objects from the selected rows, or collects the checked names, and then closes the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DataGridViewAutoFilter;
using Obvilix.Core.LoadinServiceExtensions;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{

    public partial class AddFilesPublishers : Form
    {
        /// <summary>
        /// Passed to every CentralListFileManager and to the central-list editor dialog.
        /// </summary>
        ICoreConsole OwnerConsole;
        ProductInfo ProductInfo;
        /// <summary>
        /// Cleared and rebuilt on each Add click in file mode; the caller reads it through
        /// NewlyAddedPolicyRule.
        /// </summary>
        List<PolicyRule> _NewlyAddedPolicyRule;
        List<string> _NewlyAddedPublisherNames;
        /// <summary>
        /// True when the form was built with bShowFiles false; load, search and group-box text all
        /// branch on it.
        /// </summary>
        bool _AddPublisher = false;
        /// <summary>
        /// Stays null until FillPublishersList runs, and AddPublisher iterates it, so the fill must
        /// come first.
        /// </summary>
        List<string> _PublisherNames = null;
        string _UserName;
        /// <summary>
        /// Holds the last fetch, and it is handed to the central-list editor while the grid is
        /// visible.
        /// </summary>
        List<FileInformation> _CCLFiles;

        public AddFilesPublishers(bool bShowFiles, ICoreConsole ownerConsole, ProductInfo productInfo, string userName)
        {
            this.ProductInfo = productInfo;
            this.OwnerConsole = ownerConsole;
            _UserName = userName;
            _AddPublisher = !bShowFiles;

            // Created before InitializeComponent, so both public properties are non-null even if
            // Add is never clicked.
            _NewlyAddedPolicyRule = new List<PolicyRule>();
            _NewlyAddedPublisherNames = new List<string>();
            InitializeComponent();

            _PublisherNames = null;
            if (bShowFiles)
            {
                tvPublishers.Visible = false;
                clbPublishers.Visible = false;
                txtSearchText.Visible = false;
                // Grid columns and their binding exist only in file mode, and FillFilesListView
                // depends on that binding being in place.
                InitializeListView();
                this.Text = AEResourceManager.GetString("tag_common_AddFiles");
                lblDescription.Text = AEResourceManager.GetString("tag_afpd_lblDescriptionFile");
            }
            else
            {
                dgvCentralList.Visible = false;
                lblAddAs.Visible = false;
                cmbAEAction.Visible = false;
                tvPublishers.Size = new System.Drawing.Size(594, 307);
                gbAddFilesPublishers.Text = AEResourceManager.GetString("tag_pd_groupBoxPublisherText");
                this.Text = AEResourceManager.GetString("tag_common_AddPublishers");
                lblDescription.Text = AEResourceManager.GetString("tag_afpd_lblDescriptionPublisher");
                txtSearchText.InactiveText = AEResourceManager.GetString("tag_SearchTextBox_DefaultInactiveText");
            }

            lblDescription1.Text = AEResourceManager.GetString("tag_afpd_lblManageCCLDescription");
            // Attached here rather than in the designer, so one handler serves both modes and
            // branches on _AddPublisher.
            txtSearchText.TextChanged += new EventHandler(txtSearchText_TextChanged);
            
            // Adds Allow and then Block to the action combo; that order makes index 0 mean Allow,
            // which btnAdd_Click maps to Allowed = true.
            SetLocalizedStrings();
        }

        public List<PolicyRule> NewlyAddedPolicyRule
        {
            get
            { 
                return _NewlyAddedPolicyRule;
            }
        }

        public List<string> NewlyAddedPublisherNames
        {
            get
            {
                return _NewlyAddedPublisherNames;
            }
        }

        #region private methods

        private void SetLocalizedStrings()
        {
            btnAdd.Text = AEResourceManager.GetString("tag_common_btnAdd");
            btnCancel.Text = AEResourceManager.GetString("tag_common_btnCancel");
            lblAddAs.Text = AEResourceManager.GetString("tag_afpd_lblAddAs");
            linklblManageCentralList.Text = AEResourceManager.GetString("tag_afpd_linklblManageCentralList");

            cmbAEAction.Items.Add(AEResourceManager.GetString("tag_common_Allow"));
            cmbAEAction.Items.Add(AEResourceManager.GetString("tag_common_Block"));
        }

        /// <summary>
        /// Publisher mode counts all list items, not only the checked ones. File mode shows the
        /// total grid rows and the selected rows. This runs after load, on every selection change,
        /// and after central-list edits.
        /// </summary>
        private void setFilesGroupBoxText()
        {
            if (_AddPublisher)
            {
                gbAddFilesPublishers.Text = AEResourceManager.GetString("tag_pd_groupBoxPublisherText") + string.Format(AEResourceManager.GetString("tag_aeconfig_lblEntriesText"), clbPublishers.Items.Count);
            }
            else
            {
                gbAddFilesPublishers.Text = AEResourceManager.GetString("tag_pd_groupBoxFilesText")
                 + string.Format(AEResourceManager.GetString("tag_pd_groupBoxItemEntriesText"), dgvCentralList.Rows.Count
                 , dgvCentralList.SelectedRows.Count);
            }
        }

        /// <summary>
        /// Automatic column generation is off, so each column is added by hand and mapped by
        /// DataPropertyName to the matching name in the array. btnAdd_Click reads cells by index,
        /// so this column order is part of its contract.
        /// </summary>
        public void InitializeListView()
        {
            string[] BindingDataTableColumnNames = { "FileId", "DateTime", "FileName", "FileVersion", "Date", "Publishers", "ProductName", "Hash", "Comment" };

            dgvCentralList.AutoGenerateColumns = false;
            dgvCentralList.Columns.Add("FileId", "FileId");
            dgvCentralList.Columns.Add("DateTime", "DateTime");
            dgvCentralList.Columns.Add("FileName", AEResourceManager.GetString("tag_Report_FileName"));
            dgvCentralList.Columns.Add("FileVersion", AEResourceManager.GetString("tag_dgvColumn_FileVersion"));
            dgvCentralList.Columns.Add("Date", AEResourceManager.GetString("tag_dgvColumn_Date"));
            dgvCentralList.Columns.Add("Publishers", AEResourceManager.GetString("tag_tvNode_Publishers"));
            dgvCentralList.Columns.Add("ProductName", AEResourceManager.GetString("tag_Report_ProductName"));
            dgvCentralList.Columns.Add("Hash", AEResourceManager.GetString("tag_dgvColumn_Hash"));
            dgvCentralList.Columns.Add("Comment", AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Comment"));

            dgvCentralList.Columns[0].DataPropertyName = "FileId";
            dgvCentralList.Columns[0].Width = 120;
            dgvCentralList.Columns[1].DataPropertyName = "DateTime";
            dgvCentralList.Columns[1].Width = 120;
            dgvCentralList.Columns[2].DataPropertyName = "FileName";
            dgvCentralList.Columns[2].Width = 120;
            dgvCentralList.Columns[3].DataPropertyName = "FileVersion";
            dgvCentralList.Columns[3].Width = 120;
            dgvCentralList.Columns[4].DataPropertyName = "Date";
            dgvCentralList.Columns[4].Width = 120;
            dgvCentralList.Columns[5].DataPropertyName = "Publishers";
            dgvCentralList.Columns[5].Width = 120;
            dgvCentralList.Columns[6].DataPropertyName = "ProductName";
            dgvCentralList.Columns[6].Width = 120;
            dgvCentralList.Columns[7].DataPropertyName = "Hash";
            dgvCentralList.Columns[7].Width = 120;
            dgvCentralList.Columns[8].DataPropertyName = "Comment";
            dgvCentralList.Columns[8].Width = 120;

            // Binding through a BindingSource lets FillFilesListView later recover the same
            // DataTable from DataSource. It also raises DataSourceChanged, which installs the
            // filter header cells.
            DataTable filterBindingDataTable = GetBindingDataTable(BindingDataTableColumnNames);
            BindingSource filterBindingSource = new BindingSource();
            filterBindingSource.DataSource = filterBindingDataTable;
            dgvCentralList.DataSource = filterBindingSource;

            // FileId and the raw timestamp stay hidden but still hold the values btnAdd_Click
            // reads back.
            dgvCentralList.Columns[0].Visible = false;
            dgvCentralList.Columns[1].Visible = false;
        }

        /// <summary>
        /// Reloads every entry and clears the existing table in place, so the grid's binding and
        /// header cells survive. Entries are deduplicated by signature. The casts assume
        /// InitializeListView has run, which happens only in file mode.
        /// </summary>
        internal void FillFilesListView()
        {
            CentralListFileManager cclFileManager = new CentralListFileManager(OwnerConsole, ProductInfo); 
            _CCLFiles = cclFileManager.GetAllFileInformation();

            BindingSource filterBindingSource = dgvCentralList.DataSource as BindingSource;
            DataTable filterBindingDataTable = filterBindingSource.DataSource as DataTable;
            filterBindingDataTable.Clear();

            string filter;
            foreach (FileInformation fileInfo in _CCLFiles)
            {
                // Single quotes are doubled for the DataTable.Select expression. For example,
                // signature ab'c gives the filter [Hash] = 'ab''c'. Comparison uses the trimmed
                // signature.
                filter = string.Format("[{0}] = '{1}'", "Hash", fileInfo.Signature.Trim().Replace("'", "''"));
                // A file whose signature already appears in the Hash column is skipped, so only
                // the first entry with a given signature is shown.
                if (filterBindingDataTable.Select(filter).Length <= 0)
                {
                    // Values follow the column order. The added time fills both the hidden
                    // DateTime column and the short-date Date column, and a missing publisher
                    // becomes an empty string.
                    object[] objItems = new object[]{ fileInfo.FileId.ToString(), fileInfo.EntryAddedTime, 
                                                      fileInfo.FileName, 
                                                      fileInfo.Version, 
                                                      fileInfo.EntryAddedTime.ToShortDateString(),
                                                      fileInfo.PublisherInfo != null ? fileInfo.PublisherInfo.Name : "",
                                                      fileInfo.ProductName,
                                                     fileInfo.Signature,
                                                     fileInfo.Comment};
                    filterBindingDataTable.Rows.Add(objItems);
                }
                
            }

            dgvCentralList.Columns[0].Visible = false;
            dgvCentralList.Columns[1].Visible = false;
        }

        /// <summary>
        /// Only stores the names; AddPublisher does the binding.
        /// </summary>
        internal void FillPublishersList()
        {
            CentralListFileManager cclFileManager = new CentralListFileManager(OwnerConsole, ProductInfo);
            _PublisherNames = cclFileManager.GetAllPublisherNames();
        }

        /// <summary>
        /// Check if the eclItemNode for ECL database tree view is present or not. 
        /// If not present, then adds the item node to the specified parent node.
        /// </summary>
        /// <param name="eclItemNode">The tree node which needs to be added.</param>
        /// <param name="parentNode">Parent node to which the added node is to be added.</param>
        private bool AddECLItemNode(TreeNode eclItemNode, TreeNode parentNode)
        {
            // Merges a one-child-per-level chain into the tree. If a node with the same Name
            // exists at this level, the incoming node's first child is merged under the existing
            // node; otherwise the incoming node and its subtree are appended here. For example,
            // with A>B in the tree, incoming A>C finds A, does not find C, and so gives A the
            // children B and C. Every path ends with true.
            bool bAdded = false;
            TreeNode[] nodePresent;

            if (parentNode == null)
            {
                nodePresent = tvPublishers.Nodes.Find(eclItemNode.Name, false);
            }
            else
            {
                nodePresent = parentNode.Nodes.Find(eclItemNode.Name, false);
            }

            if (nodePresent.Length > 0)
            {
                if (eclItemNode.Nodes.Count == 0)
                {
                    bAdded = true;
                }
                else
                {
                    bAdded = AddECLItemNode(eclItemNode.Nodes[0], nodePresent[0]);
                }
            }

            if (!bAdded)
            {
                if (parentNode == null)
                {
                    tvPublishers.Nodes.Add(eclItemNode);
                }
                else
                {
                    parentNode.Nodes.Add(eclItemNode);
                }
                bAdded = true;
            }
            return bAdded;
        }

        /// <summary>
        /// Columns are created without a type, so they hold strings. The DateTime column therefore
        /// keeps the timestamp's text, which btnAdd_Click parses back.
        /// </summary>
        private DataTable GetBindingDataTable(string[] columnNameTags)
        {
            DataTable filterBindingDataTable = new DataTable();
            foreach (string colName in columnNameTags)
            {
                filterBindingDataTable.Columns.Add(colName);
            }
            return filterBindingDataTable;
        }

        #endregion private methods

        #region UI events
        private void txtSearchText_TextChanged(object sender, EventArgs e)
        {
            if (_AddPublisher)
            {
                clbPublishers.FilterRows(txtSearchText.Text);
            }
            else
            {
                dgvCentralList.FilterRows(txtSearchText.Text);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The wait dialog spans only the fetch. The default action is set afterwards, publisher
        /// binding needs the list just fetched, and the group-box text comes last so its counts
        /// reflect the loaded data.
        /// </summary>
        private void AddFiles_Load(object sender, EventArgs e)
        {
            PleaseWaitHandler.ShowPleaseWaitDialog();
            if (_AddPublisher)
            {
                FillPublishersList();
            }
            else
            {
                FillFilesListView();
            }
            PleaseWaitHandler.ClosePleaseWaitDialog();
            cmbAEAction.SelectedIndex = 0;

            if (_AddPublisher)
            {
                AddPublisher();
            }

            setFilesGroupBoxText();
        }

        /// <summary>
        /// Builds a fresh one-column table on every call and replaces the DataSource, so earlier
        /// checks are dropped. Because DisplayMember names that column, the items show the names
        /// and CheckedItems yields DataRowView objects, as btnAdd_Click expects.
        /// </summary>
        private void AddPublisher()
        {
            BindingSource filterBindingSource = new BindingSource();
            DataTable filterBindingDataTable = new DataTable();
            filterBindingDataTable.Columns.Add("ColumnName");

            foreach (string publisherName in _PublisherNames)
            {
                filterBindingDataTable.Rows.Add(new object[] { publisherName });
            }

            filterBindingSource.DataSource = filterBindingDataTable;
            clbPublishers.DataSource = filterBindingSource;
            clbPublishers.DisplayMember = "ColumnName";
        }

        private void dgvCentralList_SelectionChanged(object sender, EventArgs e)
        {
            setFilesGroupBoxText();
            // Add stays enabled only while at least one grid row is selected.
            btnAdd.Enabled = dgvCentralList.SelectedRows != null && dgvCentralList.SelectedRows.Count > 0;
        }

        /// <summary>
        /// Grid visibility decides the mode here, which matches _AddPublisher because the grid is
        /// hidden only in publisher mode. Data is refetched only when the editor reports a change,
        /// and publisher mode must both refill and rebind.
        /// </summary>
        private void linklblManageCentralList_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            AntiExecutableCentralList cclForm = new AntiExecutableCentralList(OwnerConsole, ProductInfo, null, _UserName);
            cclForm.StartPosition = FormStartPosition.CenterScreen;
            if (dgvCentralList.Visible)
            {
                cclForm.CCLFiles = _CCLFiles;
            }
            OwnerConsole.ShowDialog(cclForm);

            if (cclForm.IsCCLChanged)
            {
                if (dgvCentralList.Visible)
                {
                    FillFilesListView();
                }
                else
                {
                    FillPublishersList();
                    AddPublisher();
                }
                setFilesGroupBoxText();
            }
        }

        /// <summary>
        /// File mode turns each selected row back into a FileInformation by cell index, using the
        /// column order set in InitializeListView. Publisher mode appends the first column of each
        /// checked row. The form then closes, and the designer gives the Add button
        /// DialogResult.OK.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            _NewlyAddedPolicyRule.Clear();
            if (dgvCentralList.Visible)
            {
                foreach (DataGridViewRow dgvRow in dgvCentralList.SelectedRows)
                {                    
                    FileInformation fileInfo = new FileInformation();
                    int tmpId = 0;

                    // A non-numeric FileId leaves tmpId at 0.
                    Int32.TryParse(dgvRow.Cells[0].Value.ToString(), out tmpId);
                    fileInfo.FileId = tmpId;
                    fileInfo.FileName = dgvRow.Cells[2].Value != null ? dgvRow.Cells[2].Value.ToString() : string.Empty;
                    fileInfo.Version = dgvRow.Cells[3].Value != null ? dgvRow.Cells[3].Value.ToString() : string.Empty;
                    // The full timestamp is parsed from the hidden column 1 text rather than the
                    // short date shown in column 4.
                    fileInfo.EntryAddedTime = dgvRow.Cells[4].Value != null ? DateTime.Parse(dgvRow.Cells[1].Value.ToString()) : DateTime.Now;
                    if (dgvRow.Cells[5].Value != null)
                    {
                        PublisherInformation pubInfo = new PublisherInformation();
                        pubInfo.Name = dgvRow.Cells[5].Value != null ? dgvRow.Cells[5].Value.ToString() : string.Empty;
                        fileInfo.PublisherInfo = pubInfo;
                    }
                    fileInfo.ProductName = dgvRow.Cells[6].Value != null ? dgvRow.Cells[6].Value.ToString() : string.Empty;
                    fileInfo.Signature = dgvRow.Cells[7].Value != null ? dgvRow.Cells[7].Value.ToString() : string.Empty;
                    fileInfo.Comment = dgvRow.Cells[8].Value != null ? dgvRow.Cells[8].Value.ToString() : string.Empty;
                    


                    // New rules carry RuleId 0 and RulePattern 0. Allowed is true only when index
                    // 0, Allow, is chosen.
                    PolicyRule policy = new PolicyRule
                                {
                                    RuleId = 0,
                                    ECLItemId = fileInfo.FileId,
                                    FileInformation = fileInfo,
                                    Allowed = cmbAEAction.SelectedIndex == 0 ? true : false,
                                    RulePattern = 0,
                                    AddedDate = DateTime.Now,
                                    Comment = fileInfo.Comment
                                };

                    _NewlyAddedPolicyRule.Add(policy);
                }
            }
            else
            {
                foreach (DataRowView dataRowView in clbPublishers.CheckedItems)
                {
                    _NewlyAddedPublisherNames.Add(dataRowView.Row.ItemArray[0].ToString());
                }
            }
                      
            this.Close();
        }
            
        private void dgvCentralList_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            DataGridViewAutoFilterColumnHeaderCell.GetFilterStatus(dgvCentralList);
        }

        /// <summary>
        /// Runs when InitializeListView assigns the DataSource, after all nine columns exist, so
        /// each column gets a filtering header cell. A cleared source is ignored.
        /// </summary>
        private void dgvCentralList_DataSourceChanged(object sender, EventArgs e)
        {
            if (this.dgvCentralList.DataSource == null)
                return;

            // add autofilter header cell to all columns
            foreach (DataGridViewColumn col in this.dgvCentralList.Columns)
                col.HeaderCell = new DataGridViewAutoFilterColumnHeaderCell(col.HeaderCell);
            dgvCentralList.AutoResizeColumns();
        }


        /// <summary>
        /// Add is enabled while any item is checked. It is recomputed on left-button release here
        /// and on Space in the KeyUp handler, the mouse and keyboard ways this CheckOnClick list
        /// toggles an item.
        /// </summary>
        private void clbPublishers_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                //Enable/Disable Add button
                btnAdd.Enabled = clbPublishers.CheckedItems != null ? clbPublishers.CheckedItems.Count > 0 : false;
            }
        }

        private void clbPublishers_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
            {
                //Enable/Disable Add button
                btnAdd.Enabled = clbPublishers.CheckedItems != null ? clbPublishers.CheckedItems.Count > 0 : false;
            }
        }

        #endregion UI events
    }
}
