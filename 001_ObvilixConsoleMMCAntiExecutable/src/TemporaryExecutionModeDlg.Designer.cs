namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class TemporaryExecutionModeDlg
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
            this.gbTempExeMode = new System.Windows.Forms.GroupBox();
            this.lblTotalSizeInMB = new System.Windows.Forms.Label();
            this.tblLayoutPanelLog = new System.Windows.Forms.TableLayoutPanel();
            this.chkTEM = new System.Windows.Forms.CheckBox();
            this.txtTEMRollingFiles = new System.Windows.Forms.TextBox();
            this.lblMBEach = new System.Windows.Forms.Label();
            this.txtTEMRollingFilesLimit = new System.Windows.Forms.TextBox();
            this.lblRollingLog = new System.Windows.Forms.Label();
            this.tblLayoutPanelTEMUser = new System.Windows.Forms.TableLayoutPanel();
            this.chkAccessTEM = new System.Windows.Forms.CheckBox();
            this.cmbExecutionMode = new System.Windows.Forms.ComboBox();
            this.gbTempExeMode.SuspendLayout();
            this.tblLayoutPanelLog.SuspendLayout();
            this.tblLayoutPanelTEMUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbTempExeMode
            // 
            this.gbTempExeMode.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbTempExeMode.Controls.Add(this.lblTotalSizeInMB);
            this.gbTempExeMode.Controls.Add(this.tblLayoutPanelLog);
            this.gbTempExeMode.Controls.Add(this.tblLayoutPanelTEMUser);
            this.gbTempExeMode.Location = new System.Drawing.Point(12, 9);
            this.gbTempExeMode.Name = "gbTempExeMode";
            this.gbTempExeMode.Size = new System.Drawing.Size(678, 413);
            this.gbTempExeMode.TabIndex = 10;
            this.gbTempExeMode.TabStop = false;
            this.gbTempExeMode.Text = "Temporary Execution Mode";
            // 
            // lblTotalSizeInMB
            // 
            this.lblTotalSizeInMB.AutoSize = true;
            this.lblTotalSizeInMB.Location = new System.Drawing.Point(38, 102);
            this.lblTotalSizeInMB.Name = "lblTotalSizeInMB";
            this.lblTotalSizeInMB.Size = new System.Drawing.Size(117, 13);
            this.lblTotalSizeInMB.TabIndex = 19;
            this.lblTotalSizeInMB.Text = "{0} MB total disk space";
            // 
            // tblLayoutPanelLog
            // 
            this.tblLayoutPanelLog.AutoSize = true;
            this.tblLayoutPanelLog.ColumnCount = 5;
            this.tblLayoutPanelLog.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelLog.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelLog.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelLog.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelLog.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelLog.Controls.Add(this.chkTEM, 0, 0);
            this.tblLayoutPanelLog.Controls.Add(this.txtTEMRollingFiles, 1, 0);
            this.tblLayoutPanelLog.Controls.Add(this.lblMBEach, 4, 0);
            this.tblLayoutPanelLog.Controls.Add(this.txtTEMRollingFilesLimit, 3, 0);
            this.tblLayoutPanelLog.Controls.Add(this.lblRollingLog, 2, 0);
            this.tblLayoutPanelLog.Location = new System.Drawing.Point(17, 71);
            this.tblLayoutPanelLog.Name = "tblLayoutPanelLog";
            this.tblLayoutPanelLog.RowCount = 1;
            this.tblLayoutPanelLog.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanelLog.Size = new System.Drawing.Size(628, 28);
            this.tblLayoutPanelLog.TabIndex = 18;
            // 
            // chkTEM
            // 
            this.chkTEM.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkTEM.AutoSize = true;
            this.chkTEM.Location = new System.Drawing.Point(3, 5);
            this.chkTEM.Name = "chkTEM";
            this.chkTEM.Size = new System.Drawing.Size(207, 17);
            this.chkTEM.TabIndex = 0;
            this.chkTEM.Text = "Temporary Execution mode log limit of ";
            this.chkTEM.UseVisualStyleBackColor = true;
            this.chkTEM.CheckedChanged += new System.EventHandler(this.chkTEM_CheckedChanged);
            // 
            // txtTEMRollingFiles
            // 
            this.txtTEMRollingFiles.Location = new System.Drawing.Point(216, 3);
            this.txtTEMRollingFiles.MaxLength = 2;
            this.txtTEMRollingFiles.Name = "txtTEMRollingFiles";
            this.txtTEMRollingFiles.Size = new System.Drawing.Size(36, 20);
            this.txtTEMRollingFiles.TabIndex = 1;
            this.txtTEMRollingFiles.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtTEMRollingFiles.TextChanged += new System.EventHandler(this.txtTEMRollingFiles_TextChanged);
            this.txtTEMRollingFiles.Leave += new System.EventHandler(this.txtTEMRollingFiles_Leave);
            this.txtTEMRollingFiles.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtTEMRollingFiles_KeyPress);
            // 
            // lblMBEach
            // 
            this.lblMBEach.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblMBEach.AutoSize = true;
            this.lblMBEach.Location = new System.Drawing.Point(404, 7);
            this.lblMBEach.Name = "lblMBEach";
            this.lblMBEach.Size = new System.Drawing.Size(26, 13);
            this.lblMBEach.TabIndex = 16;
            this.lblMBEach.Text = "MB,";
            // 
            // txtTEMRollingFilesLimit
            // 
            this.txtTEMRollingFilesLimit.Location = new System.Drawing.Point(369, 3);
            this.txtTEMRollingFilesLimit.MaxLength = 2;
            this.txtTEMRollingFilesLimit.Name = "txtTEMRollingFilesLimit";
            this.txtTEMRollingFilesLimit.Size = new System.Drawing.Size(29, 20);
            this.txtTEMRollingFilesLimit.TabIndex = 2;
            this.txtTEMRollingFilesLimit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtTEMRollingFilesLimit.TextChanged += new System.EventHandler(this.txtTEMRollingFilesLimit_TextChanged);
            this.txtTEMRollingFilesLimit.Leave += new System.EventHandler(this.txtTEMRollingFilesLimit_Leave);
            this.txtTEMRollingFilesLimit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtTEMRollingFiles_KeyPress);
            // 
            // lblRollingLog
            // 
            this.lblRollingLog.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblRollingLog.AutoSize = true;
            this.lblRollingLog.Location = new System.Drawing.Point(258, 7);
            this.lblRollingLog.Name = "lblRollingLog";
            this.lblRollingLog.Size = new System.Drawing.Size(105, 13);
            this.lblRollingLog.TabIndex = 15;
            this.lblRollingLog.Text = "rolling log files, up to ";
            // 
            // tblLayoutPanelTEMUser
            // 
            this.tblLayoutPanelTEMUser.AutoSize = true;
            this.tblLayoutPanelTEMUser.ColumnCount = 2;
            this.tblLayoutPanelTEMUser.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelTEMUser.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelTEMUser.Controls.Add(this.chkAccessTEM, 0, 0);
            this.tblLayoutPanelTEMUser.Controls.Add(this.cmbExecutionMode, 1, 0);
            this.tblLayoutPanelTEMUser.Location = new System.Drawing.Point(17, 35);
            this.tblLayoutPanelTEMUser.Name = "tblLayoutPanelTEMUser";
            this.tblLayoutPanelTEMUser.RowCount = 1;
            this.tblLayoutPanelTEMUser.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanelTEMUser.Size = new System.Drawing.Size(641, 28);
            this.tblLayoutPanelTEMUser.TabIndex = 17;
            // 
            // chkAccessTEM
            // 
            this.chkAccessTEM.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkAccessTEM.AutoSize = true;
            this.chkAccessTEM.Location = new System.Drawing.Point(3, 5);
            this.chkAccessTEM.Name = "chkAccessTEM";
            this.chkAccessTEM.Size = new System.Drawing.Size(326, 17);
            this.chkAccessTEM.TabIndex = 3;
            this.chkAccessTEM.Text = "The following users have access to Temporary Execution Mode";
            this.chkAccessTEM.UseVisualStyleBackColor = true;
            this.chkAccessTEM.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // cmbExecutionMode
            // 
            this.cmbExecutionMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExecutionMode.FormattingEnabled = true;
            this.cmbExecutionMode.Location = new System.Drawing.Point(335, 3);
            this.cmbExecutionMode.Name = "cmbExecutionMode";
            this.cmbExecutionMode.Size = new System.Drawing.Size(197, 21);
            this.cmbExecutionMode.TabIndex = 4;
            this.cmbExecutionMode.SelectedIndexChanged += new System.EventHandler(this.cmbExecutionMode_SelectedIndexChanged);
            // 
            // TemporaryExecutionModeDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(702, 439);
            this.ControlBox = false;
            this.Controls.Add(this.gbTempExeMode);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TemporaryExecutionModeDlg";
            this.Text = "TemporaryExecutionModeDlg";
            this.Load += new System.EventHandler(this.TemporaryExecutionModeDlg_Load);
            this.gbTempExeMode.ResumeLayout(false);
            this.gbTempExeMode.PerformLayout();
            this.tblLayoutPanelLog.ResumeLayout(false);
            this.tblLayoutPanelLog.PerformLayout();
            this.tblLayoutPanelTEMUser.ResumeLayout(false);
            this.tblLayoutPanelTEMUser.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbTempExeMode;
        private System.Windows.Forms.TextBox txtTEMRollingFilesLimit;
        private System.Windows.Forms.Label lblMBEach;
        private System.Windows.Forms.Label lblRollingLog;
        private System.Windows.Forms.TextBox txtTEMRollingFiles;
        private System.Windows.Forms.CheckBox chkTEM;
        private System.Windows.Forms.ComboBox cmbExecutionMode;
        private System.Windows.Forms.CheckBox chkAccessTEM;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelLog;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelTEMUser;
        private System.Windows.Forms.Label lblTotalSizeInMB;
    }
}
