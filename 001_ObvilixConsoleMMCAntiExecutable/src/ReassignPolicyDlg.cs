using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Assigns a policy to the selected workstations: OK enqueues a reassign task with the chosen
    /// policy, the loadin's reassign behaviour and the server's parallel-workstation limit (as
    /// the loadin's own policy sync does).
    /// </summary>
    public class ReassignPolicyDlg : CoreForm
    {
        private readonly ICoreConsole m_console;
        private readonly ProductInfo m_productInfo;
        private readonly double m_timeOut;
        private readonly AEServerConfiguration m_aeServerConfiguration;
        private readonly ICollection<ActionInfo> m_actions;
        private Dictionary<string, PolicySettings> m_policyNameToSettings = new Dictionary<string, PolicySettings>();
        private TaskWorkstations m_selectedWorkstations;
        private Label lblAssignPolicy;
        private ComboBox cmbPolicies;
        private Label lblChosenWks;
        private ListBox lstWorkstations;
        private Button btnOK;
        private Button btnCancel;

        public ReassignPolicyDlg(ICoreConsole console, ProductInfo productInfo, double timeOut, AEServerConfiguration aeServerConfiguration, ICollection<ActionInfo> actions)
        {
            m_console = console;
            m_productInfo = productInfo;
            m_timeOut = timeOut;
            m_aeServerConfiguration = aeServerConfiguration;
            m_actions = actions;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblAssignPolicy = new Label();
            this.cmbPolicies = new ComboBox();
            this.lblChosenWks = new Label();
            this.lstWorkstations = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblAssignPolicy.AutoSize = true;
            this.lblAssignPolicy.Location = new Point(12, 12);
            this.lblAssignPolicy.Text = AEResourceManager.GetString("tag_ReassignPolicyDlg_Assignpolicy");
            this.cmbPolicies.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbPolicies.Location = new Point(12, 30);
            this.cmbPolicies.Size = new Size(330, 21);
            this.cmbPolicies.SelectedIndexChanged += delegate { this.btnOK.Enabled = this.cmbPolicies.SelectedItem != null; };
            this.lblChosenWks.AutoSize = true;
            this.lblChosenWks.Location = new Point(12, 62);
            this.lblChosenWks.Text = AEResourceManager.GetString("tag_ReassignPolicyDlg_ChosenWks");
            this.lstWorkstations.Location = new Point(12, 80);
            this.lstWorkstations.Size = new Size(330, 120);
            this.btnOK.Location = new Point(186, 210);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = AEResourceManager.GetString("tag_aeui_Ok");
            this.btnOK.Enabled = false;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Location = new Point(267, 210);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = AEResourceManager.GetString("tag_aeui_Cancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(354, 245);
            this.Controls.AddRange(new Control[] { this.lblAssignPolicy, this.cmbPolicies, this.lblChosenWks, this.lstWorkstations, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = AEResourceManager.GetString("tag_ReassignPolicyDlg_Title");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The policies offered, refreshed each time the dialog opens.
        /// </summary>
        public void InitPolicyList(Dictionary<string, PolicySettings> policyNameToSettings)
        {
            m_policyNameToSettings = policyNameToSettings ?? new Dictionary<string, PolicySettings>();
            this.cmbPolicies.Items.Clear();
            foreach (string name in m_policyNameToSettings.Keys.OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase))
            {
                this.cmbPolicies.Items.Add(name);
            }
            this.btnOK.Enabled = false;
        }

        public TaskWorkstations SelectedWorkstations
        {
            get { return m_selectedWorkstations; }
            set
            {
                m_selectedWorkstations = value;
                this.lstWorkstations.Items.Clear();
                if (value != null)
                {
                    foreach (WorkstationId wksId in value.WorkstationIds)
                    {
                        this.lstWorkstations.Items.Add(value[wksId].WorkstationDisplayName);
                    }
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string policyName = this.cmbPolicies.SelectedItem as string;
            if (policyName == null || !m_policyNameToSettings.ContainsKey(policyName) || m_selectedWorkstations == null || m_selectedWorkstations.Count == 0)
            {
                return;
            }
            PolicySettings settings = m_policyNameToSettings[policyName];

            ReassignPolicyActionParams taskParams = new ReassignPolicyActionParams(AELoadinConstants.ReassignPolicy, m_timeOut, settings.AlertsSettings.IsAlertImageModified);
            taskParams.TaskName = AEResourceManager.GetString("tag_task_ReassignPolicyDisplayName");
            taskParams.PolicyName = settings.Name;
            taskParams.PolicyTaskGuid = Guid.NewGuid().ToString();

            ActionBehaviour behaviour = null;
            ActionInfo actionInfo = m_actions == null ? null : m_actions.SingleOrDefault(a => AELoadinConstants.ReassignPolicy.Equals(a.ActionId));
            if (actionInfo != null)
            {
                behaviour = actionInfo.DefaultBehaviour;
            }
            if (behaviour == null)
            {
                behaviour = new ActionBehaviour();
                behaviour.EnableCustomActionBehaviour = false;
            }
            if (m_aeServerConfiguration != null && m_aeServerConfiguration.ReassignPolicyMaxParallelThreads > 0)
            {
                behaviour.RecommendedParallelWorkstations = m_aeServerConfiguration.ReassignPolicyMaxParallelThreads;
            }

            Task task = m_console.TaskProcessor.Factory.CreateTask(taskParams, m_selectedWorkstations, ETaskTense.Now, behaviour);
            if (task != null)
            {
                m_console.TaskProcessor.EnqueueTask(task);
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
