/*
 * Hosts an Anti-Executable policy editor as one dialog: a tree on the left lists six setting pages
 * (files, folders, publishers, alerts, general settings, temporary execution mode), and the page
 * for the selected node is shown docked in the right panel. The constructor builds the tree,
 * creates each page from the policy, embeds the pages in the right panel and has each one load its
 * settings. The OK button's enabled state doubles as the unsaved-changes flag. OK saves every page
 * and hands the policy back to the loadin, and closing with OK still enabled asks whether to save
 * first.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using System;
using Obvilix.Console.Common;
using Obvilix.Console.MMC.AntiExecutable;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class AntiExecutablePolicy : CoreForm
    {
        #region Constructors

        public AntiExecutablePolicy(Policy policy, ICoreConsole ownerConsole, ProductInfo productInfo, AntiExecutableLoadin antiExecutable)
        {
            // Order matters here: the tree exists only after InitializeComponent, and Policy must
            // be set before InitializeAntiExecutableForm because every page is built from it.
            this.ProductInfo = productInfo;
            this.OwnerConsole = ownerConsole;
            this._AntiExecutable = antiExecutable;
            this.InitializeComponent();
            this.InitializeTreeCtrl();

            #region Connect User Name
            this._UserName = this._AntiExecutable.ConnectedUserName;
            #endregion

            this.Policy = policy;
            // Captured once for the title that the Load handler sets.
            this._CurrentlySelectedPolicyName = this.Policy.Settings.Name;
            // The Load handler replaces the title set later by SetLocalizedStrings, so the policy
            // name is what shows once the form opens.
            Load += AntiExecutablePolicy_Load;

            if (!this.InitializeAntiExecutableForm())
            {
                return;
            }
            // Pages must exist before they are paired with tree keys, embedded and loaded, so
            // these three calls keep this order.
            this.InitAntiExecutableFormsList();
            this.AddFormsToMainForm();
            this.LoadAllPages();
            SetLocalizedStrings();
        }
        #endregion

        private string _UserName;
        public string UserName { get { return _UserName; } }

        private void SetLocalizedStrings()
        {
            btnOk.Text = AEResourceManager.GetString("tag_common_btnOk");
            btnCancel.Text = AEResourceManager.GetString("tag_common_btnCancel");
            Text = AEResourceManager.GetString("tag_PolicyDetailsDlgTitle") + "Default";
        }

        #region Private member data
        private IContainer components;
        private TreeView tvPolicyDetails;
        private SplitContainer splitContPolicySettings;
        private Button btnCancel;
        private Button btnOk;
        /// <summary>
        /// Policy being edited; every page works on it, and it is passed to ReassignPolicy after a
        /// save.
        /// </summary>
        private Policy Policy;

        private FilesDlg filesDlg;
        private FolderDlg folderDlg;
        private PublishersDlg publishersDlg;
        private AlertsDlg alertsDlg;
        private GeneralSettingsDlg generalSettings;

        private TemporaryExecutionModeDlg temporaryExecutionMode;

        /// <summary>
        /// Maps each tree node key to its page form; it is filled once in
        /// InitAntiExecutableFormsList and read by every navigation, load, save and dirty-state
        /// pass.
        /// </summary>
        private List<AntiExecutableForms> m_lstForms;
        private TreeNode m_CurrentTreeNode;
        private Form m_CurrentForm;

        /// <summary>
        /// Only read through SelectedNodeClicked; while it is true, tree selection changes do not
        /// switch pages.
        /// </summary>
        private bool m_bNodeClicked;

        private ICoreConsole OwnerConsole;
        private ProductInfo ProductInfo;
        private string _CurrentlySelectedPolicyName;
        private AntiExecutableLoadin _AntiExecutable;
        private Obvilix.Console.Common.Tracing m_tracer = new Tracing("AntiExecutable","AntiExecutablePolicy");
        #endregion

        #region Dispose pattern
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

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(AntiExecutablePolicy));
            tvPolicyDetails = new TreeView();
            splitContPolicySettings = new SplitContainer();
            btnCancel = new Button();
            btnOk = new Button();
            this.splitContPolicySettings.Panel1.SuspendLayout();
            this.splitContPolicySettings.SuspendLayout();
            this.SuspendLayout();
            tvPolicyDetails.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            tvPolicyDetails.Location = new System.Drawing.Point(0, 0);
            tvPolicyDetails.Name = "tvPolicyDetails";
            tvPolicyDetails.Size = new System.Drawing.Size(233, 424);
            tvPolicyDetails.TabIndex = 0;
            tvPolicyDetails.AfterSelect += new TreeViewEventHandler(tvPolicyDetails_AfterSelect);
            splitContPolicySettings.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            splitContPolicySettings.BorderStyle = BorderStyle.FixedSingle;
            splitContPolicySettings.Location = new System.Drawing.Point(12, 12);
            splitContPolicySettings.Name = "splitContPolicySettings";
            splitContPolicySettings.Panel1.Controls.Add(tvPolicyDetails);
            splitContPolicySettings.Size = new System.Drawing.Size(942, 426);
            splitContPolicySettings.SplitterDistance = 235;
            splitContPolicySettings.TabIndex = 2;
            btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(879, 445);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnOk.Enabled = false;
            btnOk.Location = new System.Drawing.Point(798, 445);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(75, 23);
            btnOk.TabIndex = 11;
            btnOk.Text = "Ok";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(btnOk_Click);
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            ClientSize = new Size(966, 475);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            Controls.Add(splitContPolicySettings);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(982, 420);
            Name = "AntiExecutablePolicy";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Anti-Executable : Default";
            Load += AntiExecutablePolicy_Load;
            FormClosing += new FormClosingEventHandler(AntiExecutablePolicy_FormClosing);
            this.splitContPolicySettings.Panel1.ResumeLayout(false);
            this.splitContPolicySettings.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        public void InitializeTreeCtrl()
        {
            this.splitContPolicySettings.Panel1.VerticalScroll.Enabled = true;
            // The first argument becomes the node's Name, which is the key matched against
            // strFormName in m_lstForms; the localized second argument is only the displayed text.
            // For example, selecting the Publishers node gives Name "Publishers", which leads to
            // publishersDlg.
            this.tvPolicyDetails.Nodes.Add("Files", AEResourceManager.GetString("tag_tvNode_Files"));
            this.tvPolicyDetails.Nodes.Add("Folders", AEResourceManager.GetString("tag_tvNode_Folder"));
            this.tvPolicyDetails.Nodes.Add("Publishers", AEResourceManager.GetString("tag_tvNode_Publishers"));
            this.tvPolicyDetails.Nodes.Add("Alerts", AEResourceManager.GetString("tag_aeui_NotiPage_grBox_Alerts"));
            this.tvPolicyDetails.Nodes.Add("GeneralSettings", AEResourceManager.GetString("tag_tvNode_GeneralSettings"));
            this.tvPolicyDetails.Nodes.Add("TemporaryExecutionMode", AEResourceManager.GetString("tag_wlv_TEMode"));
            this.tvPolicyDetails.Update();
        }

        public bool InitializeAntiExecutableForm()
        {
            // Pages are created only when a policy was supplied; the method returns true either
            // way.
            if (this.Policy != null)
            {
                this.filesDlg = new FilesDlg(this.Policy, this.OwnerConsole, this.ProductInfo, this);
                this.folderDlg = new FolderDlg(this.Policy, this.OwnerConsole, this.ProductInfo, this);
                this.publishersDlg = new PublishersDlg(this.Policy, this.OwnerConsole, this.ProductInfo, this);
                // Alerts and temporary execution mode pages receive only their own settings
                // section, while the other pages receive the whole policy; every page gets this
                // dialog as its owner.
                this.alertsDlg = new AlertsDlg(this.Policy.Settings.AlertsSettings, this);
                this.generalSettings = new GeneralSettingsDlg(this.Policy, this);
                this.temporaryExecutionMode = new TemporaryExecutionModeDlg(this.Policy.Settings.TEMSettings, this);
            }

            return true;
        }

        private void InitAntiExecutableFormsList()
        {
            // Names here must equal the node keys added in InitializeTreeCtrl, or that node
            // selects no page.
            this.m_lstForms = new List<AntiExecutableForms>();
            //List Files
            AntiExecutableForms tempForms = new AntiExecutableForms();
            tempForms.strFormName = "Files";
            tempForms.frmForm = this.filesDlg;
            m_lstForms.Add(tempForms);

            //List Folders
            tempForms = new AntiExecutableForms();
            tempForms.strFormName = "Folders";
            tempForms.frmForm = this.folderDlg;
            m_lstForms.Add(tempForms);

            //List Publishers
            tempForms = new AntiExecutableForms();
            tempForms.strFormName = "Publishers";
            tempForms.frmForm = this.publishersDlg;
            m_lstForms.Add(tempForms);

            //List Alerts
            tempForms = new AntiExecutableForms();
            tempForms.strFormName = "Alerts";
            tempForms.frmForm = this.alertsDlg;
            m_lstForms.Add(tempForms);

            //List GeneralSettings
            tempForms = new AntiExecutableForms();
            tempForms.strFormName = "GeneralSettings";
            tempForms.frmForm = this.generalSettings;
            m_lstForms.Add(tempForms);

            //List TemporaryExecutionMode
            tempForms = new AntiExecutableForms();
            tempForms.strFormName = "TemporaryExecutionMode";
            tempForms.frmForm = this.temporaryExecutionMode;
            m_lstForms.Add(tempForms);
        }

        private void AddFormsToMainForm()
        {
            foreach (AntiExecutableForms item in this.m_lstForms)
            {
                // A Form must stop being top-level before it can be parented inside another
                // control; it then fills Panel2 and stays hidden until its node is selected.
                item.frmForm.TopLevel = false;
                item.frmForm.Parent = this.splitContPolicySettings.Panel2;
                item.frmForm.Location = new Point(0, 0);
                item.frmForm.Size = this.splitContPolicySettings.Panel2.Size;
                item.frmForm.Dock = DockStyle.Fill;
            }

        }

        private bool LoadAllPages()
        {
            // Starts on the first node (Files) so a page is current before any user click.
            this.m_CurrentTreeNode = this.tvPolicyDetails.Nodes[0];
            this.tvPolicyDetails.SelectedNode = this.m_CurrentTreeNode;
            this.m_CurrentForm = this.GetFormFromTreeNode(this.m_CurrentTreeNode).frmForm;
            this.tvPolicyDetails.ExpandAll();

            bool bAllFormLoaded = true;
            foreach (AntiExecutableForms item in this.m_lstForms)
            {
                // The &= runs every page's load even after one fails, and the result is true only
                // if all loads succeed.
                bAllFormLoaded &= ((IAEConfigFormBase)(item.frmForm)).LoadConfigSettings();
            }
            // Whatever the page loads did to the OK button, it starts disabled, so a fresh dialog
            // reports no unsaved changes.
            ApplyEnabled = false;
            return bAllFormLoaded;
        }

        #region Generic Ustility Function
        /// <summary>
        /// Matches the node's Name key case-insensitively; when nothing matches, it returns a
        /// default entry whose frmForm is null.
        /// </summary>
        private AntiExecutableForms GetFormFromTreeNode(TreeNode i_TreeNode)
        {
            AntiExecutableForms Form = new AntiExecutableForms();
            foreach (AntiExecutableForms item in this.m_lstForms)
            {
                if (i_TreeNode.Name.Equals(item.strFormName, StringComparison.CurrentCultureIgnoreCase))
                {
                    Form = item;
                    break;
                }
            }
            return Form;
        }
        #endregion

        /// <summary>
        /// Pages reach the OK button through this property; its enabled state is also what
        /// OnCloseFormSave reads to decide whether to prompt.
        /// </summary>
        public bool ApplyEnabled
        {
            get { return (btnOk.Enabled); }
            set
            {
                btnOk.Enabled = value;
            }
        }

        private bool SelectedNodeClicked
        {
            set { m_bNodeClicked = value; }
            get { return m_bNodeClicked; }
        }

        /// <summary>
        /// Setting this renames the displayed text of the current node; reading it gives an empty
        /// string when there is no current node.
        /// </summary>
        public string CurrentTreeNodeName
        {
            set { this.m_CurrentTreeNode.Text = value; }
            get
            {
                if (this.m_CurrentTreeNode != null)
                {
                    return this.m_CurrentTreeNode.Text;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Looks nodes up by displayed text rather than by key, first at the top level and then one
        /// level of children; a match among children stops the search.
        /// </summary>
        public void SetCurrentTreeNode(string nodeText)
        {
            bool bFoundMatch = false;

            if (this.m_CurrentForm != null)
            {
                this.m_CurrentForm.Hide();
            }

            foreach (TreeNode generalSettingsNode in this.tvPolicyDetails.Nodes)
            {
                if (generalSettingsNode.Text.Equals(nodeText, StringComparison.CurrentCultureIgnoreCase))
                {
                    changeCurrentNode(generalSettingsNode);
                }
                else
                {
                    foreach (TreeNode item in generalSettingsNode.Nodes)
                    {
                        if (item.Text.Equals(nodeText, StringComparison.CurrentCultureIgnoreCase))
                        {
                            bFoundMatch = changeCurrentNode(item);
                            break;
                        }
                    }
                    if (bFoundMatch)
                        break;
                }
            }
        }

        /// <summary>
        /// Asks each page to save into the policy; page results are not checked, so this returns
        /// true.
        /// </summary>
        bool SaveConfig()
        {
            foreach (AntiExecutableForms item in this.m_lstForms)
            {
                ((IAEConfigFormBase)(item.frmForm)).SaveConfigSettings();
            }
            return true;
        }

        /// <summary>
        /// Makes the node current and selected, then shows the page that GetFormFromTreeNode finds
        /// for its key.
        /// </summary>
        private bool changeCurrentNode(TreeNode node)
        {
            this.m_CurrentTreeNode = node;
            this.tvPolicyDetails.SelectedNode = this.m_CurrentTreeNode;
            this.m_CurrentForm = this.GetFormFromTreeNode(this.m_CurrentTreeNode).frmForm;
            this.m_CurrentForm.Show();
            return true;
        }

        /// <summary>
        /// Pairs a tree node key with the page form shown for it.
        /// </summary>
        private struct AntiExecutableForms
        {
            public string strFormName;
            public Form frmForm;
        }

        /// <summary>
        /// Sets the dirty flag on every page; OK clears it after a successful save.
        /// </summary>
        private void SetAllPagesDirtyState(bool i_bDirty)
        {

            foreach (AntiExecutableForms item in this.m_lstForms)
            {
                ((IAEConfigFormBase)(item.frmForm)).IsPageDirty = i_bDirty;
            }
        }

        private void tvPolicyDetails_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (this.SelectedNodeClicked)
            {
                return;
            }

            if (this.m_CurrentForm != null)
            {
                this.m_CurrentForm.Hide();
            }

            // Matches the key with exact, case-sensitive equality, unlike GetFormFromTreeNode.
            foreach (AntiExecutableForms item in this.m_lstForms)
            {
                if (item.strFormName == e.Node.Name)
                {
                    this.m_CurrentForm = item.frmForm;
                    this.m_CurrentForm.Show();
                    this.m_CurrentTreeNode = e.Node;
                    break;
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on every close, including Cancel and the window close box. It prompts only while OK
        /// is enabled. Yes saves and reassigns the policy, No discards the edits, and the close
        /// itself is never cancelled.
        /// </summary>
        private void OnCloseFormSave()
        {
            if (btnOk.Enabled ==true)
            {
                if (DialogResult.Yes == this.OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_SaveConfirmationMsg"), AEResourceManager.GetString("tag_NoticeMsgBoxTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    if (this.SaveConfig())
                    {
                        this._AntiExecutable.ReassignPolicy(this.Policy);
                    }
                }
            }

        }

        private void AntiExecutablePolicy_Load(object sender, EventArgs e)
        {
            this.Text = AEResourceManager.GetString("tag_aePolicyCtrlDlg_TitleText") + "  " + this._CurrentlySelectedPolicyName;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Disabling OK before Close means the FormClosing prompt in OnCloseFormSave does not
            // ask again about changes that were just saved.
            btnOk.Enabled = false;
            if (this.SaveConfig())
            {
                btnOk.Enabled = false;
                this._AntiExecutable.ReassignPolicy(this.Policy);
                this.SetAllPagesDirtyState(false);
                this.Close();
            }
        }

        private void AntiExecutablePolicy_FormClosing(object sender, FormClosingEventArgs e)
        {
            OnCloseFormSave();
        }
    }
}
