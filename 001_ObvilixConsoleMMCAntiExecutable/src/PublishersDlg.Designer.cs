namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class PublishersDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbPublishers = new System.Windows.Forms.GroupBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.lblDescription = new System.Windows.Forms.Label();
            this.txtSearchText = new DataGridViewAutoFilter.SearchTextBox();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.tvPublishers = new Obvilix.Console.MMC.AntiExecutable.ThreeStateTreeViewControl();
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
            this.gbPublishers.Controls.Add(this.btnRemove);
            this.gbPublishers.Location = new System.Drawing.Point(12, 9);
            this.gbPublishers.Name = "gbPublishers";
            this.gbPublishers.Size = new System.Drawing.Size(677, 403);
            this.gbPublishers.TabIndex = 15;
            this.gbPublishers.TabStop = false;
            this.gbPublishers.Text = "Publishers";
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnImport.Location = new System.Drawing.Point(178, 367);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(75, 23);
            this.btnImport.TabIndex = 17;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnExport.Location = new System.Drawing.Point(261, 367);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 16;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(16, 20);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(356, 27);
            this.lblDescription.TabIndex = 9;
            this.lblDescription.Text = "Select a specific publisher detail to allow its execution within a policy. Unche" +
                "cked items will be ignored.";
            // 
            // txtSearchText
            // 
            this.txtSearchText.ActiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSearchText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearchText.BackColor = System.Drawing.SystemColors.Window;
            this.txtSearchText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSearchText.ForeColor = System.Drawing.SystemColors.GrayText;
            this.txtSearchText.InactiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.txtSearchText.Location = new System.Drawing.Point(512, 22);
            this.txtSearchText.Name = "txtSearchText";
            this.txtSearchText.Size = new System.Drawing.Size(150, 20);
            this.txtSearchText.TabIndex = 7;
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemove.Location = new System.Drawing.Point(97, 367);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAdd.Location = new System.Drawing.Point(28, 376);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // tvPublishers
            // 
            this.tvPublishers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvPublishers.CheckBoxes = true;
            this.tvPublishers.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.tvPublishers.Location = new System.Drawing.Point(15, 53);
            this.tvPublishers.Name = "tvPublishers";
            this.tvPublishers.Size = new System.Drawing.Size(646, 305);
            this.tvPublishers.TabIndex = 8;
            this.tvPublishers.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvPublishers_AfterCheck);
            this.tvPublishers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPublishers_AfterSelect);
            this.tvPublishers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tvPublishers_KeyUp);
            // 
            // PublishersDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(702, 439);
            this.ControlBox = false;
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.gbPublishers);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PublishersDlg";
            this.Text = "PublishersDlg";
            this.gbPublishers.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbPublishers;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        
        private DataGridViewAutoFilter.SearchTextBox txtSearchText;
        private ThreeStateTreeViewControl tvPublishers;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnExport;

    }
}
