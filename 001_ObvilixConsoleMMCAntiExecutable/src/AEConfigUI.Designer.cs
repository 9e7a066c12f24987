using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using System.Drawing;
using Obvilix.Console.MMCClient;

namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class AEConfigUI
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AEConfigUI));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.tabControl_AE = new System.Windows.Forms.TabControl();
            this.tabPage_Status = new System.Windows.Forms.TabPage();
            this.groupBox_Protection = new System.Windows.Forms.GroupBox();
            this.radBtnMaintenanceMode = new System.Windows.Forms.RadioButton();
            this.comBox_Interval = new System.Windows.Forms.ComboBox();
            this.comBox_Units = new System.Windows.Forms.ComboBox();
            this.chk_Reminder = new System.Windows.Forms.CheckBox();
            this.radbtn_Off = new System.Windows.Forms.RadioButton();
            this.radbtn_On = new System.Windows.Forms.RadioButton();
            this.groupBox_About = new System.Windows.Forms.GroupBox();
            this.linkLabel_Update = new System.Windows.Forms.LinkLabel();
            this.picBox_AboutAE = new System.Windows.Forms.PictureBox();
            this.lbl_ValidUntil = new System.Windows.Forms.Label();
            this.txtBox_LicenseKey = new System.Windows.Forms.TextBox();
            this.lbl_LicKey = new System.Windows.Forms.Label();
            this.lbl_NewVersion = new System.Windows.Forms.Label();
            this.lbl_Version = new System.Windows.Forms.Label();
            this.lbl_Ver = new System.Windows.Forms.Label();
            this.lbl_ProdName = new System.Windows.Forms.Label();
            this.lbl_Product = new System.Windows.Forms.Label();
            this.tabPage_ExecutionControlList = new System.Windows.Forms.TabPage();
            this.tblLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.rdbShowPublishers = new System.Windows.Forms.RadioButton();
            this.rdbShowFiles = new System.Windows.Forms.RadioButton();
            this.lblEntries = new System.Windows.Forms.Label();
            this.rdbFolders = new System.Windows.Forms.RadioButton();
            this.btnIdentifile = new System.Windows.Forms.Button();
            this.btnBlock = new System.Windows.Forms.Button();
            this.btnAllow = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.cmbViewEntries = new System.Windows.Forms.ComboBox();
            this.lblView = new System.Windows.Forms.Label();
            this.dgvFiles = new System.Windows.Forms.DataGridView();
            this.tvPublishers = new System.Windows.Forms.TreeView();
            this.txtSearchText = new DataGridViewAutoFilter.SearchTextBox();
            this.tabPage_Users = new System.Windows.Forms.TabPage();
            this.groupBox_Passwords = new System.Windows.Forms.GroupBox();
            this.groupBox_AETUsers = new System.Windows.Forms.GroupBox();
            this.lbl_TUserConfirmPWD = new System.Windows.Forms.Label();
            this.txtBox_TUserConfirmPwd = new System.Windows.Forms.TextBox();
            this.lbl_TUserNewPWD = new System.Windows.Forms.Label();
            this.txtBox_TUserNewPwd = new System.Windows.Forms.TextBox();
            this.chk_TUserPwd = new System.Windows.Forms.CheckBox();
            this.groupBox_AEAdmins = new System.Windows.Forms.GroupBox();
            this.lbl_AdminConfirmPWD = new System.Windows.Forms.Label();
            this.txtBox_AdminConfirmPwd = new System.Windows.Forms.TextBox();
            this.lbl_AdminNewPWD = new System.Windows.Forms.Label();
            this.txtBox_AdminNewPwd = new System.Windows.Forms.TextBox();
            this.chk_AdminPwd = new System.Windows.Forms.CheckBox();
            this.groupBox_Gruops = new System.Windows.Forms.GroupBox();
            this.lstView_AEUsers = new System.Windows.Forms.ListView();
            this.columnAEAdmins = (new System.Windows.Forms.ColumnHeader("(none)"));
            this.columnAETUsers = new System.Windows.Forms.ColumnHeader();
            this.columnFirst = new System.Windows.Forms.ColumnHeader();
            this.btn_RemoveUser = new System.Windows.Forms.Button();
            this.btn_AddUsers = new System.Windows.Forms.Button();
            this.tabPage_TEMode = new System.Windows.Forms.TabPage();
            this.lbl_logFileSize = new System.Windows.Forms.Label();
            this.txtbx_logFileSize = new System.Windows.Forms.TextBox();
            this.lbl_logfiles = new System.Windows.Forms.Label();
            this.txtbx_logFiles = new System.Windows.Forms.TextBox();
            this.checkbx_LogFiles = new System.Windows.Forms.CheckBox();
            this.comboBox_UserAccess = new System.Windows.Forms.ComboBox();
            this.checkbx_UsrAccess = new System.Windows.Forms.CheckBox();
            this.tabPage_Notifications = new System.Windows.Forms.TabPage();
            this.grpbx_MonitorDll = new System.Windows.Forms.GroupBox();
            this.chkbx_MonitorJAR = new System.Windows.Forms.CheckBox();
            this.chkbx_MonitorDll = new System.Windows.Forms.CheckBox();
            this.groupBox_DFreezeCompatibility = new System.Windows.Forms.GroupBox();
            this.checkBox_FAVCompatibility = new System.Windows.Forms.CheckBox();
            this.checkBox_DFreezeCompatibility = new System.Windows.Forms.CheckBox();
            this.groupBox_StealthMode = new System.Windows.Forms.GroupBox();
            this.checkBox_HideIconSystray = new System.Windows.Forms.CheckBox();
            this.checkBox_HideNotification = new System.Windows.Forms.CheckBox();
            this.groupBox_Alerts = new System.Windows.Forms.GroupBox();
            this.txtBox_BlackListViolationMsg = new System.Windows.Forms.TextBox();
            this.lbl_BlackListViolMsg = new System.Windows.Forms.Label();
            this.btn_Change = new System.Windows.Forms.Button();
            this.lbl_WhiteListViolMsg = new System.Windows.Forms.Label();
            this.lbl_Image = new System.Windows.Forms.Label();
            this.txtBox_WhiteListViolationMsg = new System.Windows.Forms.TextBox();
            this.picBox_AlertImage = new System.Windows.Forms.PictureBox();
            this.groupBox_Logging = new System.Windows.Forms.GroupBox();
            this.lbl_LogFilePath = new System.Windows.Forms.Label();
            this.chk_LogState = new System.Windows.Forms.CheckBox();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_Apply = new System.Windows.Forms.Button();
            this.btn_Help = new System.Windows.Forms.Button();
            this.btn_Retrieve = new System.Windows.Forms.Button();
            this.groupBox_Status = new System.Windows.Forms.GroupBox();
            this.lbl_ActionsStatusMessage = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.tabControl_AE.SuspendLayout();
            this.tabPage_Status.SuspendLayout();
            this.groupBox_Protection.SuspendLayout();
            this.groupBox_About.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox_AboutAE)).BeginInit();
            this.tabPage_ExecutionControlList.SuspendLayout();
            this.tblLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles)).BeginInit();
            this.tabPage_Users.SuspendLayout();
            this.groupBox_Passwords.SuspendLayout();
            this.groupBox_AETUsers.SuspendLayout();
            this.groupBox_AEAdmins.SuspendLayout();
            this.groupBox_Gruops.SuspendLayout();
            this.tabPage_TEMode.SuspendLayout();
            this.tabPage_Notifications.SuspendLayout();
            this.grpbx_MonitorDll.SuspendLayout();
            this.groupBox_DFreezeCompatibility.SuspendLayout();
            this.groupBox_StealthMode.SuspendLayout();
            this.groupBox_Alerts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox_AlertImage)).BeginInit();
            this.groupBox_Logging.SuspendLayout();
            this.groupBox_Status.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_Ok
            // 
            resources.ApplyResources(this.btn_Ok, "btn_Ok");
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // tabControl_AE
            // 
            this.tabControl_AE.Controls.Add(this.tabPage_Status);
            this.tabControl_AE.Controls.Add(this.tabPage_ExecutionControlList);
            this.tabControl_AE.Controls.Add(this.tabPage_Users);
            this.tabControl_AE.Controls.Add(this.tabPage_TEMode);
            this.tabControl_AE.Controls.Add(this.tabPage_Notifications);
            resources.ApplyResources(this.tabControl_AE, "tabControl_AE");
            this.tabControl_AE.Name = "tabControl_AE";
            this.tabControl_AE.SelectedIndex = 0;
            this.tabControl_AE.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl_AE_Selecting);
            this.tabControl_AE.SelectedIndexChanged += new System.EventHandler(this.tabControl_AE_SelectedIndexChanged);
            // 
            // tabPage_Status
            // 
            this.tabPage_Status.Controls.Add(this.groupBox_Protection);
            this.tabPage_Status.Controls.Add(this.groupBox_About);
            resources.ApplyResources(this.tabPage_Status, "tabPage_Status");
            this.tabPage_Status.Name = "tabPage_Status";
            this.tabPage_Status.UseVisualStyleBackColor = true;
            // 
            // groupBox_Protection
            // 
            this.groupBox_Protection.Controls.Add(this.radBtnMaintenanceMode);
            this.groupBox_Protection.Controls.Add(this.comBox_Interval);
            this.groupBox_Protection.Controls.Add(this.comBox_Units);
            this.groupBox_Protection.Controls.Add(this.chk_Reminder);
            this.groupBox_Protection.Controls.Add(this.radbtn_Off);
            this.groupBox_Protection.Controls.Add(this.radbtn_On);
            resources.ApplyResources(this.groupBox_Protection, "groupBox_Protection");
            this.groupBox_Protection.Name = "groupBox_Protection";
            this.groupBox_Protection.TabStop = false;
            // 
            // radBtnMaintenanceMode
            // 
            resources.ApplyResources(this.radBtnMaintenanceMode, "radBtnMaintenanceMode");
            this.radBtnMaintenanceMode.Name = "radBtnMaintenanceMode";
            this.radBtnMaintenanceMode.TabStop = true;
            this.radBtnMaintenanceMode.UseVisualStyleBackColor = true;
            this.radBtnMaintenanceMode.Click += new System.EventHandler(this.radBtnMaintenanceMode_Click);
            // 
            // comBox_Interval
            // 
            this.comBox_Interval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comBox_Interval.FormattingEnabled = true;
            resources.ApplyResources(this.comBox_Interval, "comBox_Interval");
            this.comBox_Interval.Name = "comBox_Interval";
            this.comBox_Interval.SelectionChangeCommitted += new System.EventHandler(this.comBox_Interval_SelectionChangeCommitted);
            // 
            // comBox_Units
            // 
            this.comBox_Units.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comBox_Units.FormattingEnabled = true;
            resources.ApplyResources(this.comBox_Units, "comBox_Units");
            this.comBox_Units.Name = "comBox_Units";
            this.comBox_Units.SelectionChangeCommitted += new System.EventHandler(this.comBox_Units_SelectionChangeCommitted);
            this.comBox_Units.SelectedIndexChanged += new System.EventHandler(this.comBox_Units_SelectedIndexChanged);
            // 
            // chk_Reminder
            // 
            resources.ApplyResources(this.chk_Reminder, "chk_Reminder");
            this.chk_Reminder.Name = "chk_Reminder";
            this.chk_Reminder.UseVisualStyleBackColor = true;
            this.chk_Reminder.Click += new System.EventHandler(this.chk_Reminder_Click);
            // 
            // radbtn_Off
            // 
            resources.ApplyResources(this.radbtn_Off, "radbtn_Off");
            this.radbtn_Off.Name = "radbtn_Off";
            this.radbtn_Off.TabStop = true;
            this.radbtn_Off.UseVisualStyleBackColor = true;
            this.radbtn_Off.Click += new System.EventHandler(this.radbtn_Off_Click);
            // 
            // radbtn_On
            // 
            resources.ApplyResources(this.radbtn_On, "radbtn_On");
            this.radbtn_On.Name = "radbtn_On";
            this.radbtn_On.TabStop = true;
            this.radbtn_On.UseVisualStyleBackColor = true;
            this.radbtn_On.Click += new System.EventHandler(this.radbtn_On_Click);
            // 
            // groupBox_About
            // 
            this.groupBox_About.Controls.Add(this.linkLabel_Update);
            this.groupBox_About.Controls.Add(this.picBox_AboutAE);
            this.groupBox_About.Controls.Add(this.lbl_ValidUntil);
            this.groupBox_About.Controls.Add(this.txtBox_LicenseKey);
            this.groupBox_About.Controls.Add(this.lbl_LicKey);
            this.groupBox_About.Controls.Add(this.lbl_NewVersion);
            this.groupBox_About.Controls.Add(this.lbl_Version);
            this.groupBox_About.Controls.Add(this.lbl_Ver);
            this.groupBox_About.Controls.Add(this.lbl_ProdName);
            this.groupBox_About.Controls.Add(this.lbl_Product);
            resources.ApplyResources(this.groupBox_About, "groupBox_About");
            this.groupBox_About.Name = "groupBox_About";
            this.groupBox_About.TabStop = false;
            // 
            // linkLabel_Update
            // 
            resources.ApplyResources(this.linkLabel_Update, "linkLabel_Update");
            this.linkLabel_Update.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabel_Update.Name = "linkLabel_Update";
            this.linkLabel_Update.TabStop = true;
            this.linkLabel_Update.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_Update_LinkClicked);
            // 
            // picBox_AboutAE
            // 
            resources.ApplyResources(this.picBox_AboutAE, "picBox_AboutAE");
            this.picBox_AboutAE.Name = "picBox_AboutAE";
            this.picBox_AboutAE.TabStop = false;
            this.picBox_AboutAE.Click += new System.EventHandler(this.picBox_About_Clicked);
            // 
            // lbl_ValidUntil
            // 
            resources.ApplyResources(this.lbl_ValidUntil, "lbl_ValidUntil");
            this.lbl_ValidUntil.Name = "lbl_ValidUntil";
            // 
            // txtBox_LicenseKey
            // 
            resources.ApplyResources(this.txtBox_LicenseKey, "txtBox_LicenseKey");
            this.txtBox_LicenseKey.Name = "txtBox_LicenseKey";
            this.txtBox_LicenseKey.ReadOnly = true;
            this.txtBox_LicenseKey.TabStop = false;
            // 
            // lbl_LicKey
            // 
            resources.ApplyResources(this.lbl_LicKey, "lbl_LicKey");
            this.lbl_LicKey.Name = "lbl_LicKey";
            // 
            // lbl_NewVersion
            // 
            resources.ApplyResources(this.lbl_NewVersion, "lbl_NewVersion");
            this.lbl_NewVersion.Name = "lbl_NewVersion";
            // 
            // lbl_Version
            // 
            resources.ApplyResources(this.lbl_Version, "lbl_Version");
            this.lbl_Version.Name = "lbl_Version";
            // 
            // lbl_Ver
            // 
            resources.ApplyResources(this.lbl_Ver, "lbl_Ver");
            this.lbl_Ver.Name = "lbl_Ver";
            // 
            // lbl_ProdName
            // 
            resources.ApplyResources(this.lbl_ProdName, "lbl_ProdName");
            this.lbl_ProdName.Name = "lbl_ProdName";
            // 
            // lbl_Product
            // 
            resources.ApplyResources(this.lbl_Product, "lbl_Product");
            this.lbl_Product.Name = "lbl_Product";
            // 
            // tabPage_ExecutionControlList
            // 
            this.tabPage_ExecutionControlList.Controls.Add(this.tblLayoutPanel);
            this.tabPage_ExecutionControlList.Controls.Add(this.lblEntries);
            this.tabPage_ExecutionControlList.Controls.Add(this.rdbFolders);
            this.tabPage_ExecutionControlList.Controls.Add(this.btnIdentifile);
            this.tabPage_ExecutionControlList.Controls.Add(this.btnBlock);
            this.tabPage_ExecutionControlList.Controls.Add(this.btnAllow);
            this.tabPage_ExecutionControlList.Controls.Add(this.btnRemove);
            this.tabPage_ExecutionControlList.Controls.Add(this.btnAdd);
            this.tabPage_ExecutionControlList.Controls.Add(this.cmbViewEntries);
            this.tabPage_ExecutionControlList.Controls.Add(this.lblView);
            this.tabPage_ExecutionControlList.Controls.Add(this.dgvFiles);
            this.tabPage_ExecutionControlList.Controls.Add(this.tvPublishers);
            this.tabPage_ExecutionControlList.Controls.Add(this.txtSearchText);
            resources.ApplyResources(this.tabPage_ExecutionControlList, "tabPage_ExecutionControlList");
            this.tabPage_ExecutionControlList.Name = "tabPage_ExecutionControlList";
            this.tabPage_ExecutionControlList.UseVisualStyleBackColor = true;
            // 
            // tblLayoutPanel
            // 
            resources.ApplyResources(this.tblLayoutPanel, "tblLayoutPanel");
            this.tblLayoutPanel.Controls.Add(this.rdbShowPublishers, 1, 0);
            this.tblLayoutPanel.Controls.Add(this.rdbShowFiles, 0, 0);
            this.tblLayoutPanel.Name = "tblLayoutPanel";
            // 
            // rdbShowPublishers
            // 
            resources.ApplyResources(this.rdbShowPublishers, "rdbShowPublishers");
            this.rdbShowPublishers.Name = "rdbShowPublishers";
            this.rdbShowPublishers.UseVisualStyleBackColor = true;
            this.rdbShowPublishers.CheckedChanged += new System.EventHandler(this.rbShowPublishers_CheckedChanged);
            // 
            // rdbShowFiles
            // 
            resources.ApplyResources(this.rdbShowFiles, "rdbShowFiles");
            this.rdbShowFiles.Checked = true;
            this.rdbShowFiles.Name = "rdbShowFiles";
            this.rdbShowFiles.TabStop = true;
            this.rdbShowFiles.UseVisualStyleBackColor = true;
            this.rdbShowFiles.CheckedChanged += new System.EventHandler(this.rdbShowFile_CheckedChanged);
            // 
            // lblEntries
            // 
            resources.ApplyResources(this.lblEntries, "lblEntries");
            this.lblEntries.Name = "lblEntries";
            // 
            // rdbFolders
            // 
            resources.ApplyResources(this.rdbFolders, "rdbFolders");
            this.rdbFolders.Name = "rdbFolders";
            this.rdbFolders.TabStop = true;
            this.rdbFolders.UseVisualStyleBackColor = true;
            this.rdbFolders.CheckedChanged += new System.EventHandler(this.rdbFolders_CheckedChanged);
            // 
            // btnIdentifile
            // 
            resources.ApplyResources(this.btnIdentifile, "btnIdentifile");
            this.btnIdentifile.Name = "btnIdentifile";
            this.btnIdentifile.UseVisualStyleBackColor = true;
            this.btnIdentifile.Click += new System.EventHandler(this.btnIdentifile_Click);
            // 
            // btnBlock
            // 
            resources.ApplyResources(this.btnBlock, "btnBlock");
            this.btnBlock.Name = "btnBlock";
            this.btnBlock.UseVisualStyleBackColor = true;
            this.btnBlock.Click += new System.EventHandler(this.Block_Click);
            // 
            // btnAllow
            // 
            resources.ApplyResources(this.btnAllow, "btnAllow");
            this.btnAllow.Name = "btnAllow";
            this.btnAllow.UseVisualStyleBackColor = true;
            this.btnAllow.Click += new System.EventHandler(this.Allow_Click);
            // 
            // btnRemove
            // 
            resources.ApplyResources(this.btnRemove, "btnRemove");
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            resources.ApplyResources(this.btnAdd, "btnAdd");
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // cmbViewEntries
            // 
            this.cmbViewEntries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbViewEntries.FormattingEnabled = true;
            resources.ApplyResources(this.cmbViewEntries, "cmbViewEntries");
            this.cmbViewEntries.Name = "cmbViewEntries";
            // 
            // lblView
            // 
            resources.ApplyResources(this.lblView, "lblView");
            this.lblView.Name = "lblView";
            // 
            // dgvFiles
            // 
            this.dgvFiles.AllowUserToAddRows = false;
            this.dgvFiles.AllowUserToOrderColumns = true;
            this.dgvFiles.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgvFiles, "dgvFiles");
            this.dgvFiles.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvFiles.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvFiles.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvFiles.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvFiles.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvFiles.Name = "dgvFiles";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvFiles.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvFiles.RowHeadersVisible = false;
            this.dgvFiles.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvFiles.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFiles_CellValueChanged);
            this.dgvFiles.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgvFiles_MouseDown);
            this.dgvFiles.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvFiles_CellMouseClick);
            this.dgvFiles.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dgvFiles_CellPainting);
            this.dgvFiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvFiles_KeyDown);
            this.dgvFiles.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgvFiles_DataBindingComplete);
            this.dgvFiles.DataSourceChanged += new System.EventHandler(this.dgvFiles_DataSourceChanged);
            this.dgvFiles.SelectionChanged += new System.EventHandler(this.dgvFiles_SelectionChanged);
            // 
            // tvPublishers
            // 
            resources.ApplyResources(this.tvPublishers, "tvPublishers");
            this.tvPublishers.Name = "tvPublishers";
            // 
            // txtSearchText
            // 
            this.txtSearchText.ActiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSearchText.BackColor = System.Drawing.SystemColors.Window;
            this.txtSearchText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSearchText.ForeColor = System.Drawing.SystemColors.GrayText;
            this.txtSearchText.InactiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))));
            resources.ApplyResources(this.txtSearchText, "txtSearchText");
            this.txtSearchText.Name = "txtSearchText";
            // 
            // tabPage_Users
            // 
            this.tabPage_Users.Controls.Add(this.groupBox_Passwords);
            this.tabPage_Users.Controls.Add(this.groupBox_Gruops);
            resources.ApplyResources(this.tabPage_Users, "tabPage_Users");
            this.tabPage_Users.Name = "tabPage_Users";
            this.tabPage_Users.UseVisualStyleBackColor = true;
            // 
            // groupBox_Passwords
            // 
            this.groupBox_Passwords.Controls.Add(this.groupBox_AETUsers);
            this.groupBox_Passwords.Controls.Add(this.groupBox_AEAdmins);
            resources.ApplyResources(this.groupBox_Passwords, "groupBox_Passwords");
            this.groupBox_Passwords.Name = "groupBox_Passwords";
            this.groupBox_Passwords.TabStop = false;
            // 
            // groupBox_AETUsers
            // 
            this.groupBox_AETUsers.Controls.Add(this.lbl_TUserConfirmPWD);
            this.groupBox_AETUsers.Controls.Add(this.txtBox_TUserConfirmPwd);
            this.groupBox_AETUsers.Controls.Add(this.lbl_TUserNewPWD);
            this.groupBox_AETUsers.Controls.Add(this.txtBox_TUserNewPwd);
            this.groupBox_AETUsers.Controls.Add(this.chk_TUserPwd);
            resources.ApplyResources(this.groupBox_AETUsers, "groupBox_AETUsers");
            this.groupBox_AETUsers.Name = "groupBox_AETUsers";
            this.groupBox_AETUsers.TabStop = false;
            // 
            // lbl_TUserConfirmPWD
            // 
            resources.ApplyResources(this.lbl_TUserConfirmPWD, "lbl_TUserConfirmPWD");
            this.lbl_TUserConfirmPWD.Name = "lbl_TUserConfirmPWD";
            // 
            // txtBox_TUserConfirmPwd
            // 
            resources.ApplyResources(this.txtBox_TUserConfirmPwd, "txtBox_TUserConfirmPwd");
            this.txtBox_TUserConfirmPwd.Name = "txtBox_TUserConfirmPwd";
            this.txtBox_TUserConfirmPwd.TextChanged += new System.EventHandler(this.PasswordChanged);
            this.txtBox_TUserConfirmPwd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PasswordChanged_Keypress);
            // 
            // lbl_TUserNewPWD
            // 
            resources.ApplyResources(this.lbl_TUserNewPWD, "lbl_TUserNewPWD");
            this.lbl_TUserNewPWD.Name = "lbl_TUserNewPWD";
            // 
            // txtBox_TUserNewPwd
            // 
            resources.ApplyResources(this.txtBox_TUserNewPwd, "txtBox_TUserNewPwd");
            this.txtBox_TUserNewPwd.Name = "txtBox_TUserNewPwd";
            this.txtBox_TUserNewPwd.TextChanged += new System.EventHandler(this.PasswordChanged);
            this.txtBox_TUserNewPwd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PasswordChanged_Keypress);
            // 
            // chk_TUserPwd
            // 
            resources.ApplyResources(this.chk_TUserPwd, "chk_TUserPwd");
            this.chk_TUserPwd.Name = "chk_TUserPwd";
            this.chk_TUserPwd.UseVisualStyleBackColor = true;
            this.chk_TUserPwd.Click += new System.EventHandler(this.chk_TUserPwd_Click);
            // 
            // groupBox_AEAdmins
            // 
            this.groupBox_AEAdmins.Controls.Add(this.lbl_AdminConfirmPWD);
            this.groupBox_AEAdmins.Controls.Add(this.txtBox_AdminConfirmPwd);
            this.groupBox_AEAdmins.Controls.Add(this.lbl_AdminNewPWD);
            this.groupBox_AEAdmins.Controls.Add(this.txtBox_AdminNewPwd);
            this.groupBox_AEAdmins.Controls.Add(this.chk_AdminPwd);
            resources.ApplyResources(this.groupBox_AEAdmins, "groupBox_AEAdmins");
            this.groupBox_AEAdmins.Name = "groupBox_AEAdmins";
            this.groupBox_AEAdmins.TabStop = false;
            // 
            // lbl_AdminConfirmPWD
            // 
            resources.ApplyResources(this.lbl_AdminConfirmPWD, "lbl_AdminConfirmPWD");
            this.lbl_AdminConfirmPWD.Name = "lbl_AdminConfirmPWD";
            // 
            // txtBox_AdminConfirmPwd
            // 
            resources.ApplyResources(this.txtBox_AdminConfirmPwd, "txtBox_AdminConfirmPwd");
            this.txtBox_AdminConfirmPwd.Name = "txtBox_AdminConfirmPwd";
            this.txtBox_AdminConfirmPwd.TextChanged += new System.EventHandler(this.PasswordChanged);
            this.txtBox_AdminConfirmPwd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PasswordChanged_Keypress);
            // 
            // lbl_AdminNewPWD
            // 
            resources.ApplyResources(this.lbl_AdminNewPWD, "lbl_AdminNewPWD");
            this.lbl_AdminNewPWD.Name = "lbl_AdminNewPWD";
            // 
            // txtBox_AdminNewPwd
            // 
            resources.ApplyResources(this.txtBox_AdminNewPwd, "txtBox_AdminNewPwd");
            this.txtBox_AdminNewPwd.Name = "txtBox_AdminNewPwd";
            this.txtBox_AdminNewPwd.TextChanged += new System.EventHandler(this.PasswordChanged);
            this.txtBox_AdminNewPwd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PasswordChanged_Keypress);
            // 
            // chk_AdminPwd
            // 
            resources.ApplyResources(this.chk_AdminPwd, "chk_AdminPwd");
            this.chk_AdminPwd.Name = "chk_AdminPwd";
            this.chk_AdminPwd.UseVisualStyleBackColor = true;
            this.chk_AdminPwd.Click += new System.EventHandler(this.chk_AdminPwd_Click);
            // 
            // groupBox_Gruops
            // 
            this.groupBox_Gruops.Controls.Add(this.lstView_AEUsers);
            this.groupBox_Gruops.Controls.Add(this.btn_RemoveUser);
            this.groupBox_Gruops.Controls.Add(this.btn_AddUsers);
            resources.ApplyResources(this.groupBox_Gruops, "groupBox_Gruops");
            this.groupBox_Gruops.Name = "groupBox_Gruops";
            this.groupBox_Gruops.TabStop = false;
            // 
            // lstView_AEUsers
            // 
            this.lstView_AEUsers.AutoArrange = false;
            this.lstView_AEUsers.CheckBoxes = true;
            this.lstView_AEUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnAEAdmins,
            this.columnAETUsers,
            this.columnFirst});
            this.lstView_AEUsers.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lstView_AEUsers.FullRowSelect = true;
            this.lstView_AEUsers.GridLines = true;
            this.lstView_AEUsers.HideSelection = false;
            resources.ApplyResources(this.lstView_AEUsers, "lstView_AEUsers");
            this.lstView_AEUsers.Name = "lstView_AEUsers";
            this.lstView_AEUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstView_AEUsers.UseCompatibleStateImageBehavior = false;
            this.lstView_AEUsers.View = System.Windows.Forms.View.Details;
            this.lstView_AEUsers.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.lstView_AEUsers_DrawColumnHeader);
            this.lstView_AEUsers.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.AEAdminCol_ItemChecked);
            this.lstView_AEUsers.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(this.lstView_AEUsers_ItemMouseHover);
            this.lstView_AEUsers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstView_AEUsers_ItemCheck);
            this.lstView_AEUsers.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lstView_AEUsers_ColumnClick);
            this.lstView_AEUsers.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lstView_AEUsers_ItemSelectionChanged);
            this.lstView_AEUsers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lstView_AEUsers_KeyUp);
            this.lstView_AEUsers.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstView_AEUsers_KeyDown);
            this.lstView_AEUsers.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lstView_AEUsers_DrawSubItem);
            // 
            // columnAEAdmins
            // 
            resources.ApplyResources(this.columnAEAdmins, "columnAEAdmins");
            // 
            // columnAETUsers
            // 
            resources.ApplyResources(this.columnAETUsers, "columnAETUsers");
            // 
            // columnFirst
            // 
            resources.ApplyResources(this.columnFirst, "columnFirst");
            // 
            // btn_RemoveUser
            // 
            resources.ApplyResources(this.btn_RemoveUser, "btn_RemoveUser");
            this.btn_RemoveUser.Name = "btn_RemoveUser";
            this.btn_RemoveUser.UseVisualStyleBackColor = true;
            this.btn_RemoveUser.Click += new System.EventHandler(this.btn_RemoveUser_Click);
            // 
            // btn_AddUsers
            // 
            resources.ApplyResources(this.btn_AddUsers, "btn_AddUsers");
            this.btn_AddUsers.Name = "btn_AddUsers";
            this.btn_AddUsers.UseVisualStyleBackColor = true;
            this.btn_AddUsers.Click += new System.EventHandler(this.btn_AddUsers_Click);
            // 
            // tabPage_TEMode
            // 
            this.tabPage_TEMode.Controls.Add(this.lbl_logFileSize);
            this.tabPage_TEMode.Controls.Add(this.txtbx_logFileSize);
            this.tabPage_TEMode.Controls.Add(this.lbl_logfiles);
            this.tabPage_TEMode.Controls.Add(this.txtbx_logFiles);
            this.tabPage_TEMode.Controls.Add(this.checkbx_LogFiles);
            this.tabPage_TEMode.Controls.Add(this.comboBox_UserAccess);
            this.tabPage_TEMode.Controls.Add(this.checkbx_UsrAccess);
            resources.ApplyResources(this.tabPage_TEMode, "tabPage_TEMode");
            this.tabPage_TEMode.Name = "tabPage_TEMode";
            this.tabPage_TEMode.UseVisualStyleBackColor = true;
            // 
            // lbl_logFileSize
            // 
            resources.ApplyResources(this.lbl_logFileSize, "lbl_logFileSize");
            this.lbl_logFileSize.Name = "lbl_logFileSize";
            // 
            // txtbx_logFileSize
            // 
            resources.ApplyResources(this.txtbx_logFileSize, "txtbx_logFileSize");
            this.txtbx_logFileSize.Name = "txtbx_logFileSize";
            // 
            // lbl_logfiles
            // 
            resources.ApplyResources(this.lbl_logfiles, "lbl_logfiles");
            this.lbl_logfiles.Name = "lbl_logfiles";
            // 
            // txtbx_logFiles
            // 
            resources.ApplyResources(this.txtbx_logFiles, "txtbx_logFiles");
            this.txtbx_logFiles.Name = "txtbx_logFiles";
            // 
            // checkbx_LogFiles
            // 
            this.checkbx_LogFiles.Checked = true;
            this.checkbx_LogFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.checkbx_LogFiles, "checkbx_LogFiles");
            this.checkbx_LogFiles.Name = "checkbx_LogFiles";
            this.checkbx_LogFiles.UseVisualStyleBackColor = true;
            // 
            // comboBox_UserAccess
            // 
            this.comboBox_UserAccess.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBox_UserAccess, "comboBox_UserAccess");
            this.comboBox_UserAccess.FormattingEnabled = true;
            this.comboBox_UserAccess.Name = "comboBox_UserAccess";
            // 
            // checkbx_UsrAccess
            // 
            this.checkbx_UsrAccess.Checked = true;
            this.checkbx_UsrAccess.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.checkbx_UsrAccess, "checkbx_UsrAccess");
            this.checkbx_UsrAccess.Name = "checkbx_UsrAccess";
            this.checkbx_UsrAccess.UseVisualStyleBackColor = true;
            // 
            // tabPage_Notifications
            // 
            this.tabPage_Notifications.Controls.Add(this.grpbx_MonitorDll);
            this.tabPage_Notifications.Controls.Add(this.groupBox_DFreezeCompatibility);
            this.tabPage_Notifications.Controls.Add(this.groupBox_StealthMode);
            this.tabPage_Notifications.Controls.Add(this.groupBox_Alerts);
            this.tabPage_Notifications.Controls.Add(this.groupBox_Logging);
            resources.ApplyResources(this.tabPage_Notifications, "tabPage_Notifications");
            this.tabPage_Notifications.Name = "tabPage_Notifications";
            this.tabPage_Notifications.UseVisualStyleBackColor = true;
            // 
            // grpbx_MonitorDll
            // 
            this.grpbx_MonitorDll.Controls.Add(this.chkbx_MonitorJAR);
            this.grpbx_MonitorDll.Controls.Add(this.chkbx_MonitorDll);
            resources.ApplyResources(this.grpbx_MonitorDll, "grpbx_MonitorDll");
            this.grpbx_MonitorDll.Name = "grpbx_MonitorDll";
            this.grpbx_MonitorDll.TabStop = false;
            // 
            // chkbx_MonitorJAR
            // 
            resources.ApplyResources(this.chkbx_MonitorJAR, "chkbx_MonitorJAR");
            this.chkbx_MonitorJAR.Name = "chkbx_MonitorJAR";
            this.chkbx_MonitorJAR.UseVisualStyleBackColor = true;
            // 
            // chkbx_MonitorDll
            // 
            resources.ApplyResources(this.chkbx_MonitorDll, "chkbx_MonitorDll");
            this.chkbx_MonitorDll.Name = "chkbx_MonitorDll";
            this.chkbx_MonitorDll.UseVisualStyleBackColor = true;
            // 
            // groupBox_DFreezeCompatibility
            // 
            this.groupBox_DFreezeCompatibility.Controls.Add(this.checkBox_FAVCompatibility);
            this.groupBox_DFreezeCompatibility.Controls.Add(this.checkBox_DFreezeCompatibility);
            resources.ApplyResources(this.groupBox_DFreezeCompatibility, "groupBox_DFreezeCompatibility");
            this.groupBox_DFreezeCompatibility.Name = "groupBox_DFreezeCompatibility";
            this.groupBox_DFreezeCompatibility.TabStop = false;
            // 
            // checkBox_FAVCompatibility
            // 
            resources.ApplyResources(this.checkBox_FAVCompatibility, "checkBox_FAVCompatibility");
            this.checkBox_FAVCompatibility.Name = "checkBox_FAVCompatibility";
            this.checkBox_FAVCompatibility.UseVisualStyleBackColor = true;
            // 
            // checkBox_DFreezeCompatibility
            // 
            resources.ApplyResources(this.checkBox_DFreezeCompatibility, "checkBox_DFreezeCompatibility");
            this.checkBox_DFreezeCompatibility.Name = "checkBox_DFreezeCompatibility";
            this.checkBox_DFreezeCompatibility.UseVisualStyleBackColor = true;
            // 
            // groupBox_StealthMode
            // 
            this.groupBox_StealthMode.Controls.Add(this.checkBox_HideIconSystray);
            this.groupBox_StealthMode.Controls.Add(this.checkBox_HideNotification);
            resources.ApplyResources(this.groupBox_StealthMode, "groupBox_StealthMode");
            this.groupBox_StealthMode.Name = "groupBox_StealthMode";
            this.groupBox_StealthMode.TabStop = false;
            // 
            // checkBox_HideIconSystray
            // 
            resources.ApplyResources(this.checkBox_HideIconSystray, "checkBox_HideIconSystray");
            this.checkBox_HideIconSystray.Name = "checkBox_HideIconSystray";
            this.checkBox_HideIconSystray.UseVisualStyleBackColor = true;
            // 
            // checkBox_HideNotification
            // 
            resources.ApplyResources(this.checkBox_HideNotification, "checkBox_HideNotification");
            this.checkBox_HideNotification.Name = "checkBox_HideNotification";
            this.checkBox_HideNotification.UseVisualStyleBackColor = true;
            // 
            // groupBox_Alerts
            // 
            this.groupBox_Alerts.Controls.Add(this.txtBox_BlackListViolationMsg);
            this.groupBox_Alerts.Controls.Add(this.lbl_BlackListViolMsg);
            this.groupBox_Alerts.Controls.Add(this.btn_Change);
            this.groupBox_Alerts.Controls.Add(this.lbl_WhiteListViolMsg);
            this.groupBox_Alerts.Controls.Add(this.lbl_Image);
            this.groupBox_Alerts.Controls.Add(this.txtBox_WhiteListViolationMsg);
            this.groupBox_Alerts.Controls.Add(this.picBox_AlertImage);
            resources.ApplyResources(this.groupBox_Alerts, "groupBox_Alerts");
            this.groupBox_Alerts.Name = "groupBox_Alerts";
            this.groupBox_Alerts.TabStop = false;
            // 
            // txtBox_BlackListViolationMsg
            // 
            resources.ApplyResources(this.txtBox_BlackListViolationMsg, "txtBox_BlackListViolationMsg");
            this.txtBox_BlackListViolationMsg.Name = "txtBox_BlackListViolationMsg";
            this.txtBox_BlackListViolationMsg.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBox_BlackListViolationMsg_KeyPress);
            // 
            // lbl_BlackListViolMsg
            // 
            resources.ApplyResources(this.lbl_BlackListViolMsg, "lbl_BlackListViolMsg");
            this.lbl_BlackListViolMsg.Name = "lbl_BlackListViolMsg";
            // 
            // btn_Change
            // 
            resources.ApplyResources(this.btn_Change, "btn_Change");
            this.btn_Change.Name = "btn_Change";
            this.btn_Change.UseVisualStyleBackColor = true;
            // 
            // lbl_WhiteListViolMsg
            // 
            resources.ApplyResources(this.lbl_WhiteListViolMsg, "lbl_WhiteListViolMsg");
            this.lbl_WhiteListViolMsg.Name = "lbl_WhiteListViolMsg";
            // 
            // lbl_Image
            // 
            resources.ApplyResources(this.lbl_Image, "lbl_Image");
            this.lbl_Image.Name = "lbl_Image";
            // 
            // txtBox_WhiteListViolationMsg
            // 
            this.txtBox_WhiteListViolationMsg.AcceptsReturn = true;
            resources.ApplyResources(this.txtBox_WhiteListViolationMsg, "txtBox_WhiteListViolationMsg");
            this.txtBox_WhiteListViolationMsg.Name = "txtBox_WhiteListViolationMsg";
            this.txtBox_WhiteListViolationMsg.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBox_WhiteListViolationMsg_KeyPress);
            // 
            // picBox_AlertImage
            // 
            this.picBox_AlertImage.Image = global::Obvilix.Console.MMC.AntiExecutable.AEResources.message;
            resources.ApplyResources(this.picBox_AlertImage, "picBox_AlertImage");
            this.picBox_AlertImage.Name = "picBox_AlertImage";
            this.picBox_AlertImage.TabStop = false;
            // 
            // groupBox_Logging
            // 
            this.groupBox_Logging.Controls.Add(this.lbl_LogFilePath);
            this.groupBox_Logging.Controls.Add(this.chk_LogState);
            resources.ApplyResources(this.groupBox_Logging, "groupBox_Logging");
            this.groupBox_Logging.Name = "groupBox_Logging";
            this.groupBox_Logging.TabStop = false;
            // 
            // lbl_LogFilePath
            // 
            resources.ApplyResources(this.lbl_LogFilePath, "lbl_LogFilePath");
            this.lbl_LogFilePath.AutoEllipsis = true;
            this.lbl_LogFilePath.ForeColor = System.Drawing.SystemColors.ButtonShadow;
            this.lbl_LogFilePath.Name = "lbl_LogFilePath";
            this.lbl_LogFilePath.MouseEnter += new System.EventHandler(this.lbl_LogPath_OnMouseEnter);
            // 
            // chk_LogState
            // 
            resources.ApplyResources(this.chk_LogState, "chk_LogState");
            this.chk_LogState.Name = "chk_LogState";
            this.chk_LogState.UseVisualStyleBackColor = true;
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            // 
            // btn_Apply
            // 
            resources.ApplyResources(this.btn_Apply, "btn_Apply");
            this.btn_Apply.Name = "btn_Apply";
            this.btn_Apply.UseVisualStyleBackColor = true;
            this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
            // 
            // btn_Help
            // 
            resources.ApplyResources(this.btn_Help, "btn_Help");
            this.btn_Help.Name = "btn_Help";
            this.btn_Help.UseVisualStyleBackColor = true;
            this.btn_Help.Click += new System.EventHandler(this.btn_Help_Click);
            // 
            // btn_Retrieve
            // 
            resources.ApplyResources(this.btn_Retrieve, "btn_Retrieve");
            this.btn_Retrieve.Name = "btn_Retrieve";
            this.btn_Retrieve.UseVisualStyleBackColor = true;
            this.btn_Retrieve.Click += new System.EventHandler(this.btn_Retrieve_Click);
            // 
            // groupBox_Status
            // 
            this.groupBox_Status.Controls.Add(this.lbl_ActionsStatusMessage);
            resources.ApplyResources(this.groupBox_Status, "groupBox_Status");
            this.groupBox_Status.Name = "groupBox_Status";
            this.groupBox_Status.TabStop = false;
            // 
            // lbl_ActionsStatusMessage
            // 
            resources.ApplyResources(this.lbl_ActionsStatusMessage, "lbl_ActionsStatusMessage");
            this.lbl_ActionsStatusMessage.Name = "lbl_ActionsStatusMessage";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // button3
            // 
            resources.ApplyResources(this.button3, "button3");
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            resources.ApplyResources(this.button4, "button4");
            this.button4.Name = "button4";
            this.button4.UseVisualStyleBackColor = true;
            // 
            // AEConfigUI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.Controls.Add(this.groupBox_Status);
            this.Controls.Add(this.btn_Retrieve);
            this.Controls.Add(this.btn_Help);
            this.Controls.Add(this.btn_Apply);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.tabControl_AE);
            this.Controls.Add(this.btn_Ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "AEConfigUI";
            this.Load += new System.EventHandler(this.AEConfigUI_Load);
            this.VisibleChanged += new System.EventHandler(this.ProductConfig_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AEConfigUI_Closing);
            this.tabControl_AE.ResumeLayout(false);
            this.tabPage_Status.ResumeLayout(false);
            this.groupBox_Protection.ResumeLayout(false);
            this.groupBox_Protection.PerformLayout();
            this.groupBox_About.ResumeLayout(false);
            this.groupBox_About.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox_AboutAE)).EndInit();
            this.tabPage_ExecutionControlList.ResumeLayout(false);
            this.tabPage_ExecutionControlList.PerformLayout();
            this.tblLayoutPanel.ResumeLayout(false);
            this.tblLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFiles)).EndInit();
            this.tabPage_Users.ResumeLayout(false);
            this.groupBox_Passwords.ResumeLayout(false);
            this.groupBox_AETUsers.ResumeLayout(false);
            this.groupBox_AETUsers.PerformLayout();
            this.groupBox_AEAdmins.ResumeLayout(false);
            this.groupBox_AEAdmins.PerformLayout();
            this.groupBox_Gruops.ResumeLayout(false);
            this.tabPage_TEMode.ResumeLayout(false);
            this.tabPage_TEMode.PerformLayout();
            this.tabPage_Notifications.ResumeLayout(false);
            this.grpbx_MonitorDll.ResumeLayout(false);
            this.grpbx_MonitorDll.PerformLayout();
            this.groupBox_DFreezeCompatibility.ResumeLayout(false);
            this.groupBox_StealthMode.ResumeLayout(false);
            this.groupBox_Alerts.ResumeLayout(false);
            this.groupBox_Alerts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox_AlertImage)).EndInit();
            this.groupBox_Logging.ResumeLayout(false);
            this.groupBox_Logging.PerformLayout();
            this.groupBox_Status.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
