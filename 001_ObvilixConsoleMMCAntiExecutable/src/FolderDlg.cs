/*
 * Shows the folder rules of a policy in an editable grid and lets the user add, remove, allow,
 * block, import and export them. AddDefaultRows builds a DataTable from the policy's FolderRules;
 * each row carries its PolicyRule object in a hidden RuleObject column, and the grid is bound to
 * that table through a BindingSource. Every later edit goes two ways: to the grid's AEAction,
 * Comment or Path cells and to the matching PolicyRule, followed by setting
 * _AEPolicy.ApplyEnabled. The localized Allow/Block text in the AEAction cell doubles as the row's
 * state and is compared against when choosing buttons, menu items and icons. Removed rules with a
 * nonzero RuleId are recorded in the policy's RemovedRuleIds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using WinForms = System.Windows.Forms;
using Obvilix.Console.Common;

using Obvilix.Console.SDK;

using DataGridViewAutoFilter;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class FolderDlg : WinForms.Form, IAEConfigFormBase
    {
        private Tracing m_tracer = new Tracing("AntiExecutable", "FolderDlg");
        /// <summary>
        /// Backs IsPageDirty; only that property's setter changes it, while edits in this form set
        /// _AEPolicy.ApplyEnabled instead.
        /// </summary>
        private bool _bIsPageDirty = false;
        /// <summary>
        /// Holds the FolderRules list behind the grid and the RemovedRuleIds list that
        /// RemoveFolders fills.
        /// </summary>
        private Policy _Policy;
        private ICoreConsole _OwnerConsole;
        ProductInfo _ProductInfo;
        /// <summary>
        /// Supplies the UserName used in default comments and the ApplyEnabled flag set after every
        /// change.
        /// </summary>
        AntiExecutablePolicy _AEPolicy;
        /// <summary>
        /// Both bitmaps are made once in the constructor and reused by the context menu and by
        /// dgvFiles_CellPainting.
        /// </summary>
        Bitmap _BlockBitmap;
        Bitmap _AllowBitmap;
        private IContainer components;
        private DataGridView dgvFolders;
        private System.Windows.Forms.GroupBox gbFiles;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnAllow;
        private System.Windows.Forms.Button btnBlock;
        private System.Windows.Forms.Button btnRemove;
        private Button btnImport;
        private Button btnExport;
        /// <summary>
        /// Item 0 is Allow and item 1 is Block; the constructor's Click wiring and
        /// dgvFiles_MouseDown both index the items by that order.
        /// </summary>
        private ContextMenuStrip dataGridViewContextMenu; 

        /// <summary>
        /// _Policy must be assigned before AddDefaultRows, which reads _Policy.FolderRules to fill
        /// the grid.
        /// </summary>
        public FolderDlg(Policy policy, ICoreConsole ownerConsole, ProductInfo productInfo, AntiExecutablePolicy aePolicy)
        {
            _AEPolicy = aePolicy;

            _Policy = policy;
            _OwnerConsole = ownerConsole;
            _ProductInfo = productInfo;

            InitializeComponent();

            // Columns are created and the data bound here, before the context menu exists; the
            // grid is only painted later, when the bitmaps are already set.
            AddDefaultRows();

            SetLocalizedStrings();

            #region Context Menu
            dataGridViewContextMenu = new ContextMenuStrip();

            Icon allowIcon = AEResourceManager.GetIcon("Allow");
            _AllowBitmap = allowIcon.ToBitmap();

            Icon blockIcon = AEResourceManager.GetIcon("Block");
            _BlockBitmap = blockIcon.ToBitmap();

            // Add the items to the context menu. 
            dataGridViewContextMenu.Items.Add(AEResourceManager.GetString("tag_common_Allow"), _AllowBitmap);
            dataGridViewContextMenu.Items.Add(AEResourceManager.GetString("tag_common_Block"), _BlockBitmap);

            // Items are reached by the index they were added at: Allow first, then Block.
            dataGridViewContextMenu.Items[0].Click += new EventHandler(Allow_Click);
            dataGridViewContextMenu.Items[1].Click += new EventHandler(Block_Click);
            #endregion

            UpdateButtonsEnabledState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Beyond layout, this wires the grid events and the Allow/Block buttons to the same
        /// handlers the context menu uses.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gbFiles = new System.Windows.Forms.GroupBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnAllow = new System.Windows.Forms.Button();
            this.btnBlock = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.dgvFolders = new System.Windows.Forms.DataGridView();
            this.gbFiles.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFolders)).BeginInit();
            this.SuspendLayout();
            // 
            // gbFiles
            // 
            this.gbFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbFiles.Controls.Add(this.btnImport);
            this.gbFiles.Controls.Add(this.btnExport);
            this.gbFiles.Controls.Add(this.btnAdd);
            this.gbFiles.Controls.Add(this.btnAllow);
            this.gbFiles.Controls.Add(this.btnBlock);
            this.gbFiles.Controls.Add(this.btnRemove);
            this.gbFiles.Controls.Add(this.dgvFolders);
            this.gbFiles.Location = new System.Drawing.Point(12, 9);
            this.gbFiles.Name = "gbFiles";
            this.gbFiles.Size = new System.Drawing.Size(677, 403);
            this.gbFiles.TabIndex = 19;
            this.gbFiles.TabStop = false;
            this.gbFiles.Text = "Files";
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnImport.Location = new System.Drawing.Point(343, 367);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(75, 23);
            this.btnImport.TabIndex = 21;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnExport.Location = new System.Drawing.Point(426, 367);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 20;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAdd.Location = new System.Drawing.Point(15, 367);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 8;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnAllow
            // 
            this.btnAllow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAllow.Location = new System.Drawing.Point(179, 367);
            this.btnAllow.Name = "btnAllow";
            this.btnAllow.Size = new System.Drawing.Size(75, 23);
            this.btnAllow.TabIndex = 11;
            this.btnAllow.Text = "Allow";
            this.btnAllow.UseVisualStyleBackColor = true;
            this.btnAllow.Click += new System.EventHandler(this.Allow_Click);
            // 
            // btnBlock
            // 
            this.btnBlock.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnBlock.Location = new System.Drawing.Point(262, 367);
            this.btnBlock.Name = "btnBlock";
            this.btnBlock.Size = new System.Drawing.Size(75, 23);
            this.btnBlock.TabIndex = 12;
            this.btnBlock.Text = "Block";
            this.btnBlock.UseVisualStyleBackColor = true;
            this.btnBlock.Click += new System.EventHandler(this.Block_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemove.Location = new System.Drawing.Point(98, 367);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 9;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // dgvFolders
            // 
            this.dgvFolders.AllowUserToAddRows = false;
            this.dgvFolders.AllowUserToOrderColumns = true;
            this.dgvFolders.AllowUserToResizeRows = false;
            this.dgvFolders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvFolders.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvFolders.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvFolders.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvFolders.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvFolders.Location = new System.Drawing.Point(16, 23);
            this.dgvFolders.Name = "dgvFolders";
            this.dgvFolders.RowHeadersVisible = false;
            this.dgvFolders.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvFolders.Size = new System.Drawing.Size(646, 334);
            this.dgvFolders.TabIndex = 1;
            this.dgvFolders.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFolders_CellValueChanged);
            this.dgvFolders.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgvFiles_MouseDown);
            this.dgvFolders.BindingContextChanged += new System.EventHandler(this.dgvFiles_BindingContextChanged);
            this.dgvFolders.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dgvFiles_CellPainting);
            this.dgvFolders.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvFolders_EditingControlShowing);
            this.dgvFolders.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvFiles_KeyDown);
            this.dgvFolders.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgvFiles_DataBindingComplete);
            this.dgvFolders.SelectionChanged += new System.EventHandler(this.dgvFiles_SelectionChanged);
            // 
            // FolderDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(702, 439);
            this.ControlBox = false;
            this.Controls.Add(this.gbFiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FolderDlg";
            this.Text = "FolderDlg";
            this.Load += new System.EventHandler(this.FolderDlg_Load);
            this.gbFiles.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvFolders)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Sets every selected row that does not already show Allow to Allow, both in the AEAction
        /// cell and on its PolicyRule. Rows already allowed are skipped, so IsRuleModified and
        /// ApplyEnabled change only for real changes. Row indices are collected before any cell is
        /// written.
        /// </summary>
        private void Allow_Click(object sender, EventArgs e)
        {
            if (dgvFolders.SelectedRows != null && dgvFolders.SelectedRows.Count > 0)
            {
                List<int> selectedRows = new List<int>();
                for (int i = 0; i < dgvFolders.SelectedRows.Count; i++)
                {
                    selectedRows.Add(dgvFolders.SelectedRows[i].Index);
                }

                // The visiting order follows the grid's sort: descending sort gives descending
                // indices, ascending sort gives ascending indices, no sort keeps the selection
                // order.
                if (dgvFolders.SortOrder == SortOrder.Descending)
                {
                    var sortedList = selectedRows.OrderByDescending(index => index);
                    selectedRows = sortedList.ToList();
                }
                else if (dgvFolders.SortOrder == SortOrder.Ascending)
                {
                    selectedRows.Sort();
                }
                foreach (int rowIndex in selectedRows)
                {
                    if (false == dgvFolders.Rows[rowIndex].Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow")))
                    {
                        dgvFolders.Rows[rowIndex].Cells["AEAction"].Value = AEResourceManager.GetString("tag_common_Allow");
                        PolicyRule objFileRule = dgvFolders.Rows[rowIndex].Cells["RuleObject"].Value as PolicyRule;
                        if (objFileRule != null)
                        {
                            objFileRule.Allowed = true;
                            objFileRule.IsRuleModified = true;
                            _AEPolicy.ApplyEnabled = true;
                        }
                    }
                }
                // Afterwards every selected row shows Allow, so with one uniform selection only
                // Block stays enabled.
                UpdateAllowBlockButton();
            }
        }

        /// <summary>
        /// Mirror of Allow_Click for Block, setting PolicyRule.Allowed to false for rows that do
        /// not already show Block.
        /// </summary>
        private void Block_Click(object sender, EventArgs e)
        {
            if (dgvFolders.SelectedRows != null && dgvFolders.SelectedRows.Count > 0)
            {
                List<int> selectedRows = new List<int>();
                for (int i = 0; i < dgvFolders.SelectedRows.Count; i++)
                {
                    selectedRows.Add(dgvFolders.SelectedRows[i].Index);
                }
                // Here the visiting order is the opposite of Allow_Click's: descending sort gives
                // ascending indices and ascending sort gives descending ones.
                if (dgvFolders.SortOrder == SortOrder.Descending)
                {
                    selectedRows.Sort();
                }
                else if (dgvFolders.SortOrder == SortOrder.Ascending)
                {
                    var sortedList = selectedRows.OrderByDescending(index => index);
                    selectedRows = sortedList.ToList();
                }
                foreach (int rowIndex in selectedRows)
                {
                    if (false == dgvFolders.Rows[rowIndex].Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Block")))
                    {
                        dgvFolders.Rows[rowIndex].Cells["AEAction"].Value = AEResourceManager.GetString("tag_common_Block");
                        PolicyRule objFileRule = dgvFolders.Rows[rowIndex].Cells["RuleObject"].Value as PolicyRule;
                        if (objFileRule != null)
                        {
                            objFileRule.Allowed = false;
                            objFileRule.IsRuleModified = true;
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
        }

        /// <summary>
        /// Creates one string column per tag, then retypes the first column to PolicyRule so each
        /// row can hold its rule object; callers must put RuleObject first in the tag array.
        /// </summary>
        private System.Data.DataTable GetBindingDataTable(string[] columnNameTags)
        {
            System.Data.DataTable dataSourceTable = new System.Data.DataTable();
            
            foreach (string columnNameTag in columnNameTags)
            {
                dataSourceTable.Columns.Add(columnNameTag);
            }
            
            // Retyping works here because the table has no rows yet.
            dataSourceTable.Columns[0].DataType = typeof(PolicyRule);
            return dataSourceTable;
        }

        /// <summary>
        /// Builds the grid columns by hand, each named after its tag and bound through
        /// DataPropertyName to the same-named table column, then fills and binds the table. The
        /// hidden RuleObject column is how every other handler finds the PolicyRule behind a row.
        /// </summary>
        private void AddDefaultRows()
        {
            string[] columnNameTags = { "RuleObject", "DateTime", "Name", "AEAction", "Date", "Path", "Comment" };
            // Turned off so binding the seven-column table does not add a second set of columns
            // beside the hand-made ones.
            dgvFolders.AutoGenerateColumns = false;
            dgvFolders.Columns.Add(columnNameTags[0], "RuleObject");
            dgvFolders.Columns.Add(columnNameTags[1], "DateTime");
            dgvFolders.Columns.Add(columnNameTags[2], AEResourceManager.GetString("tag_dgvColumn_Name"));
            dgvFolders.Columns.Add(columnNameTags[3], AEResourceManager.GetString("tag_dgvColumn_AEAction"));
            dgvFolders.Columns.Add(columnNameTags[4], AEResourceManager.GetString("tag_dgvColumn_Date"));
            dgvFolders.Columns.Add(columnNameTags[5], AEResourceManager.GetString("tag_dgvColumn_Path"));
            dgvFolders.Columns.Add(columnNameTags[6], AEResourceManager.GetString("tag_aeui_WLDlg_colHeader_Comment"));

            // These 120-pixel widths are replaced with 128 in FolderDlg_Load.
            dgvFolders.Columns[0].DataPropertyName = columnNameTags[0];
            dgvFolders.Columns[0].Width = 120;
            dgvFolders.Columns[1].DataPropertyName = columnNameTags[1];
            dgvFolders.Columns[1].Width = 120;
            dgvFolders.Columns[2].DataPropertyName = columnNameTags[2];
            dgvFolders.Columns[2].Width = 120;
            dgvFolders.Columns[3].DataPropertyName = columnNameTags[3];
            dgvFolders.Columns[3].Width = 120;
            dgvFolders.Columns[4].DataPropertyName = columnNameTags[4];
            dgvFolders.Columns[4].Width = 120;
            dgvFolders.Columns[5].DataPropertyName = columnNameTags[5];
            dgvFolders.Columns[5].Width = 120;
            dgvFolders.Columns[6].DataPropertyName = columnNameTags[6];
            dgvFolders.Columns[6].Width = 120;
            
            System.Data.DataTable dataSourceTable = GetBindingDataTable(columnNameTags);

            // The table is filled before it is wrapped in the BindingSource, so the grid receives
            // all existing rules in one binding.
            AddRows(_Policy.FolderRules, dataSourceTable);
            BindingSource dataBindingSource = new BindingSource(dataSourceTable, null);
            dgvFolders.DataSource = dataBindingSource;

            // hide rule object column
            dgvFolders.Columns[0].Visible = false;
            // RuleObject and DateTime are hidden only after binding, once the bound columns exist;
            // Name, AEAction, Date, Path and Comment stay visible.
            dgvFolders.Columns[1].Visible = false;
        }

        /// <summary>
        /// Enables Allow, Block and Remove when at least one row is selected and Export when the
        /// grid has rows, then rebuilds the group box title from the localized folders text plus
        /// the total and selected row counts.
        /// </summary>
        private void UpdateButtonsEnabledState()
        {
            if (dgvFolders.SelectedRows != null)
            {
                btnBlock.Enabled = btnAllow.Enabled = btnRemove.Enabled = dgvFolders.SelectedRows.Count >= 1;
            }
            btnExport.Enabled = (dgvFolders.RowCount >= 1);
            gbFiles.Text = AEResourceManager.GetString("tag_common_groupBoxFoldersText") + string.Format(AEResourceManager.GetString("tag_pd_groupBoxItemEntriesText"), dgvFolders.Rows.Count, dgvFolders.SelectedRows != null? dgvFolders.SelectedRows.Count : 0);
        }

        /// <summary>
        /// Appends rules to the table behind the grid's BindingSource and enables Apply; an empty
        /// list changes nothing, not even ApplyEnabled.
        /// </summary>
        private void AddNewlyAddedRows(List<PolicyRule> policyFolderRules)
        {
            if (policyFolderRules.Count > 0)
            {
                BindingSource dataGridBindingSource = dgvFolders.DataSource as BindingSource;
                System.Data.DataTable dataSourceTable = dataGridBindingSource.DataSource as System.Data.DataTable;
                AddRows(policyFolderRules, dataSourceTable);
                _AEPolicy.ApplyEnabled = true;
                UpdateButtonsEnabledState();
            }
        }

        /// <summary>
        /// Turns each rule into a row in the table's column order: rule, added date, display name,
        /// localized Allow/Block text, short date, full path and comment.
        /// </summary>
        private void AddRows(List<PolicyRule> policyFolderRules, System.Data.DataTable dataSourceTable)
        {
            foreach (PolicyRule objFolderRule in policyFolderRules)
            {
                // The display name is the last path part: "C:\Tools\Bin\" loses its trailing
                // backslash to become "C:\Tools\Bin", and GetFileName gives "Bin".
                string path = RemoveSlashFromPath(objFolderRule.FolderPath);
                string fileName = System.IO.Path.GetFileName(path);

                // For a drive root such as "C:\", trimming gives "C:" and GetFileName returns
                // empty, so the root "C:\" is taken and trimmed to "C:".
                if (string.IsNullOrEmpty(fileName))
                {
                    // if folder selected was ROOT DRIVE
                    fileName = System.IO.Path.GetPathRoot(objFolderRule.FolderPath);
                    fileName = RemoveSlashFromPath(fileName);
                }

                object[] rowData = { objFolderRule, objFolderRule.AddedDate, fileName, 
                        objFolderRule.Allowed ? AEResourceManager.GetString("tag_common_Allow") : AEResourceManager.GetString("tag_common_Block"),
                        objFolderRule.AddedDate.ToShortDateString(), objFolderRule.FolderPath, objFolderRule.Comment};

                dataSourceTable.Rows.Add(rowData);
            }
        }

        /// <summary>
        /// Appends one backslash when the path does not end in one, so "D:\Data" becomes "D:\Data\"
        /// and "D:\Data\" is unchanged; null or empty comes back as is. btnAdd_Click relies on this
        /// form when checking for duplicate paths.
        /// </summary>
        private string AddSlashInPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                int iPathLength = path.Length;
                
                // if path is not null or empty then at least it should be C:\
                // Check if path length is 1 then only check if the path character is a '\' or not
                // if length is more than 1 i.e. it could be \\10.0.0.1\ so just check the last character
                // and add if required.
                if (iPathLength >= 1 && (false == path.Substring(iPathLength - 1, 1).Equals("\\")))
                {
                    path += "\\";
                }
            }

            return path;
        }
        /// <summary>
        /// Drops one trailing backslash at most, so "C:\Tools\" becomes "C:\Tools"; null or empty
        /// is returned unchanged.
        /// </summary>
        private string RemoveSlashFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            int iPathLength = path.Length;

            // if path is not null or empty then at least it should be C:\
            // Check if path length is 1 then only check if the path character is a '\' or not
            // if length is more than 1 i.e. it could be \\10.0.0.1\ so just check the last character
            // and remove if required.
            if (iPathLength >= 1 && path.Substring(iPathLength - 1, 1).Equals("\\"))
            {
                path = path.Remove(path.Length - 1, 1);
            }

            return path;
        }

        private String StringToDraw(int index)
        {
            String stringToDraw = dgvFolders.Rows[index].Cells["AEAction"].Value.ToString();
            return stringToDraw;
        }

        /// <summary>
        /// Chooses the Allow bitmap only when the AEAction text equals the localized Allow string;
        /// any other text gets the Block bitmap.
        /// </summary>
        private Image ImageToDraw(int index)
        {
            Image imageToDraw = null;

            if (true == dgvFolders.Rows[index].Cells["AEAction"].Value.ToString().Equals(AEResourceManager.GetString("tag_common_Allow")))
                imageToDraw = _AllowBitmap;
            else
                imageToDraw = _BlockBitmap;

            return imageToDraw;
        }

        /// <summary>
        /// Runs only with a selection and after the user confirms with Yes. Each selected row with
        /// a rule object is removed from FolderRules and from the grid; rows without a rule object
        /// stay.
        /// </summary>
        private void RemoveFolders()
        {
            if (null != dgvFolders.SelectedRows && dgvFolders.SelectedRows.Count >= 1 &&
                DialogResult.Yes == _OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_DeleteConfirmation_Message"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                PolicyRule objFolderRule;
                foreach (DataGridViewRow dgRow in dgvFolders.SelectedRows)
                {
                    objFolderRule = (PolicyRule)dgRow.Cells["RuleObject"].Value;
                    if (null != objFolderRule)
                    {
                        _Policy.FolderRules.Remove(objFolderRule);

                        // Rules added in this form start with RuleId 0 and are just dropped; a
                        // nonzero id is recorded once in RemovedRuleIds, and the Contains check
                        // keeps duplicates out.
                        if (objFolderRule.RuleId != 0)
                        {
                            if (false == _Policy.RemovedRuleIds.Contains(objFolderRule.RuleId))
                            {
                                _Policy.RemovedRuleIds.Add(objFolderRule.RuleId);
                            }
                        }

                        dgvFolders.Rows.Remove(dgRow);
                    }
                }
                _AEPolicy.ApplyEnabled = true;
                UpdateButtonsEnabledState();
            }
        }

        /// <summary>
        /// With one selected row, or several that all share one action, only the opposite action's
        /// button is enabled, judged from the first selected row; otherwise both are enabled.
        /// </summary>
        private void UpdateAllowBlockButton()
        {
            if (dgvFolders.SelectedRows.Count == 1 || OnlySingleAction())
            {
                bool bIsAllowed = dgvFolders.Rows[dgvFolders.SelectedRows[0].Index].Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow"));
                btnBlock.Enabled = bIsAllowed ? true : false;
                btnAllow.Enabled = bIsAllowed ? false : true;
            }
            else
            {
                btnBlock.Enabled = true;
                btnAllow.Enabled = true;
            }
        }

        /// <summary>
        /// Returns true when every selected row shows the same action and false when they differ or
        /// nothing is selected. Example: rows Allow, Allow, Block set iIsallow to 1, then meet 0
        /// and stop with false.
        /// </summary>
        private bool OnlySingleAction()
        {
            bool single = false;
            int iIsallow = -1; // -1 not set 0 is false 1 is true
            foreach (DataGridViewRow dgRow in dgvFolders.SelectedRows)
            {
                single = true;
                bool bIsAllowed = dgRow.Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow"));
                int iRowIsAllow = bIsAllowed ? 1: 0;
                if (iIsallow == -1)
                {
                    iIsallow = iRowIsAllow;
                }
                else
                {
                    if (iRowIsAllow != iIsallow)
                    {
                        single = false;
                        break;
                    }
                }
            }
            return single;
        }

        #region Event Handlers

        /// <summary>
        /// UpdateButtonsEnabledState runs first and UpdateAllowBlockButton then refines which of
        /// Allow and Block stays enabled.
        /// </summary>
        private void dgvFiles_SelectionChanged(object sender, EventArgs e)
        {
            UpdateButtonsEnabledState();
            UpdateAllowBlockButton();
        }

        /// <summary>
        /// Alt+Up or Alt+Down opens the filter list of the current column when its header is an
        /// auto-filter cell; Delete removes the selected folders after confirmation.
        /// </summary>
        private void dgvFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Alt)
            {
                if (e.KeyCode == Keys.Down || (e.KeyCode == Keys.Up))
                {
                    // If ALT + Down is pressed on a datagridview column header, this shows the filter drop down
                    DataGridViewAutoFilterColumnHeaderCell filterCell = dgvFolders.CurrentCell.OwningColumn.HeaderCell as DataGridViewAutoFilterColumnHeaderCell;
                    if (filterCell != null)
                    {
                        filterCell.ShowDropDownList();
                        e.Handled = true;
                    }
                }
            }
            
            if (e.KeyCode == System.Windows.Forms.Keys.Delete)
            {
                RemoveFolders();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Once a data source is set, wraps each non-checkbox column header in an auto-filter
        /// header cell, keeping the original cell inside it, then resizes the columns to their
        /// contents.
        /// </summary>
        private void dgvFiles_BindingContextChanged(object sender, EventArgs e)
        {
            if (dgvFolders.DataSource == null) return;

            foreach (DataGridViewColumn col in dgvFolders.Columns)
            {
                if (!(col is DataGridViewCheckBoxColumn))
                {
                    col.HeaderCell = new DataGridViewAutoFilterColumnHeaderCell(col.HeaderCell);
                }
            }

            dgvFolders.AutoResizeColumns();
        }

        /// <summary>
        /// Runs after each rebinding, including filter changes, so the header filter marks match
        /// the current filter.
        /// </summary>
        private void dgvFiles_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Restore the filtering display status indicators
            DataGridViewAutoFilter.DataGridViewAutoFilterColumnHeaderCell.GetFilterStatus(dgvFolders);
        }

        /// <summary>
        /// Lets the user pick folders through the native browse dialog and adds one allow or block
        /// rule per folder not already shown. New rules go both into _Policy.FolderRules and,
        /// through AddNewlyAddedRows, into the grid.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            string selection = "";
            // The default comment fills the localized template with the policy's user name and
            // today's short date; the dialog may replace it.
            string comment = string.Format(AEResourceManager.GetString("tag_column_Comment"), _AEPolicy.UserName, DateTime.Now.ToShortDateString());
            bool allow = true;
            ShowBrowseDialog(ref selection, ref comment, ref allow);
            bool isAlreadyAdded = false;
            
            // An empty selection, such as a cancelled dialog, adds nothing; ShowBrowseDialog's
            // return value is not used for this.
            if (string.IsNullOrEmpty(selection))
                return;

            // The dialog returns several folders in one string separated by "|"; empty parts are
            // dropped.
            string[] folders = selection.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            

            List<PolicyRule> policyFolderRules = new List<PolicyRule>();

            foreach (string folder in folders)
            {
                // The backslash is added before comparing, so "D:\Data" matches an existing
                // "D:\Data\" row. The comparison itself is exact and case-sensitive.
                string path = AddSlashInPath(folder);
                
                bool alreadyExist = false;
                foreach (DataGridViewRow dgvRow in dgvFolders.Rows)
                {
                    if (dgvRow.Cells["Path"].Value.ToString().Equals(path))
                    {
                        alreadyExist = true;
                        isAlreadyAdded = true;
                        break;
                    }
                }
                if (false == alreadyExist)
                {
                    PolicyRule objFolderRule = new PolicyRule();
                    objFolderRule.AddedDate = DateTime.Now;
                    objFolderRule.Allowed = allow;
                    objFolderRule.Comment = comment;
                    objFolderRule.ECLItemId = 0;
                    objFolderRule.FileInformation = null;
                    objFolderRule.FolderPath = path;
                    objFolderRule.RuleId = 0;
                    objFolderRule.RulePattern = (int)RuleTypes.Folder;
                    objFolderRule.Trusted = false;

                    policyFolderRules.Add(objFolderRule);
                    _Policy.FolderRules.Add(objFolderRule);
                }
            }

            // The notice appears only when one folder was chosen and it was already present;
            // duplicates among several chosen folders are skipped without a message.
            if (isAlreadyAdded && folders.Length == 1)
            {
                _OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_ItemAlreadyExist_Message"), AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            AddNewlyAddedRows(policyFolderRules);
        }

        /// <summary>
        /// Calls the native folder browser through BSTR pointers: the comment goes in as a BSTR and
        /// may come back changed, and the selection comes back as a new BSTR. Each returned pointer
        /// is read into a string and then freed with SysFreeString; a zero pointer leaves the ref
        /// argument untouched.
        /// </summary>
        private bool ShowBrowseDialog(ref string o_Selection, ref string o_comment, ref bool o_bAllow)
        {
            
            IntPtr szText = IntPtr.Zero;
            IntPtr comment = Marshal.StringToBSTR(o_comment);
            bool iResult =  AELoadinConstants.BrowseFolders(ref szText, ref comment, ref o_bAllow);
            
            if (szText != IntPtr.Zero)
            {
                o_Selection = Marshal.PtrToStringBSTR(szText);
                AELoadinConstants.SysFreeString(szText);
            }

            if (comment != IntPtr.Zero)
            {
                o_comment = Marshal.PtrToStringBSTR(comment);
                AELoadinConstants.SysFreeString(comment);
            }
            return iResult;
        }

        /// <summary>
        /// On right-click over a row, makes sure the click target is selected, then shows the
        /// context menu at the pointer with only the actions that would change something.
        /// </summary>
        private void dgvFiles_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                int clickedRow = dgvFolders.HitTest(e.X, e.Y).RowIndex;

                // On right click of a non selected row, a single row is selected
                // so that it is easier for the user to understand on which row is he performing the operation
                if (clickedRow != -1 && dgvFolders.SelectedRows != null)
                {
                    bool isSelectedRow = false;
                    foreach (DataGridViewRow r in dgvFolders.SelectedRows)
                    {
                        if (clickedRow == r.Index)
                        {
                            isSelectedRow = true;
                            break;
                        }
                    }
                    // Right-clicking an unselected row replaces the whole selection with that row;
                    // right-clicking inside the selection keeps it.
                    if (!isSelectedRow)
                    {
                        dgvFolders.ClearSelection();
                        dgvFolders.Rows[clickedRow].Selected = true;
                    }
                }

                DataGridView.HitTestInfo hitTest = dgvFolders.HitTest(e.X, e.Y);

                // Code to ensure the right click event occurs on the row only
                if (hitTest.RowIndex != -1)
                {
                    // Since && binds tighter than ||, this reads (a selection of exactly one) or
                    // (all selected rows share one action); then only the opposite action is
                    // shown. A mixed multi-row selection shows both.
                    if (dgvFolders.SelectedRows != null && dgvFolders.SelectedRows.Count == 1 || OnlySingleAction())
                    {
                        bool bIsAllowed = dgvFolders.Rows[dgvFolders.SelectedRows[0].Index].Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow"));
                        dataGridViewContextMenu.Items[0].Visible = bIsAllowed ? false : true;
                        dataGridViewContextMenu.Items[1].Visible = bIsAllowed;
                    }
                    else if (dgvFolders.SelectedRows != null && dgvFolders.SelectedRows.Count > 1)
                    {
                        dataGridViewContextMenu.Items[0].Visible = true;
                        dataGridViewContextMenu.Items[1].Visible = true;
                    }
                    dataGridViewContextMenu.Show(dgvFolders, new Point(e.X, e.Y));
                }
            }
        }

        /// <summary>
        /// Custom-paints the AEAction column (index 3, the fourth tag) as an icon followed by the
        /// action text, with the highlight background on selected rows.
        /// </summary>
        private void dgvFiles_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.ColumnIndex == 3 && e.RowIndex >= 0)
            {
                // Declare the bounding rectangle and a Pen object.
                System.Drawing.Rectangle borderRectangle = e.CellBounds;

                Rectangle newRect = new Rectangle(borderRectangle.X, e.CellBounds.Y, e.CellBounds.Width, e.CellBounds.Height);

                using (Brush gridBrush = new SolidBrush(this.dgvFolders.GridColor),
                            backColorBrush = new SolidBrush(e.CellStyle.BackColor))
                {
                    using (Pen gridLinePen = new Pen(gridBrush))
                    {
                        // Check the row is selected
                        SolidBrush slb = dgvFolders.Rows[e.RowIndex].Selected ? new SolidBrush(SystemColors.Highlight)
                            : new SolidBrush(e.CellStyle.BackColor);
                        e.Graphics.FillRectangle(slb, newRect);
                        if (e.Value != null)
                        {
                            Image imageToDraw = ImageToDraw(e.RowIndex);
                            if (imageToDraw != null)
                            {
                                // The icon sits 3 pixels below the cell top, and the text starts
                                // 24 pixels right of the cell edge to clear it.
                                e.Graphics.DrawImage(imageToDraw, newRect.X, newRect.Y+3);
                            }
                            String stringToDraw = StringToDraw(e.RowIndex);

                            if (false == stringToDraw.Equals("NULL"))
                            {
                                
                                SolidBrush brush = dgvFolders.Rows[e.RowIndex].Selected ? new SolidBrush(Color.White)
                                    : new SolidBrush(Color.Black);
                                e.Graphics.DrawString(stringToDraw, e.CellStyle.Font, brush, newRect.X + 24, newRect.Y + 4, StringFormat.GenericDefault);
                            }

                            // Default painting is suppressed only when both text and icon were
                            // drawn; otherwise the grid also paints the cell its usual way.
                            if (false == stringToDraw.Equals("NULL") && imageToDraw != null)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets every column to 128 pixels and makes Comment the only editable column, so
        /// CellValueChanged and EditingControlShowing in practice see comment edits.
        /// </summary>
        private void FolderDlg_Load(object sender, EventArgs e)
        {
            for (int i = 0; i < dgvFolders.Columns.Count; i++)
            {
                dgvFolders.Columns[i].Width = 128;
                if (dgvFolders.Columns[i].Name.Equals("Comment"))
                {
                    dgvFolders.Columns[i].ReadOnly = false;
                }
                else
                {
                    dgvFolders.Columns[i].ReadOnly = true;
                }
            }
            UpdateButtonsEnabledState();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveFolders();
        }
        
        #endregion
        
        #region IAEConfigFormBase Members

        /// <summary>
        /// These IAEConfigFormBase members always report success; rule changes are written straight
        /// into _Policy as they happen.
        /// </summary>
        public bool SaveConfigSettings()
        {
            return true;
        }

        public bool LoadConfigSettings()
        {
            return true;
        }

        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        public bool IsPageDirty
        {
            get { return _bIsPageDirty; }
            set { _bIsPageDirty = value; }
        }

        #endregion
        #region changes

        /// <summary>
        /// Any change to a cell in a row that has a rule object marks that rule modified and
        /// enables Apply; only the Comment column is copied back, with null stored as an empty
        /// string.
        /// </summary>
        private void dgvFolders_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            PolicyRule objFolderRule = dgvFolders.Rows[e.RowIndex].Cells["RuleObject"].Value as PolicyRule;
            if (objFolderRule != null)
            {
                object value = dgvFolders.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;

                if (dgvFolders.Columns[e.ColumnIndex].Name.Equals("Comment"))
                {
                    objFolderRule.Comment = (value == null) ? "" : value.ToString();
                }
                objFolderRule.IsRuleModified = true;
                _AEPolicy.ApplyEnabled = true;
            }
        }

        /// <summary>
        /// Writes only the folder section of the policy to an XML file through the console.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            _Policy.ToXmlFile(_OwnerConsole, PolicySaveLoadOptions.Folders);
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            // On a successful import the table is emptied and rebuilt from the whole of
            // _Policy.FolderRules; when that list is empty, AddNewlyAddedRows adds nothing and
            // ApplyEnabled is set on the next line anyway.
            if (_Policy.FromXmlFile(_OwnerConsole, _ProductInfo, PolicySaveLoadOptions.Folders))
            {
                BindingSource dataGridBindingSource = dgvFolders.DataSource as BindingSource;
                System.Data.DataTable dataSourceTable = dataGridBindingSource.DataSource as System.Data.DataTable;
                dataSourceTable.Clear();
                AddNewlyAddedRows(_Policy.FolderRules);

                _AEPolicy.ApplyEnabled = true;
            }
        }

        /// <summary>
        /// Caps in-grid text editing at 255 characters; since only Comment is editable, this limits
        /// comments.
        /// </summary>
        private void dgvFolders_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is TextBox)
            {
                (e.Control as TextBox).MaxLength = 255;
            }
        }

        #endregion
    }
}
