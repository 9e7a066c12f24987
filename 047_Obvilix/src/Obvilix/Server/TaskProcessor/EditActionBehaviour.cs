/*
 * A modal dialog that edits an action's behaviour settings: whether an active time is on and how
 * long it lasts, and whether automatic WOL is on. The constructor builds a new ActionBehaviour
 * from the one passed in, fills the unit combo and pushes the values into the controls through
 * InitializeFromBehaviour; Restore Defaults reloads through the same method. The combo's selection
 * drives CheckLimitsOfActiveWOLTime, which sets the number box's range. On OK, OkBtn_Click writes
 * the controls back into Behaviour, then FormClosing checks the result against the maximum active
 * time and may keep the dialog open.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    public class EditActionBehaviour : CoreForm
    {
        /// <summary>
        /// The action being edited; its DefaultBehaviour is the source for Restore Defaults.
        /// </summary>
        private ActionInfo m_info;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Button button_Cancel;
        private Button button_OK;
        private TextBox m_ActionNameTextBox;
        /// <summary>
        /// The instance the dialog edits, built in the constructor from the caller's behaviour;
        /// callers read the result through Behaviour.
        /// </summary>
        private Obvilix.Console.SDK.ActionBehaviour m_behaviour;
        private CheckBox m_ActiveCheckBox;
        private NumericUpDown m_TimeNumericUpDown;
        private Button button_RestoreDefaults;
        /// <summary>
        /// Upper bound checked in FormClosing; TimeSpan.MaxValue when the three-argument
        /// constructor is used, so that check never fires.
        /// </summary>
        private TimeSpan m_maxActiveTime;
        /// <summary>
        /// Used to show message boxes; when null the long-time confirmation in FormClosing is
        /// skipped and the dialog closes.
        /// </summary>
        private ICoreConsole m_ownerConsole;
        private GroupBox groupBox_Notes;
        private Label label_Notes;
        private ComboBox comboWakeupActiveTime;
        private CheckBox m_AutoWolCheckBox;
        private Label lblTaskStartTime;

        /// <summary>
        /// One entry in the unit combo; ToString supplies the text the combo displays.
        /// </summary>
        public struct ActiveTimeInfo
        {
            internal EActiveTimeForAction ActiveTimeForAction;
            internal string DisplayName;
            public override string ToString()
            {
                return DisplayName;
            }
        }
        /// <summary>
        /// Declaration order matters: the constructor adds the first three in this order, so combo
        /// index 0 is days, 1 is hours and 2 is minutes, which InitializeFromBehaviour relies on.
        /// </summary>
        public enum EActiveTimeForAction
        {
            ActiveTime_Days,
            ActiveTime_Hours,
            ActiveTime_Minutes,
            /// <summary>
            /// Never added to the combo, so it can never be selected.
            /// </summary>
            ActiveTime_NotAvailable
        }


        private ActionInfo ActionInfo
        {
            get { return m_info; }
            set { m_info = value; }
        }

        private TimeSpan MaxActiveTime
        {
            get { return m_maxActiveTime; }
        }

        public Obvilix.Console.SDK.ActionBehaviour Behaviour
        {
            get { return m_behaviour; }
            private set { m_behaviour = value; }
        }

        /// <summary>
        /// Edits ActionInfo specified as 'info' and ActionBehaviour specified as 'behaviour'.
        /// 'displayedFromEditConfigurationDialog': If the dialog is opened from Edit Configurations dialog then true otherwise false
        /// 'maxActiveTime':Max Supported Active Time is used to check if the value entered by user is greater than the value specified.
        /// </summary>
        /// <param name="console"></param>
        /// <param name="info"></param>
        /// <param name="behaviour"></param>
        /// <param name="displayedFromEditConfigurationDialog"></param>
        /// <param name="maxActiveTime"></param>
        public EditActionBehaviour(ICoreConsole console, ActionInfo info, Obvilix.Console.SDK.ActionBehaviour behaviour, bool displayedFromEditConfigurationDialog, TimeSpan maxActiveTime)
        {
            InitializeComponent();

            this.AcceptButton = button_OK;
            this.m_ownerConsole = console;

            ActionInfo = info;
            Behaviour = new Obvilix.Console.SDK.ActionBehaviour(behaviour); 
            m_maxActiveTime = maxActiveTime;

            m_ActionNameTextBox.Text = info.DisplayName;
            // Set before InitializeFromBehaviour, which assigns Value; CheckLimitsOfActiveWOLTime
            // later replaces this bound with the per-unit range.
            m_TimeNumericUpDown.Minimum = 1;

            // Enum.GetValues returns the members sorted by value, which keeps the combo in the
            // index order listed on the enum.
            foreach (EActiveTimeForAction suppTime in Enum.GetValues(typeof(EActiveTimeForAction)))
            {
                if (suppTime != EActiveTimeForAction.ActiveTime_NotAvailable)
                {
                    ActiveTimeInfo m_timeInfo = new ActiveTimeInfo();
                    m_timeInfo.ActiveTimeForAction = suppTime;
                    // The display text comes from a resource key built from the member name.
                    m_timeInfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + suppTime.ToString());
                    comboWakeupActiveTime.Items.Add(m_timeInfo);
                }
            }

            // Must run after the combo is filled, because it selects items by index.
            InitializeFromBehaviour();

            // The notes text may carry a {0} placeholder, which is filled with the action's
            // display name.
            if (label_Notes.Text.Contains("{0}"))
            {
                label_Notes.Text = string.Format(label_Notes.Text, m_ActionNameTextBox.Text);
            }
        }

        /// <summary>
        /// Edits ActionInfo specified as 'info' and ActionBehaviour specified as 'behaviour'.
        /// </summary>
        /// <param name="console"></param>
        /// <param name="info"></param>
        /// <param name="behaviour"></param>
        public EditActionBehaviour(ICoreConsole console, ActionInfo info, Obvilix.Console.SDK.ActionBehaviour behaviour)
            : this(console, info, behaviour, true, TimeSpan.MaxValue)
        { }

        /// <summary>
        /// Picks the unit that shows an active time best. Spans of more than MaxHours whole hours,
        /// or of at least MaxMinutes whole minutes that are a multiple of 24 hours, give days;
        /// other spans of at least MaxMinutes give hours; shorter ones give hours when the minutes
        /// divide by 60, otherwise minutes. Seconds are truncated away. If MaxMinutes exceeds 120,
        /// for example, 120 minutes gives hours and 90 gives minutes.
        /// </summary>
        public static EActiveTimeForAction GetActiveTimeCategory(TimeSpan activeTime)
        {
            long totalMinutes = (long)(activeTime.TotalMinutes);
            long totalHours = (long)(activeTime.TotalHours);

            if (totalHours > ConsoleConstants.ActionBehaviour_MaxHours)
                return EActiveTimeForAction.ActiveTime_Days;
            else
            {
                if (totalMinutes >= ConsoleConstants.ActionBehaviour_MaxMinutes)
                {
                    if (totalHours % 24 == 0)
                        return EActiveTimeForAction.ActiveTime_Days;

                    return EActiveTimeForAction.ActiveTime_Hours;
                }
            }

            if (totalMinutes % 60 == 0)
                return EActiveTimeForAction.ActiveTime_Hours;

            return EActiveTimeForAction.ActiveTime_Minutes;
        }

        /// <summary>
        /// Setting Checked raises CheckedChanged, and setting SelectedIndex raises
        /// SelectedIndexChanged when the index changes, which applies that unit's range before
        /// Value is assigned. NumericUpDown throws when Value is set outside its Minimum and
        /// Maximum.
        /// </summary>
        private void InitializeFromBehaviour()
        {
            m_ActiveCheckBox.Checked = Behaviour.EnableActiveTime;
            m_ActiveCheckBox.Enabled = Behaviour.IsActiveTimeEditable;
            m_AutoWolCheckBox.Checked = Behaviour.EnableAutomaticWOL;
            m_AutoWolCheckBox.Enabled = Behaviour.IsAutomaticWOLEditable;

            // Same rule as m_ActiveCheckBox_CheckedChanged: the amount and unit can be edited only
            // when the active time is both enabled and editable.
            m_TimeNumericUpDown.Enabled = m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable;
            comboWakeupActiveTime.Enabled = m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable;
            if (Behaviour.IsActiveTimeEditable)
            {
                
                switch(GetActiveTimeCategory(Behaviour.ActiveTime))
                {
                    case EActiveTimeForAction.ActiveTime_Days:
                        comboWakeupActiveTime.SelectedIndex = 0;
                        m_TimeNumericUpDown.Value = (decimal)(Behaviour.ActiveTime.TotalDays);
                        break;
                    case EActiveTimeForAction.ActiveTime_Hours:
                        comboWakeupActiveTime.SelectedIndex = 1;
                        m_TimeNumericUpDown.Value = (decimal)(Behaviour.ActiveTime.TotalHours);
                        break;
                    case EActiveTimeForAction.ActiveTime_Minutes:
                        comboWakeupActiveTime.SelectedIndex = 2;
                        m_TimeNumericUpDown.Value = (decimal)(Behaviour.ActiveTime.TotalMinutes);
                        break;
                }

                // Applies the range again in case the index did not change and no event fired.
                CheckLimitsOfActiveWOLTime();
            }
        }

        /// <summary>
        /// Only the dialog's own Behaviour is overwritten; the caller's instance is untouched until
        /// it reads Behaviour.
        /// </summary>
        private void RestoreDefaultsBtn_Click(object sender, EventArgs e)
        {
            Behaviour.CopySettingsFrom(ActionInfo.DefaultBehaviour);

            InitializeFromBehaviour();
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            // The number and unit are read only when active time is on and editable; otherwise
            // ActiveTime keeps its earlier value.
            if (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable)
            {
                ActiveTimeInfo activeTimeInfo = (ActiveTimeInfo)comboWakeupActiveTime.SelectedItem;
                // The decimal is truncated to a whole number of units.
                int timer = (int)(m_TimeNumericUpDown.Value);
                
                switch(activeTimeInfo.ActiveTimeForAction)
                {
                    case EActiveTimeForAction.ActiveTime_Minutes:
                        // A minute count below MinMinutes shows an error and leaves ActiveTime
                        // unchanged.
                        if (timer < ConsoleConstants.ActionBehaviour_MinMinutes)
                        {
                            m_ownerConsole.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ts_ActiveTimeLessthanMinimum"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }
                        Behaviour.ActiveTime = new TimeSpan(0, (int)m_TimeNumericUpDown.Value, 0);    
                        break;

                    case EActiveTimeForAction.ActiveTime_Hours:
                        Behaviour.ActiveTime = new TimeSpan((int)m_TimeNumericUpDown.Value, 0, 0);
                        break;

                    case EActiveTimeForAction.ActiveTime_Days:
                        Behaviour.ActiveTime = new TimeSpan((int)m_TimeNumericUpDown.Value, 0, 0, 0);
                        break;
                }
            }

            // The enable flags are written in every case, whatever happened above.
            Behaviour.EnableActiveTime = m_ActiveCheckBox.Checked;
            Behaviour.EnableAutomaticWOL = m_AutoWolCheckBox.Checked;

        }

        private void m_ActiveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            m_TimeNumericUpDown.Enabled = m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable;
            comboWakeupActiveTime.Enabled = m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable;
        }

        /// <summary>
        /// Runs after OkBtn_Click, so it sees the ActiveTime just written. It checks the stored
        /// ActiveTime even when active time is disabled.
        /// </summary>
        private void EditActionBehaviour_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Behaviour.ActiveTime > MaxActiveTime && this.DialogResult == DialogResult.OK)
            {
                string title = ConsoleResourceMgr.GetString("tag_editBehaviour_LongActiveTimeTitle");

                const string daySingular = "tag_cab_Day";
                const string dayPlural = "tag_cab_Days";

                string singularDay = ConsoleResourceMgr.GetString(daySingular).Trim();   
                string pluralDay = ConsoleResourceMgr.GetString(dayPlural).Trim();

                // Counts above one use the plural word, so 0 or 1 day uses the singular.
                string message = string.Format(ConsoleResourceMgr.GetString("tag_editBehaviour_LongActiveTimeText"),
                    Behaviour.ActiveTime.Days, (Behaviour.ActiveTime.Days > 1) ? pluralDay : singularDay,
                    MaxActiveTime.Days, (MaxActiveTime.Days > 1) ? pluralDay : singularDay);

                if (m_ownerConsole != null && m_ownerConsole.ShowMessageBox(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    // Answering No cancels the close and keeps the dialog open for another edit.
                    e.Cancel = true;
                }
            }
        }

        private void comboWakeupActiveTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckLimitsOfActiveWOLTime();
        }

        /// <summary>
        /// Setting Minimum or Maximum makes NumericUpDown move the current Value into the new
        /// range, so switching units clamps the number already entered.
        /// </summary>
        private void CheckLimitsOfActiveWOLTime()
        {
            ActiveTimeInfo activeTimeInfo = (ActiveTimeInfo)comboWakeupActiveTime.SelectedItem;
            switch (activeTimeInfo.ActiveTimeForAction)
            {
                case EActiveTimeForAction.ActiveTime_Minutes:
                    m_TimeNumericUpDown.Minimum = ConsoleConstants.ActionBehaviour_MinMinutes;
                    m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxMinutes;
                    break;

                case EActiveTimeForAction.ActiveTime_Hours:
                    m_TimeNumericUpDown.Minimum = ConsoleConstants.ActionBehaviour_MinHours;
                    m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxHours;
                    break;

                case EActiveTimeForAction.ActiveTime_Days:
                    m_TimeNumericUpDown.Minimum = ConsoleConstants.ActionBehaviour_MinDays;
                    m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxDays;
                    break;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Releases the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and applies their localized text, sizes and positions from the
        /// form's resources; OK and Cancel get the dialog results that close the modal form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditActionBehaviour));
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.lblTaskStartTime = new System.Windows.Forms.Label();
            this.comboWakeupActiveTime = new System.Windows.Forms.ComboBox();
            this.groupBox_Notes = new System.Windows.Forms.GroupBox();
            this.label_Notes = new System.Windows.Forms.Label();
            this.m_TimeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_AutoWolCheckBox = new System.Windows.Forms.CheckBox();
            this.m_ActiveCheckBox = new System.Windows.Forms.CheckBox();
            this.m_ActionNameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button_RestoreDefaults = new System.Windows.Forms.Button();
            this.groupBox_Notes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_TimeNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // lblTaskStartTime
            // 
            resources.ApplyResources(this.lblTaskStartTime, "lblTaskStartTime");
            this.lblTaskStartTime.Name = "lblTaskStartTime";
            // 
            // comboWakeupActiveTime
            // 
            resources.ApplyResources(this.comboWakeupActiveTime, "comboWakeupActiveTime");
            this.comboWakeupActiveTime.BackColor = System.Drawing.SystemColors.Window;
            this.comboWakeupActiveTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboWakeupActiveTime.FormattingEnabled = true;
            this.comboWakeupActiveTime.Name = "comboWakeupActiveTime";
            this.comboWakeupActiveTime.SelectedIndexChanged += new System.EventHandler(this.comboWakeupActiveTime_SelectedIndexChanged);
            // 
            // groupBox_Notes
            // 
            resources.ApplyResources(this.groupBox_Notes, "groupBox_Notes");
            this.groupBox_Notes.Controls.Add(this.label_Notes);
            this.groupBox_Notes.Name = "groupBox_Notes";
            this.groupBox_Notes.TabStop = false;
            // 
            // label_Notes
            // 
            resources.ApplyResources(this.label_Notes, "label_Notes");
            this.label_Notes.Name = "label_Notes";
            // 
            // m_TimeNumericUpDown
            // 
            resources.ApplyResources(this.m_TimeNumericUpDown, "m_TimeNumericUpDown");
            this.m_TimeNumericUpDown.Name = "m_TimeNumericUpDown";
            // 
            // m_AutoWolCheckBox
            // 
            resources.ApplyResources(this.m_AutoWolCheckBox, "m_AutoWolCheckBox");
            this.m_AutoWolCheckBox.Name = "m_AutoWolCheckBox";
            this.m_AutoWolCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_ActiveCheckBox
            // 
            resources.ApplyResources(this.m_ActiveCheckBox, "m_ActiveCheckBox");
            this.m_ActiveCheckBox.Name = "m_ActiveCheckBox";
            this.m_ActiveCheckBox.UseVisualStyleBackColor = true;
            this.m_ActiveCheckBox.CheckedChanged += new System.EventHandler(this.m_ActiveCheckBox_CheckedChanged);
            // 
            // m_ActionNameTextBox
            // 
            resources.ApplyResources(this.m_ActionNameTextBox, "m_ActionNameTextBox");
            this.m_ActionNameTextBox.Name = "m_ActionNameTextBox";
            this.m_ActionNameTextBox.ReadOnly = true;
            this.m_ActionNameTextBox.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // button_RestoreDefaults
            // 
            resources.ApplyResources(this.button_RestoreDefaults, "button_RestoreDefaults");
            this.button_RestoreDefaults.Name = "button_RestoreDefaults";
            this.button_RestoreDefaults.UseVisualStyleBackColor = true;
            this.button_RestoreDefaults.Click += new System.EventHandler(this.RestoreDefaultsBtn_Click);
            // 
            // EditActionBehaviour
            // 
            this.AcceptButton = this.button_OK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.Controls.Add(this.lblTaskStartTime);
            this.Controls.Add(this.comboWakeupActiveTime);
            this.Controls.Add(this.groupBox_Notes);
            this.Controls.Add(this.m_TimeNumericUpDown);
            this.Controls.Add(this.m_AutoWolCheckBox);
            this.Controls.Add(this.m_ActiveCheckBox);
            this.Controls.Add(this.m_ActionNameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_RestoreDefaults);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditActionBehaviour";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EditActionBehaviour_FormClosing);
            this.groupBox_Notes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_TimeNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
