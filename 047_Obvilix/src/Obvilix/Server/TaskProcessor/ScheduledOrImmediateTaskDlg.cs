/*
 * Shows a dialog where the user chooses whether a task runs now or on a schedule, and can edit
 * wake-up behaviour settings held in an ActionBehaviour. A schedule can run once, every N days, on
 * chosen weekdays every N weeks, or monthly by day number or by week and weekday. The public
 * constructor chains to a private one that builds the form and fills the combo boxes and check-box
 * lists, then copies an existing task's first trigger into the controls through the
 * ConfigureDialogForTask overloads. The Now and Scheduled radio handlers resize the form and show
 * or hide the schedule panel, and the Load handler fills the active-time controls and sets their
 * limits. On OK, SetWOLProperties writes the behaviour settings back, CreateTrigger builds a
 * trigger from the controls, ValidateScheduleType checks it, and the accepted trigger is kept for
 * GetSchedule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.UserStorePlugin;

namespace Obvilix.Server.TaskProcessor
{
	///<summary>
	///This class is the Schedule Management Dialog. It derives from CoreForm so
	///that it can utilize the CoreConsole SDK utility functions.
	///</summary>
	public partial class ScheduledOrImmediateTaskDlg : CoreForm
	{
		#region Private Information

        /// <summary>
        /// Console utilities used for message boxes, help and the task processor factory;
        /// CreateTrigger returns null while it is null.
        /// </summary>
        private ICoreConsole Console { get; set; }

		/// <summary>
		/// Holds the trigger being edited: the existing task's first trigger after construction,
		/// then the trigger accepted on OK, which GetSchedule wraps.
		/// </summary>
		private Trigger m_schedule = null;

		/// <summary>
		/// Shared by all instances of the dialog; only SetWOLProperties writes to it here.
		/// </summary>
		private static Tracing m_tracer = new Tracing("CoreConsole", "ScheduledOrImmediateTaskDlg");

		#region Runtime UI

		#region Schedule controls
		private RadioButton radioOneTime;
		private DateTimePicker dtPickerTime;
		private DateTimePicker dtPickerDate;
		private Label labelOn;
		private GroupBox groupBox_Monthly;
		private NumericUpDown dayOfMonth;
		private ComboBox comboDayOfWeek;
		private ComboBox comboWhichWeek;
		private RadioButton radioDayOfWeek;
		private RadioButton radioDayOfMonth;
		private CheckBox checkDec;
		private CheckBox checkNov;
		private CheckBox checkOct;
		private CheckBox checkSep;
		private CheckBox checkAug;
		private CheckBox checkJul;
		private CheckBox checkJun;
		private CheckBox checkMay;
		private CheckBox checkApr;
		private CheckBox checkMar;
		private CheckBox checkFeb;
		private CheckBox checkJan;
		private Label labelTheseMonths;
		private GroupBox groupBox_Daily;
		private Label labelDays;
		private NumericUpDown dailyNumericDays;
		private GroupBox groupBox_Weekly;
		private CheckBox checkSunday;
		private CheckBox checkSaturday;
		private CheckBox checkFriday;
		private CheckBox checkThursday;
		private CheckBox checkWednesday;
		private CheckBox checkTuesday;
		private CheckBox checkMonday;
		private Label labelWeeks;
		private NumericUpDown weeklyNumericWeeks;
		private Panel panelForGroupBox;
		private Button btnCancel;
		private Button btnOk;
		private Panel panelForOkCancel;
		private LinkLabel LinkLabel_HowAddWks;
		private CheckBox checkWakeupAutoWol;
		private CheckBox checkWakeupActive;
		private ComboBox comboWakeupActiveTime;
		private NumericUpDown numericUpDownActiveTime;
		private GroupBox groupAdvanceSetting;
		private Panel panelSetting;
		private RadioButton radioMonthly;
		private RadioButton radioWeekly;
		private RadioButton radioDaily;
		private Label labelTaskName;
		private Label labelDailyMessage;
		private Label labelWeeklyMessage;
		private RadioButton radioNow;
		private RadioButton radioScheduled;
		private Label labelWakeupActive;
		#endregion
		#region Private data
		/// <summary>
		/// Filled in January-to-December order by InitMonthsCheckBoxList, with each box's Tag
		/// holding its MonthsOfTheYear flag; CreateTrigger, ValidateScheduleType and the monthly
		/// ConfigureDialogForTask overloads read the flags back from these Tags.
		/// </summary>
		private readonly List<CheckBox> m_MonthsCheckboxes = new List<CheckBox>();
		/// <summary>
		/// Filled Monday to Sunday by InitDaysCheckBoxList with DaysOfTheWeek flags in each Tag.
		/// Both lists stay empty when the private constructor returns early for now-only actions.
		/// </summary>
		private readonly List<CheckBox> m_DaysCheckboxes = new List<CheckBox>();

		#endregion
		#endregion

		#endregion Private Information
		///<summary>
		///Constructor that initializes UI/data state according to the information provided in <paramref name="taskStatus"/>
		///</summary>
		///<param name="console">The <see cref="Obvilix.Console.SDK.ICoreConsole"/> to use for any utilities</param>
		///<param name="taskName">The name of the task being created or modified.</param>
		///<param name="helpContext">Base form help context to use for this form.</param>
		///<param name="taskStatus">The <see cref="TaskStatus"/> from which to initialize UI/data state.</param>
		public ScheduledOrImmediateTaskDlg(ICoreConsole console, string taskName, TaskProcessorHelper taskProcessorHelper, HelpContexts helpContext, ref ActionBehaviour actionBehaviour, TaskStatus taskStatus = null, bool loadinsSingleTimeScheduledAction = false, bool nowOnlyAction = false)
			: this(console, taskName, taskName, nowOnlyAction)
		{
			// These fields must be set before radioNow is checked below, because the
			// CheckedChanged handlers that fire then read them.
			m_bLoadinsSingleTimeScheduledAction = loadinsSingleTimeScheduledAction;

			// Wake-up and take-over actions are recognised by their action id; for either one,
			// behaviour configuration stays off even if the task's behaviour enables it.
			var isWakeupTask = taskStatus != null && (taskStatus.TaskActionParams != null && Obvilix.Console.MMC.CoreLoadinConstants.wakeupActionId.Equals(taskStatus.TaskActionParams.ActionId));
			var istakeOverActionBehaviour = taskStatus != null && (taskStatus.TaskActionParams != null && Obvilix.Console.MMC.CoreLoadinConstants.takeOverWorkstationActionId.Equals(taskStatus.TaskActionParams.ActionId));
			// False when there is no task status, so a new task without status always hides the
			// advanced settings group.
			m_bIsEnableBehaviourConfiguration = taskStatus != null && taskStatus.Behaviour.EnableBehaviourConfiguration && !isWakeupTask && !istakeOverActionBehaviour;

			m_actionBehaviour = actionBehaviour;
			// The property is public, so a caller can change it between construction and Load,
			// where EnableDisableActionBehaviourConfigurationControls reads it again.
			DoesCurrentUserHavePrivilegeEditActionBehaviour = true;

			// Checking radioNow fires radioNow_CheckedChanged, which shrinks the form to its
			// height without the schedule panel and may hide the behaviour group.
			radioNow.Checked = true;
			if (m_bNowOnlyAction)
			{
				radioNow.Checked = true;
				radioScheduled.Enabled = false;
			}

			//Schedule setting for existing tasks
			if (taskStatus != null && taskStatus.Schedule != null)
			{
				// Only the first trigger of the existing schedule is shown and edited; any others
				// are not loaded.
				m_schedule = taskStatus.Schedule[0];
				ConfigureDialogForTask(m_schedule);
				// An existing scheduled task cannot be switched to run now. Checking
				// radioScheduled fires its handler, which reveals the schedule panel and, for
				// single-time actions, forces the one-time option.
				radioNow.Enabled = false;
				radioScheduled.Checked = true;
			}

			m_coreHelpContexts = helpContext;
			// The helper and action id are stored only when all three values exist; otherwise
			// PopulateEditActionBehaviourControls never looks up stored behaviour and uses
			// m_actionBehaviour directly.
			if (taskProcessorHelper != null && taskStatus != null && taskStatus.TaskActionParams != null)
			{
				m_taskProcessorHelper = taskProcessorHelper;
				m_currenttaskactionId = taskStatus.TaskActionParams.ActionId;
			}
		}

		/// <summary>
		/// Populates the wakeup active time and its associated control with information from the m_actionBehaviour.
		/// If the task is already executed once then it  updates the actionbehaviour structure with the default values
		/// of the loadin.
		/// </summary>
		private void PopulateEditActionBehaviourControls()
		{
			// With no behaviour object the controls keep their designer state, and only the
			// numeric limits are refreshed at the end.
			if (m_actionBehaviour != null)
			{
				checkWakeupAutoWol.Checked = m_actionBehaviour.EnableAutomaticWOL;
				checkWakeupActive.Checked = m_actionBehaviour.EnableActiveTime;
				checkWakeupActive.Enabled = m_actionBehaviour.IsActiveTimeEditable;

				ActionBehaviour refBehavour = null;
				// An active time of exactly three minutes with active time disabled is the one
				// case that asks the helper for the behaviour stored for this action id; a null
				// reply falls back to the dialog's own behaviour object.
				if ((new TimeSpan(0, 3, 0).Equals(m_actionBehaviour.ActiveTime)) && (!m_actionBehaviour.EnableActiveTime) && m_taskProcessorHelper != null)
				{
					refBehavour = m_taskProcessorHelper.GetTaskActionBehaviourIfExists(m_currenttaskactionId);
				}

				if (refBehavour == null)
				{
					refBehavour = m_actionBehaviour;
				}

				// The combo indices follow the order items were added in the private constructor
				// (Days, Hours, Minutes). Setting SelectedIndex fires SelectedIndexChanged, which
				// applies the matching limits before Value is assigned, and NumericUpDown throws
				// if Value falls outside them.
				switch (GetActiveTimeCategory(refBehavour.ActiveTime))
				{
					case EActiveTimeForAction.ActiveTime_Minutes:
						comboWakeupActiveTime.SelectedIndex = 2; // Minutes
						numericUpDownActiveTime.Value = (decimal)refBehavour.ActiveTime.TotalMinutes;
						break;
					case EActiveTimeForAction.ActiveTime_Hours:
						comboWakeupActiveTime.SelectedIndex = 1; // Hours
						numericUpDownActiveTime.Value = (decimal)refBehavour.ActiveTime.TotalHours;
						break;
					case EActiveTimeForAction.ActiveTime_Days:
						comboWakeupActiveTime.SelectedIndex = 0; // Days
						numericUpDownActiveTime.Value = (decimal)refBehavour.ActiveTime.TotalDays;
						break;
				}

				// When the box stays unchecked, its CheckedChanged handler does not fire, so the
				// numeric and combo controls are disabled here explicitly.
				if (!checkWakeupActive.Checked)
				{
					var isChecked = checkWakeupActive.Checked;
					numericUpDownActiveTime.Enabled = isChecked;
					comboWakeupActiveTime.Enabled = isChecked;
				}
			}

			// Also runs when m_actionBehaviour is null, so the numeric limits always match the
			// combo's current selection.
			CheckLimitsOfActiveWOLTime();
		}

		/// <summary>
		/// Builds the controls and fills the lists that the public constructor and the
		/// ConfigureDialogForTask overloads rely on; the public constructor always chains here
		/// first.
		/// </summary>
		private ScheduledOrImmediateTaskDlg(ICoreConsole coreConsole, string title, string lblMessage, bool nowOnlyAction)
		{
			InitializeComponent();

			// Both heights come from the designer size and are read before the Size assignment
			// below replaces it; the radio handlers switch between them later.
			m_heightwithAdvanceSetting = Size.Height - 7;
			m_heightwithOutAdvanceSetting = Size.Height - (panelSetting.Height + 11);

			Text = string.Format("{0} {1}", title, ConsoleResourceMgr.GetString("tag_ts_taskConfiguration"));
			labelTaskName.Text = String.Format("{0}:", title);

			Console = coreConsole;
			m_bNowOnlyAction = nowOnlyAction;

			IsScheduled = false;
			ScheduledTime = DateTime.MinValue;

			// New schedules default to a start time two minutes from now, which passes the
			// past-time check for one-time triggers.
			dtPickerTime.Value = DateTime.Now.AddMinutes(2);
			Size = new System.Drawing.Size(Width, 230);
			panelSetting.Enabled = false;
			panelSetting.Visible = false;
			groupAdvanceSetting.Location = new System.Drawing.Point(groupAdvanceSetting.Location.X, radioScheduled.Location.Y + radioScheduled.Height + 15);
			// Adds one combo item per unit, skipping ActiveTime_NotAvailable, so indices 0, 1 and
			// 2 hold Days, Hours and Minutes.
			foreach (EActiveTimeForAction activeTimeType in Enum.GetValues(typeof(EActiveTimeForAction)))
			{
				if (activeTimeType != EActiveTimeForAction.ActiveTime_NotAvailable)
				{
					ActiveTimeInfo activeTimeInfo;
					activeTimeInfo.ActiveTimeType = activeTimeType;
					activeTimeInfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + activeTimeType.ToString());
					comboWakeupActiveTime.Items.Add(activeTimeInfo);
				}
			}

			// Now-only actions never show the schedule controls, so the week and day combos and
			// the check-box lists are left empty.
			if (m_bNowOnlyAction)
				return;
     
			// The AllWeeks name is skipped; each item carries the enum name that the day-of-week
			// monthly overload of ConfigureDialogForTask matches later.
			foreach (string whichWeek in Enum.GetNames(typeof(WhichWeek)))
			{
				if (!whichWeek.Equals("AllWeeks"))
				{
					TaskSchedulerDlg.WeekInfo weekInfo;
					weekInfo.WhichWeek = whichWeek;
					weekInfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + whichWeek);
					comboWhichWeek.Items.Add(weekInfo);
				}
			}

			comboWhichWeek.SelectedIndex = 0;
			// Sorted stays false so the items keep enum order, with index 0 as the default.
			comboWhichWeek.Sorted = false;

			// The AllDays name is skipped so that only single weekdays can be chosen for the
			// relative monthly trigger.
			foreach (string dayOfWeek in Enum.GetNames(typeof(DaysOfTheWeek)))
			{
				if (!dayOfWeek.Equals("AllDays"))
				{
					TaskSchedulerDlg.DaysInfo daysInfo;
					daysInfo.WhichDay = dayOfWeek;
					daysInfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + dayOfWeek);
					comboDayOfWeek.Items.Add(daysInfo);
				}
			}

			comboDayOfWeek.SelectedIndex = 0;
			comboDayOfWeek.Sorted = false;

			InitMonthsCheckBoxList();
			InitDaysCheckBoxList();
		}

		/// <summary>
		/// Days, Hours and Minutes take the values 0, 1 and 2, which match the combo indices;
		/// NotAvailable is never added to the combo.
		/// </summary>
		private enum EActiveTimeForAction
		{
			ActiveTime_NotAvailable = -1,
			ActiveTime_Days,
			ActiveTime_Hours,
			ActiveTime_Minutes
		};

		/// <summary>
		/// Picks the display unit for a stored active time. If the whole hours exceed
		/// ActionBehaviour_MaxHours, it returns Days. At or above ActionBehaviour_MaxMinutes it
		/// returns Days for whole days (48 hours) and Hours otherwise (30 hours). Below that it
		/// returns Hours for whole hours (120 minutes) and Minutes otherwise (90 or 3 minutes).
		/// Fractions are truncated by the long casts.
		/// </summary>
		private EActiveTimeForAction GetActiveTimeCategory(TimeSpan activeTime)
		{
			var activeTimeInMinutes = (long)activeTime.TotalMinutes;
			var activeTimeInHours = (long)activeTime.TotalHours;

			if (activeTimeInHours > ConsoleConstants.ActionBehaviour_MaxHours)
				return EActiveTimeForAction.ActiveTime_Days;

			if (activeTimeInMinutes >= ConsoleConstants.ActionBehaviour_MaxMinutes)
				return (activeTimeInHours % 24 == 0) ? EActiveTimeForAction.ActiveTime_Days : EActiveTimeForAction.ActiveTime_Hours;

			return ((activeTimeInMinutes % 60 == 0) ? EActiveTimeForAction.ActiveTime_Hours : EActiveTimeForAction.ActiveTime_Minutes);
		}

		/// <summary>
		/// Hides the behaviour group when the user lacks the privilege or configuration is off,
		/// shrinking the form by the group's height plus 11. The radio handlers reset the height
		/// before calling this, so the shrink does not accumulate.
		/// </summary>
		private void EnableDisableActionBehaviourConfigurationControls()
		{
			var hideBehaviourControls = !DoesCurrentUserHavePrivilegeEditActionBehaviour || !m_bIsEnableBehaviourConfiguration;

			if (hideBehaviourControls)
			{
				groupAdvanceSetting.Visible = false;
				groupAdvanceSetting.Enabled = false;
				Size = new System.Drawing.Size(Size.Width, Size.Height - (groupAdvanceSetting.Height + 11));
				m_bActionConfigControlsHidden = true;
			}
		}

		/// <summary>
		/// Initialize the monthly enum into a list.
		/// </summary>
		private void InitMonthsCheckBoxList()
		{
			// Each Tag stores the month's flag so loops can OR flags together or test them against
			// a trigger's Months value.
			checkJan.Tag = MonthsOfTheYear.January;
			m_MonthsCheckboxes.Add(checkJan);
			checkFeb.Tag = MonthsOfTheYear.February;
			m_MonthsCheckboxes.Add(checkFeb);
			checkMar.Tag = MonthsOfTheYear.March;
			m_MonthsCheckboxes.Add(checkMar);
			checkApr.Tag = MonthsOfTheYear.April;
			m_MonthsCheckboxes.Add(checkApr);
			checkMay.Tag = MonthsOfTheYear.May;
			m_MonthsCheckboxes.Add(checkMay);
			checkJun.Tag = MonthsOfTheYear.June;
			m_MonthsCheckboxes.Add(checkJun);
			checkJul.Tag = MonthsOfTheYear.July;
			m_MonthsCheckboxes.Add(checkJul);
			checkAug.Tag = MonthsOfTheYear.August;
			m_MonthsCheckboxes.Add(checkAug);
			checkSep.Tag = MonthsOfTheYear.September;
			m_MonthsCheckboxes.Add(checkSep);
			checkOct.Tag = MonthsOfTheYear.October;
			m_MonthsCheckboxes.Add(checkOct);
			checkNov.Tag = MonthsOfTheYear.November;
			m_MonthsCheckboxes.Add(checkNov);
			checkDec.Tag = MonthsOfTheYear.December;
			m_MonthsCheckboxes.Add(checkDec);
		}

		/// <summary>
		/// Initialize the days enum into a list.
		/// </summary>
		private void InitDaysCheckBoxList()
		{
			checkMonday.Tag = DaysOfTheWeek.Monday;
			m_DaysCheckboxes.Add(checkMonday);
			checkTuesday.Tag = DaysOfTheWeek.Tuesday;
			m_DaysCheckboxes.Add(checkTuesday);
			checkWednesday.Tag = DaysOfTheWeek.Wednesday;
			m_DaysCheckboxes.Add(checkWednesday);
			checkThursday.Tag = DaysOfTheWeek.Thursday;
			m_DaysCheckboxes.Add(checkThursday);
			checkFriday.Tag = DaysOfTheWeek.Friday;
			m_DaysCheckboxes.Add(checkFriday);
			checkSaturday.Tag = DaysOfTheWeek.Saturday;
			m_DaysCheckboxes.Add(checkSaturday);
			checkSunday.Tag = DaysOfTheWeek.Sunday;
			m_DaysCheckboxes.Add(checkSunday);
		}

		/// <summary>
		/// Copies the wake-up settings from the controls into m_actionBehaviour and returns false
		/// only when a minutes value is below ActionBehaviour_MinMinutes. In that case btnOk_Click
		/// leaves the dialog open, though EnableAutomaticWOL has already been written.
		/// </summary>
		private bool SetWOLProperties()
		{
			bool retStatus = false;

			m_actionBehaviour.EnableAutomaticWOL = checkWakeupAutoWol.Checked;

			if (checkWakeupActive.Checked)
			{
				// The combo's selected item is an ActiveTimeInfo value, so the unit is read from
				// the item rather than from the index.
				ActiveTimeInfo activeTimeInfo = (ActiveTimeInfo)(comboWakeupActiveTime.SelectedItem);

				try
				{
					// Decimal to int truncates, so 2.7 becomes 2 before the TimeSpan is built.
					int iActiveTimeCategoryValue = (int)numericUpDownActiveTime.Value;

					switch (activeTimeInfo.ActiveTimeType)
					{
						case EActiveTimeForAction.ActiveTime_Minutes:
							if (iActiveTimeCategoryValue < Obvilix.Console.Common.ConsoleConstants.ActionBehaviour_MinMinutes)
							{
								this.Console.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ts_ActiveTimeLessthanMinimum"),
															ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
															MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return retStatus;
							}
							else
								m_actionBehaviour.ActiveTime = new TimeSpan(0, iActiveTimeCategoryValue, 0);
							break;

						case EActiveTimeForAction.ActiveTime_Hours:
							// Hours and days rely on the numeric limits set by
							// CheckLimitsOfActiveWOLTime rather than on a check here.
							m_actionBehaviour.ActiveTime = new TimeSpan(iActiveTimeCategoryValue, 0, 0);
							break;

						case EActiveTimeForAction.ActiveTime_Days:
							m_actionBehaviour.ActiveTime = new TimeSpan(iActiveTimeCategoryValue, 0, 0, 0);
							break;
					}
				}
				catch (Exception ex)
				{
					// A failure here is only logged; the method still reports success and
					// EnableActiveTime is still written.
					m_tracer.Warning("Exeception in SetWOLProperties exception = " + ex.Message);
				}
			}

			m_actionBehaviour.EnableActiveTime = checkWakeupActive.Checked;
			retStatus = true;
			return retStatus;
		}

		/// <summary>
		/// Set the limits for Active Wol time based on the selected option like hours, minutes and days.
		/// </summary>
		private void CheckLimitsOfActiveWOLTime()
		{
			// Sets the numeric control's range for the unit chosen in the combo, using the min and
			// max constants for minutes, hours or days; the selection changed handler and
			// PopulateEditActionBehaviourControls both call this.
			ActiveTimeInfo activeTimeInfo = (ActiveTimeInfo)(comboWakeupActiveTime.SelectedItem);

			switch (activeTimeInfo.ActiveTimeType)
			{
				case EActiveTimeForAction.ActiveTime_Minutes:
					numericUpDownActiveTime.Minimum = Obvilix.Console.Common.ConsoleConstants.ActionBehaviour_MinMinutes;
					numericUpDownActiveTime.Maximum = Obvilix.Console.Common.ConsoleConstants.ActionBehaviour_MaxMinutes;
					break;

				case EActiveTimeForAction.ActiveTime_Hours:
					numericUpDownActiveTime.Minimum = Obvilix.Console.Common.ConsoleConstants.ActionBehaviour_MinHours;
					numericUpDownActiveTime.Maximum = Obvilix.Console.Common.ConsoleConstants.ActionBehaviour_MaxHours;
					break;

				case EActiveTimeForAction.ActiveTime_Days:
					numericUpDownActiveTime.Minimum = Obvilix.Console.Common.ConsoleConstants.ActionBehaviour_MinDays;
					numericUpDownActiveTime.Maximum = Obvilix.Console.Common.ConsoleConstants.ActionBehaviour_MaxDays;
					break;
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// The behaviour settings are saved first, so they are written even when schedule
			// validation later rejects the input.
			if (!SetWOLProperties())
			{
				return;
			}

			if (m_bNowOnlyAction)
			{
				DialogResult = System.Windows.Forms.DialogResult.OK;
				Close();
			}

			// Run-now tasks leave m_schedule untouched and report IsScheduled false.
			if (radioNow.Checked)
			{
				IsScheduled = false;

				DialogResult = System.Windows.Forms.DialogResult.OK;
				Close();

				return;
			}

			// A null trigger, from a missing console or an unrecognised type, leaves the dialog
			// open without any message.
			Console.SDK.Trigger result = CreateTrigger();
			if (result != null)
			{
				if (!ValidateScheduleType(result))
					return;

				IsScheduled = true;
				DialogResult = System.Windows.Forms.DialogResult.OK;
				// Stored only after validation passes, so GetSchedule never returns a trigger the
				// dialog rejected.
				m_schedule = result;
				Close();
			}
		}

		private void LinkLabel_HowAddWks_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Without help contexts the link does nothing.
			if (m_coreHelpContexts == null)
				return;

			string topicID = m_coreHelpContexts.GetHelpContext(Obvilix.Console.SDK.ConsoleNode.AddWorkstations);
			Console.ShowHelp(topicID);
		}

		private void checkWakeupActive_CheckedChanged(object sender, EventArgs e)
		{
			var isChecked = checkWakeupActive.Checked;
			numericUpDownActiveTime.Enabled = isChecked;
			comboWakeupActiveTime.Enabled = isChecked;
		}

		private void comboWakeupActiveTime_SelectedIndexChanged(object sender, EventArgs e)
		{
			CheckLimitsOfActiveWOLTime();
		}

		/// <summary>
		/// Configures the actionbehaviour parameters in the UI.
		/// </summary>
		private void ScheduledOrImmediateTaskDlg_Load(object sender, EventArgs e)
		{
			// Runs at Load, when the caller has had a chance to set the privilege property, and
			// fills the active-time controls before the group's visibility is decided.
			PopulateEditActionBehaviourControls();

			// Skipped once the group is already hidden, so the form is not shrunk a second time.
			if (!m_bActionConfigControlsHidden)
			{
				EnableDisableActionBehaviourConfigurationControls();
			}
		}

		private void radioOneTime_CheckedChanged(object sender, EventArgs e)
		{
			if (radioOneTime.Checked)
			{
				dtPickerDate.Enabled = true;
				dtPickerTime.Enabled = true;
				groupBox_Daily.Visible = false;
				groupBox_Weekly.Visible = false;
				groupBox_Monthly.Visible = false;
			}
		}

		private void radioDaily_CheckedChanged(object sender, EventArgs e)
		{
			if (radioDaily.Checked)
			{
				groupBox_Daily.Visible = true;
				groupBox_Weekly.Visible = false;
				groupBox_Monthly.Visible = false;
				dailyNumericDays.Enabled = true;
			}
		}

		private void radioWeekly_CheckedChanged(object sender, EventArgs e)
		{
			if (radioWeekly.Checked)
			{
				groupBox_Weekly.Visible = true;
				groupBox_Daily.Visible = false;
				groupBox_Monthly.Visible = false;
			}
		}

		private void radioMonthly_CheckedChanged(object sender, EventArgs e)
		{
			if (radioMonthly.Checked)
			{
				groupBox_Monthly.Visible = true;
				groupBox_Daily.Visible = false;
				groupBox_Weekly.Visible = false;
			}
		}

		private void radioNow_CheckedChanged(object sender, EventArgs e)
		{
			if (radioNow.Checked)
			{
				// Restores the shorter height first, so
				// EnableDisableActionBehaviourConfigurationControls can subtract the behaviour
				// group from a known base.
				Size = new System.Drawing.Size(Width, m_heightwithOutAdvanceSetting);
				panelSetting.Visible = false;
				panelSetting.Enabled = false;
				groupAdvanceSetting.Location = new System.Drawing.Point(groupAdvanceSetting.Location.X, radioScheduled.Location.Y + radioScheduled.Height + 11);
				EnableDisableActionBehaviourConfigurationControls();
				CenterToParent();
			}
		}

		private void radioScheduled_CheckedChanged(object sender, EventArgs e)
		{
			if (radioScheduled.Checked)
			{
				// Restores the full height and moves the behaviour group below the schedule panel
				// before the visibility check runs.
				Size = new System.Drawing.Size(Width, m_heightwithAdvanceSetting);
				panelSetting.Visible = true;
				panelSetting.Enabled = true;
				dtPickerDate.Enabled = true;
				dtPickerTime.Enabled = true;
				groupAdvanceSetting.Location = new System.Drawing.Point(groupAdvanceSetting.Location.X, panelSetting.Location.Y + panelSetting.Height + 11);
				// Single-time actions may only be scheduled once, so the recurring options are
				// disabled and the one-time option is forced.
				if (m_bLoadinsSingleTimeScheduledAction)
				{
					radioOneTime.Checked = true;
					radioDaily.Enabled = false;
					radioMonthly.Enabled = false;
					radioWeekly.Enabled = false;
				}
				EnableDisableActionBehaviourConfigurationControls();
				CenterToParent();
			}
		}

		/// <summary>
		/// Parses the localized string of a enum type into the corresponding value for that enum type value
		/// as set in the code.
		/// </summary>
		/// <param name="typeOfEnum">The Type of Enum for which the 'localizedEnumString' value is to be parsed.</param>
		/// <param name="localizedEnumString">The localized (translated) string to be converted into an the corresponding enum type value.</param>
		/// <returns>Enum type value corresponding to the 'localizedEnumString' parameter.</returns>
		public Enum ParseLocalizedEnumValue(Type typeOfEnum, string localizedEnumString)
		{
			bool found = false;
			Enum matchedValue = WhichWeek.First;
			foreach (Enum enumVal in Enum.GetValues(typeOfEnum))
			{

				string sOriginalEnumValueString = enumVal.ToString();
				string sLocalizedEnumValueString = ConsoleResourceMgr.GetString("tag_ts_" + sOriginalEnumValueString);

				// CompareTo is culture-sensitive, so the text must match the resource string under
				// the current culture.
				if (localizedEnumString.CompareTo(sLocalizedEnumValueString) == 0)
				{
					matchedValue = enumVal;
					found = true;
					break;
				}
			}
			if (!found)
			{
				throw new ArgumentException(string.Format("String {0} not found " +
					"in the localized values of the {1} enum.",
					localizedEnumString, typeOfEnum.ToString()));
			}
			return matchedValue;
		}

		private void radioDayOfWeek_CheckedChanged(object sender, EventArgs e)
		{
			dayOfMonth.Enabled = false;
			comboWhichWeek.Enabled = true;
			comboDayOfWeek.Enabled = true;
		}

		private void radioDayOfMonth_CheckedChanged(object sender, EventArgs e)
		{
			comboWhichWeek.Enabled = false;
			comboDayOfWeek.Enabled = false;
			dayOfMonth.Enabled = true;
		}

		/// <summary>
		/// Converts the daily interval, limited by the control to 1 to 31, to the ushort that
		/// CreateDailyTrigger takes.
		/// </summary>
		protected ushort GetDaysInterval
		{
			get
			{
				return (ushort)dailyNumericDays.Value;
			}
		}

		/// <summary>
		/// Runs after CreateTrigger and returns false, after showing an error, when the input
		/// cannot be used. One-time triggers must not be in the past, weekly triggers need at least
		/// one weekday, and monthly triggers need at least one month and a day that exists in every
		/// chosen month.
		/// </summary>
		private bool ValidateScheduleType(Trigger result)
		{
			switch (TriggerType)
			{
				case ETriggerType.RunOnce:
					{
						OneTimeTrigger oneTime = (OneTimeTrigger)result;
						// Compared with the clock at OK time, so a default time two minutes ahead
						// fails if the dialog stays open longer than that.
						if (oneTime.FireTime < DateTime.Now)
						{
							MessageBox.Show(null,
								ConsoleResourceMgr.GetString("tag_ts_TimePassed"),
								ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
								MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return false;
						}
						break;
					}
				case ETriggerType.RunWeekly:
					{
						bool anyDaySelected = false;
						foreach (CheckBox cb in m_DaysCheckboxes)
						{
							// OR over all boxes, so one checked day is enough.
							anyDaySelected |= cb.Checked;
						}

						if (!anyDaySelected)
						{
							MessageBox.Show(null,
								ConsoleResourceMgr.GetString("tag_ts_SelectDay"),
								ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
								MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return false;
						}
						break;
					}
				case ETriggerType.RunMonthly:
				case ETriggerType.RunMonthlyDOW:
					{
						bool anyMonthSelected = false;
						foreach (CheckBox cb in m_MonthsCheckboxes)
						{
							anyMonthSelected |= cb.Checked;
						}

						if (!anyMonthSelected)
						{
							MessageBox.Show(this,
								ConsoleResourceMgr.GetString("tag_ts_SelectMonth"),
								ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
								MessageBoxButtons.OK, MessageBoxIcon.Hand);
							
							return false;
						}

						var invalidDay = ConsoleResourceMgr.GetString("tag_ts_InvalidDayOfMonth");
						// With a day number chosen, a day too large for any selected month is an
						// error. With the day-of-week option, the hidden day field is only reset
						// to 1, because the day-of-week trigger does not use it.
						if ((checkJan.Checked || checkMar.Checked || checkMay.Checked ||
							 checkJul.Checked || checkAug.Checked || checkOct.Checked ||
							 checkDec.Checked) && dayOfMonth.Value > 31)
						{
							if (radioDayOfMonth.Checked)
							{
								MessageBox.Show(this, invalidDay, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
									MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return false;
							}
							dayOfMonth.Value = 1;
						}
						if (checkFeb.Checked)
						{
							// February is checked against the current year, so day 29 passes in a
							// leap year (29 days) and fails otherwise (28 days).
							var currentDateTime = DateTime.Today;

							var febMaxDays = DateTime.DaysInMonth(currentDateTime.Year, 2);
							if (dayOfMonth.Value > febMaxDays)
							{
								if (radioDayOfMonth.Checked)
								{
									MessageBox.Show(this, invalidDay, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
										MessageBoxButtons.OK, MessageBoxIcon.Hand);
									return false;
								}
								dayOfMonth.Value = 1;
							}
						}
						// Day 31 with any of these 30-day months checked is rejected, or reset to
						// 1 in day-of-week mode.
						if ((checkApr.Checked || checkJun.Checked ||
							 checkSep.Checked || checkNov.Checked) && dayOfMonth.Value > 30)
						{
							if (radioDayOfMonth.Checked)
							{
								MessageBox.Show(this, invalidDay, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
									MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return false;
							}
							dayOfMonth.Value = 1;
						}
						break;
					}
			}

			return true;
		}

		/// <summary>
		/// Builds a trigger from the controls through the console's factory for the type given by
		/// TriggerType; returns null with no console or with TriggerType NotAvailable.
		/// </summary>
		private Trigger CreateTrigger()
		{
			if (Console == null)
				return null;

			var fireTime = dtPickerTime.Value;
			var fireDate = dtPickerDate.Value;

			// Takes the year, month and day from the date picker and the hour, minute and second
			// from the time picker; milliseconds are dropped.
			var usedDateTime = new DateTime(fireDate.Year, fireDate.Month, fireDate.Day,
						fireTime.Hour, fireTime.Minute, fireTime.Second);

			switch (TriggerType)
			{
				case ETriggerType.RunOnce:
					return Console.TaskProcessor.Factory.CreateOneTimeTrigger(usedDateTime);
				case ETriggerType.RunDaily:
					return Console.TaskProcessor.Factory.CreateDailyTrigger(usedDateTime, GetDaysInterval);
				case ETriggerType.RunWeekly:
					{
						// Starts with no flags and ORs in each checked day's Tag, so Monday and
						// Friday checked give their two flags combined; an empty result is caught
						// afterwards by ValidateScheduleType.
						DaysOfTheWeek daysToTrigger = 0;

						foreach (CheckBox cb in m_DaysCheckboxes)
						{
							if (cb.Checked)
							{
								daysToTrigger = (DaysOfTheWeek)(short)(daysToTrigger | (DaysOfTheWeek)cb.Tag);
							}
						}

						return Console.TaskProcessor.Factory.CreateWeeklyTrigger(usedDateTime, daysToTrigger, (ushort)weeklyNumericWeeks.Value);
					}
				case ETriggerType.RunMonthly:
					// ignore radioDayOfMonth.Checked
					{
						MonthsOfTheYear monthsToTrigger = 0;

						foreach (CheckBox cb in m_MonthsCheckboxes)
						{
							if (cb.Checked)
							{
								// The short cast matches how the flags are combined elsewhere;
								// months accumulate the same way as the weekday flags.
								monthsToTrigger = (MonthsOfTheYear)(short)(monthsToTrigger | (MonthsOfTheYear)cb.Tag);
							}
						}

						return Console.TaskProcessor.Factory.CreateMonthlyTrigger(usedDateTime,
							monthsToTrigger, new[] { (int)dayOfMonth.Value });
					}
				case ETriggerType.RunMonthlyDOW:
					// ignore radioDayOfMonth.Checked
					{
						MonthsOfTheYear monthsToTrigger = 0;
						foreach (CheckBox cb in m_MonthsCheckboxes)
						{
							if (cb.Checked)
							{
								monthsToTrigger = (MonthsOfTheYear)(short)(monthsToTrigger | (MonthsOfTheYear)cb.Tag);
							}
						}

						// Both values come from the combos' Text and go through
						// ParseLocalizedEnumValue, which throws if the text matches no localized
						// name.
						WhichWeek relWhatWeek = (WhichWeek)ParseLocalizedEnumValue(typeof(WhichWeek), comboWhichWeek.Text);
						DaysOfTheWeek relWeekday = (DaysOfTheWeek)ParseLocalizedEnumValue(typeof(DaysOfTheWeek), comboDayOfWeek.Text);

						return Console.TaskProcessor.Factory.CreateMonthlyDayOfTheWeekTrigger(usedDateTime,
							relWeekday, relWhatWeek, monthsToTrigger);
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns null when nothing is scheduled (run-now or cancelled new task); otherwise a new
		/// one-trigger TaskSchedule from the factory.
		/// </summary>
		public TaskSchedule GetSchedule()
		{
			if (m_schedule == null)
				return null;

			var schedule = Console.TaskProcessor.Factory.CreateTaskSchedule();
			schedule.Add(m_schedule);
			return schedule;
		}

		/// <summary>
		/// Picks the overload for the trigger's runtime type; any other type reaches the base
		/// overload, which throws.
		/// </summary>
		private void ConfigureDialogForTask(Trigger schedule)
		{
			if (schedule is OneTimeTrigger)
				ConfigureDialogForTask((OneTimeTrigger)schedule, this);
			else if (schedule is DailyTrigger)
				ConfigureDialogForTask((DailyTrigger)schedule, this);
			else if (schedule is WeeklyTrigger)
				ConfigureDialogForTask((WeeklyTrigger)schedule, this);
			else if (schedule is MonthlyTrigger)
				ConfigureDialogForTask((MonthlyTrigger)schedule, this);
			else if (schedule is MonthlyDayOfTheWeekTrigger)
			{
				ConfigureDialogForTask((MonthlyDayOfTheWeekTrigger)schedule, this);
			}
			else
				ConfigureDialogForTask(schedule, this);
		}

		private static void ConfigureDialogForTask(OneTimeTrigger trigger, ScheduledOrImmediateTaskDlg dialog)
		{
			dialog.radioOneTime.Checked = true;
			// The same FireTime feeds both pickers; each shows only its date or time part.
			dialog.dtPickerTime.Value = trigger.FireTime;
			dialog.dtPickerDate.Value = trigger.FireTime;
		}

		private static void ConfigureDialogForTask(DailyTrigger trigger, ScheduledOrImmediateTaskDlg dialog)
		{
			dialog.radioDaily.Checked = true;
			dialog.dtPickerTime.Value = trigger.FireTime;
			dialog.dtPickerDate.Value = trigger.FireTime;
			// Intervals above the control's maximum (31) are shown as the maximum rather than
			// throwing.
			if (trigger.DaysInterval > dialog.dailyNumericDays.Maximum)
			{
				dialog.dailyNumericDays.Value = dialog.dailyNumericDays.Maximum;
			}
			else
			{
				dialog.dailyNumericDays.Value = trigger.DaysInterval;
			}
			dialog.dailyNumericDays.Enabled = true;
		}

		private static void ConfigureDialogForTask(WeeklyTrigger weeklySchedule, ScheduledOrImmediateTaskDlg dialog)
		{
			dialog.radioWeekly.Checked = true;
			dialog.dtPickerTime.Value = weeklySchedule.FireTime;
			dialog.dtPickerDate.Value = weeklySchedule.FireTime;
			// Weekly intervals are clamped to the control's 1 to 4 range.
			if (weeklySchedule.WeeklyInterval < 1)
			{
				dialog.weeklyNumericWeeks.Value = 1;
			}
			else if (weeklySchedule.WeeklyInterval > dialog.weeklyNumericWeeks.Maximum)
			{
				dialog.weeklyNumericWeeks.Value = dialog.weeklyNumericWeeks.Maximum;
			}
			else
			{
				dialog.weeklyNumericWeeks.Value = weeklySchedule.WeeklyInterval;
			}

			foreach (CheckBox cb in dialog.m_DaysCheckboxes)
			{
				// A day box is checked when its Tag flag is set in WeekDays.
				cb.Checked = (((short)(weeklySchedule.WeekDays & (DaysOfTheWeek)cb.Tag)) != 0);
			}
		}

		private static void ConfigureDialogForTask(MonthlyTrigger monthlySchedule, ScheduledOrImmediateTaskDlg dialog)
		{
			dialog.radioMonthly.Checked = true;
			dialog.radioDayOfMonth.Checked = true;
			dialog.radioDayOfWeek.Checked = false;
			dialog.dayOfMonth.Enabled = true;
			dialog.comboDayOfWeek.Enabled = false;
			dialog.comboWhichWeek.Enabled = false;
			dialog.dtPickerTime.Value = monthlySchedule.FireTime;
			dialog.dtPickerDate.Value = monthlySchedule.FireTime;
			// Only the first day number is shown, clamped to 1 to 31.
			if (monthlySchedule.Days[0] < 1)
			{
				dialog.dayOfMonth.Value = 1;
			}
			else if (monthlySchedule.Days[0] > 31)
			{
				dialog.dayOfMonth.Value = 31;
			}
			else
			{
				dialog.dayOfMonth.Value = monthlySchedule.Days[0];
			}
			foreach (CheckBox cb in dialog.m_MonthsCheckboxes)
			{
				cb.Checked = (((short)(monthlySchedule.Months & (MonthsOfTheYear)cb.Tag)) != 0);
			}

		}
		private static void ConfigureDialogForTask(MonthlyDayOfTheWeekTrigger monthlyScheduleDOW, ScheduledOrImmediateTaskDlg dialog)
		{
			dialog.radioMonthly.Checked = true;
			dialog.radioDayOfMonth.Checked = false;
			dialog.radioDayOfWeek.Checked = true;
			dialog.dayOfMonth.Enabled = false;
			dialog.comboDayOfWeek.Enabled = true;
			dialog.comboWhichWeek.Enabled = true;
			dialog.dtPickerTime.Value = monthlyScheduleDOW.FireTime;
			dialog.dtPickerDate.Value = monthlyScheduleDOW.FireTime;

			// Combo items are matched by enum name; if none matches, the selection set in the
			// constructor (index 0) stays.
			string whichweek = Enum.GetName(typeof(WhichWeek), monthlyScheduleDOW.WhichWeeks);

			foreach (object item in dialog.comboWhichWeek.Items)
			{
				TaskSchedulerDlg.WeekInfo weekInfoItem = (TaskSchedulerDlg.WeekInfo)item;

				if (whichweek.Equals(weekInfoItem.WhichWeek))
				{
					dialog.comboWhichWeek.SelectedItem = item;
					break;
				}
			}

			string daysweek = Enum.GetName(typeof(DaysOfTheWeek), monthlyScheduleDOW.WeekDays);

			foreach (object item in dialog.comboDayOfWeek.Items)
			{
				TaskSchedulerDlg.DaysInfo daysInfoItem = (TaskSchedulerDlg.DaysInfo)item;

				if (daysweek.Equals(daysInfoItem.WhichDay))
				{
					dialog.comboDayOfWeek.SelectedItem = item;
					break;
				}
			}

			foreach (CheckBox cb in dialog.m_MonthsCheckboxes)
			{
				cb.Checked = (((short)(monthlyScheduleDOW.Months & (MonthsOfTheYear)cb.Tag)) != 0);
			}
		}
		private static void ConfigureDialogForTask(Trigger schedule, ScheduledOrImmediateTaskDlg dialog)
		{
			// Reached only for trigger types without a matching overload; the exception propagates
			// out of the public constructor.
			throw new ArgumentOutOfRangeException("Invalid schedule trigger: Unexpected triggerType. ");
		}

		public bool IsScheduled
		{
			get; private set;
		}

		public DateTime ScheduledTime
		{
			get; private set;
		}

		/// <summary>
		/// Derives the trigger type from the radios. Monthly with the day-number option gives
		/// RunMonthly; any other scheduled state gives RunMonthlyDOW; an unscheduled dialog gives
		/// NotAvailable, for which CreateTrigger returns null.
		/// </summary>
		private ETriggerType TriggerType
		{
			get
			{
				if (radioScheduled.Checked)
				{
					if (radioOneTime.Checked)
						return ETriggerType.RunOnce;
					else if (radioDaily.Checked)
						return ETriggerType.RunDaily;
					else if	(radioWeekly.Checked)
						return ETriggerType.RunWeekly;
					else if (radioMonthly.Checked && radioDayOfMonth.Checked)
						return ETriggerType.RunMonthly;
					else
						return ETriggerType.RunMonthlyDOW;
				}
				else
				{
					return ETriggerType.EtriggerType_NotAvailable;
				}
			}
		}

		private bool m_bLoadinsSingleTimeScheduledAction = false;
        private bool m_bSetWOLDefault = false;

		private bool m_bIsEnableBehaviourConfiguration = false;

		public bool IsSetWOLDefault
		{
			get { return m_bSetWOLDefault; }
		}

		/// <summary>
		/// The constructor sets this to true; callers may override it before Load.
		/// </summary>
		public bool DoesCurrentUserHavePrivilegeEditActionBehaviour { get; set; } // Privilege of the user using the UI

		private HelpContexts m_coreHelpContexts = null;
		private ActionBehaviour m_actionBehaviour = null;
		private bool m_bNowOnlyAction = false;

		private TaskProcessorHelper m_taskProcessorHelper = null;
		private ActionId m_currenttaskactionId = null;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Disposes the designer components container, then the base form.
		/// </summary>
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
		///     Required method for Designer support - do not modify
		///     the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduledOrImmediateTaskDlg));
			this.radioOneTime = new System.Windows.Forms.RadioButton();
			this.dtPickerTime = new System.Windows.Forms.DateTimePicker();
			this.dtPickerDate = new System.Windows.Forms.DateTimePicker();
			this.labelOn = new System.Windows.Forms.Label();
			this.groupBox_Monthly = new System.Windows.Forms.GroupBox();
			this.dayOfMonth = new System.Windows.Forms.NumericUpDown();
			this.comboDayOfWeek = new System.Windows.Forms.ComboBox();
			this.comboWhichWeek = new System.Windows.Forms.ComboBox();
			this.radioDayOfWeek = new System.Windows.Forms.RadioButton();
			this.radioDayOfMonth = new System.Windows.Forms.RadioButton();
			this.checkDec = new System.Windows.Forms.CheckBox();
			this.checkNov = new System.Windows.Forms.CheckBox();
			this.checkOct = new System.Windows.Forms.CheckBox();
			this.checkSep = new System.Windows.Forms.CheckBox();
			this.checkAug = new System.Windows.Forms.CheckBox();
			this.checkJul = new System.Windows.Forms.CheckBox();
			this.checkJun = new System.Windows.Forms.CheckBox();
			this.checkMay = new System.Windows.Forms.CheckBox();
			this.checkApr = new System.Windows.Forms.CheckBox();
			this.checkMar = new System.Windows.Forms.CheckBox();
			this.checkFeb = new System.Windows.Forms.CheckBox();
			this.checkJan = new System.Windows.Forms.CheckBox();
			this.labelTheseMonths = new System.Windows.Forms.Label();
			this.groupBox_Weekly = new System.Windows.Forms.GroupBox();
			this.labelWeeklyMessage = new System.Windows.Forms.Label();
			this.checkSunday = new System.Windows.Forms.CheckBox();
			this.checkSaturday = new System.Windows.Forms.CheckBox();
			this.checkFriday = new System.Windows.Forms.CheckBox();
			this.checkThursday = new System.Windows.Forms.CheckBox();
			this.checkWednesday = new System.Windows.Forms.CheckBox();
			this.checkTuesday = new System.Windows.Forms.CheckBox();
			this.checkMonday = new System.Windows.Forms.CheckBox();
			this.labelWeeks = new System.Windows.Forms.Label();
			this.weeklyNumericWeeks = new System.Windows.Forms.NumericUpDown();
			this.groupBox_Daily = new System.Windows.Forms.GroupBox();
			this.labelDailyMessage = new System.Windows.Forms.Label();
			this.labelDays = new System.Windows.Forms.Label();
			this.dailyNumericDays = new System.Windows.Forms.NumericUpDown();
			this.panelForGroupBox = new System.Windows.Forms.Panel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.panelForOkCancel = new System.Windows.Forms.Panel();
			this.LinkLabel_HowAddWks = new System.Windows.Forms.LinkLabel();
			this.checkWakeupAutoWol = new System.Windows.Forms.CheckBox();
			this.checkWakeupActive = new System.Windows.Forms.CheckBox();
			this.comboWakeupActiveTime = new System.Windows.Forms.ComboBox();
			this.numericUpDownActiveTime = new System.Windows.Forms.NumericUpDown();
			this.groupAdvanceSetting = new System.Windows.Forms.GroupBox();
			this.labelWakeupActive = new System.Windows.Forms.Label();
			this.panelSetting = new System.Windows.Forms.Panel();
			this.radioMonthly = new System.Windows.Forms.RadioButton();
			this.radioWeekly = new System.Windows.Forms.RadioButton();
			this.radioDaily = new System.Windows.Forms.RadioButton();
			this.labelTaskName = new System.Windows.Forms.Label();
			this.radioNow = new System.Windows.Forms.RadioButton();
			this.radioScheduled = new System.Windows.Forms.RadioButton();
			this.groupBox_Monthly.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dayOfMonth)).BeginInit();
			this.groupBox_Weekly.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.weeklyNumericWeeks)).BeginInit();
			this.groupBox_Daily.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dailyNumericDays)).BeginInit();
			this.panelForGroupBox.SuspendLayout();
			this.panelForOkCancel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownActiveTime)).BeginInit();
			this.groupAdvanceSetting.SuspendLayout();
			this.panelSetting.SuspendLayout();
			this.SuspendLayout();
			// 
			// radioOneTime
			// 
			resources.ApplyResources(this.radioOneTime, "radioOneTime");
			this.radioOneTime.Checked = true;
			this.radioOneTime.Name = "radioOneTime";
			this.radioOneTime.TabStop = true;
			this.radioOneTime.UseVisualStyleBackColor = true;
			this.radioOneTime.CheckedChanged += new System.EventHandler(this.radioOneTime_CheckedChanged);
			// 
			// dtPickerTime
			// 
			resources.ApplyResources(this.dtPickerTime, "dtPickerTime");
			this.dtPickerTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.dtPickerTime.Name = "dtPickerTime";
			this.dtPickerTime.ShowUpDown = true;
			// 
			// dtPickerDate
			// 
			resources.ApplyResources(this.dtPickerDate, "dtPickerDate");
			this.dtPickerDate.Name = "dtPickerDate";
			// 
			// labelOn
			// 
			resources.ApplyResources(this.labelOn, "labelOn");
			this.labelOn.Name = "labelOn";
			// 
			// groupBox_Monthly
			// 
			resources.ApplyResources(this.groupBox_Monthly, "groupBox_Monthly");
			this.groupBox_Monthly.Controls.Add(this.dayOfMonth);
			this.groupBox_Monthly.Controls.Add(this.comboDayOfWeek);
			this.groupBox_Monthly.Controls.Add(this.comboWhichWeek);
			this.groupBox_Monthly.Controls.Add(this.radioDayOfWeek);
			this.groupBox_Monthly.Controls.Add(this.radioDayOfMonth);
			this.groupBox_Monthly.Controls.Add(this.checkDec);
			this.groupBox_Monthly.Controls.Add(this.checkNov);
			this.groupBox_Monthly.Controls.Add(this.checkOct);
			this.groupBox_Monthly.Controls.Add(this.checkSep);
			this.groupBox_Monthly.Controls.Add(this.checkAug);
			this.groupBox_Monthly.Controls.Add(this.checkJul);
			this.groupBox_Monthly.Controls.Add(this.checkJun);
			this.groupBox_Monthly.Controls.Add(this.checkMay);
			this.groupBox_Monthly.Controls.Add(this.checkApr);
			this.groupBox_Monthly.Controls.Add(this.checkMar);
			this.groupBox_Monthly.Controls.Add(this.checkFeb);
			this.groupBox_Monthly.Controls.Add(this.checkJan);
			this.groupBox_Monthly.Controls.Add(this.labelTheseMonths);
			this.groupBox_Monthly.Name = "groupBox_Monthly";
			this.groupBox_Monthly.TabStop = false;
			// 
			// dayOfMonth
			// 
			resources.ApplyResources(this.dayOfMonth, "dayOfMonth");
			this.dayOfMonth.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
			this.dayOfMonth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.dayOfMonth.Name = "dayOfMonth";
			this.dayOfMonth.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// comboDayOfWeek
			// 
			resources.ApplyResources(this.comboDayOfWeek, "comboDayOfWeek");
			this.comboDayOfWeek.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboDayOfWeek.FormattingEnabled = true;
			this.comboDayOfWeek.Name = "comboDayOfWeek";
			// 
			// comboWhichWeek
			// 
			resources.ApplyResources(this.comboWhichWeek, "comboWhichWeek");
			this.comboWhichWeek.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboWhichWeek.FormattingEnabled = true;
			this.comboWhichWeek.Name = "comboWhichWeek";
			// 
			// radioDayOfWeek
			// 
			resources.ApplyResources(this.radioDayOfWeek, "radioDayOfWeek");
			this.radioDayOfWeek.Name = "radioDayOfWeek";
			this.radioDayOfWeek.TabStop = true;
			this.radioDayOfWeek.UseVisualStyleBackColor = true;
			this.radioDayOfWeek.CheckedChanged += new System.EventHandler(this.radioDayOfWeek_CheckedChanged);
			// 
			// radioDayOfMonth
			// 
			resources.ApplyResources(this.radioDayOfMonth, "radioDayOfMonth");
			this.radioDayOfMonth.Checked = true;
			this.radioDayOfMonth.Name = "radioDayOfMonth";
			this.radioDayOfMonth.TabStop = true;
			this.radioDayOfMonth.UseVisualStyleBackColor = true;
			this.radioDayOfMonth.CheckedChanged += new System.EventHandler(this.radioDayOfMonth_CheckedChanged);
			// 
			// checkDec
			// 
			resources.ApplyResources(this.checkDec, "checkDec");
			this.checkDec.Name = "checkDec";
			this.checkDec.UseVisualStyleBackColor = true;
			// 
			// checkNov
			// 
			resources.ApplyResources(this.checkNov, "checkNov");
			this.checkNov.Name = "checkNov";
			this.checkNov.UseVisualStyleBackColor = true;
			// 
			// checkOct
			// 
			resources.ApplyResources(this.checkOct, "checkOct");
			this.checkOct.Name = "checkOct";
			this.checkOct.UseVisualStyleBackColor = true;
			// 
			// checkSep
			// 
			resources.ApplyResources(this.checkSep, "checkSep");
			this.checkSep.Name = "checkSep";
			this.checkSep.UseVisualStyleBackColor = true;
			// 
			// checkAug
			// 
			resources.ApplyResources(this.checkAug, "checkAug");
			this.checkAug.Name = "checkAug";
			this.checkAug.UseVisualStyleBackColor = true;
			// 
			// checkJul
			// 
			resources.ApplyResources(this.checkJul, "checkJul");
			this.checkJul.Name = "checkJul";
			this.checkJul.UseVisualStyleBackColor = true;
			// 
			// checkJun
			// 
			resources.ApplyResources(this.checkJun, "checkJun");
			this.checkJun.Name = "checkJun";
			this.checkJun.UseVisualStyleBackColor = true;
			// 
			// checkMay
			// 
			resources.ApplyResources(this.checkMay, "checkMay");
			this.checkMay.Name = "checkMay";
			this.checkMay.UseVisualStyleBackColor = true;
			// 
			// checkApr
			// 
			resources.ApplyResources(this.checkApr, "checkApr");
			this.checkApr.Name = "checkApr";
			this.checkApr.UseVisualStyleBackColor = true;
			// 
			// checkMar
			// 
			resources.ApplyResources(this.checkMar, "checkMar");
			this.checkMar.Name = "checkMar";
			this.checkMar.UseVisualStyleBackColor = true;
			// 
			// checkFeb
			// 
			resources.ApplyResources(this.checkFeb, "checkFeb");
			this.checkFeb.Name = "checkFeb";
			this.checkFeb.UseVisualStyleBackColor = true;
			// 
			// checkJan
			// 
			resources.ApplyResources(this.checkJan, "checkJan");
			this.checkJan.Name = "checkJan";
			this.checkJan.UseVisualStyleBackColor = true;
			// 
			// labelTheseMonths
			// 
			resources.ApplyResources(this.labelTheseMonths, "labelTheseMonths");
			this.labelTheseMonths.Name = "labelTheseMonths";
			// 
			// groupBox_Weekly
			// 
			resources.ApplyResources(this.groupBox_Weekly, "groupBox_Weekly");
			this.groupBox_Weekly.Controls.Add(this.labelWeeklyMessage);
			this.groupBox_Weekly.Controls.Add(this.checkSunday);
			this.groupBox_Weekly.Controls.Add(this.checkSaturday);
			this.groupBox_Weekly.Controls.Add(this.checkFriday);
			this.groupBox_Weekly.Controls.Add(this.checkThursday);
			this.groupBox_Weekly.Controls.Add(this.checkWednesday);
			this.groupBox_Weekly.Controls.Add(this.checkTuesday);
			this.groupBox_Weekly.Controls.Add(this.checkMonday);
			this.groupBox_Weekly.Controls.Add(this.labelWeeks);
			this.groupBox_Weekly.Controls.Add(this.weeklyNumericWeeks);
			this.groupBox_Weekly.Name = "groupBox_Weekly";
			this.groupBox_Weekly.TabStop = false;
			// 
			// labelWeeklyMessage
			// 
			resources.ApplyResources(this.labelWeeklyMessage, "labelWeeklyMessage");
			this.labelWeeklyMessage.Name = "labelWeeklyMessage";
			// 
			// checkSunday
			// 
			resources.ApplyResources(this.checkSunday, "checkSunday");
			this.checkSunday.Name = "checkSunday";
			this.checkSunday.UseVisualStyleBackColor = true;
			// 
			// checkSaturday
			// 
			resources.ApplyResources(this.checkSaturday, "checkSaturday");
			this.checkSaturday.Name = "checkSaturday";
			this.checkSaturday.UseVisualStyleBackColor = true;
			// 
			// checkFriday
			// 
			resources.ApplyResources(this.checkFriday, "checkFriday");
			this.checkFriday.Name = "checkFriday";
			this.checkFriday.UseVisualStyleBackColor = true;
			// 
			// checkThursday
			// 
			resources.ApplyResources(this.checkThursday, "checkThursday");
			this.checkThursday.Name = "checkThursday";
			this.checkThursday.UseVisualStyleBackColor = true;
			// 
			// checkWednesday
			// 
			resources.ApplyResources(this.checkWednesday, "checkWednesday");
			this.checkWednesday.Name = "checkWednesday";
			this.checkWednesday.UseVisualStyleBackColor = true;
			// 
			// checkTuesday
			// 
			resources.ApplyResources(this.checkTuesday, "checkTuesday");
			this.checkTuesday.Name = "checkTuesday";
			this.checkTuesday.UseVisualStyleBackColor = true;
			// 
			// checkMonday
			// 
			resources.ApplyResources(this.checkMonday, "checkMonday");
			this.checkMonday.Name = "checkMonday";
			this.checkMonday.UseVisualStyleBackColor = true;
			// 
			// labelWeeks
			// 
			resources.ApplyResources(this.labelWeeks, "labelWeeks");
			this.labelWeeks.Name = "labelWeeks";
			// 
			// weeklyNumericWeeks
			// 
			resources.ApplyResources(this.weeklyNumericWeeks, "weeklyNumericWeeks");
			this.weeklyNumericWeeks.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
			this.weeklyNumericWeeks.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.weeklyNumericWeeks.Name = "weeklyNumericWeeks";
			this.weeklyNumericWeeks.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// groupBox_Daily
			// 
			resources.ApplyResources(this.groupBox_Daily, "groupBox_Daily");
			this.groupBox_Daily.Controls.Add(this.labelDailyMessage);
			this.groupBox_Daily.Controls.Add(this.labelDays);
			this.groupBox_Daily.Controls.Add(this.dailyNumericDays);
			this.groupBox_Daily.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.groupBox_Daily.Name = "groupBox_Daily";
			this.groupBox_Daily.TabStop = false;
			// 
			// labelDailyMessage
			// 
			resources.ApplyResources(this.labelDailyMessage, "labelDailyMessage");
			this.labelDailyMessage.Name = "labelDailyMessage";
			// 
			// labelDays
			// 
			resources.ApplyResources(this.labelDays, "labelDays");
			this.labelDays.Name = "labelDays";
			// 
			// dailyNumericDays
			// 
			resources.ApplyResources(this.dailyNumericDays, "dailyNumericDays");
			this.dailyNumericDays.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
			this.dailyNumericDays.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.dailyNumericDays.Name = "dailyNumericDays";
			this.dailyNumericDays.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// panelForGroupBox
			// 
			resources.ApplyResources(this.panelForGroupBox, "panelForGroupBox");
			this.panelForGroupBox.Controls.Add(this.groupBox_Monthly);
			this.panelForGroupBox.Controls.Add(this.groupBox_Weekly);
			this.panelForGroupBox.Controls.Add(this.groupBox_Daily);
			this.panelForGroupBox.Name = "panelForGroupBox";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.Name = "btnOk";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// panelForOkCancel
			// 
			resources.ApplyResources(this.panelForOkCancel, "panelForOkCancel");
			this.panelForOkCancel.Controls.Add(this.LinkLabel_HowAddWks);
			this.panelForOkCancel.Controls.Add(this.btnOk);
			this.panelForOkCancel.Controls.Add(this.btnCancel);
			this.panelForOkCancel.Name = "panelForOkCancel";
			// 
			// LinkLabel_HowAddWks
			// 
			resources.ApplyResources(this.LinkLabel_HowAddWks, "LinkLabel_HowAddWks");
			this.LinkLabel_HowAddWks.Name = "LinkLabel_HowAddWks";
			this.LinkLabel_HowAddWks.TabStop = true;
			this.LinkLabel_HowAddWks.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_HowAddWks_LinkClicked);
			// 
			// checkWakeupAutoWol
			// 
			resources.ApplyResources(this.checkWakeupAutoWol, "checkWakeupAutoWol");
			this.checkWakeupAutoWol.Name = "checkWakeupAutoWol";
			this.checkWakeupAutoWol.UseVisualStyleBackColor = true;
			// 
			// checkWakeupActive
			// 
			resources.ApplyResources(this.checkWakeupActive, "checkWakeupActive");
			this.checkWakeupActive.Name = "checkWakeupActive";
			this.checkWakeupActive.UseVisualStyleBackColor = true;
			this.checkWakeupActive.CheckedChanged += new System.EventHandler(this.checkWakeupActive_CheckedChanged);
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
			// numericUpDownActiveTime
			// 
			resources.ApplyResources(this.numericUpDownActiveTime, "numericUpDownActiveTime");
			this.numericUpDownActiveTime.Name = "numericUpDownActiveTime";
			// 
			// groupAdvanceSetting
			// 
			resources.ApplyResources(this.groupAdvanceSetting, "groupAdvanceSetting");
			this.groupAdvanceSetting.Controls.Add(this.labelWakeupActive);
			this.groupAdvanceSetting.Controls.Add(this.checkWakeupAutoWol);
			this.groupAdvanceSetting.Controls.Add(this.checkWakeupActive);
			this.groupAdvanceSetting.Controls.Add(this.numericUpDownActiveTime);
			this.groupAdvanceSetting.Controls.Add(this.comboWakeupActiveTime);
			this.groupAdvanceSetting.Name = "groupAdvanceSetting";
			this.groupAdvanceSetting.TabStop = false;
			// 
			// labelWakeupActive
			// 
			resources.ApplyResources(this.labelWakeupActive, "labelWakeupActive");
			this.labelWakeupActive.Name = "labelWakeupActive";
			// 
			// panelSetting
			// 
			resources.ApplyResources(this.panelSetting, "panelSetting");
			this.panelSetting.Controls.Add(this.radioMonthly);
			this.panelSetting.Controls.Add(this.radioWeekly);
			this.panelSetting.Controls.Add(this.radioDaily);
			this.panelSetting.Controls.Add(this.panelForGroupBox);
			this.panelSetting.Controls.Add(this.radioOneTime);
			this.panelSetting.Controls.Add(this.labelOn);
			this.panelSetting.Controls.Add(this.dtPickerTime);
			this.panelSetting.Controls.Add(this.dtPickerDate);
			this.panelSetting.Name = "panelSetting";
			// 
			// radioMonthly
			// 
			resources.ApplyResources(this.radioMonthly, "radioMonthly");
			this.radioMonthly.Name = "radioMonthly";
			this.radioMonthly.TabStop = true;
			this.radioMonthly.UseVisualStyleBackColor = true;
			this.radioMonthly.CheckedChanged += new System.EventHandler(this.radioMonthly_CheckedChanged);
			// 
			// radioWeekly
			// 
			resources.ApplyResources(this.radioWeekly, "radioWeekly");
			this.radioWeekly.Name = "radioWeekly";
			this.radioWeekly.TabStop = true;
			this.radioWeekly.UseVisualStyleBackColor = true;
			this.radioWeekly.CheckedChanged += new System.EventHandler(this.radioWeekly_CheckedChanged);
			// 
			// radioDaily
			// 
			resources.ApplyResources(this.radioDaily, "radioDaily");
			this.radioDaily.Name = "radioDaily";
			this.radioDaily.TabStop = true;
			this.radioDaily.UseVisualStyleBackColor = true;
			this.radioDaily.CheckedChanged += new System.EventHandler(this.radioDaily_CheckedChanged);
			// 
			// labelTaskName
			// 
			resources.ApplyResources(this.labelTaskName, "labelTaskName");
			this.labelTaskName.Name = "labelTaskName";
			// 
			// radioNow
			// 
			resources.ApplyResources(this.radioNow, "radioNow");
			this.radioNow.Name = "radioNow";
			this.radioNow.TabStop = true;
			this.radioNow.UseVisualStyleBackColor = true;
			this.radioNow.CheckedChanged += new System.EventHandler(this.radioNow_CheckedChanged);
			// 
			// radioScheduled
			// 
			resources.ApplyResources(this.radioScheduled, "radioScheduled");
			this.radioScheduled.Name = "radioScheduled";
			this.radioScheduled.TabStop = true;
			this.radioScheduled.UseVisualStyleBackColor = true;
			this.radioScheduled.CheckedChanged += new System.EventHandler(this.radioScheduled_CheckedChanged);
			// 
			// ScheduledOrImmediateTaskDlg
			// 
			this.AcceptButton = this.btnOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.radioScheduled);
			this.Controls.Add(this.radioNow);
			this.Controls.Add(this.labelTaskName);
			this.Controls.Add(this.panelSetting);
			this.Controls.Add(this.groupAdvanceSetting);
			this.Controls.Add(this.panelForOkCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScheduledOrImmediateTaskDlg";
			this.Load += new System.EventHandler(this.ScheduledOrImmediateTaskDlg_Load);
			this.groupBox_Monthly.ResumeLayout(false);
			this.groupBox_Monthly.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dayOfMonth)).EndInit();
			this.groupBox_Weekly.ResumeLayout(false);
			this.groupBox_Weekly.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.weeklyNumericWeeks)).EndInit();
			this.groupBox_Daily.ResumeLayout(false);
			this.groupBox_Daily.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dailyNumericDays)).EndInit();
			this.panelForGroupBox.ResumeLayout(false);
			this.panelForOkCancel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownActiveTime)).EndInit();
			this.groupAdvanceSetting.ResumeLayout(false);
			this.groupAdvanceSetting.PerformLayout();
			this.panelSetting.ResumeLayout(false);
			this.panelSetting.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion Windows Form Designer generated code

		/// <summary>
		/// Both heights are set once in the private constructor from the designer size.
		/// </summary>
		private readonly int m_heightwithAdvanceSetting;
		private readonly int m_heightwithOutAdvanceSetting;
        /// <summary>
        /// Set when EnableDisableActionBehaviourConfigurationControls hides the behaviour group;
        /// the Load handler checks it to avoid shrinking the form again.
        /// </summary>
        private bool m_bActionConfigControlsHidden = false;
	}
}
