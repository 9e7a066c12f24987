/*
 * Asks whether the items being added should also go into selected policies, with a publisher mode
 * and a file mode that adds an allow or block choice. The constructor stores the mode and the
 * policy name-to-id map, builds the controls, sets their text, hides the file-only controls in
 * publisher mode, fills the checked list with the map's names and sets which controls are enabled.
 * The checkbox and list events all rerun EnableDependantControls, which keeps Next usable only
 * when adding is off or at least one policy is checked. When Next is pressed with adding on, it
 * builds an UpdatePolicyInfo from the ids of the checked names and sets DialogResult to OK.
 */
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class UpdatePolicy : CoreForm
    {
        private bool _bPublisher;
        /// <summary>
        /// The names fill the list, and btnNext_Click looks each checked name back up here to get
        /// its id.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> _PolicyNameToId = null;
        /// <summary>
        /// Stays null unless Next is pressed while chkAddAs is checked.
        /// </summary>
        private UpdatePolicyInfo _UpdatePolicyInfo = null;

        private System.ComponentModel.IContainer components = null;
        private GroupBox gbPolicyUpdate;
        private CheckedListBox chkListBoxPolicies;
        private Label lblfollowingPolicies;
        private ComboBox cmbAllowBlock;
        private CheckBox chkAddAs;
        private Button btnNext;
        private TableLayoutPanel tblLayoutPanel;

        public UpdatePolicy(bool bPublisher, System.Collections.Generic.Dictionary<string, int> policyNameToId)
        {
            _bPublisher = bPublisher;
            _PolicyNameToId = policyNameToId;
            InitializeComponent();
            SetLocalisedString();
            AdjustControls();
            // With a null map the list stays empty, so while chkAddAs is checked Next can never be
            // enabled.
            AddPoliciesInCheckListBox();
            EnableDependantControls();
        }
        public UpdatePolicyInfo UpdatePolicyInfo
        {
            get { return _UpdatePolicyInfo; }
        }
        private void AdjustControls()
        {
            // Publisher mode has no allow/block choice, and the combo gets no items then, so its
            // SelectedIndex is -1 and AddAsAllowed ends up false.
            cmbAllowBlock.Visible = !_bPublisher;
            lblfollowingPolicies.Visible = !_bPublisher;
        }
        private void AddPoliciesInCheckListBox()
        {
            if (_PolicyNameToId != null)
            {
                foreach (string key in _PolicyNameToId.Keys)
                {
                    chkListBoxPolicies.Items.Add(key);
                }
            }
        }
        private void SetLocalisedString()
        {
            this.Text = AEResourceManager.GetString("tag_UpdatePolicy_title");
            if (_bPublisher)
            {
                gbPolicyUpdate.Text = AEResourceManager.GetString("tag_UpdatePolicy_gbPolicyUpdatePub");
                chkAddAs.Text = AEResourceManager.GetString("tag_UpdatePolicy_chkAddPolicy");
            }
            else
            {
                gbPolicyUpdate.Text = AEResourceManager.GetString("tag_UpdatePolicy_gbPolicyUpdateFile");
                chkAddAs.Text = AEResourceManager.GetString("tag_aemaintenancedlg_chkAddPolicy");
                lblfollowingPolicies.Text = AEResourceManager.GetString("tag_UpdatePolicy_lblFollowingPolicy");
                cmbAllowBlock.Items.Add(AEResourceManager.GetString("tag_common_Allow"));
                cmbAllowBlock.Items.Add(AEResourceManager.GetString("tag_common_Block"));
                // In file mode Allow is preselected, so a choice is always made.
                cmbAllowBlock.SelectedIndex = 0;//0 for allow
            }
            btnNext.Text = AEResourceManager.GetString("tag_common_btnNext");
        }
        private void EnableDependantControls()
        {
            bool bStatus = chkAddAs.Checked;
            chkListBoxPolicies.Enabled = bStatus;
            cmbAllowBlock.Enabled = bStatus;
            // For example, with the box checked and no policy checked, Next is disabled; with the
            // box unchecked, Next is enabled whatever the list holds.
            btnNext.Enabled = (!bStatus) || (chkListBoxPolicies.CheckedItems.Count > 0);
        }
        private void btnNext_Click(object sender, EventArgs e)
        {
            if (chkAddAs.Checked)
            {
                _UpdatePolicyInfo = new UpdatePolicyInfo();
                // This is always true here, because the branch runs only when the box is checked.
                _UpdatePolicyInfo.UpdatePolicies = chkAddAs.Checked;
                _UpdatePolicyInfo.AddAsAllowed = cmbAllowBlock.SelectedIndex == 0;  //0 is for allow, 1 is for block
                _UpdatePolicyInfo.AddType = _bPublisher ? UpdatePolicyAddType.AddPublishers : UpdatePolicyAddType.AddFiles;
                // Ids are added in the order the list shows the checked names.
                foreach (object obj in chkListBoxPolicies.CheckedItems)
                {
                    _UpdatePolicyInfo.PolicyIds.Add(_PolicyNameToId[obj.ToString()]);
                }
                DialogResult = DialogResult.OK;
            }
            // Without the box checked, DialogResult is never set to OK, so a caller testing for OK
            // sees the dialog as not confirmed.
            Close();
        }

        private void chkAddAs_CheckedChanged(object sender, EventArgs e)
        {
            EnableDependantControls();
        }

        private void chkListBoxPolicies_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Rechecks after keyboard input so the enabled state of Next follows the list's
            // checked items.
            EnableDependantControls();
        }

        private void chkListBoxPolicies_MouseUp(object sender, MouseEventArgs e)
        {
            EnableDependantControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdatePolicy));
            this.gbPolicyUpdate = new GroupBox();
            this.chkListBoxPolicies = new CheckedListBox();
            this.lblfollowingPolicies = new Label();
            this.cmbAllowBlock = new ComboBox();
            this.chkAddAs = new CheckBox();
            this.btnNext = new Button();
            this.tblLayoutPanel = new TableLayoutPanel();
            this.gbPolicyUpdate.SuspendLayout();
            this.tblLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbPolicyUpdate
            // 
            this.gbPolicyUpdate.Controls.Add(this.tblLayoutPanel);
            this.gbPolicyUpdate.Controls.Add(this.chkListBoxPolicies);
            this.gbPolicyUpdate.Location = new Point(12, 12);
            this.gbPolicyUpdate.Name = "gbPolicyUpdate";
            this.gbPolicyUpdate.Size = new Size(343, 144);
            this.gbPolicyUpdate.TabIndex = 2;
            this.gbPolicyUpdate.TabStop = false;
            this.gbPolicyUpdate.Text = "Policy Update";
            // 
            // chkListBoxPolicies
            // 
            this.chkListBoxPolicies.CheckOnClick = true;
            this.chkListBoxPolicies.FormattingEnabled = true;
            this.chkListBoxPolicies.Location = new Point(9, 54);
            this.chkListBoxPolicies.Name = "chkListBoxPolicies";
            this.chkListBoxPolicies.Size = new Size(325, 79);
            this.chkListBoxPolicies.TabIndex = 1;
            this.chkListBoxPolicies.MouseUp += new MouseEventHandler(this.chkListBoxPolicies_MouseUp);
            this.chkListBoxPolicies.KeyPress += new KeyPressEventHandler(this.chkListBoxPolicies_KeyPress);
            // 
            // lblfollowingPolicies
            // 
            this.lblfollowingPolicies.Anchor = AnchorStyles.Left;
            this.lblfollowingPolicies.AutoSize = true;
            this.lblfollowingPolicies.Location = new Point(155, 7);
            this.lblfollowingPolicies.Name = "lblfollowingPolicies";
            this.lblfollowingPolicies.Size = new Size(119, 13);
            this.lblfollowingPolicies.TabIndex = 2;
            this.lblfollowingPolicies.Text = "to the following policies:";
            // 
            // cmbAllowBlock
            // 
            this.cmbAllowBlock.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAllowBlock.FormattingEnabled = true;
            this.cmbAllowBlock.Location = new Point(68, 3);
            this.cmbAllowBlock.Name = "cmbAllowBlock";
            this.cmbAllowBlock.Size = new Size(81, 21);
            this.cmbAllowBlock.TabIndex = 0;
            // 
            // chkAddAs
            // 
            this.chkAddAs.Anchor = AnchorStyles.Left;
            this.chkAddAs.AutoSize = true;
            this.chkAddAs.Location = new Point(3, 5);
            this.chkAddAs.Name = "chkAddAs";
            this.chkAddAs.Size = new Size(59, 17);
            this.chkAddAs.TabIndex = 0;
            this.chkAddAs.Text = "Add as";
            this.chkAddAs.UseVisualStyleBackColor = true;
            this.chkAddAs.CheckedChanged += new EventHandler(this.chkAddAs_CheckedChanged);
            // 
            // btnNext
            // 
            this.btnNext.Location = new Point(280, 162);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(75, 23);
            this.btnNext.TabIndex = 4;
            this.btnNext.Text = "Next";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // 
            // tblLayoutPanel
            // 
            this.tblLayoutPanel.AutoSize = true;
            this.tblLayoutPanel.ColumnCount = 3;
            this.tblLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanel.Controls.Add(this.chkAddAs, 0, 0);
            this.tblLayoutPanel.Controls.Add(this.cmbAllowBlock, 1, 0);
            this.tblLayoutPanel.Controls.Add(this.lblfollowingPolicies, 2, 0);
            this.tblLayoutPanel.Location = new Point(8, 22);
            this.tblLayoutPanel.Name = "tblLayoutPanel";
            this.tblLayoutPanel.RowCount = 1;
            this.tblLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tblLayoutPanel.Size = new Size(325, 27);
            this.tblLayoutPanel.TabIndex = 3;
            // 
            // UpdatePolicy
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(366, 193);
            this.Controls.Add(this.gbPolicyUpdate);
            this.Controls.Add(this.btnNext);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdatePolicy";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "UpdatePolicy";
            this.gbPolicyUpdate.ResumeLayout(false);
            this.gbPolicyUpdate.PerformLayout();
            this.tblLayoutPanel.ResumeLayout(false);
            this.tblLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
