/*
 * Implements a Windows Forms dialog that collects a maintenance-mode duration and options for
 * adding new items to a central list, optionally tied to chosen policies. The constructor builds
 * and localises the controls, then reshapes the layout for one of three modes: several
 * workstations, a call from the AE UI, or a single workstation. On Load, the designer's duration
 * box is swapped for an AEMaintenanceModeTextBox, whose key and text handlers filter and validate
 * input, while the units combo converts the typed value between hours and minutes. Continue turns
 * the text into TotalDuration in minutes and closes with OK, and the caller then reads the choices
 * through GetMaintenanceModeParam or GetMMinfo.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using Microsoft.ManagementConsole;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.ServiceModel;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml.Linq;

    /// <summary>
    /// Modal setup dialog: the caller shows it, checks DialogResult, and only after an OK reads the
    /// settings, because TotalDuration is filled in by the Continue handler.
    /// </summary>
    public class AEMaintenanceModeDlg : Form
    {
        private IContainer components;
        private Label LblMaintenanceMode;
        private TextBox txtBoxDuration;
        private ComboBox cmbBoxUnits;
        private CheckBox chkBoxKbdMouState;
        private Button btnOK;
        private Button btnCancel;
        private CheckBox chkAddfilesToCentralList;
        private TextBox txtPopulateComment;
        private CheckBox chkPopulateComment;
        private CheckBox chkIncludeDll;
        private CheckedListBox chkListPolicies;
        private Label lblPolies;
        private ComboBox cmbAllowBlock;
        private CheckBox chkAddPolicy;
        private TableLayoutPanel tblLayoutPanel;
        private TableLayoutPanel tblLayoutPanelPolicy;
        /// <summary>
        /// Duration in minutes. It is set only by btnOK_Click or by switching units in
        /// cmbBoxUnits_SelectedIndexChanged, and it stays 0 until one of them runs.
        /// </summary>
        private int TotalDuration;
        /// <summary>
        /// Replaces txtBoxDuration at Load. Every duration read and validation after that point
        /// uses this box, not the designer one.
        /// </summary>
        private AEMaintenanceModeTextBox AEMaintananceTxtBx;
        private Obvilix.Console.Common.Tracing m_Tracer;
        private bool MultipleWksSelected;
        /// <summary>
        /// Maps each policy name shown in chkListPolicies to its settings. Checked names are looked
        /// up here to get their Id, and since the list is filled from these keys, every lookup
        /// finds an entry.
        /// </summary>
        private Dictionary<string, PolicySettings> _PolicyNameToSettings;
        private bool _bCallFromAEUI;
        

        protected override void Dispose(bool disposing)
        {
            // Designer dispose pattern: owned components are released only on an explicit Dispose,
            // not during finalisation.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The texts set here are overwritten by SetLocalisedString. Every
        /// central-list sub-control starts disabled and is enabled only by the checkbox cascade in
        /// chkAddfilesToCentralList_CheckedChanged.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AEMaintenanceModeDlg));
            this.LblMaintenanceMode = new Label();
            this.txtBoxDuration = new TextBox();
            this.cmbBoxUnits = new ComboBox();
            this.chkBoxKbdMouState = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.chkAddfilesToCentralList = new CheckBox();
            this.txtPopulateComment = new TextBox();
            this.chkPopulateComment = new CheckBox();
            this.chkIncludeDll = new CheckBox();
            this.chkListPolicies = new CheckedListBox();
            this.lblPolies = new Label();
            this.cmbAllowBlock = new ComboBox();
            this.chkAddPolicy = new CheckBox();
            this.tblLayoutPanel = new TableLayoutPanel();
            this.tblLayoutPanelPolicy = new TableLayoutPanel();
            this.tblLayoutPanel.SuspendLayout();
            this.tblLayoutPanelPolicy.SuspendLayout();
            base.SuspendLayout();
            this.LblMaintenanceMode.Anchor = AnchorStyles.Left;
            this.LblMaintenanceMode.AutoSize = true;
            this.LblMaintenanceMode.Location = new Point(3, 7);
            this.LblMaintenanceMode.Name = "LblMaintenanceMode";
            this.LblMaintenanceMode.Size = new Size(0x95, 13);
            this.LblMaintenanceMode.TabIndex = 0;
            this.LblMaintenanceMode.Text = "Set Maintenance Mode to last";
            this.txtBoxDuration.Location = new Point(158, 3);
            this.txtBoxDuration.Name = "txtBoxDuration";
            this.txtBoxDuration.Size = new Size(30, 20);
            this.txtBoxDuration.TabIndex = 1;
            this.txtBoxDuration.Text = "1";
            this.txtBoxDuration.TextAlign = HorizontalAlignment.Right;
            this.txtBoxDuration.WordWrap = false;
            this.cmbBoxUnits.DisplayMember = "Hours";
            this.cmbBoxUnits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbBoxUnits.FormattingEnabled = true;
            this.cmbBoxUnits.Location = new Point(0xc2, 3);
            this.cmbBoxUnits.Name = "cmbBoxUnits";
            this.cmbBoxUnits.Size = new Size(0x4b, 0x15);
            this.cmbBoxUnits.TabIndex = 2;
            this.cmbBoxUnits.SelectedIndexChanged += new EventHandler(this.cmbBoxUnits_SelectedIndexChanged);
            this.chkBoxKbdMouState.AutoSize = true;
            this.chkBoxKbdMouState.CheckAlign = ContentAlignment.TopLeft;
            this.chkBoxKbdMouState.Location = new Point(11, 0x2b);
            this.chkBoxKbdMouState.Name = "chkBoxKbdMouState";
            this.chkBoxKbdMouState.Size = new Size(0xa5, 0x11);
            this.chkBoxKbdMouState.TabIndex = 3;
            this.chkBoxKbdMouState.Text = "&Disable Keyboard and Mouse";
            this.chkBoxKbdMouState.TextAlign = ContentAlignment.TopLeft;
            this.chkBoxKbdMouState.UseVisualStyleBackColor = true;
            this.btnOK.Location = new Point(0xcb, 0x12b);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(0x4b, 0x17);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "Continue";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(0x11d, 0x12b);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(0x4b, 0x17);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.chkAddfilesToCentralList.AutoSize = true;
            this.chkAddfilesToCentralList.CheckAlign = ContentAlignment.TopLeft;
            this.chkAddfilesToCentralList.Location = new Point(11, 0x44);
            this.chkAddfilesToCentralList.Name = "chkAddfilesToCentralList";
            this.chkAddfilesToCentralList.Size = new Size(0xb3, 0x11);
            this.chkAddfilesToCentralList.TabIndex = 9;
            this.chkAddfilesToCentralList.Text = "Add new items to the central List";
            this.chkAddfilesToCentralList.TextAlign = ContentAlignment.TopLeft;
            this.chkAddfilesToCentralList.UseVisualStyleBackColor = true;
            this.chkAddfilesToCentralList.CheckedChanged += new EventHandler(this.chkAddfilesToCentralList_CheckedChanged);
            this.txtPopulateComment.Enabled = false;
            this.txtPopulateComment.Location = new Point(0x2d, 0x10d);
            this.txtPopulateComment.Name = "txtPopulateComment";
            this.txtPopulateComment.Size = new Size(0x13b, 20);
            this.txtPopulateComment.TabIndex = 20;
            this.chkPopulateComment.AutoSize = true;
            this.chkPopulateComment.Enabled = false;
            this.chkPopulateComment.Location = new Point(0x1b, 0xf6);
            this.chkPopulateComment.Name = "chkPopulateComment";
            this.chkPopulateComment.Size = new Size(0x115, 0x11);
            this.chkPopulateComment.TabIndex = 0x13;
            this.chkPopulateComment.Text = "Populate the Comments field with a custom comment:";
            this.chkPopulateComment.UseVisualStyleBackColor = true;
            this.chkPopulateComment.CheckedChanged += new EventHandler(this.chkPopulateComment_CheckedChanged);
            this.chkIncludeDll.AutoSize = true;
            this.chkIncludeDll.Enabled = false;
            this.chkIncludeDll.Location = new Point(0x1b, 220);
            this.chkIncludeDll.Name = "chkIncludeDll";
            this.chkIncludeDll.Size = new Size(0x59, 0x11);
            this.chkIncludeDll.TabIndex = 0x11;
            this.chkIncludeDll.Text = "Include DLLs";
            this.chkIncludeDll.UseVisualStyleBackColor = true;
            this.chkListPolicies.CheckOnClick = true;
            this.chkListPolicies.Enabled = false;
            this.chkListPolicies.FormattingEnabled = true;
            this.chkListPolicies.Location = new Point(0x1b, 0x76);
            this.chkListPolicies.Name = "chkListPolicies";
            this.chkListPolicies.Size = new Size(0x14d, 0x5e);
            this.chkListPolicies.TabIndex = 0x10;
            this.chkListPolicies.MouseUp += new MouseEventHandler(this.chkListPolicies_MouseUp);
            this.chkListPolicies.KeyPress += new KeyPressEventHandler(this.chkListPolicies_KeyPress);
            this.lblPolies.Anchor = AnchorStyles.Left;
            this.lblPolies.AutoSize = true;
            this.lblPolies.Location = new Point(0x9d, 7);
            this.lblPolies.Name = "lblPolies";
            this.lblPolies.Size = new Size(0x77, 13);
            this.lblPolies.TabIndex = 15;
            this.lblPolies.Text = "to the following policies:";
            this.cmbAllowBlock.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAllowBlock.Enabled = false;
            this.cmbAllowBlock.FormattingEnabled = true;
            this.cmbAllowBlock.Location = new Point(0x44, 3);
            this.cmbAllowBlock.Name = "cmbAllowBlock";
            this.cmbAllowBlock.Size = new Size(0x53, 0x15);
            this.cmbAllowBlock.TabIndex = 14;
            this.chkAddPolicy.Anchor = AnchorStyles.Left;
            this.chkAddPolicy.AutoSize = true;
            this.chkAddPolicy.Enabled = false;
            this.chkAddPolicy.Location = new Point(3, 5);
            this.chkAddPolicy.Name = "chkAddPolicy";
            this.chkAddPolicy.Size = new Size(0x3b, 0x11);
            this.chkAddPolicy.TabIndex = 13;
            this.chkAddPolicy.Text = "Add as";
            this.chkAddPolicy.UseVisualStyleBackColor = true;
            this.chkAddPolicy.CheckedChanged += new EventHandler(this.chkAddPolicy_CheckedChanged);
            this.tblLayoutPanel.AutoSize = true;
            this.tblLayoutPanel.ColumnCount = 3;
            this.tblLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanel.Controls.Add(this.txtBoxDuration, 1, 0);
            this.tblLayoutPanel.Controls.Add(this.LblMaintenanceMode, 0, 0);
            this.tblLayoutPanel.Controls.Add(this.cmbBoxUnits, 2, 0);
            this.tblLayoutPanel.Location = new Point(10, 10);
            this.tblLayoutPanel.Name = "tblLayoutPanel";
            this.tblLayoutPanel.RowCount = 1;
            this.tblLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tblLayoutPanel.Size = new Size(0x162, 0x1b);
            this.tblLayoutPanel.TabIndex = 0x15;
            this.tblLayoutPanelPolicy.AutoSize = true;
            this.tblLayoutPanelPolicy.ColumnCount = 3;
            this.tblLayoutPanelPolicy.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanelPolicy.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanelPolicy.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanelPolicy.Controls.Add(this.chkAddPolicy, 0, 0);
            this.tblLayoutPanelPolicy.Controls.Add(this.cmbAllowBlock, 1, 0);
            this.tblLayoutPanelPolicy.Controls.Add(this.lblPolies, 2, 0);
            this.tblLayoutPanelPolicy.Location = new Point(0x1b, 0x57);
            this.tblLayoutPanelPolicy.Name = "tblLayoutPanelPolicy";
            this.tblLayoutPanelPolicy.RowCount = 1;
            this.tblLayoutPanelPolicy.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tblLayoutPanelPolicy.Size = new Size(0x157, 0x1b);
            this.tblLayoutPanelPolicy.TabIndex = 0x16;
            base.AcceptButton = this.btnOK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.btnCancel;
            base.ClientSize = new Size(0x178, 0x150);
            base.Controls.Add(this.tblLayoutPanelPolicy);
            base.Controls.Add(this.tblLayoutPanel);
            base.Controls.Add(this.txtPopulateComment);
            base.Controls.Add(this.chkPopulateComment);
            base.Controls.Add(this.chkIncludeDll);
            base.Controls.Add(this.chkListPolicies);
            base.Controls.Add(this.chkAddfilesToCentralList);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOK);
            base.Controls.Add(this.chkBoxKbdMouState);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Icon = (Icon) resources.GetObject("$this.Icon");
            base.KeyPreview = true;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "AEMaintenanceModeDlg";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Anti-Executable Maintenance Mode Setup";
            base.TopMost = true;
            base.Load += new EventHandler(this.AEMaintenanceModeDlg_Load);
            this.tblLayoutPanel.ResumeLayout(false);
            this.tblLayoutPanel.PerformLayout();
            this.tblLayoutPanelPolicy.ResumeLayout(false);
            this.tblLayoutPanelPolicy.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Localised unit names, kept so the handlers can tell which unit is selected by comparing
        /// strings rather than indexes.
        /// </summary>
        string strHours = "";
        string strMinutes = "";
        /// <summary>
        /// Taken from the current culture so that typed durations and default text use the user's
        /// decimal separator; "1.00" becomes "1,00" under a comma culture.
        /// </summary>
        string decimalSeparator = "";
        string groupSeparator = "";
        string negativeSign = "";
        /// <summary>
        /// Last unit seen by the units handler. It stops a reselection of the same unit from
        /// converting the value twice.
        /// </summary>
        string lastIntervalUnit = "";
        /// <summary>
        /// The three flags and the dictionary decide the layout: multipleWksSelected hides all
        /// central-list options, and i_bCallFromAEUI hides the duration row.
        /// </summary>
        public AEMaintenanceModeDlg(bool multipleWksSelected, Dictionary<string, PolicySettings> policyNameToSettings, bool i_bCallFromAEUI)
        {
            m_Tracer = new Obvilix.Console.Common.Tracing("AntiExecutableLoadin", "AEMaintenanceModeDlg");
            this.MultipleWksSelected = multipleWksSelected;
            _PolicyNameToSettings = policyNameToSettings;
            // InitializeComponent must run first because SetLocalisedString fills its controls.
            // Setting SelectedIndex there already raises the units handler, which only records the
            // unit because AEMaintananceTxtBx is still null at that point.
            this.InitializeComponent();
            this.SetLocalisedString();
            strHours = AEResourceManager.GetString("tag_aemaintenancedlg_Hours");
            strMinutes = AEResourceManager.GetString("tag_aemaintenancedlg_Minutes");
            //get the numeric format
            NumberFormatInfo numberInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            decimalSeparator = numberInfo.NumberDecimalSeparator;
            groupSeparator = numberInfo.NumberGroupSeparator;
            negativeSign = numberInfo.NegativeSign;

            _bCallFromAEUI = i_bCallFromAEUI;
            // Only the standalone path gets an editable default of one hour with two decimals.
            // MaxLength 5 is copied to the replacement box at Load. In AE UI mode the designer
            // text "1" stays, which Continue reads as 1 hour, that is 60 minutes.
            if (!_bCallFromAEUI)
            {
                cmbBoxUnits.SelectedIndex = 0;
                txtBoxDuration.Text = "1" + decimalSeparator + "00";
                txtBoxDuration.MaxLength = 5;
              
            }
            
            // Created after the defaults are set but attached to the form only in
            // AEMaintenanceModeDlg_Load, which copies size, position and text from txtBoxDuration.
            this.AEMaintananceTxtBx = new AEMaintenanceModeTextBox();
            this.AdjustDialog();
        }

        /// <summary>
        /// Sets visibility, positions and form size by mode. With several workstations only the
        /// duration row, the keyboard box and the buttons remain; otherwise the central-list
        /// controls are shown and the policy list is filled.
        /// </summary>
        private void AdjustDialog()
        {
            if (this.MultipleWksSelected)
            {
                base.Size = new Size(0x181, 140);
                this.chkAddfilesToCentralList.Visible = false;
                this.chkAddPolicy.Visible = false;
                this.cmbAllowBlock.Visible = false;
                this.lblPolies.Visible = false;
                this.chkListPolicies.Visible = false;
                this.chkIncludeDll.Visible = false;
                this.chkPopulateComment.Visible = false;
                this.txtPopulateComment.Visible = false;
                this.tblLayoutPanelPolicy.Visible = false;
                this.btnOK.Location = new Point(0xc3, 70);
                this.btnCancel.Location = new Point(280, 70);
            }
            else
            {
                // AdjustCtrl checks chkPopulateComment, which raises its handler. The comment box
                // still stays disabled because chkAddfilesToCentralList is unchecked at this
                // point.
                this.AdjustCtrl();
                this.AddPoliciesInCheckListBox();
                //If call from AEUI then adjust UI accordingly
                if (_bCallFromAEUI)
                {
                    this.chkBoxKbdMouState.Visible = false;
                    this.tblLayoutPanel.Visible = false;
                    this.chkAddfilesToCentralList.Location = new Point(11, 0x12);
                    this.tblLayoutPanelPolicy.Location = new Point(0x1f, 0x23);
                    this.chkListPolicies.Location = new Point(0x1f, 0x44);
                    this.chkIncludeDll.Location = new Point(0x1f, 170);
                    this.chkPopulateComment.Location = new Point(0x1f, 196);
                    this.txtPopulateComment.Location = new Point(50, 0xdb);
                    this.btnOK.Location = new Point(0xc1, 0xf9);
                    this.btnCancel.Location = new Point(280, 0xf9);
                    base.Size = new Size(0x181, 320);
                }
                else
                {
                    base.Size = new Size(0x181, 370);
                    this.btnOK.Location = new Point(0xc8, 0x12c);
                    this.btnCancel.Location = new Point(0x11d, 0x12c);

                }
                
            }
        }

        /// <summary>
        /// Makes every central-list control visible and pre-checks the custom comment option. The
        /// enabled state is still governed by the checkbox handlers.
        /// </summary>
        private void AdjustCtrl()
        {
            this.chkAddfilesToCentralList.Visible = true;
            this.chkAddPolicy.Visible = true;
            this.cmbAllowBlock.Visible = true;
            this.lblPolies.Visible = true;
            this.chkListPolicies.Visible = true;
            this.chkIncludeDll.Visible = true;
            this.chkPopulateComment.Visible = true;
            this.chkPopulateComment.Checked = true;
            this.txtPopulateComment.Visible = true;
            this.tblLayoutPanelPolicy.Visible = true;
        }

        /// <summary>
        /// Items are added in the dictionary's enumeration order. Their display text is the key,
        /// which GetMaintenanceModeParam and GetMMinfo later use to look up the Id.
        /// </summary>
        private void AddPoliciesInCheckListBox()
        {
            foreach (string policyName in _PolicyNameToSettings.Keys)
            {
                this.chkListPolicies.Items.Add(policyName);
            }
        }

        /// <summary>
        /// Item order is relied on elsewhere: units index 0 is Hours and 1 is Minutes, and the
        /// allow/block combo has Allow at 0 and Block at 1, which the policy action values depend
        /// on.
        /// </summary>
        private void SetLocalisedString()
        {
            this.cmbBoxUnits.Items.Add(AEResourceManager.GetString("tag_aemaintenancedlg_Hours"));
            this.cmbBoxUnits.Items.Add(AEResourceManager.GetString("tag_aemaintenancedlg_Minutes"));
            this.cmbBoxUnits.SelectedIndex = 0;
            this.cmbAllowBlock.Items.Add(AEResourceManager.GetString("tag_common_Allow"));
            this.cmbAllowBlock.Items.Add(AEResourceManager.GetString("tag_common_Block"));
            this.cmbAllowBlock.SelectedIndex = 0;

            this.Text = AEResourceManager.GetString("tag_aemaintenancedlg_Title");
            this.LblMaintenanceMode.Text = AEResourceManager.GetString("tag_aemaintenancedlg_lblduration");
            this.chkAddfilesToCentralList.Text = AEResourceManager.GetString("tag_aemaintenancedlg_chkAddfilesToCentralList");
            this.chkBoxKbdMouState.Text = AEResourceManager.GetString("tag_aemaintenancedlg_chkBoxkbdmouState");
            this.chkAddPolicy.Text = AEResourceManager.GetString("tag_aemaintenancedlg_chkAddPolicy");
            this.lblPolies.Text = AEResourceManager.GetString("tag_aemaintenancedlg_lblPolicies");
            this.chkIncludeDll.Text = AEResourceManager.GetString("tag_aemaintenancedlg_chkboxIncludeDlls");
            this.chkPopulateComment.Text = AEResourceManager.GetString("tag_aemaintenancedlg_chkboxPopulateComments");
            // Fills the localised comment template's format slots with the literal tokens %date
            // and %user, which stay in the default comment text exactly as written.
            string txtPopulateCommentString = String.Format(AEResourceManager.GetString("tag_aemaintenancedlg_txtAddDuringMaintenance"), "%date", "%user");
            this.txtPopulateComment.Text = txtPopulateCommentString;
            this.btnOK.Text = AEResourceManager.GetString("tag_common_btnOk");
            this.btnCancel.Text = AEResourceManager.GetString("tag_aemaintenancedlg_btnCancel");
            
        }

        /// <summary>
        /// Builds the action parameters from the current control states and TotalDuration, so it
        /// should be called after an OK close. taskTimeOutPeriod is passed straight to the
        /// parameters' constructor.
        /// </summary>
        internal SetMaintenanceActionParams GetMaintenanceModeParam(double taskTimeOutPeriod)
        {
            SetMaintenanceActionParams actionParams = new SetMaintenanceActionParams(taskTimeOutPeriod);
            actionParams.DurationInMin = this.TotalDuration;
            actionParams.KbdMouseLock = this.chkBoxKbdMouState.Checked ? 1 : 0;
            // Defaults to 1, the same value used for Allow below, so a request without policies
            // carries 1.
            actionParams.PolicyAEAction = 1;

            if (this.chkAddfilesToCentralList.Checked)
            {
                // IncludeDLL is assigned only on this branch; when central-list adding is off,
                // this method leaves it unassigned.
                actionParams.AddToCEcl = 1;
                actionParams.IncludeDLL = this.chkIncludeDll.Checked ? 1 : 0;
                if (this.chkPopulateComment.Checked)
                {
                    actionParams.Comment = this.txtPopulateComment.Text;
                }
                else
                {
                    actionParams.Comment = "";
                }

                // Checked policy Ids are joined with "|" in list order, for example Ids 3 and 7
                // give "3|7". If nothing is checked the string is empty, although the OK-enabling
                // handlers keep Continue disabled in that case.
                if (chkAddPolicy.Checked)
                {
                    string strPolicyIds = "";
                    foreach (var strPolicy in chkListPolicies.CheckedItems)
                    {
                        if (!string.IsNullOrEmpty(strPolicyIds))
                        {
                            strPolicyIds += "|";
                        }
                        strPolicyIds += _PolicyNameToSettings[strPolicy.ToString()].Id.ToString();
                    }
                    actionParams.PolicyIds = strPolicyIds;
                    // Allow (index 0) maps to 1 and Block (index 1) maps to 0.
                    actionParams.PolicyAEAction = (cmbAllowBlock.SelectedIndex != 0) ? 0 : 1;
                }
                else
                {
                    actionParams.PolicyIds = "";
                }
            }
            else
            {
                actionParams.PolicyIds = "";
                actionParams.Comment = "";
            }
            // The task name always states minutes, whatever unit was chosen; for example 1.5 hours
            // gives the localised task name followed by " [90 " plus the localised minutes word
            // and "]".
            actionParams.TaskName = AEResourceManager.GetString("tag_cl_TaskNameSetMaintenanceMode") + " [" + actionParams.DurationInMin + " "+ AEResourceManager.GetString("tag_aeui_StatusPage_Minutes") + "]";
            return actionParams;
        }


        /// <summary>
        /// Produces a one-line MMINFO XML fragment with the same choices as
        /// GetMaintenanceModeParam. Fields that do not apply fall back to 0, empty or 1, so the
        /// element set never changes.
        /// </summary>
        public string GetMMinfo()
        {

            bool bIncludeDLL = false;
            string strComment = "";
            string strPloices = "";
            bool bDisAllowed = false;
            if (this.chkAddfilesToCentralList.Checked)
            {   
                bIncludeDLL = this.chkIncludeDll.Checked;
                if (this.chkPopulateComment.Checked)
                {
                    
                    strComment = this.txtPopulateComment.Text;
                }
                
                if (chkAddPolicy.Checked)
                {
                    string strPolicyIds = "";
                    foreach (var strPolicy in chkListPolicies.CheckedItems)
                    {
                        if (!string.IsNullOrEmpty(strPolicyIds))
                        {
                            strPolicyIds += "|";
                        }
                        strPolicyIds += _PolicyNameToSettings[strPolicy.ToString()].Id.ToString();
                    }
                    strPloices = strPolicyIds;
                    // Block sets bDisAllowed, which is written as POLICYSTATUS 0. Allow or no
                    // policy selection gives 1, matching PolicyAEAction.
                    bDisAllowed = (cmbAllowBlock.SelectedIndex == 1);
                }
            }
            // The XML is built by plain string formatting; the policy ids go in as they stand and
            // the comment is escaped for the XML text.
            string strFormat = "<MMINFO><ADDTOCECL>{0}</ADDTOCECL><INCLUDEDLL>{1}</INCLUDEDLL><POLICYSTATUS>{2}</POLICYSTATUS><POLICYLIST>{3}</POLICYLIST><COMMENT>{4}</COMMENT></MMINFO>";
            return string.Format(strFormat, this.chkAddfilesToCentralList.Checked ? 1 : 0, bIncludeDLL ? 1 : 0, bDisAllowed ? 0 : 1, strPloices, System.Security.SecurityElement.Escape(strComment));


            
            
        }

        /// <summary>
        /// Builds a MaintenanceModeConfig XML document whose attributes are the fixed values
        /// written here, plus one Policy element for each checked name in list order.
        /// </summary>
        public string GetMaintenanceModeSettings()
        {
            List<string> strPolicyNames = new List<string>();
            foreach (var strPolicy in chkListPolicies.CheckedItems)
            {
                strPolicyNames.Add(strPolicy.ToString());
            }
            XDocument doc1 = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("MaintenanceModeConfig", new XElement("Settings", new XAttribute("time", "txtBoxDuration.Text"), new XAttribute("units", "cmbBoxUnits.SelectedText"), new XAttribute("disableKeyBoardMouse", false)), new XElement("CentralListSettings", new XAttribute("includeDll", true), new XAttribute("comment", "txtPopulateComment.Text"), new XElement("Policies", new XAttribute("addAs", "cmbAllowBlock.SelectedText"), from policy in strPolicyNames select new XElement("Policy", new XAttribute("name", policy.ToString()))))));
            // XDocument.ToString omits the declaration, so it is prepended explicitly.
            return (doc1.Declaration.ToString() + doc1.ToString());
        }
       

        
        /// <summary>
        /// Returns true when TotalDuration falls outside the unit's range: Hours allows 60 to 1440
        /// minutes (1 to 24 hours), Minutes allows 1 to 59. An empty box counts as valid, but
        /// btnOK_Click never calls this with empty text.
        /// </summary>
        private bool IsDurationInValid()
        {
            string strItem = "";
            strItem = cmbBoxUnits.SelectedItem.ToString();
            if (!string.IsNullOrEmpty(this.AEMaintananceTxtBx.Text.ToString()))
            {
                if (strItem.Equals(strHours, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    if (this.TotalDuration > 1440 || this.TotalDuration < 60)
                    {
                        return true;
                    }

                }
                else
                {
                    // Minutes mode caps at 59; longer durations have to be entered in hours.
                    if (this.TotalDuration > 59 || this.TotalDuration < 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the duration and the keyboard-lock choice before closing, so a later read of this
        /// dialog sees no duration text and no lock.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.AEMaintananceTxtBx.Text = "";
            chkBoxKbdMouState.Checked = false;
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        /// <summary>
        /// Converts the duration text to minutes, checks the range, and only then closes with OK.
        /// Any parse failure, such as a separator typed while in Minutes mode or an overflowing
        /// number, is caught and traced, and the dialog stays open without a message.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string strItem = "";
            strItem = cmbBoxUnits.SelectedItem.ToString();
            try
            {
                if (!string.IsNullOrEmpty(this.AEMaintananceTxtBx.Text.ToString()))
                {
                    if (strItem.Equals(strHours, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        string[] strDuration = new string[2];
                        // A trailing separator becomes "x0", so "2." reads as 2 hours. The split
                        // uses only the first character of the culture's separator.
                        strDuration = (this.AEMaintananceTxtBx.Text.EndsWith(decimalSeparator) ? this.AEMaintananceTxtBx.Text + "0" : this.AEMaintananceTxtBx.Text).Split(decimalSeparator[0]);
                        if (strDuration.Length > 1)
                        {
                            if (!string.IsNullOrEmpty(strDuration[0]) && !string.IsNullOrEmpty(strDuration[1]))
                            {
                                // Whole hours become minutes first. The fraction digits are then
                                // scaled by their count, and integer division truncates: "1.5"
                                // gives 60+30=90, "6.56" gives 360+33=393, "1.125" gives 60+7=67.
                                this.TotalDuration = Convert.ToInt32(strDuration[0]) * 60;
                                if (strDuration[1].Length == 1)
                                {
                                    //multiply by 10 because 
                                    //6.5 hours is 6 hours + 5*10^(-1) hour
                                    //converting into minutes gives 6*(60) + 5*(10)^(-1)*60
                                    //so multilply with first number after decimal and add it to totalDuration
                                    this.TotalDuration += (Convert.ToInt32(strDuration[1]) * 60 * 10) / 100; 
                                }
                                else if (strDuration[1].Length == 2)
                                {
                                    //6.56 hours is 6 hours + 5*10^(-1) hour + 6 * 10^(-2) hour
                                    //converting into minutes gives 6*(60) + 5*(10)^(-1)*60 + 6*(10)^(-2)*60
                                    //so  multilply with both first and second number after decimal point but don not update both numbers, only the second one, and add it to totalDuration
                                    this.TotalDuration += (Convert.ToInt32(strDuration[1]) * 60) / 100;
                                }
                                    
                                else if (strDuration[1].Length == 3)
                                {
                                    // Three fractional digits are thousandths of an hour:
                                    // 125*60/1000 = 7 minutes after truncation.
                                    this.TotalDuration += (Convert.ToInt32(strDuration[1]) * 60) / 1000;
                                }
                                else
                                {
                                    // Four or more fractional digits, which the key filter lets
                                    // through, are rejected with the error dialog and the dialog
                                    // stays open.
                                    AEMaintenanceModeErrorDlg errorDlg = new AEMaintenanceModeErrorDlg();
                                    errorDlg.ShowDialog(ForegroundWindow.Instance);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // No separator means a whole number of hours, for example "2" gives
                            // 120.
                            this.TotalDuration = Convert.ToInt32(this.AEMaintananceTxtBx.Text) * 60;
                        }
                    }
                    else
                    {
                        // In Minutes mode the text must be a plain integer; any separator makes
                        // Convert.ToInt32 throw, and the catch below handles it.
                        this.TotalDuration = Convert.ToInt32(this.AEMaintananceTxtBx.Text);
                    }

                    // The range check runs on the freshly computed minutes; an out-of-range value
                    // shows the error dialog and keeps the form open.
                    if (IsDurationInValid())
                    {
                        AEMaintenanceModeErrorDlg errorDlg = new AEMaintenanceModeErrorDlg();
                        errorDlg.ShowDialog(ForegroundWindow.Instance);
                        return;
                    }
                    base.DialogResult = DialogResult.OK;
                    base.Close();
                }
                
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEConfigUI::btnOK_Click(). " + ex.Message);
            }

        }

        /// <summary>
        /// Filters typed characters only: backspace, digits and a single culture decimal separator,
        /// the separator only in Hours mode and never as the first character. Everything else is
        /// suppressed through e.Handled.
        /// </summary>
        private void AEMaintananceTxtBx_KeyPress(object sender, KeyPressEventArgs e)
        {
            //Permit only backspace, numbers and hrs or min separator

            if (e.KeyChar == 8)
            {
                //DO NOTHING FOR BAKCSPACE
                return;
            }
            else if (Char.IsDigit(e.KeyChar))
            {
                // The fraction limit looks at the whole text, not the caret position. A digit is
                // refused once more than three digits follow the separator, wherever it would be
                // inserted.
                if (cmbBoxUnits.Text == strHours)
                {
                    //if separator is in textbox limit the numbers after it
                    int StringIndex = this.AEMaintananceTxtBx.Text.ToString().IndexOf(decimalSeparator, 0);
                    bool bFoundDecimalSeparator = (StringIndex != -1);
                    if (bFoundDecimalSeparator)
                    {
                        string strMinutes = this.AEMaintananceTxtBx.Text.ToString().Substring(StringIndex + 1);
                        if (strMinutes.Length > 3)
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
            else if (e.KeyChar.ToString() == decimalSeparator)
            {
                //decimal separator is allowed only when "hrs" units is selected
                if (strHours != cmbBoxUnits.SelectedItem.ToString())
                {
                    e.Handled = true;
                    return;
                }
                //allow only 1 decimal separator
                if (this.AEMaintananceTxtBx.Text.ToString().IndexOf(decimalSeparator, 0) != -1)
                {
                    e.Handled = true;
                    return;
                }
                //first char should not be decimal separator
                if (this.AEMaintananceTxtBx.Text.Length <= 0)
                {
                    e.Handled = true;
                    return;
                }
                
            }
            else
            {
                e.Handled = true;
            }
            
        }

        /// <summary>
        /// Converts the box contents when the unit changes, so the same duration is kept. The
        /// change guard skips reselection, and the null check covers the first call raised from
        /// SetLocalisedString, before the box exists.
        /// </summary>
        private void cmbBoxUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            string strItem = "";
            strItem = cmbBoxUnits.SelectedItem.ToString();
            try
            {
                if (lastIntervalUnit != strItem)
                {
                    lastIntervalUnit = strItem;
                    if (this.AEMaintananceTxtBx != null)
                    {
                        if (this.AEMaintananceTxtBx.Text.Length > 0)
                        {
                            string strDuration = this.AEMaintananceTxtBx.Text.ToString();
                            // Normalises a trailing or leading separator, "2." to "2.0" and ".5"
                            // to "0.5", for the hours-to-minutes split. The branch without a
                            // separator still parses the raw text.
                            if (strDuration.EndsWith(decimalSeparator))
                            {
                                strDuration += "0";
                            }
                            if (strDuration.StartsWith(decimalSeparator))
                            {
                                strDuration = strDuration.Insert(0, "0");
                            }

                            if (strItem.Equals(strMinutes, System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                string[] stringDuration = new string[2];
                                stringDuration = strDuration.Split(decimalSeparator[0]);
                                if (stringDuration.Length > 1)
                                {
                                    if (!string.IsNullOrEmpty(stringDuration[0]) && !string.IsNullOrEmpty(stringDuration[1]))
                                    {
                                        this.TotalDuration = Convert.ToInt32(stringDuration[0]) * 60;
                                        // Brings the fraction to two digits before converting
                                        // hundredths of an hour to minutes: "1.5" gives count 50
                                        // and 60+30=90, "1.125" is cut to 12 and gives 60+7=67.
                                        int count = Convert.ToInt32(stringDuration[1]);
                                        if (count < 10)
                                        {
                                            count *= 10;
                                        }
                                        while (count >= 100)
                                        {
                                            count /= 10;
                                        }
                                        this.TotalDuration += (count * 60) / 100;
                                    }
                                }
                                else
                                {
                                    // Whole hours with no separator: "3" becomes 180 minutes.
                                    this.TotalDuration = Convert.ToInt32(this.AEMaintananceTxtBx.Text) * 60;
                                }
                                this.AEMaintananceTxtBx.Text = this.TotalDuration.ToString();

                            }
                            else
                            {
                                // Minutes to hours with two decimals in the current culture, for
                                // example "90" becomes "1.50". TotalDuration is not updated here,
                                // so btnOK_Click recomputes it.
                                double hours = Convert.ToDouble(this.AEMaintananceTxtBx.Text) / 60.0;
                                this.AEMaintananceTxtBx.Text = hours.ToString("0.00");
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in AEConfigUI::cmbBoxUnits_SelectedIndexChanged(). " + ex.Message);
            }

        }

        /// <summary>
        /// Enables Continue only for text that parses as a positive number in the current culture.
        /// This overrides the policy-selection rule set by the checkbox and list handlers, and
        /// whichever handler runs last decides the button's state.
        /// </summary>
        private void AEMaintananceTxtBx_TextChanged(object sender, EventArgs e)
        {

            if (this.AEMaintananceTxtBx.Text.Length > 0)
            {
                //a lone separator is not a valid duration
                if (this.AEMaintananceTxtBx.Text != decimalSeparator)
                {
                    try
                    {
                        //a zero duration is not allowed
                        double dTime = Convert.ToDouble(this.AEMaintananceTxtBx.Text.ToString());
                        if (dTime > 0)
                        {
                            btnOK.Enabled = true;
                        }
                        else
                        {
                            btnOK.Enabled = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Clearing the text raises this handler again with empty text, which keeps
                        // Continue disabled.
                        this.AEMaintananceTxtBx.Text = "";
                        btnOK.Enabled = false;
                        m_Tracer.Trace("Exception in AEMaintananceTxtBx_TextChanged(). Exception :" + ex.Message);
                    }
                }
                else
                {
                    btnOK.Enabled = false;
                }
            }
            else
            {
                btnOK.Enabled = false;
            }
        }

        /// <summary>
        /// Places the replacement box exactly where txtBoxDuration was, with the same text and
        /// limits. Its handlers are wired after the text is copied, so the initial value does not
        /// run the TextChanged check.
        /// </summary>
        private void AEMaintenanceModeDlg_Load(object sender, EventArgs e)
        {
            this.AEMaintananceTxtBx.Parent = this.txtBoxDuration.Parent;
            this.AEMaintananceTxtBx.Size = this.txtBoxDuration.Size;
            this.AEMaintananceTxtBx.Location = this.txtBoxDuration.Location;
            this.AEMaintananceTxtBx.TabIndex = this.txtBoxDuration.TabIndex;
            this.AEMaintananceTxtBx.WordWrap = this.txtBoxDuration.WordWrap;
            this.AEMaintananceTxtBx.TextAlign = this.txtBoxDuration.TextAlign;
            this.AEMaintananceTxtBx.Text = this.txtBoxDuration.Text;
            this.AEMaintananceTxtBx.MaxLength = this.txtBoxDuration.MaxLength;
            
            this.AEMaintananceTxtBx.TextChanged += new EventHandler(this.AEMaintananceTxtBx_TextChanged);
            this.AEMaintananceTxtBx.KeyPress += new KeyPressEventHandler(this.AEMaintananceTxtBx_KeyPress);
            this.txtBoxDuration.Hide();
            this.AEMaintananceTxtBx.Show();
            // In AE UI mode the box stays hidden but keeps its text, so Continue still converts
            // it, for example "1" in Hours gives 60 minutes.
            if (this._bCallFromAEUI)
            {
                this.AEMaintananceTxtBx.Visible = false;
            }
        }

        /// <summary>
        /// Cascades enabling from the central-list checkbox: the policy combo, the list and the
        /// comment box become usable only when both this box and their own checkbox are checked.
        /// </summary>
        private void chkAddfilesToCentralList_CheckedChanged(object sender, EventArgs e)
        {
            this.chkAddPolicy.Enabled = this.chkAddfilesToCentralList.Checked;
            this.lblPolies.Enabled = this.chkAddfilesToCentralList.Checked;
            if (this.chkAddfilesToCentralList.Checked && this.chkAddPolicy.Checked)
            {
                this.cmbAllowBlock.Enabled = true;
                this.chkListPolicies.Enabled = true;
            }
            else
            {
                this.cmbAllowBlock.Enabled = false;
                this.chkListPolicies.Enabled = false;
            }
            this.chkIncludeDll.Enabled = this.chkAddfilesToCentralList.Checked;
            this.chkPopulateComment.Enabled = this.chkAddfilesToCentralList.Checked;
            if (this.chkAddfilesToCentralList.Checked && this.chkPopulateComment.Checked)
            {
                this.txtPopulateComment.Enabled = true;
            }
            else
            {
                this.txtPopulateComment.Enabled = false;
            }
        }

        private void chkPopulateComment_CheckedChanged(object sender, EventArgs e)
        {
            // The comment box needs both checkboxes, because unchecking the central-list box also
            // disables this one.
            this.txtPopulateComment.Enabled = this.chkPopulateComment.Checked && this.chkAddfilesToCentralList.Checked;
        }

        /// <summary>
        /// When policy adding is turned on, Continue stays disabled until at least one policy is
        /// checked; turning it off re-enables Continue regardless of the duration.
        /// </summary>
        private void chkAddPolicy_CheckedChanged(object sender, EventArgs e)
        {
            this.cmbAllowBlock.Enabled = this.chkAddPolicy.Checked;
            this.chkListPolicies.Enabled = this.chkAddPolicy.Checked;
            this.btnOK.Enabled = !chkAddPolicy.Checked || chkListPolicies.CheckedItems.Count > 0;
        }


        /// <summary>
        /// With CheckOnClick the check state has already changed on mouse-up, so the rule is
        /// recomputed from CheckedItems here.
        /// </summary>
        private void chkListPolicies_MouseUp(object sender, MouseEventArgs e)
        {
            this.btnOK.Enabled = !chkAddPolicy.Checked || chkListPolicies.CheckedItems.Count > 0;
        }

        /// <summary>
        /// Same rule for keyboard toggling of list items, recomputed from the current CheckedItems.
        /// </summary>
        private void chkListPolicies_KeyPress(object sender, KeyPressEventArgs e)
        {
            this.btnOK.Enabled = !chkAddPolicy.Checked || chkListPolicies.CheckedItems.Count > 0;
        }

        
    }
}
