/*
 * Shows the file rules of a policy in a filterable grid and edits them in place: each row keeps
 * its PolicyRule object in a hidden column, and the Allow, Block, Remove, Trusted and Comment
 * edits write straight into that object or into the policy's rule lists. The constructor builds
 * the data-table-backed grid from _Policy.FileRules, and the Load handler then inserts an unbound
 * Trusted checkbox column at index 5, which shifts every later column, so handlers that test
 * column indexes depend on that order. Changes are reported by setting _AEPolicy.ApplyEnabled
 * rather than through the save and load interface methods, which only return true. Selection
 * changes drive button states, the context menu and the group-box caption.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.MMC.Core.Utils;
using Obvilix.Console.SDK;
using DataGridViewAutoFilter;
using System.Diagnostics;
using System.IO;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class FilesDlg : Form, IAEConfigFormBase
    {
        /// <summary>
        /// Console host used for message boxes and passed on to the add dialog and the XML import
        /// and export calls.
        /// </summary>
        private ICoreConsole OwnerConsole;
        private ProductInfo ProductInfo;
        ContextMenuStrip dataGridViewContextMenu;
        /// <summary>
        /// Only read and written through IsPageDirty; nothing else in this class changes it.
        /// </summary>
        private bool _bIsPageDirty = false;

        /// <summary>
        /// Policy whose FileRules list is shown and edited; RemoveFiles also records deleted rule
        /// ids in its RemovedRuleIds list.
        /// </summary>
        private Policy _Policy;
        /// <summary>
        /// Its ApplyEnabled flag is set to true by every handler that changes a rule, so the
        /// hosting console knows there is something to apply.
        /// </summary>
        private AntiExecutablePolicy _AEPolicy;

        /// <summary>
        /// Built once in the constructor and shared by the context menu and the custom painting of
        /// the action column.
        /// </summary>
        Bitmap _BlockBitmap, _AllowBitmap;

        public FilesDlg(Policy policy,ICoreConsole ownerConsole, ProductInfo productInfo,AntiExecutablePolicy aePolicy)
        {
            _AEPolicy = aePolicy;
            _Policy = policy;
            ProductInfo = productInfo;
            OwnerConsole = ownerConsole;
            // Must run before AddDefaultRows, because dgvFiles only exists once the designer code
            // has run.
            InitializeComponent();
            AddDefaultRows();
            SetLocalizedStrings();
            this.dataGridViewContextMenu = new ContextMenuStrip();
            Icon Allow = AEResourceManager.GetIcon("Allow");
            _AllowBitmap = Allow.ToBitmap();
            Icon Block = AEResourceManager.GetIcon("Block");
            _BlockBitmap = Block.ToBitmap();
            Icon AE = AEResourceManager.GetIcon("AE_ProdIcon");
            Bitmap AEBitmap = AE.ToBitmap();
            Image AEImage = AEBitmap;

            // The menu items are used by position elsewhere: 0 is Allow, 1 is Block, 2 is details
            // and 3 is web search, so the order of these Add calls must match the handlers wired
            // below and the visibility logic in dgvFiles_MouseDown.
            dataGridViewContextMenu.Items.Add(AEResourceManager.GetString("tag_common_Allow"), _AllowBitmap);
            dataGridViewContextMenu.Items.Add(AEResourceManager.GetString("tag_common_Block"), _BlockBitmap);

            dataGridViewContextMenu.Items.Add(AEResourceManager.GetString("tag_contextMenu_btnIdentifileDetails"), AEImage);
            dataGridViewContextMenu.Items.Add(AEResourceManager.GetString("tag_contextMenu_GoogleSearch"));
            this.dataGridViewContextMenu.Items[0].Click += new EventHandler(Allow_Click);
            this.dataGridViewContextMenu.Items[1].Click += new EventHandler(Block_Click);
            this.dataGridViewContextMenu.Items[2].Click += new EventHandler(this.btnIdentifileDetails_Click);
            this.dataGridViewContextMenu.Items[3].Click += new EventHandler(this.GoogleSearch_Click);
        }

        /// <summary>
        /// Opens a web search for the file name of the first selected row; the name is escaped so
        /// spaces or ampersands cannot break the query string.
        /// </summary>
        private void GoogleSearch_Click(object sender, EventArgs e)
        {
            if ((this.dgvFiles.SelectedRows != null) && (this.dgvFiles.SelectedRows.Count > 0))
            {
                System.Diagnostics.Process.Start(string.Format("http://google.com/search?q={0}", Uri.EscapeDataString(this.dgvFiles.SelectedRows[0].Cells["Name"].Value.ToString())));
            }
        }

        /// <summary>
        /// Sets every selected row that is not already Allow to Allow, both in the grid and in its
        /// PolicyRule, and marks the policy as needing apply; rows already on Allow are left alone,
        /// so re-allowing changes nothing.
        /// </summary>
        private void Allow_Click(object sender, EventArgs e)
        {
            if (dgvFiles.SelectedRows != null && dgvFiles.SelectedRows.Count > 0)
            {
                // Indexes are copied first so the loop works from a plain list rather than the
                // live SelectedRows collection.
                List<int> RowIndexes = new List<int>();

                for (int row = 0; row < dgvFiles.SelectedRows.Count; row++)
                {
                    RowIndexes.Add(dgvFiles.SelectedRows[row].Index);
                }

                // Orders the indexes by the grid's sort direction; with no sort column the
                // selection order is kept.
                if (dgvFiles.SortOrder == SortOrder.Descending)
                {
                    var descendingIndexes = from i in RowIndexes orderby i descending select i;
                    RowIndexes = descendingIndexes.ToList();
                }
                else if (dgvFiles.SortOrder == SortOrder.Ascending)
                {
                    RowIndexes.Sort();
                }

                foreach (int rowIndex in RowIndexes)
                {
                    if (!dgvFiles.Rows[rowIndex].Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow")))
                    {
                        dgvFiles.Rows[rowIndex].Cells["AEAction"].Value = AEResourceManager.GetString("tag_common_Allow");
                        PolicyRule policyRule = dgvFiles.Rows[rowIndex].Cells["RuleObject"].Value as PolicyRule;
                        // Setting the Trusted cell here raises dgvFiles_CellValueChanged for
                        // column 5, which also writes false into the rule's Trusted flag; the cell
                        // is unlocked because allowed files may be trusted.
                        dgvFiles.Rows[rowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].Value = false;
                        dgvFiles.Rows[rowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].ReadOnly = false;

                        // Rows without a rule object only change on screen; the policy is not
                        // marked for apply.
                        if (policyRule != null)
                        {
                            policyRule.Allowed = true;
                            policyRule.IsRuleModified = true;
                            _AEPolicy.ApplyEnabled = true;
                        }

                    }
                }

                // After the change all selected rows share one action, so the Allow button is
                // disabled and Block enabled.
                UpdateAllowBlockButton();
            }
        }
        /// <summary>
        /// Mirror of Allow_Click: switches selected rows to Block, clears and locks their Trusted
        /// cell, and marks the rule modified and the policy ready to apply.
        /// </summary>
        private void Block_Click(object sender, EventArgs e)
        {
            if (dgvFiles.SelectedRows != null && dgvFiles.SelectedRows.Count > 0)
            {
                List<int> RowIndexes = new List<int>();

                for (int row = 0; row < dgvFiles.SelectedRows.Count; row++)
                {
                    RowIndexes.Add(dgvFiles.SelectedRows[row].Index);
                }

                if (dgvFiles.SortOrder == SortOrder.Descending)
                {
                    RowIndexes.Sort();
                }
                else if (dgvFiles.SortOrder == SortOrder.Ascending)
                {
                    var descendingIndexes = from i in RowIndexes orderby i descending select i;
                    RowIndexes = descendingIndexes.ToList();
                }

                foreach (int rowIndex in RowIndexes)
                {
                    if (!dgvFiles.Rows[rowIndex].Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Block")))
                    {
                        dgvFiles.Rows[rowIndex].Cells["AEAction"].Value = AEResourceManager.GetString("tag_common_Block");
                        PolicyRule policyRule = dgvFiles.Rows[rowIndex].Cells["RuleObject"].Value as PolicyRule;
                        dgvFiles.Rows[rowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].Value = false;
                        // Blocked files cannot be trusted, so the Trusted checkbox stays read-only
                        // until the row is allowed again; dgvFiles_CellPainting keeps it locked as
                        // well.
                        dgvFiles.Rows[rowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].ReadOnly = true;

                        if (policyRule != null)
                        {
                            policyRule.Allowed = false;
                            policyRule.IsRuleModified = true;
                            _AEPolicy.ApplyEnabled = true;
                        }
                    }
                }
                UpdateAllowBlockButton();
            }
        }

        private void SetLocalizedStrings()
        {
            btnAdd.Text = AEResourceManager.GetString("tag_common_btnAdd");
            btnRemove.Text = AEResourceManager.GetString("tag_common_btnRemove");
            btnAllow.Text = AEResourceManager.GetString("tag_common_btnAllow");
            btnBlock.Text = AEResourceManager.GetString("tag_common_btnBlock");
            btnImport.Text = AEResourceManager.GetString("tag_common_btnImport");
            btnExport.Text = AEResourceManager.GetString("tag_common_btnExport");
            btnIdentifileDetails.Text = AEResourceManager.GetString("tag_common_btnIdentifileDetails");
        }

        /// <summary>
        /// Creates one column per tag, named by the tag itself; the first column is typed as
        /// PolicyRule so the row can carry the rule object, while the others keep the DataTable
        /// default string type.
        /// </summary>
        DataTable GetBindingDataTable(string[] columnNameTags)
        {
            var dataTable = new DataTable();
            foreach (string columnTag in columnNameTags)
            {
                dataTable.Columns.Add(columnTag);
            }
            // Assumes the tag array is not empty and that RuleObject comes first, matching the
            // values array built in AddNewlyAddedRows.
            dataTable.Columns[0].DataType = typeof(PolicyRule);
            return dataTable;
        }

        /// <summary>
        /// Builds the grid columns by hand, binds them to a fresh data table through a
        /// BindingSource, fills it from the policy's existing file rules and hides the two internal
        /// columns.
        /// </summary>
        private void AddDefaultRows()
        {
            // The order here sets the data-table column order and must match the object array in
            // AddNewlyAddedRows, where values are placed by position.
            string[] columnNameTags = {
                                        "RuleObject",
                                        "DateTime",
                                        "Name",
                                        "FileVersion",
                                        "AEAction",
                                        "Date",
                                        "Publishers",
                                        "ProductName",
                                        "Hash",
                                        "Comment"
                                    };


            this.dgvFiles.AutoGenerateColumns = false;//Prevent the binding datatable to create columns in the DataGridView
            //Create the Column ie add header from the datatable
            this.dgvFiles.Columns.Add("RuleObject", "RuleObject");
            // Only the two internal columns keep fixed header text; the others take localized
            // headers, while the column Name stays the stable key used by Cells["..."] lookups.
            this.dgvFiles.Columns.Add("DateTime", "DateTime");
            this.dgvFiles.Columns.Add("Name", AEResourceManager.GetString("tag_dgvColumn_Name"));
            this.dgvFiles.Columns.Add("FileVersion", AEResourceManager.GetString("tag_dgvColumn_FileVersion"));
            this.dgvFiles.Columns.Add("AEAction", AEResourceManager.GetString("tag_dgvColumn_AEAction"));
            this.dgvFiles.Columns.Add("Date", AEResourceManager.GetString("tag_dgvColumn_Date"));
            this.dgvFiles.Columns.Add("Publishers", AEResourceManager.GetString("tag_tvNode_Publishers"));
            this.dgvFiles.Columns.Add("ProductName", AEResourceManager.GetString("tag_Report_ProductName"));
            this.dgvFiles.Columns.Add("Hash", AEResourceManager.GetString("tag_dgvColumn_Hash"));
            this.dgvFiles.Columns.Add("Comment", AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Comment"));
            //Associate the column in the grid with a column in the binding datatable using the DataProperty name
            this.dgvFiles.Columns[0].DataPropertyName = "RuleObject";
            this.dgvFiles.Columns[0].Width = 120;
            this.dgvFiles.Columns[1].DataPropertyName = "DateTime";
            this.dgvFiles.Columns[1].Width = 120;
            this.dgvFiles.Columns[2].DataPropertyName = "Name";
            this.dgvFiles.Columns[2].Width = 120;
            this.dgvFiles.Columns[3].DataPropertyName = "FileVersion";
            this.dgvFiles.Columns[3].Width = 120;
            this.dgvFiles.Columns[4].DataPropertyName = "AEAction";
            this.dgvFiles.Columns[4].Width = 120;
            this.dgvFiles.Columns[5].DataPropertyName = "Date";
            this.dgvFiles.Columns[5].Width = 120;
            this.dgvFiles.Columns[6].DataPropertyName = "Publishers";
            this.dgvFiles.Columns[6].Width = 120;
            this.dgvFiles.Columns[7].DataPropertyName = "ProductName";
            this.dgvFiles.Columns[7].Width = 120;
            this.dgvFiles.Columns[8].DataPropertyName = "Hash";
            this.dgvFiles.Columns[8].Width = 120;
            this.dgvFiles.Columns[9].DataPropertyName = "Comment";
            this.dgvFiles.Columns[9].Width = 120;            
            DataTable dataTable = GetBindingDataTable(columnNameTags);
            BindingSource dataSource = new BindingSource(dataTable, null);
            this.dgvFiles.DataSource = dataSource;

            // Passes false because these rules already belong to _Policy.FileRules and must not be
            // added a second time.
            AddNewlyAddedRows(_Policy.FileRules, false);
            // RuleObject and DateTime stay in the table for lookups and duplicate checks but are
            // not shown to the user.
            dgvFiles.Columns[0].Visible = false;
            this.dgvFiles.Columns[1].Visible = false;
        }

        /// <summary>
        /// Runs on every selection change and after adds and removals. Remove needs at least one
        /// selected row, the details button exactly one, and Export at least one row in the grid;
        /// an empty grid disables Allow, Block and Remove whatever UpdateAllowBlockButton chose.
        /// </summary>
        private void UpdateButtonsEnabledState()
        {
            if (dgvFiles.SelectedRows != null)
            {
                btnRemove.Enabled = dgvFiles.SelectedRows.Count >= 1 ? true : false;
                UpdateAllowBlockButton();
                this.btnIdentifileDetails.Enabled = dgvFiles.SelectedRows.Count == 1 ? true : false;
            }
            if (dgvFiles.RowCount == 0)
            {
                btnAllow.Enabled = btnBlock.Enabled = btnRemove.Enabled = false;
            }
            btnExport.Enabled = dgvFiles.RowCount >= 1 ? true : false;
            // The caption joins a localized prefix with a localized format string filled with the
            // total row count and the selected count, for example 12 rows with 3 selected.
            gbFiles.Text = AEResourceManager.GetString("tag_pd_groupBoxFilesText") + string.Format(AEResourceManager.GetString("tag_pd_groupBoxItemEntriesText"), dgvFiles.Rows.Count, (dgvFiles.SelectedRows != null) ? dgvFiles.SelectedRows.Count : 0);
        }

        /// <summary>
        /// Returns true only when at least one row is selected and all selected rows share the same
        /// action; no selection gives false, and rows Allow, Allow, Block give false at the third
        /// row.
        /// </summary>
        bool OnlySingleAction()
        {
            bool bOnlySingleAction = false;
            int iFirstAction = -1;
            foreach (DataGridViewRow row in this.dgvFiles.SelectedRows)
            {
                bOnlySingleAction = true;
                // Any action text other than the localized Allow string counts as Block, coded
                // here as 0.
                int iRowAction = row.Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow")) ? 1 : 0;

                if (iFirstAction == -1)
                {
                    iFirstAction = iRowAction;
                }
                else if (iFirstAction != iRowAction)
                {
                    bOnlySingleAction = false;
                    break;
                }
            }
            return bOnlySingleAction;
        }

        /// <summary>
        /// When the selection is uniform only the opposite action is offered, for example two Block
        /// rows enable Allow and disable Block; a mixed selection enables both. With nothing
        /// selected neither branch runs and both buttons keep their last state.
        /// </summary>
        private void UpdateAllowBlockButton()
        {
            // With exactly one row the count test short-circuits, so OnlySingleAction is not
            // called.
            if (dgvFiles.SelectedRows.Count == 1 || OnlySingleAction())
            {
                var allowed = dgvFiles.Rows[this.dgvFiles.SelectedRows[0].Index].Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow"));
                btnBlock.Enabled = allowed ? true : false;
                btnAllow.Enabled = !allowed ? true : false;
            }
            else if (dgvFiles.SelectedRows.Count > 1)
            {
                btnBlock.Enabled = true;
                btnAllow.Enabled = true;
            }
        }
        /// <summary>
        /// Returns the row's action text as stored in the grid, which dgvFiles_CellPainting draws
        /// beside the icon.
        /// </summary>
        string StringToDraw(int index)
        {
            string action = this.dgvFiles.Rows[index].Cells["AEAction"].Value.ToString();
            return action;
        }

        /// <summary>
        /// Picks the icon for the action column: the allow bitmap for the localized Allow text and
        /// the block bitmap for any other value.
        /// </summary>
        Image ImageToDraw(int index)
        {
            Image toreturn = null;
            if (this.dgvFiles.Rows[index].Cells["AEAction"].Value.ToString().Equals(AEResourceManager.GetString("tag_common_Allow")))
            {
                toreturn = _AllowBitmap;
            }
            else
            {
                toreturn = _BlockBitmap;
            }
            return toreturn;
        }


        /// <summary>
        /// Deletes the selected rows after the user confirms, taking each rule out of
        /// _Policy.FileRules and recording non-zero rule ids once in RemovedRuleIds; rules with id
        /// 0 are only dropped from the list.
        /// </summary>
        private void RemoveFiles()
        {
            if (dgvFiles.SelectedRows != null && dgvFiles.SelectedRows.Count >= 1 && DialogResult.Yes == OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_DeleteConfirmation_Message"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                // The wait dialog stays up while the rows are removed and is closed only on this
                // path; cancelling the confirmation shows nothing.
                PleaseWaitHandler.ShowPleaseWaitDialog();
                foreach (DataGridViewRow row in dgvFiles.SelectedRows)
                {
                    var policyRule = (PolicyRule)row.Cells["RuleObject"].Value;
                    if (policyRule != null)
                    {
                        _Policy.FileRules.Remove(policyRule);
                        // The Contains check keeps the id list free of duplicates if the same rule
                        // id is removed more than once.
                        if (policyRule.RuleId != 0 && !_Policy.RemovedRuleIds.Contains(policyRule.RuleId))
                        {
                            _Policy.RemovedRuleIds.Add(policyRule.RuleId);
                        }
                        // A row whose RuleObject is null never reaches this line and stays in the
                        // grid.
                        dgvFiles.Rows.Remove(row);
                    }
                }
                // Set even when no row had a rule object, as long as the user confirmed.
                _AEPolicy.ApplyEnabled = true;
                UpdateButtonsEnabledState();
                PleaseWaitHandler.ClosePleaseWaitDialog();
            }
        }

        private void dgvFiles_SelectionChanged(object sender, EventArgs e)
        {
            UpdateButtonsEnabledState();
        }

        /// <summary>
        /// Alt+Up or Alt+Down opens the auto-filter drop-down of the current column's header;
        /// Delete goes through RemoveFiles and its confirmation prompt.
        /// </summary>
        private void dgvFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Alt)
            {
                if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
                {
                    // The cast gives null for headers that were not wrapped, such as the Trusted
                    // checkbox column, and then nothing happens.
                    DataGridViewAutoFilterColumnHeaderCell cell = dgvFiles.CurrentCell.OwningColumn.HeaderCell as DataGridViewAutoFilterColumnHeaderCell;
                    if (cell != null)
                    {
                        cell.ShowDropDownList();
                        e.Handled = true;
                    }
                }
            }
            if (e.KeyCode == Keys.Delete)
            {
                RemoveFiles();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Wraps every non-checkbox header in an auto-filter header cell once a data source is
        /// bound; checkbox columns keep their plain header.
        /// </summary>
        private void dgvFiles_BindingContextChanged(object sender, EventArgs e)
        {
            if (dgvFiles.DataSource == null)
            {
                return;
            }

            foreach (DataGridViewColumn col in dgvFiles.Columns)
            {
                if (!(col is DataGridViewCheckBoxColumn))
                {
                    col.HeaderCell = new DataGridViewAutoFilterColumnHeaderCell(col.HeaderCell);
                }
            }

            // Resizes the columns to fit their content after the headers are replaced.
            dgvFiles.AutoResizeColumns();
        }

        /// <summary>
        /// Asks the auto-filter library for the grid's filter status after each binding pass.
        /// </summary>
        private void dgvFiles_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            DataGridViewAutoFilterColumnHeaderCell.GetFilterStatus(dgvFiles);
        }

        /// <summary>
        /// Opens the add dialog and appends the rules it returns. A single new rule that is already
        /// listed produces an "already exists" message, while several rules go through a wait
        /// dialog and duplicates among them are skipped without notice.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            AddFilesPublishers dlg = new AddFilesPublishers(true, OwnerConsole, ProductInfo,_AEPolicy.UserName);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                if (dlg.NewlyAddedPolicyRule.Count == 1)
                {
                    // AddNewlyAddedRows returns true when it skipped a duplicate hash, so true
                    // here means nothing was added.
                    if (AddNewlyAddedRows(dlg.NewlyAddedPolicyRule, true) == true)
                    {
                        OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_ItemAlreadyExist_Message"), AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    PleaseWaitHandler.ShowPleaseWaitDialog();
                    AddNewlyAddedRows(dlg.NewlyAddedPolicyRule, true);
                    PleaseWaitHandler.ClosePleaseWaitDialog();
                }
            }
        }

        /// <summary>
        /// On right-click, a row outside the current selection becomes the only selected row, while
        /// clicking inside a multi-row selection keeps it; the context menu is then tuned and shown
        /// at the mouse position.
        /// </summary>
        private void dgvFiles_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                DataGridView.HitTestInfo hitTest;
                int rowIndex = dgvFiles.HitTest(e.X, e.Y).RowIndex;
                if (rowIndex != -1 && this.dgvFiles.SelectedRows != null)
                {
                    bool newRowSelected = true;
                    foreach (DataGridViewRow row in this.dgvFiles.SelectedRows)
                    {
                        if (rowIndex == row.Index)
                        {
                            newRowSelected = false;
                            break;
                        }
                    }

                    if (newRowSelected)
                    {
                        this.dgvFiles.ClearSelection();
                        this.dgvFiles.Rows[rowIndex].Selected = true;
                    }
                }

                hitTest = this.dgvFiles.HitTest(e.X, e.Y);
                if (hitTest.RowIndex != -1)
                {
                    // Uniform selection, meaning one row or several with the same action: only the
                    // opposite action is offered, for example an allowed row shows Block but not
                    // Allow.
                    if ((this.dgvFiles.SelectedRows != null && this.dgvFiles.SelectedRows.Count == 1) || OnlySingleAction())
                    {
                        if (this.dgvFiles.SelectedRows.Count == 1)
                        {
                            // Details and web search work on the first selected row, so they are
                            // offered only for a single selection.
                            this.dataGridViewContextMenu.Items[2].Visible = true;
                            this.dataGridViewContextMenu.Items[3].Visible = true;                            
                        }
                        else
                        {
                            this.dataGridViewContextMenu.Items[2].Visible = false;
                            this.dataGridViewContextMenu.Items[3].Visible = false;
                        }


                        bool bAllow = dgvFiles.Rows[this.dgvFiles.SelectedRows[0].Index].Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow"));
                        this.dataGridViewContextMenu.Items[0].Visible = bAllow ? false : true;
                        this.dataGridViewContextMenu.Items[1].Visible = bAllow ? true : false;
                    }

                    else if (this.dgvFiles.SelectedRows != null && this.dgvFiles.SelectedRows.Count > 1)
                    {
                        this.dataGridViewContextMenu.Items[0].Visible = true;
                        this.dataGridViewContextMenu.Items[1].Visible = true;
                        this.dataGridViewContextMenu.Items[2].Visible = false;
                        this.dataGridViewContextMenu.Items[3].Visible = false;
                    }
                    // Whatever the branches above chose, the details item ends up hidden, while
                    // the web search item keeps its state.
                    this.dataGridViewContextMenu.Items[2].Visible = false;
                    this.dataGridViewContextMenu.Show(dgvFiles, new Point(e.X, e.Y));
                }
            }
        }

        /// <summary>
        /// Custom painting for two columns. Column 5 is the Trusted checkbox inserted in
        /// FilesDlg_Load, and column 4 is AEAction, which gets an icon plus text.
        /// </summary>
        private void dgvFiles_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Each repaint copies the rule's Trusted flag into the checkbox, then forces it off
            // and read-only when the rule is blocked.
            if (e.ColumnIndex == 5 && e.RowIndex >= 0)
            {
                // Assumes every painted row carries a PolicyRule with file information; rows built
                // by AddNewlyAddedRows always do.
                PolicyRule policyRule = (PolicyRule)this.dgvFiles.Rows[e.RowIndex].Cells["RuleObject"].Value;
                this.dgvFiles.Rows[e.RowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].Value = policyRule.Trusted;
                string fileExtension = Path.GetExtension(policyRule.FileInformation.FileName);
                bool allowed = policyRule.Allowed;
                
                if (!allowed)
                {
                    this.dgvFiles.Rows[e.RowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].Value = false;
                    this.dgvFiles.Rows[e.RowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].ReadOnly = true;
                }

                // For files whose lower-cased extension is in the untrusted list, only background
                // and border are painted, so no checkbox appears; the back colour follows
                // selection so the cell blends with its row.
                if (AELoadinConstants.UnTrustedFileExtension.Contains(fileExtension.ToLower()))
                {
                    if (this.dgvFiles.Rows[e.RowIndex].Selected)
                    {
                        this.dgvFiles.Rows[e.RowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].Style.BackColor = SystemColors.Highlight;
                    }
                    else
                    {
                        this.dgvFiles.Rows[e.RowIndex].Cells[AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")].Style.BackColor = Color.White;
                    }
                    e.Paint(e.ClipBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border);
                    e.Handled = true;
                }
            }
            // AEAction cell: fills the background in the highlight colour for selected rows, draws
            // the action icon at 3 pixels down, and draws the text 24 pixels to the right so it
            // clears the icon.
            if (e.ColumnIndex == 4 && e.RowIndex >= 0)
            {
                Rectangle baseRect = e.CellBounds;
                Rectangle bounds = new Rectangle(baseRect.X, e.CellBounds.Y, e.CellBounds.Width, e.CellBounds.Height);

                using (Brush gridBrush = new SolidBrush(this.dgvFiles.GridColor),
                    backColorBrush = new SolidBrush(e.CellStyle.BackColor))
                {
                    using (Pen gridLinePen = new Pen(gridBrush))
                    {
                        // Erase the cell.

                        SolidBrush brush = this.dgvFiles.Rows[e.RowIndex].Selected ? new SolidBrush(SystemColors.Highlight) : new SolidBrush(e.CellStyle.BackColor);
                        e.Graphics.FillRectangle(brush, bounds);
                        
                        if (e.Value != null)
                        {
                            Image image = ImageToDraw(e.RowIndex);
                            if (image != null)
                            {
                                e.Graphics.DrawImage(image, bounds.X, bounds.Y+3);
                            }
                            string text = StringToDraw(e.RowIndex);
                            // The text "NULL" is not drawn.
                            if (!text.Equals("NULL"))
                            {
                                SolidBrush forecolor =
                                    this.dgvFiles.Rows[e.RowIndex].Selected ? new SolidBrush(System.Drawing.Color.White)
                                    : new SolidBrush(Color.Black);

                                e.Graphics.DrawString(text, e.CellStyle.Font,
                                    forecolor, bounds.X + 24, bounds.Y + 4,
                                    StringFormat.GenericDefault);
                            }
                            // Default painting is suppressed only when both the icon and the text
                            // were drawn; otherwise the grid also paints the cell in its usual
                            // way.
                            if (!text.Equals("NULL") && image != null)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the unbound Trusted checkbox column at index 5, which moves Date, Publishers,
        /// ProductName, Hash and Comment to indexes 6 to 10; this is why dgvFiles_CellValueChanged
        /// treats column 10 as Comment.
        /// </summary>
        private void FilesDlg_Load(object sender, EventArgs e)
        {
            DataGridViewCheckBoxColumn TrustedCheckBoxColumn = new DataGridViewCheckBoxColumn();
            TrustedCheckBoxColumn.Name = AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted");

            this.dgvFiles.Columns.Insert(5, TrustedCheckBoxColumn);
            // Only Comment and Trusted accept user edits; every other column, including AEAction,
            // is read-only and changes only through the Allow and Block handlers.
            for (int i = 0; i < dgvFiles.Columns.Count; i++)
            {
                dgvFiles.Columns[i].Width = 120;
                if (dgvFiles.Columns[i].Name.Equals("Comment") || dgvFiles.Columns[i].Name.Equals(AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Trusted")))
                {
                    dgvFiles.Columns[i].ReadOnly = false;
                }
                else
                {
                    dgvFiles.Columns[i].ReadOnly = true;
                }
            }

            UpdateButtonsEnabledState();
        }

        #region IAEConfigFormBase Members

        /// <summary>
        /// Returns true without work, because edits are written into the PolicyRule objects as they
        /// happen.
        /// </summary>
        public bool SaveConfigSettings()
        {
            return true;
        }

        public bool LoadConfigSettings()
        {
            return true;
        }



        /// <summary>
        /// Appends one data-table row per rule unless a row with the same Hash already exists, and
        /// returns true if any rule was skipped as a duplicate. An empty list returns false without
        /// touching ApplyEnabled.
        /// </summary>
        private bool AddNewlyAddedRows(List<PolicyRule> policyFilesRules, bool bAddToPolicy)
        {
            bool isDuplicate = false;
            if (policyFilesRules.Count > 0)
            {
                BindingSource dgvBindingSource = dgvFiles.DataSource as BindingSource;
                DataTable dataTable = dgvBindingSource.DataSource as DataTable;

                foreach (PolicyRule rule in policyFilesRules)
                {
                    string signature = rule.FileInformation.Signature;
                    // Builds a DataTable.Select expression on the Hash column; single quotes are
                    // doubled so a signature such as ab'c becomes the literal 'ab''c' rather than
                    // ending the string.
                    string filter = String.Format("[{0}] = '{1}'", "Hash", signature != null ? signature.Replace("'", "''") : signature);
                    if (dataTable.Select(filter).Length > 0)
                    {
                        isDuplicate = true;
                    }
                    else
                    {
                        // Values are placed by position and must follow the column order set in
                        // AddDefaultRows, with the rule object first and the comment last.
                        object[] values = {
                                        rule,                                        
                                        rule.FileInformation.EntryAddedTime,
                                        rule.FileInformation.FileName,
                                        rule.FileInformation.Version,
                                        rule.Allowed ? AEResourceManager.GetString("tag_common_Allow"):AEResourceManager.GetString("tag_common_Block"),
                                        rule.FileInformation.EntryAddedTime.ToShortDateString(),
                                        rule.FileInformation.PublisherInfo != null ? rule.FileInformation.PublisherInfo.Name : "",
                                        rule.FileInformation.ProductName,
                                        rule.FileInformation.Signature,
                                        rule.Comment
                                    };
                        dataTable.Rows.Add(values);

                        // Only rules with id 0 are added to the policy, and only when the caller
                        // asks; rules that already have an id are shown in the grid but not added
                        // to the list again.
                        if (rule.RuleId == 0)//To avoid duplicate addition of entries in policy
                        {
                            if (bAddToPolicy)
                            {
                                _Policy.FileRules.Add(rule);
                            }
                        }
                    }
                }
                // Set once per non-empty call, even when every rule turned out to be a duplicate.
                _AEPolicy.ApplyEnabled = true;
                UpdateButtonsEnabledState();
            }
            return isDuplicate;
        }


        #endregion

        #region IPolicyPage Members

        /// <summary>
        /// Always accepts the page, so it never blocks a save or a cancel.
        /// </summary>
        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        public bool IsPageDirty
        {
            set
            {
                _bIsPageDirty = value;
            }
            get
            {
                return _bIsPageDirty;
            }
        }


        #endregion

        /// <summary>
        /// Clicking a Trusted cell (column 5) marks the policy as needing apply;
        /// dgvFiles_CellValueChanged sets ApplyEnabled only for Comment edits.
        /// </summary>
        private void dgvFiles_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 5)
            {
                _AEPolicy.ApplyEnabled = true;
            }
        }

        /// <summary>
        /// Writes the policy's file rules to an XML file through the console; the grid itself is
        /// not read.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            _Policy.ToXmlFile(OwnerConsole, PolicySaveLoadOptions.Files);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveFiles();
        }

        /// <summary>
        /// Writes user edits back into the row's PolicyRule: column 5 sets Trusted, treating null
        /// as false, and column 10 sets Comment, treating null as an empty string. Any value change
        /// on a row with a rule, including ones made in code, marks that rule modified.
        /// </summary>
        private void dgvFiles_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            PolicyRule rule = dgvFiles.Rows[e.RowIndex].Cells["RuleObject"].Value as PolicyRule;
            if (rule != null)
            {
                object value = dgvFiles.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                if (e.ColumnIndex == 5)
                {
                    rule.Trusted = value != null ? (bool) value : false;
                }
                if (e.ColumnIndex == 10)
                {
                    rule.Comment = value == null ? "" : value.ToString();
                    _AEPolicy.ApplyEnabled = true;
                }
                rule.IsRuleModified = true;
            }
        }

        /// <summary>
        /// On a successful import the data table is cleared and rebuilt from _Policy.FileRules with
        /// bAddToPolicy false, so the rules are not added to the list a second time; the wait
        /// dialog closes whether or not the import succeeds.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            PleaseWaitHandler.ShowPleaseWaitDialog();
            if (_Policy.FromXmlFile(OwnerConsole, ProductInfo, PolicySaveLoadOptions.Files))
            {
                BindingSource dgvBindingSource = dgvFiles.DataSource as BindingSource;
                DataTable dataTable = dgvBindingSource.DataSource as DataTable;
                dataTable.Clear();
                AddNewlyAddedRows(_Policy.FileRules, false);
                _AEPolicy.ApplyEnabled = true;
            }
            PleaseWaitHandler.ClosePleaseWaitDialog();

        }

        /// <summary>
        /// Opens a web page for the first selected row, passing its hash and file name as escaped
        /// query values.
        /// </summary>
        private void btnIdentifileDetails_Click(object sender, EventArgs e)
        {
            if (dgvFiles.SelectedRows != null)
            {
                System.Diagnostics.Process.Start(string.Format("http://fileinfo.example/ShowInfo.aspx?FH={0}&FN={1}", Uri.EscapeDataString(dgvFiles.SelectedRows[0].Cells["Hash"].Value.ToString()), Uri.EscapeDataString(dgvFiles.SelectedRows[0].Cells["Name"].Value.ToString())));
            }
        }

        /// <summary>
        /// Limits in-cell text editing to 255 characters; Comment is the only editable text column,
        /// since Trusted uses a checkbox.
        /// </summary>
        private void dgvFiles_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control as TextBox != null)
            {
                (e.Control as TextBox).MaxLength = 255;
            }
        }

    }
}
