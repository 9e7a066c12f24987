namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class AddFilesPublishers
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddFilesPublishers));
            this.btnAdd = new System.Windows.Forms.Button();
            this.gbAddFilesPublishers = new System.Windows.Forms.GroupBox();
            this.clbPublishers = new System.Windows.Forms.CheckedListBox();
            this.linklblManageCentralList = new System.Windows.Forms.LinkLabel();
            this.lblDescription1 = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.tvPublishers = new ThreeStateTreeViewControl();
            this.cmbAEAction = new System.Windows.Forms.ComboBox();
            this.lblAddAs = new System.Windows.Forms.Label();
            this.txtSearchText = new DataGridViewAutoFilter.SearchTextBox();
            this.dgvCentralList = new System.Windows.Forms.DataGridView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbAddFilesPublishers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCentralList)).BeginInit();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnAdd.Enabled = false;
            this.btnAdd.Location = new System.Drawing.Point(488, 388);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 6;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // gbAddFilesPublishers
            // 
            this.gbAddFilesPublishers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbAddFilesPublishers.Controls.Add(this.clbPublishers);
            this.gbAddFilesPublishers.Controls.Add(this.linklblManageCentralList);
            this.gbAddFilesPublishers.Controls.Add(this.lblDescription1);
            this.gbAddFilesPublishers.Controls.Add(this.lblDescription);
            this.gbAddFilesPublishers.Controls.Add(this.tvPublishers);
            this.gbAddFilesPublishers.Controls.Add(this.cmbAEAction);
            this.gbAddFilesPublishers.Controls.Add(this.lblAddAs);
            this.gbAddFilesPublishers.Controls.Add(this.txtSearchText);
            this.gbAddFilesPublishers.Controls.Add(this.dgvCentralList);
            this.gbAddFilesPublishers.Location = new System.Drawing.Point(16, 8);
            this.gbAddFilesPublishers.Name = "gbAddFilesPublishers";
            this.gbAddFilesPublishers.Size = new System.Drawing.Size(630, 374);
            this.gbAddFilesPublishers.TabIndex = 5;
            this.gbAddFilesPublishers.TabStop = false;
            this.gbAddFilesPublishers.Text = "Files";
            // 
            // clbPublishers
            // 
            this.clbPublishers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.clbPublishers.CheckOnClick = true;
            this.clbPublishers.FormattingEnabled = true;
            this.clbPublishers.Location = new System.Drawing.Point(20, 67);
            this.clbPublishers.Name = "clbPublishers";
            this.clbPublishers.Size = new System.Drawing.Size(594, 274);
            this.clbPublishers.TabIndex = 49;
            this.clbPublishers.MouseUp += new System.Windows.Forms.MouseEventHandler(this.clbPublishers_MouseUp);
            this.clbPublishers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.clbPublishers_KeyUp);
            // 
            // linklblManageCentralList
            // 
            this.linklblManageCentralList.AutoSize = true;
            this.linklblManageCentralList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linklblManageCentralList.Location = new System.Drawing.Point(198, 44);
            this.linklblManageCentralList.Name = "linklblManageCentralList";
            this.linklblManageCentralList.Size = new System.Drawing.Size(143, 13);
            this.linklblManageCentralList.TabIndex = 48;
            this.linklblManageCentralList.TabStop = true;
            this.linklblManageCentralList.Text = "[Manage Central Control List]";
            this.linklblManageCentralList.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linklblManageCentralList_LinkClicked);
            // 
            // lblDescription1
            // 
            this.lblDescription1.AutoSize = true;
            this.lblDescription1.Location = new System.Drawing.Point(20, 44);
            this.lblDescription1.Name = "lblDescription1";
            this.lblDescription1.Size = new System.Drawing.Size(172, 13);
            this.lblDescription1.TabIndex = 47;
            this.lblDescription1.Text = "If you want to add or remove items,";
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(20, 15);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(438, 28);
            this.lblDescription.TabIndex = 46;
            this.lblDescription.Text = "Use the list below to add granular applicaiton control capabilities to a Policy.\r\n";
            // 
            // tvPublishers
            // 
            this.tvPublishers.CheckBoxes = true;
            this.tvPublishers.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.tvPublishers.Location = new System.Drawing.Point(20, 67);
            this.tvPublishers.Name = "tvPublishers";
            this.tvPublishers.Size = new System.Drawing.Size(594, 270);
            this.tvPublishers.TabIndex = 45;
            this.tvPublishers.Visible = false;
            // 
            // cmbAEAction
            // 
            this.cmbAEAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbAEAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAEAction.FormattingEnabled = true;
            this.cmbAEAction.Location = new System.Drawing.Point(103, 344);
            this.cmbAEAction.Name = "cmbAEAction";
            this.cmbAEAction.Size = new System.Drawing.Size(79, 21);
            this.cmbAEAction.TabIndex = 44;
            // 
            // lblAddAs
            // 
            this.lblAddAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblAddAs.AutoSize = true;
            this.lblAddAs.Location = new System.Drawing.Point(20, 347);
            this.lblAddAs.Name = "lblAddAs";
            this.lblAddAs.Size = new System.Drawing.Size(47, 13);
            this.lblAddAs.TabIndex = 43;
            this.lblAddAs.Text = "Add As :";
            // 
            // txtSearchText
            // 
            this.txtSearchText.ActiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSearchText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearchText.BackColor = System.Drawing.SystemColors.Window;
            this.txtSearchText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSearchText.ForeColor = System.Drawing.SystemColors.GrayText;
            this.txtSearchText.InactiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.txtSearchText.Location = new System.Drawing.Point(464, 38);
            this.txtSearchText.Name = "txtSearchText";
            this.txtSearchText.Size = new System.Drawing.Size(150, 20);
            this.txtSearchText.TabIndex = 39;
            // 
            // dgvCentralList
            // 
            this.dgvCentralList.AllowUserToAddRows = false;
            this.dgvCentralList.AllowUserToOrderColumns = true;
            this.dgvCentralList.AllowUserToResizeRows = false;
            this.dgvCentralList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvCentralList.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvCentralList.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvCentralList.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvCentralList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCentralList.Location = new System.Drawing.Point(20, 67);
            this.dgvCentralList.Name = "dgvCentralList";
            this.dgvCentralList.ReadOnly = true;
            this.dgvCentralList.RowHeadersVisible = false;
            this.dgvCentralList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvCentralList.Size = new System.Drawing.Size(594, 270);
            this.dgvCentralList.TabIndex = 38;
            this.dgvCentralList.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgvCentralList_DataBindingComplete);
            this.dgvCentralList.DataSourceChanged += new System.EventHandler(this.dgvCentralList_DataSourceChanged);
            this.dgvCentralList.SelectionChanged += new System.EventHandler(this.dgvCentralList_SelectionChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(571, 388);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // AddFilesPublishers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(658, 423);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.gbAddFilesPublishers);
            this.Controls.Add(this.btnCancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(674, 461);
            this.Name = "AddFilesPublishers";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AddFilles";
            this.Load += new System.EventHandler(this.AddFiles_Load);
            this.gbAddFilesPublishers.ResumeLayout(false);
            this.gbAddFilesPublishers.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCentralList)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.GroupBox gbAddFilesPublishers;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.DataGridView dgvCentralList;
        private DataGridViewAutoFilter.SearchTextBox txtSearchText;
        private System.Windows.Forms.ComboBox cmbAEAction;
        private System.Windows.Forms.Label lblAddAs;
        private ThreeStateTreeViewControl tvPublishers;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Label lblDescription1;
        private System.Windows.Forms.LinkLabel linklblManageCentralList;
        private System.Windows.Forms.CheckedListBox clbPublishers;
    }
}
