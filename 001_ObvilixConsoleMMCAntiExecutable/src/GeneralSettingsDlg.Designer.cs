namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class GeneralSettingsDlg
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
            this.gbLogging = new System.Windows.Forms.GroupBox();
            this.tblLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.txtRollingFileNumber = new System.Windows.Forms.TextBox();
            this.lblRollingFilesize = new System.Windows.Forms.Label();
            this.lblRollingLogFiles = new System.Windows.Forms.Label();
            this.txtRollingFileSize = new System.Windows.Forms.TextBox();
            this.chkLogFile = new System.Windows.Forms.CheckBox();
            this.gbStealthMode = new System.Windows.Forms.GroupBox();
            this.chkHideIcon = new System.Windows.Forms.CheckBox();
            this.chkHideNotif = new System.Windows.Forms.CheckBox();
            this.gbDllExecution = new System.Windows.Forms.GroupBox();
            this.chkMonJAR = new System.Windows.Forms.CheckBox();
            this.chkMonDLL = new System.Windows.Forms.CheckBox();
            this.gbCompatibilityOpt = new System.Windows.Forms.GroupBox();
            this.chkEnableFaveComp = new System.Windows.Forms.CheckBox();
            this.chkEnableDeepFreeze = new System.Windows.Forms.CheckBox();
            this.gbLogging.SuspendLayout();
            this.tblLayoutPanel.SuspendLayout();
            this.gbStealthMode.SuspendLayout();
            this.gbDllExecution.SuspendLayout();
            this.gbCompatibilityOpt.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbLogging
            // 
            this.gbLogging.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbLogging.Controls.Add(this.tblLayoutPanel);
            this.gbLogging.Controls.Add(this.chkLogFile);
            this.gbLogging.Location = new System.Drawing.Point(12, 11);
            this.gbLogging.MinimumSize = new System.Drawing.Size(228, 64);
            this.gbLogging.Name = "gbLogging";
            this.gbLogging.Size = new System.Drawing.Size(677, 76);
            this.gbLogging.TabIndex = 11;
            this.gbLogging.TabStop = false;
            this.gbLogging.Text = "Logging";
            // 
            // tblLayoutPanel
            // 
            this.tblLayoutPanel.AutoSize = true;
            this.tblLayoutPanel.ColumnCount = 4;
            this.tblLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanel.Controls.Add(this.txtRollingFileNumber, 0, 0);
            this.tblLayoutPanel.Controls.Add(this.lblRollingFilesize, 3, 0);
            this.tblLayoutPanel.Controls.Add(this.lblRollingLogFiles, 1, 0);
            this.tblLayoutPanel.Controls.Add(this.txtRollingFileSize, 2, 0);
            this.tblLayoutPanel.Location = new System.Drawing.Point(6, 43);
            this.tblLayoutPanel.Name = "tblLayoutPanel";
            this.tblLayoutPanel.RowCount = 1;
            this.tblLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanel.Size = new System.Drawing.Size(575, 27);
            this.tblLayoutPanel.TabIndex = 18;
            // 
            // txtRollingFileNumber
            // 
            this.txtRollingFileNumber.Location = new System.Drawing.Point(3, 3);
            this.txtRollingFileNumber.MaxLength = 2;
            this.txtRollingFileNumber.Name = "txtRollingFileNumber";
            this.txtRollingFileNumber.Size = new System.Drawing.Size(30, 20);
            this.txtRollingFileNumber.TabIndex = 14;
            this.txtRollingFileNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtRollingFileNumber.TextChanged += new System.EventHandler(this.txtRollingFileNumber_TextChanged);
            this.txtRollingFileNumber.Leave += new System.EventHandler(this.txtRollingFileNumber_Leave);
            this.txtRollingFileNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRollingFileSize_KeyPress);
            // 
            // lblRollingFilesize
            // 
            this.lblRollingFilesize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblRollingFilesize.AutoSize = true;
            this.lblRollingFilesize.Location = new System.Drawing.Point(175, 7);
            this.lblRollingFilesize.Name = "lblRollingFilesize";
            this.lblRollingFilesize.Size = new System.Drawing.Size(140, 13);
            this.lblRollingFilesize.TabIndex = 17;
            this.lblRollingFilesize.Text = "MB, 40 MB total disk space.";
            // 
            // lblRollingLogFiles
            // 
            this.lblRollingLogFiles.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblRollingLogFiles.AutoSize = true;
            this.lblRollingLogFiles.Location = new System.Drawing.Point(39, 7);
            this.lblRollingLogFiles.Name = "lblRollingLogFiles";
            this.lblRollingLogFiles.Size = new System.Drawing.Size(94, 13);
            this.lblRollingLogFiles.TabIndex = 15;
            this.lblRollingLogFiles.Text = "rolling log file, upto";
            // 
            // txtRollingFileSize
            // 
            this.txtRollingFileSize.Location = new System.Drawing.Point(139, 3);
            this.txtRollingFileSize.MaxLength = 2;
            this.txtRollingFileSize.Name = "txtRollingFileSize";
            this.txtRollingFileSize.Size = new System.Drawing.Size(30, 20);
            this.txtRollingFileSize.TabIndex = 16;
            this.txtRollingFileSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtRollingFileSize.TextChanged += new System.EventHandler(this.txtRollingFileSize_TextChanged);
            this.txtRollingFileSize.Leave += new System.EventHandler(this.txtRollingFileSize_Leave);
            this.txtRollingFileSize.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRollingFileSize_KeyPress);
            // 
            // chkLogFile
            // 
            this.chkLogFile.AutoSize = true;
            this.chkLogFile.Location = new System.Drawing.Point(9, 23);
            this.chkLogFile.Name = "chkLogFile";
            this.chkLogFile.Size = new System.Drawing.Size(78, 17);
            this.chkLogFile.TabIndex = 0;
            this.chkLogFile.Text = "Log to File:";
            this.chkLogFile.UseVisualStyleBackColor = true;
            this.chkLogFile.CheckedChanged += new System.EventHandler(this.chkLogFile_CheckedChanged);
            // 
            // gbStealthMode
            // 
            this.gbStealthMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbStealthMode.Controls.Add(this.chkHideIcon);
            this.gbStealthMode.Controls.Add(this.chkHideNotif);
            this.gbStealthMode.Location = new System.Drawing.Point(12, 94);
            this.gbStealthMode.MinimumSize = new System.Drawing.Size(228, 66);
            this.gbStealthMode.Name = "gbStealthMode";
            this.gbStealthMode.Size = new System.Drawing.Size(677, 74);
            this.gbStealthMode.TabIndex = 12;
            this.gbStealthMode.TabStop = false;
            this.gbStealthMode.Text = "Stealth Mode";
            // 
            // chkHideIcon
            // 
            this.chkHideIcon.AutoSize = true;
            this.chkHideIcon.Location = new System.Drawing.Point(9, 46);
            this.chkHideIcon.Name = "chkHideIcon";
            this.chkHideIcon.Size = new System.Drawing.Size(141, 17);
            this.chkHideIcon.TabIndex = 1;
            this.chkHideIcon.Text = "Hide icon on system tray";
            this.chkHideIcon.UseVisualStyleBackColor = true;
            this.chkHideIcon.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkHideNotif
            // 
            this.chkHideNotif.AutoSize = true;
            this.chkHideNotif.Location = new System.Drawing.Point(9, 21);
            this.chkHideNotif.Name = "chkHideNotif";
            this.chkHideNotif.Size = new System.Drawing.Size(104, 17);
            this.chkHideNotif.TabIndex = 0;
            this.chkHideNotif.Text = "Hide Notification";
            this.chkHideNotif.UseVisualStyleBackColor = true;
            this.chkHideNotif.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // gbDllExecution
            // 
            this.gbDllExecution.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbDllExecution.Controls.Add(this.chkMonJAR);
            this.gbDllExecution.Controls.Add(this.chkMonDLL);
            this.gbDllExecution.Location = new System.Drawing.Point(12, 176);
            this.gbDllExecution.MinimumSize = new System.Drawing.Size(228, 49);
            this.gbDllExecution.Name = "gbDllExecution";
            this.gbDllExecution.Size = new System.Drawing.Size(677, 75);
            this.gbDllExecution.TabIndex = 13;
            this.gbDllExecution.TabStop = false;
            this.gbDllExecution.Text = "Advanced Control";
            // 
            // chkMonJAR
            // 
            this.chkMonJAR.AutoSize = true;
            this.chkMonJAR.Location = new System.Drawing.Point(9, 49);
            this.chkMonJAR.Name = "chkMonJAR";
            this.chkMonJAR.Size = new System.Drawing.Size(134, 17);
            this.chkMonJAR.TabIndex = 1;
            this.chkMonJAR.Text = "Monitor &JAR Execution";
            this.chkMonJAR.UseVisualStyleBackColor = true;
            this.chkMonJAR.CheckedChanged += new System.EventHandler(this.chkMonJAR_CheckedChanged);
            // 
            // chkMonDLL
            // 
            this.chkMonDLL.AutoSize = true;
            this.chkMonDLL.Location = new System.Drawing.Point(9, 24);
            this.chkMonDLL.Name = "chkMonDLL";
            this.chkMonDLL.Size = new System.Drawing.Size(134, 17);
            this.chkMonDLL.TabIndex = 0;
            this.chkMonDLL.Text = "Monitor DLL Execution";
            this.chkMonDLL.UseVisualStyleBackColor = true;
            this.chkMonDLL.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // gbCompatibilityOpt
            // 
            this.gbCompatibilityOpt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbCompatibilityOpt.Controls.Add(this.chkEnableFaveComp);
            this.gbCompatibilityOpt.Controls.Add(this.chkEnableDeepFreeze);
            this.gbCompatibilityOpt.Location = new System.Drawing.Point(12, 259);
            this.gbCompatibilityOpt.MinimumSize = new System.Drawing.Size(228, 69);
            this.gbCompatibilityOpt.Name = "gbCompatibilityOpt";
            this.gbCompatibilityOpt.Size = new System.Drawing.Size(677, 74);
            this.gbCompatibilityOpt.TabIndex = 14;
            this.gbCompatibilityOpt.TabStop = false;
            this.gbCompatibilityOpt.Text = "Compatibility Options";
            // 
            // chkEnableFaveComp
            // 
            this.chkEnableFaveComp.AutoSize = true;
            this.chkEnableFaveComp.Location = new System.Drawing.Point(10, 45);
            this.chkEnableFaveComp.Name = "chkEnableFaveComp";
            this.chkEnableFaveComp.Size = new System.Drawing.Size(210, 17);
            this.chkEnableFaveComp.TabIndex = 1;
            this.chkEnableFaveComp.Text = "Enable Obvilix Anti-Virus Compatibility";
            this.chkEnableFaveComp.UseVisualStyleBackColor = true;
            this.chkEnableFaveComp.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkEnableDeepFreeze
            // 
            this.chkEnableDeepFreeze.AutoSize = true;
            this.chkEnableDeepFreeze.Location = new System.Drawing.Point(10, 20);
            this.chkEnableDeepFreeze.Name = "chkEnableDeepFreeze";
            this.chkEnableDeepFreeze.Size = new System.Drawing.Size(184, 17);
            this.chkEnableDeepFreeze.TabIndex = 0;
            this.chkEnableDeepFreeze.Text = "Enable Deep Freeze Compatibility";
            this.chkEnableDeepFreeze.UseVisualStyleBackColor = true;
            this.chkEnableDeepFreeze.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // GeneralSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(702, 413);
            this.ControlBox = false;
            this.Controls.Add(this.gbCompatibilityOpt);
            this.Controls.Add(this.gbDllExecution);
            this.Controls.Add(this.gbStealthMode);
            this.Controls.Add(this.gbLogging);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GeneralSettingsDlg";
            this.Text = "GeneralSettingsDlg";
            this.Load += new System.EventHandler(this.GeneralSettingsDlg_Load);
            this.gbLogging.ResumeLayout(false);
            this.gbLogging.PerformLayout();
            this.tblLayoutPanel.ResumeLayout(false);
            this.tblLayoutPanel.PerformLayout();
            this.gbStealthMode.ResumeLayout(false);
            this.gbStealthMode.PerformLayout();
            this.gbDllExecution.ResumeLayout(false);
            this.gbDllExecution.PerformLayout();
            this.gbCompatibilityOpt.ResumeLayout(false);
            this.gbCompatibilityOpt.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbLogging;
        private System.Windows.Forms.CheckBox chkLogFile;
        private System.Windows.Forms.GroupBox gbStealthMode;
        private System.Windows.Forms.CheckBox chkHideIcon;
        private System.Windows.Forms.CheckBox chkHideNotif;
        private System.Windows.Forms.GroupBox gbDllExecution;
        private System.Windows.Forms.CheckBox chkMonDLL;
        private System.Windows.Forms.GroupBox gbCompatibilityOpt;
        private System.Windows.Forms.CheckBox chkEnableFaveComp;
        private System.Windows.Forms.CheckBox chkEnableDeepFreeze;
        private System.Windows.Forms.Label lblRollingFilesize;
        private System.Windows.Forms.TextBox txtRollingFileSize;
        private System.Windows.Forms.Label lblRollingLogFiles;
        private System.Windows.Forms.TextBox txtRollingFileNumber;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanel;
        private System.Windows.Forms.CheckBox chkMonJAR;
    }
}
